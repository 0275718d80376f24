/*
 * Shows error, information and yes/no dialogs built on ScadaDialogContent; it is the
 * IMessageDisplay that ScadaWindowManager creates when none is registered. Each method moves its
 * work onto the application's UI thread with a synchronous Dispatcher.Invoke and shows the dialog
 * modally. A caller on any thread therefore blocks until the user closes the dialog.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.Common;

namespace ZALVIRIO.SCADA.UICommon.WindowManage
{
    public class MessageDisplay : IMessageDisplay
    {
        #region IMessageDisplay Members

        public void ShowException(Exception ex, string message = null)
        {
            // Application.Current must exist, or this throws before any dialog is built.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    ScadaDialogContent dialogContent = new ScadaDialogContent();
                    dialogContent.InitBodyWithException("异常提示", message, ex);
                    dialogContent.InitOK();
                    dialogContent.ResizeMode = ResizeMode.CanResize;
                    dialogContent.ShowDialog();
                }));
        }

        public void ShowMessage(string message, string caption = null)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    ScadaDialogContent dialogContent = new ScadaDialogContent();
                    dialogContent.InitOK();
                    dialogContent.InitBody(caption ?? "提示", message, null);
                    dialogContent.ShowDialog();
                }));
        }

        public bool AskQuestion(string question, string caption = null)
        {
            // This is written inside the delegate, and reading it afterward works only because
            // Invoke waits for the delegate to finish.
            bool ret = false;
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    ScadaDialogContent dialogContent = new ScadaDialogContent();
                    dialogContent.InitBody(caption ?? "提示", question, null);
                    dialogContent.InitYesNo();
                    dialogContent.ShowDialog();
                    // Only a Result of "OK" or "Yes" counts as agreement; any other value, for
                    // example "No", yields false.
                    ret = dialogContent.Result == "OK" || dialogContent.Result == "Yes";
                }));
            return ret;
        }
        #endregion

        /// <summary>
        /// Shows the same dialog as the Exception overload, for callers that hold only the
        /// exception's text.
        /// </summary>
        public void ShowException(string exceptionMessage, string message)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    ScadaDialogContent dialogContent = new ScadaDialogContent();
                    dialogContent.InitBodyWithException("异常提示", message, exceptionMessage);
                    dialogContent.InitOK();
                    dialogContent.ResizeMode = ResizeMode.CanResize;
                    dialogContent.ShowDialog();
                }));
        }
    }
}
