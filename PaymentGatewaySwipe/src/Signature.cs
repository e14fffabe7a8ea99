using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Turns a pad's signature into the base64 PNG the gateway takes as signature_image.
    /// </summary>
    internal static class Signature
    {
        /// <summary>
        /// The pad sends the pen path as little-endian pairs of 16-bit x and y; a pair of 0xFFFF
        /// lifts the pen. The path is drawn in black on white.
        /// </summary>
        public static string ConvertImageToBase64(byte[] signature)
        {
            int width = 1, height = 1;
            for (int i = 0; i + 3 < signature.Length; i += 4)
            {
                int x = BitConverter.ToUInt16(signature, i), y = BitConverter.ToUInt16(signature, i + 2);
                if (x != 0xFFFF)
                {
                    width = Math.Max(width, x + 1);
                    height = Math.Max(height, y + 1);
                }
            }

            using (Bitmap image = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(image))
            using (MemoryStream png = new MemoryStream())
            {
                graphics.Clear(Color.White);
                Point? last = null;
                for (int i = 0; i + 3 < signature.Length; i += 4)
                {
                    int x = BitConverter.ToUInt16(signature, i), y = BitConverter.ToUInt16(signature, i + 2);
                    Point? point = x == 0xFFFF ? (Point?)null : new Point(x, y);
                    if (last.HasValue && point.HasValue)
                    {
                        graphics.DrawLine(Pens.Black, last.Value, point.Value);
                    }
                    last = point;
                }

                image.Save(png, ImageFormat.Png);
                return Convert.ToBase64String(png.ToArray());
            }
        }
    }
}
