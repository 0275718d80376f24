/*
 * Renders a string as a QR code image for WPF: ZXing encodes the content as UTF-8 at the requested
 * pixel size with no margin into a GDI bitmap, which is then turned into a BitmapSource.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using System.Runtime.InteropServices;
using ZXing.QrCode;

namespace ZALVIRIO.SCADA.UICommon.Helper
{
    public class CodeGen
    {
        /// <summary>
        /// Frees the GDI handle made by GetHbitmap; the garbage collector does not release such
        /// handles.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
        /// <summary>
        /// 将内容生成指定大小的二维码
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public System.Windows.Media.ImageSource createQRCode(string content, int width, int height)
        {

            //***************参数设置***************
            var options = new QrCodeEncodingOptions
            {
                DisableECI = true,
                CharacterSet = "UTF-8", //设置内容的编码
                Width = width, //设置宽度
                Height = height,  //设置高度
                Margin = 0//设置周围空白边距
            };
            var writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = options;

            //***************字符串生成二维码***************
            var bitmap = writer.Write(content);//要生成二维码的文字内容
            // The HBITMAP is needed only as the source for the WPF bitmap, so it is deleted right
            // after the conversion and only the BitmapSource is returned.
            var hBitmap = bitmap.GetHbitmap();
            var result = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);

            return result;


        }



    }
}
