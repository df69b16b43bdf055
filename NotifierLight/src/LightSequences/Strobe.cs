/*
 * Supplies the "Strobe" light pattern: the factory hands out a new StrobeParams for each request,
 * and StrobeParams keeps one editable Color that BaseSequence turns into a Builder-made strobe
 * sequence through BuildSequence.
 */
using System.ComponentModel;
using System.Drawing;

namespace NotifierLight.LightSequences
{
    class Strobe : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new StrobeParams();
        }
        class StrobeParams : BaseSequence
        {
            [TypeConverter(typeof(ColorConvert))]
            [Editor(typeof(ColorEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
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
                get { return "Strobe"; }
            }

            protected override ILightSequence BuildSequence()
            {
                return new Builder().Strobe(Color).Build();
            }
        }
    }
}
