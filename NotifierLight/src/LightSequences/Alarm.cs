/*
 * Supplies the "Alarm" light pattern: the factory hands out a new AlarmParams for each request,
 * and AlarmParams keeps one editable Color that BaseSequence turns into a Builder-made alarm
 * sequence through BuildSequence.
 */
using System.ComponentModel;
using System.Drawing;

namespace NotifierLight.LightSequences
{
    class Alarm : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new AlarmParams();
        }

        class AlarmParams : BaseSequence
        {
            /// <summary>
            /// These attributes let a property grid show the color, convert it to and from text and
            /// edit it with ColorEditorEx.
            /// </summary>
            [TypeConverter(typeof(ColorConvert))]
            [Browsable(true)]
            [Editor(typeof(ColorEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
            public Color Color
            {
                get { return Get<Color>("Color", Color.Lime); }
                set { Set("Color", value); }
            }

            public override string Name
            {
                get { return "Alarm"; }
            }



            protected override ILightSequence BuildSequence()
            {
                return new Builder().Alarm(Color).Build();
            }

        }
    }
}
