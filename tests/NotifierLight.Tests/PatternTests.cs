using System.ComponentModel;
using System.Drawing;
using System.Linq;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    public class PatternTests
    {
        // Every pattern is offered by name, its colour is edited under it, it plays on the
        // device, and a colour change restarts it.
        [Fact]
        public void Pattern_ChosenByName_PlaysItsColour_AndRestartsOnAColourChange()
        {
            Env.Reset();
            var prop = TypeDescriptor.GetProperties(NLInit.opt)["DefaultLight"];
            var names = prop.Converter.GetStandardValues().Cast<object>().Select(prop.Converter.ConvertToString).OrderBy(n => n);
            Assert.Equal(new[] { "Alarm", "Ambilight", "Blink", "Candle", "Mood", "None", "Pulse", "Static", "Strobe" }, names);

            prop.SetValue(NLInit.opt, prop.Converter.ConvertFromString("Blink"));
            var color = prop.Converter.GetProperties(NLInit.opt.DefaultLight)["Color"];
            color.SetValue(NLInit.opt.DefaultLight, Color.Blue);
            var device = new RecordingDevice();
            var stop = NLInit.opt.DefaultLight.Start(device);
            Assert.True(device.WaitFor(Color.Blue));
            color.SetValue(NLInit.opt.DefaultLight, Color.Yellow);
            Assert.True(device.WaitFor(Color.Yellow));
            stop();
        }

        // Choosing the pattern in use again keeps its colour; another name gives a new pattern.
        [Fact]
        public void Converter_KeepsThePatternInUse()
        {
            Env.Reset();
            NLInit.opt.DefaultLight = Env.Pattern("Pulse", Color.Red);
            var prop = TypeDescriptor.GetProperties(NLInit.opt)["DefaultLight"];
            var context = new Context { Instance = NLInit.opt, PropertyDescriptor = prop };
            Assert.Same(NLInit.opt.DefaultLight, prop.Converter.ConvertFrom(context, null, "Pulse"));
            Assert.Equal("Strobe", ((LightSequence)prop.Converter.ConvertFrom(context, null, "Strobe")).Name);
        }

        // A pattern whose plug-in is gone reads back as no pattern instead of failing the file.
        [Fact]
        public void Json_UnknownPatternReadsAsNull()
        {
            Env.Reset();
            var opt = Newtonsoft.Json.JsonConvert.DeserializeObject<xmlsettings>(
                @"{ ""options"": { ""DefaultLight"": { ""Name"": ""Gone"" }, ""PauseLight"": { ""Name"": ""Candle"", ""Color"": ""Lime"" } } }").options;
            Assert.Null(opt.DefaultLight);
            Assert.Equal("Candle", opt.PauseLight.Name);
        }

        // The fade rules: black to Lime over 500 ms is ten 50 ms steps that end exactly on Lime;
        // the static pattern shows only its colour.
        [Fact]
        public void Builder_FadeEndsOnTheTargetColour_AndStaticSetsItOnce()
        {
            Env.Reset();
            var device = new RecordingDevice();
            new LightSequences.Builder(1).Off().FadeTo(Color.Lime, new System.TimeSpan(0, 0, 0, 0, 500)).Build().Start(device);
            Assert.True(device.WaitFor(Color.Lime));
            var shown = device.Colors.Where((c, i) => i == 0 || c != device.Colors[i - 1]).ToList();
            Assert.Equal(11, shown.Count);
            Assert.Equal(25, shown[1].G);

            device = new RecordingDevice();
            Env.Pattern("Static", Color.Red).Start(device);
            Assert.True(device.WaitFor(Color.Red));
            System.Threading.Thread.Sleep(300);
            Assert.All(device.Colors, c => Assert.Equal(Color.Red, c));
        }

        class Context : ITypeDescriptorContext
        {
            public object Instance { get; set; }
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public IContainer Container { get { return null; } }
            public object GetService(System.Type serviceType) { return null; }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
        }
    }
}
