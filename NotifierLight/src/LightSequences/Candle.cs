/*
 * Plays a candle flicker as a plugin. The factory hands out a sequence with one Color setting,
 * which defaults to yellow, and each build starts a CandleSequence. Its thread loops forever,
 * fading between the base colour and random dim versions of it over random short times. The stop
 * delegate aborts that thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Threading;

namespace NotifierLight.LightSequences
{
    class Candle : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new CandleParams();
        }

        class CandleParams : BaseSequence
        {
            [Editor(typeof(ColorEditorEx), typeof(UITypeEditor))]
            [Browsable(true)]
            [TypeConverter(typeof(ColorConvert))]
            public Color Color
            {
                get { return Get("Color", Color.Yellow); }
                set { Set("Color", value); }
            }

            public override string Name
            {
                get { return "Candle"; }
            }

            protected override ILightSequence BuildSequence()
            {
                return new CandleSequence(Color);
            }
        }

        class CandleSequence : ILightSequence
        {
            private const int minSleepMS = 20;
            private const int MaxFadeTimeMS = 400;
            private const int MaxSleepAfterFadeTimeMS = 200;


            private Color fColor;
            public CandleSequence(Color aColor)
            {
                fColor = aColor;
            }


            public StopSequenceDelegate Start(IDevice targetDevice)
            {
                System.Random rnd = new Random();

                // Scales every channel of the base colour by one random factor from 0 up to 0.4,
                // which dims the colour and keeps its proportions.
                Func<Color> randomCol = () =>
                {
                    var br = rnd.NextDouble() / 2.5;

                    return Color.FromArgb((int)(fColor.R * br), (int)(fColor.G * br), (int)(fColor.B * br));
                };

                Thread th = new Thread(delegate ()
                {
                    Color fromColor = fColor;
                    Color toColor = randomCol();
                    bool toggle = false;

                    while (true)
                    {
                        int steps = 0;
                        int cuttedtime = 0;
                        // Picks a random fade under 400 ms in whole 20 ms slots. It steps once per
                        // level of the largest channel difference (once where the colours are
                        // equal, as with black), but at most once per slot, and retries while that
                        // gives zero.
                        while (steps == 0)
                        {
                            int ft = rnd.Next(MaxFadeTimeMS);
                            int ct = ft / minSleepMS;
                            cuttedtime = ct * minSleepMS;
                            steps = Math.Max(1, Math.Max(Math.Max(Math.Abs(fromColor.R - toColor.R), Math.Abs(fromColor.G - toColor.G)), Math.Abs(fromColor.B - toColor.B)));
                            steps = Math.Min(ct, steps);
                        }

                        // Example: ft 137 gives ct 6 and cuttedtime 120 ms, and a largest
                        // difference of 200 gives steps min(6, 200) = 6, so each step sleeps 20
                        // ms.
                        var itemTime = new TimeSpan(cuttedtime * TimeSpan.TicksPerMillisecond / steps);
                        Single stepr = (Single)(toColor.R - fromColor.R) / steps;
                        Single stepg = (Single)(toColor.G - fromColor.G) / steps;
                        Single stepb = (Single)(toColor.B - fromColor.B) / steps;

                        for (int i = 1; i <= steps; i++)
                        {
                            Thread.Sleep(itemTime);
                            int r = fromColor.R + (int)(i * stepr);
                            int g = fromColor.G + (int)(i * stepg);
                            int b = fromColor.B + (int)(i * stepb);

                            targetDevice.SetColor(Color.FromArgb(r, g, b));
                        }

                        // The fades alternate. The first goes from the base colour down to a
                        // random dim one. Then a new dim colour is drawn and faded up to the base
                        // colour. After a random pause under 200 ms, the colour fades back down to
                        // the dim colour that the up-fade started from.
                        if (toggle)
                        {
                            toColor = fromColor;
                            fromColor = fColor;
                            toggle = false;

                            Thread.Sleep((int)(MaxSleepAfterFadeTimeMS * rnd.NextDouble()));
                        }
                        else
                        {
                            toColor = fColor;
                            fromColor = randomCol();
                            toggle = true;
                        }
                    }

                });

                th.Start();

                return th.Abort;
            }
        }
    }
}
