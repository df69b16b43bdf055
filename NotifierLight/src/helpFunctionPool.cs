/*
 * Scales an image to an exact width and height with high-quality bicubic drawing, stretching it if
 * the aspect ratio differs.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Newtonsoft.Json;
using Ionic.Zip;
using HidSharp;

namespace NotifierLight
{
    public static class HelpFunctionPool
    {
        public static Image ResizeImage(Image image, int newWidth, int newHeight)
        {
            Image newImage = new Bitmap(newWidth, newHeight);
            using (Graphics graphicsHandle = Graphics.FromImage(newImage))
            {
                graphicsHandle.CompositingQuality = CompositingQuality.HighQuality;
                graphicsHandle.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphicsHandle.SmoothingMode = SmoothingMode.HighQuality;
                graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            // The drawn image is copied into a new Bitmap and the drawing surface is disposed. The
            // caller owns the returned image, and the source image is not disposed.
            Bitmap img = new Bitmap(newImage);
            newImage.Dispose();
            return img;
        }
    }
}
