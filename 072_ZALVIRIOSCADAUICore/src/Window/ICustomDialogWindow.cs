/*
 * Internal abstraction over the Window members a custom dialog uses: show, close, Closed,
 * DialogResult, DataContext and Owner.
 */
namespace ZALVIRIO.SCADA.UICore.Window
{
    using System;
    using System.Windows;

    internal interface ICustomDialogWindow
    {
        event EventHandler Closed;

        bool? DialogResult { get; set; }
        object DataContext { get; set; }
        System.Windows.Window Owner { get; set; }

        void Show();

        void Close();
    }
}
