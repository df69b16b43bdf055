/*
 * Builds light effects as a timeline of colour frames, each stamped with the offset at which it
 * takes over, and plays that timeline on a device. SetColor adds a frame at the running total
 * time, and Wait only moves that total forward. The effect methods chain these calls, so a later
 * effect starts where the earlier one ends. Build passes the frame list to a BuilderSequence,
 * whose background thread steps through it by stopwatch and repeats it Count times or forever.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Diagnostics;

namespace NotifierLight.LightSequences
{
    public class Builder
    {
        /// <summary>
        /// Helper to build a light sequence.
        /// 
        /// It uses different logic: instead of set of commands it builds a table of colors linked to timings. 
        /// To combine multiple effects it needs only to combine their tables.
        /// </summary>

        private List<Frame> Frames = new List<Frame>();

        /// <summary>
        /// Shortest time between fade steps, which FadeTo uses to cap a fade's step count.
        /// </summary>
        public static readonly TimeSpan MinimumFrameTime = new TimeSpan(0, 0, 0, 0, 50);

        private static readonly TimeSpan AnimationTimeFast = new TimeSpan(0, 0, 0, 0, 100);
        private static readonly TimeSpan AnimationTimeNormal = new TimeSpan(0, 0, 0, 0, 500);
        private static readonly TimeSpan AnimationTimeSlow = new TimeSpan(0, 0, 0, 0, 3000);

        private TimeSpan totaltime = new TimeSpan();

        /// <summary>
        /// Colour of the latest frame, and the colour FadeTo fades from.
        /// </summary>
        private Color fLastColor = Color.Black;

        private static readonly Random random = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Repeats of full light sequence.
        /// </summary>
        int Count;

        private Action Finished;

        class Frame
        {
            public TimeSpan Time;
            public Color Color;
        }

        /// <summary>
        /// A builder for sequences
        /// </summary>
        /// <param name="repeat">Repeat count. -1 for infinite.</param>
        public Builder(int repeat = -1, Action whenFinished = null)
        {
            Count = repeat;
            Finished = whenFinished;
        }

        public Builder SetColor(Color color)
        {
            Frames.Add(new Frame() { Color = color, Time = totaltime });
            fLastColor = color;
            return this;
        }

        /// <summary>
        /// With a blink count of 2 the frames are black at 0, colour at 500 ms, black at 1000 ms,
        /// colour at 1500 ms and black at 2000 ms.
        /// </summary>
        public Builder Blink(Color color)
        {
            Off();

            for (int i = 0; i < NLInit.opt.BlinkCount; i++)
            {
                Wait(AnimationTimeNormal);
                SetColor(color);
                Wait(AnimationTimeNormal);
                Off();
            }
            return this;
        }
        public Builder Pulse(Color color)
        {
            Off();
            for (int i = 0; i < NLInit.opt.PulseCount; i++)
            {
                FadeTo(color, AnimationTimeNormal);
                FadeOff(AnimationTimeNormal);
            }
            return this;
        }

        public Builder Strobe(Color color)
        {
            Off();
            // Strobe uses the pulse count, with 100 ms waits in place of 500 ms.
            for (int i = 0; i < NLInit.opt.PulseCount; i++)
            {
                Wait(AnimationTimeFast);
                SetColor(color);
                Wait(AnimationTimeFast);
                Off();
            }
            return this;
        }

        /// <summary>
        /// Starts on red and fades through blue, green and yellow back to red, 3 s per fade, so a
        /// repeat begins on the colour the last pass ended on.
        /// </summary>
        public Builder Mood()
        {
            SetColor(Color.Red);
            FadeTo(Color.Blue, AnimationTimeSlow)
                .FadeTo(Color.Green, AnimationTimeSlow)
                .FadeTo(Color.Yellow, AnimationTimeSlow)
                .FadeTo(Color.Red, AnimationTimeSlow);
            return this;
        }

        public Builder Alarm(Color color)
        {
            SetColor(color);
            // FadeTo here starts from the given colour, because SetColor has just recorded it as
            // the last colour.
            FadeTo(Color.Black, new TimeSpan(0, 0, 0, 0, 1000));
            SetColor(Color.Black);
            return this;
        }

        public Builder FadeOff(TimeSpan time)
        {
            FadeTo(Color.Black, time);
            return this;
        }

        public Builder Off()
        {
            SetColor(Color.Black);
            return this;
        }

        public Builder Wait(TimeSpan time)
        {
            totaltime = totaltime.Add(time);
            return this;
        }

        public Builder FadeTo(Color color, TimeSpan time)
        {
            // When the target equals the current colour, only time passes and no frames are added.
            if (color == fLastColor)
            {
                return this.Wait(time);
            }

            // The step count is the largest channel change, capped so that no step is shorter than
            // MinimumFrameTime. Example: black to lime over 500 ms gives frames 10, steps min(10,
            // 255) = 10, itemtime 50 ms and stepg 25.5, so green goes 25, 51 and onward toward 255
            // at 50 ms intervals.
            int frames = (int)(time.Ticks / MinimumFrameTime.Ticks);
            int steps = Math.Max(Math.Max(Math.Abs(color.R - fLastColor.R), Math.Abs(color.G - fLastColor.G)), Math.Abs(color.B - fLastColor.B));
            steps = Math.Min(frames, steps);
            var itemtime = new TimeSpan(time.Ticks / steps);

            var current = fLastColor;
            float stepr = (float)(checked(color.R - current.R)) / steps;
            float stepg = (float)(checked(color.G - current.G)) / steps;
            float stepb = (float)(checked(color.B - current.B)) / steps;
            // Each channel is offset from the start colour by i steps, and the fractional part is
            // dropped.
            for (int i = 1; i <= steps; i++)
            {
                Wait(itemtime);

                int r = checked(current.R + (int)(i * stepr));
                int g = checked(current.G + (int)(i * stepg));
                int b = checked(current.B + (int)(i * stepb));

                SetColor(Color.FromArgb(r, g, b));
            }

            return this;
        }

        /// <summary>
        /// Build a light sequence.
        /// 
        /// Please check and assert that count of items is greater than 0, since Builder class does not assert that.
        /// 
        /// </summary>
        public ILightSequence Build()
        {
            // The sequence holds this builder's frame list itself rather than a copy.
            return new BuilderSequence()
            {
                Count = Count,
                Finished = Finished,
                Frames = this.Frames,
            };
        }

        private class BuilderSequence : ILightSequence
        {
            /// <summary>
            /// The lock is static, so every builder sequence in the process takes the same lock
            /// when writing to a device.
            /// </summary>
            private static object fLock = new object();

            private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Builder));

            public ManualResetEventSlim ExitEvent = new ManualResetEventSlim(false);

            public int Count;
            public Action Finished;
            public List<Frame> Frames;

            /// <summary>
            /// A Count above 0 limits the number of passes, while -1 or 0 loops until ExitEvent is
            /// set.
            /// </summary>
            private void ThreadLoop(Object state)
            {
                try
                {
                    uint iter = 0;
                    while (!ExitEvent.IsSet)
                    {
                        if (Count > 0)
                        {
                            iter++;
                            if (iter > Count)
                                break;
                        }

                        Stopwatch sw = Stopwatch.StartNew();
                        while (!ExitEvent.IsSet)
                        {
                            int i;
                            int next;
                            TimeSpan ts;

                            lock (fLock)
                            {
                                ts = sw.Elapsed;
                                // The frame in force is the last one stamped before the elapsed
                                // time. If there is none yet, this pass ends.
                                i = Frames.FindLastIndex(f => f.Time < ts);
                                if (i < 0)
                                    break;
                                if (!ExitEvent.IsSet)
                                    (state as IDevice).SetColor(Frames[i].Color);
                            }

                            next = i + 1;
                            // Sleeps until the next frame is due and wakes early if stopped. After
                            // the last frame the pass ends, and the next pass restarts the
                            // stopwatch at once.
                            if (next < Frames.Count)
                                ExitEvent.Wait(Frames[next].Time - ts);
                            else
                                break;
                        }
                        sw.Stop();
                    }
                }
                catch (Exception exc)
                {
                    // An error, e.g. from a device that was unplugged, ends the sequence; the log says why.
                    log.Error("Light sequence ended by an error", exc);
                }
                finally
                {
                    // The event is set here so that a sequence which ended by itself or by an
                    // error also reads as stopped. Finished runs on this thread.
                    ExitEvent.Set();
                    if (Finished != null) Finished();
                }
            }

            public StopSequenceDelegate Start(IDevice targetDevice)
            {
                // The reset lets a sequence be started again. The returned delegate only signals
                // the thread, which exits at its next check or wait.
                ExitEvent.Reset();
                var th = new Thread(ThreadLoop);
                th.Name = "SequenceThread" + th.ManagedThreadId;
                th.IsBackground = true;
                th.Start(targetDevice);
                return new StopSequenceDelegate(ExitEvent.Set);
            }
        }
    }
}
