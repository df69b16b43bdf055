/*
 * Computes one color for the primary screen's working area by copying it into a 24-bit bitmap and
 * averaging a sparse grid of its pixels. Resources are declared before the try so the finally
 * block releases whichever ones were created, and copy failures yield black.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace NotifierLight
{
    class ScreenCapture
    {
        public static Color GetAverageColor()
        {
            Bitmap screenshot = null;
            Graphics graphics = null;
            BitmapData bmd = null;

            try
            {
                try
                {
                    // The bitmap is sized to the working area, which excludes taskbars, and the
                    // 24bpp format fixes the byte layout that the loop below reads.
                    screenshot = new Bitmap(Screen.PrimaryScreen.WorkingArea.Width,
                                            Screen.PrimaryScreen.WorkingArea.Height,
                                            PixelFormat.Format24bppRgb);
                    graphics = Graphics.FromImage(screenshot);
                    graphics.CopyFromScreen(Screen.PrimaryScreen.WorkingArea.X, Screen.PrimaryScreen.WorkingArea.Y, 0, 0, screenshot.Size, CopyPixelOperation.SourceCopy);
                }
                catch (ArgumentException)
                {
                    // Bitmap rejects a zero size with ArgumentException, so sampleCount is never
                    // zero at the divisions.
                    return Color.Black;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The screen cannot be copied while the desktop is locked; black then too.
                    return Color.Black;
                }

                bmd = screenshot.LockBits(new Rectangle(0, 0, screenshot.Width, screenshot.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                int stride = bmd.Stride;
                IntPtr Scan0 = bmd.Scan0;

                Int64[] totals = new Int64[] { 0, 0, 0 };
                Int64 sampleCount = 0;

                int width = screenshot.Width;
                int height = screenshot.Height;
                // Sampling every 8th pixel in both directions turns a 1920x1040 area into 240 by
                // 130 samples, 31200 instead of about two million.
                int step = 8;

                unsafe
                {
                    byte* p = (byte*)(void*)Scan0;

                    for (int y = 0; y < height; y += step)
                    {
                        for (int x = 0; x < width; x += step)
                        {
                            // Rows are stepped by stride, not width*3, since rows may be padded at
                            // their end.
                            int index = checked(y * stride + x * 3);  // 3 for RGB24, 
                            // The bytes run blue, green, red, so totals[0] collects blue and
                            // totals[2] red.
                            for (int color = 0; color < 3; color++)
                            {
                                totals[color] += p[index];
                                index++;
                            }
                            sampleCount++;
                        }
                    }

                    // No byte exceeds 255, so neither can the average, and the checked cast never
                    // throws.
                    byte avgR = checked((byte)(totals[2] / sampleCount));
                    byte avgG = checked((byte)(totals[1] / sampleCount));
                    byte avgB = checked((byte)(totals[0] / sampleCount));

                    return Color.FromArgb(avgR, avgG, avgB);
                }
            }
            finally
            {
                // Also when the copy fails or the sequence's thread is aborted. Unlocking must
                // happen before Dispose, since the bitmap cannot be released while its bits are
                // locked.
                if (bmd != null) screenshot.UnlockBits(bmd);
                if (screenshot != null) screenshot.Dispose();
                if (graphics != null) graphics.Dispose();
            }
        }
    }
}
