/*
 * Supplies the "Static" pattern, which holds the light at one color: StaticParams keeps an
 * editable Color, and BuildSequence makes a single-step Builder sequence that sets it.
 */
using System.ComponentModel;
using System.Drawing;

namespace NotifierLight.LightSequences
{
    class Static : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new StaticParams();
        }

        class StaticParams : BaseSequence
        {
            [Browsable(true)]
            [TypeConverter(typeof(ColorConvert))]
            [Editor(typeof(ColorEditorEx), typeof(System.Drawing.Design.UITypeEditor))]
            public Color Color
            {
                // The color is stored under the key "Color" in BaseSequence, with Color.Lime
                // passed as the default; the attributes above expose it to a property grid.
                get { return Get<Color>("Color", Color.Lime); }
                set { Set("Color", value); }
            }

            public override string Name
            {
                get { return "Static"; }
            }

            protected override ILightSequence BuildSequence()
            {
                return new Builder(1).SetColor(Color).Build();
            }
        }
    }
}
