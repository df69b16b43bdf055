/*
 * Offers a blink effect as a plugin. The factory hands out a sequence with one setting, Color,
 * which defaults to lime. Each build, or each change to that setting, produces a Builder blink in
 * that colour.
 */
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace NotifierLight.LightSequences
{
    class Blink : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new BlinkParams();
        }

        class BlinkParams : BaseSequence
        {
            public override string Name
            {
                get { return "Blink"; }
            }

            [Browsable(true)]
            [Editor(typeof(ColorEditorEx), typeof(UITypeEditor))]
            [TypeConverter(typeof(ColorConvert))]
            public Color Color
            {
                get { return Get("Color", Color.Lime); }
                set { Set("Color", value); }
            }

            protected override ILightSequence BuildSequence()
            {
                // Builder's default repeat count of -1 makes the blink loop until it is stopped.
                return new Builder().Blink(Color).Build();
            }
        }
    }
}
