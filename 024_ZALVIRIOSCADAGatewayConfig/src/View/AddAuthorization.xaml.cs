/*
 * Lets the user pick a fingerprint certificate file and send its contents to the remote side.
 * FileSelector_Click fills the path box from a file dialog filtered by the certificate extension.
 * Install_Click reads that file and calls the remote AddAuthorization method over the channel
 * given to the constructor. It reports success, the returned error text, or any exception in a
 * message box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using ZALVIRIO.SCADA.Common;
using Application = System.Windows.Application;
using System.IO;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using System.Linq;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// AddAuthorization.xaml 的交互逻辑
    /// </summary>
    public partial class AddAuthorization : System.Windows.Controls.UserControl
    {
        private IGatewayChannel _channel;
        public AddAuthorization(IGatewayChannel gatewayServiceApi)
        {
            _channel = gatewayServiceApi;
            InitializeComponent();
        }

        private void FileSelector_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Filter = $"授权文件(*.{SoftAuthorizationHelper.FingerprintCertificateExtension})|*.{SoftAuthorizationHelper.FingerprintCertificateExtension}",
            };
            // Cancelling the dialog leaves the current path text as it was.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                FilePathBox.Text = fileDialog.FileName;
            }
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank paths and files that do not exist stop here, before any bytes are read or
                // sent.
                if (string.IsNullOrWhiteSpace(FilePathBox.Text) || !File.Exists(FilePathBox.Text))
                {
                    ScadaWorkbenchManager.ShowMessage("指纹文件不存在或未选择", "提示");
                    return;
                }
                var bytes = StreamCompress.FileToBytes(FilePathBox.Text);
                // The file's bytes are the only argument of the remote call, and the reply is read
                // as an InvokeMessage whose IsSuccess picks the message shown.
                InvokeMessage invokeMessage = _channel.ExecRemoteMethod<InvokeMessage>("AddAuthorization", new object[] { bytes.ToArray() }, null, 5000);
                if (!invokeMessage.IsSuccess)
                {
                    ScadaWorkbenchManager.ShowMessage(invokeMessage.ErrorMsg, null);
                    return;
                }
                else
                {
                    ScadaWorkbenchManager.ShowMessage("授权发送成功", null);
                }
            }
            catch (System.Exception ex)
            {
                // Read and remote-call failures reach the user only as the exception message.
                ScadaWorkbenchManager.ShowMessage(ex.Message, "错误");
            }
        }
    }
}
