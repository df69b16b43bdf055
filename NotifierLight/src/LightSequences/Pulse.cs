/*
 * Supplies the "Pulse" light pattern: the factory hands out a new PulseParams for each request,
 * and PulseParams keeps one editable Color that BaseSequence turns into a Builder-made pulse
 * sequence through BuildSequence.
 */
using System.ComponentModel;
using System.Drawing;

namespace NotifierLight.LightSequences
{
    class Pulse : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new PulseParams();
        }

        class PulseParams : BaseSequence
        {
            [Editor(typeof(ColorEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
            [TypeConverter(typeof(ColorConvert))]
            [Browsable(true)]
            public Color Color
            {
                // The color is stored under the key "Color" in BaseSequence, with Color.Lime
                // passed as the default.
                get { return Get<Color>("Color", Color.Lime); }
                set { Set("Color", value); }
            }

            public override string Name
            {
                get { return "Pulse"; }
            }


            protected override ILightSequence BuildSequence()
            {
                return new Builder().Pulse(Color).Build();
            }
        }
    }
}
