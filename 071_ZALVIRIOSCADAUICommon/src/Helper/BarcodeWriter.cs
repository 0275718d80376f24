/*
 * ZXing barcode writer whose renderer turns the encoded BitMatrix into a 32-bit ARGB Bitmap of
 * exactly the matrix's width and height. Each set module becomes a black pixel and each clear one
 * a white pixel. The renderer never reads the options it is given.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ZXing.Common;
using ZXing.Rendering;

namespace ZALVIRIO.SCADA.UICommon.Helper
{
    /// <summary>
    /// ZXing writer that renders the code to a System.Drawing.Bitmap (one black or white pixel per module cell).
    /// </summary>
    public class BarcodeWriter : ZXing.BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }

        private class BitmapRenderer : IBarcodeRenderer<Bitmap>
        {
            public Bitmap Render(BitMatrix matrix, ZXing.BarcodeFormat format, string content)
            {
                // Delegates to the four-argument overload with null options, which that overload
                // does not use.
                return Render(matrix, format, content, null);
            }

            public Bitmap Render(BitMatrix matrix, ZXing.BarcodeFormat format, string content, EncodingOptions options)
            {
                var bitmap = new Bitmap(matrix.Width, matrix.Height, PixelFormat.Format32bppArgb);
                for (int y = 0; y < matrix.Height; y++)
                {
                    for (int x = 0; x < matrix.Width; x++)
                    {
                        // One SetPixel call per module. For example, a 25 by 25 matrix gives a 25
                        // by 25 bitmap and 625 calls.
                        bitmap.SetPixel(x, y, matrix[x, y] ? Color.Black : Color.White);
                    }
                }
                return bitmap;
            }
        }
    }
}
