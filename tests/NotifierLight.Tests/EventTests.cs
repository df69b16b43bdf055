using System.Drawing;
using NotifierLight;
using Xunit;

namespace NotifierLight.Tests
{
    public class EventTests
    {
        // The light test plays and ends by itself, then the Available light; Do-Not-Disturb
        // plays the Do-Not-Disturb light until it is switched off.
        [Fact]
        public void LightThread_PlaysTheCurrentEventsPattern()
        {
            Env.Reset();
            NLInit.opt.DefaultLight = Env.Pattern("Static", Color.Green);
            NLInit.opt.PauseLight = Env.Pattern("Static", Color.Magenta);
            NLInit.UpdateEventQueue();
            NLInit.SetCurrentEvent(NLInit.Lighttest, true);
            var device = new RecordingDevice();
            var thread = new LightThread(device);
            thread.Start();
            try
            {
                Assert.True(device.WaitFor(Color.Green, 8000));
                Assert.True(device.Saw(Color.Blue) && device.Saw(Color.Red) && device.Saw(Color.Lime) && device.Saw(Color.Yellow));
                NLInit.SetCurrentEvent(NLInit.DoNotDisturb, true);
                Assert.True(device.WaitFor(Color.Magenta));
                NLInit.SetCurrentEvent(NLInit.DoNotDisturb, false);
                Assert.True(device.WaitFor(Color.Green));
            }
            finally { thread.Stop(); }
        }

        // The first key that is on in queue order wins; keys outside the queue never do; with
        // none on, the Available light.
        [Fact]
        public void CurrentEvent_FollowsTheQueueOrder()
        {
            Env.Reset();
            NLInit.opt.EventQueue.AddRange(new[] { "A.1", "B.2" });
            NLInit.UpdateEventQueue();
            Assert.Equal(new[] { "A.1", "B.2", NLInit.DoNotDisturb, NLInit.Lighttest, NLInit.Default }, NLInit.opt.EventQueue);
            NLInit.SetCurrentEvent("C.3", true);
            Assert.Equal(NLInit.Default, NLInit.GetCurrentEvent());
            NLInit.SetCurrentEvent("B.2", true);
            NLInit.SetCurrentEvent(NLInit.DoNotDisturb, true);
            Assert.Equal("B.2", NLInit.GetCurrentEvent());
            NLInit.SetCurrentEvent("A.1", true);
            Assert.Equal("A.1", NLInit.GetCurrentEvent());
            NLInit.SetCurrentEvent("A.1", false);
            NLInit.SetCurrentEvent("B.2", false);
            Assert.Equal(NLInit.DoNotDisturb, NLInit.GetCurrentEvent());
            NLInit.SetCurrentEvent(NLInit.DoNotDisturb, false);
        }
    }
}
