/*
 * Fetches this gateway's machine fingerprint over the channel, shows it with a QR code, and lets
 * the user save it to a file or open the authorization page for it. GetFingerprint_Click fills
 * FingerprintBox, which the save and approve handlers then read; both refuse to act while it is
 * empty. OpenFolder_Click only puts a chosen target path into FilePath, and Save_Click writes to
 * that path after its own overwrite check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// FingerprintCollector.xaml 的交互逻辑
    /// </summary>
    public partial class FingerprintCollector : UserControl
    {
        /// <summary>
        /// Base file name for the exported fingerprint; the extension comes from
        /// SoftAuthorizationHelper.
        /// </summary>
        const string HardInfoFileName = "MachineInfo";

        /// <summary>
        /// Format string whose placeholder receives the fingerprint text, used both for the QR code
        /// and for the page opened in Approve_Click.
        /// </summary>
        const string url = "http://authorize.example:8097/SMDCapp/H5/#/?id={0}";

        IGatewayChannel _channel;

        public FingerprintCollector(IGatewayChannel channel)
        {
            _channel = channel;

            InitializeComponent();
        }



        private void GetFingerprint_Click(object sender, RoutedEventArgs e)
        {
            var methodName = "GetGatewayFingerprintInfo";
            // Calls the remote method with no arguments and 5000 as its last argument; a null
            // response or IsSuccess false is treated as failure.
            var response = _channel.ExecRemoteMethod<InvokeMessage>(methodName, null, null, 5000);
            if (response?.IsSuccess == true)
            {
                FingerprintBox.Text = response.ReturnBody;
                CodeGen tdCode = new CodeGen();
                // Encodes the formatted address, with the fingerprint filled in, as a 100 by 100
                // image.
                var image = tdCode.createQRCode(String.Format(url, FingerprintBox.Text), 100, 100);
                qrcode.Source= image;

               
            }
            else
            {
                // Prefers the response's own error text and falls back to a fixed message when
                // there is no text or no response.
                ScadaWorkbenchManager.ShowMessage(response == null || string.IsNullOrEmpty(response.ErrorMsg)
                    ? "返回的结果为Null或者不成功，无法获取到指纹信息"
                    : response.ErrorMsg);
            }
        }
        
        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var fileName = HardInfoFileName + "." + SoftAuthorizationHelper.HardwareInfoExtension;


            // OverwritePrompt is off because Save_Click asks about overwriting when the file is
            // actually written.
            var saveFileDialog = new SaveFileDialog()
            {
                FileName = fileName,
                OverwritePrompt = false,
                
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                
                FilePath.Text = saveFileDialog.FileName;
            }

        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(FingerprintBox.Text))
            {
                ScadaWorkbenchManager.ShowMessage("未获取机器指纹", "提示");
                return;
            }
            if (string.IsNullOrWhiteSpace(FilePath.Text))
            {
                ScadaWorkbenchManager.ShowMessage("文件路径为空", "提示");
                return;
            }

            var exportDirectory = FilePath.Text;
            // Answering No leaves the existing file untouched and writes nothing.
            if (File.Exists(exportDirectory))
            {
                var result = MessageBox.Show("文件已经存在，是否覆盖", "提示", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Writes the fingerprint exactly as shown in the box; a path that cannot be written
            // is reported with the error's text.
            try
            {
                File.WriteAllText(exportDirectory, FingerprintBox.Text);
                ScadaWorkbenchManager.ShowMessage("保存成功", "提示");
            }
            catch (Exception ex)
            {
                ScadaWorkbenchManager.ShowMessage(ex.Message, "错误");
            }
        }

        private void Approve_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FingerprintBox.Text))
            {
                MessageBox.Show("请先获取指纹");
                return;
            }

            // UseShellExecute lets the operating system open the address in its default handler.
            Process.Start(new ProcessStartInfo(String.Format(url, FingerprintBox.Text)) { UseShellExecute = true });
        }
    }
}
