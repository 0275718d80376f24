/*
 * Modal window that lists every object of the current project as its key and runtime type name,
 * sorted by key. With no project open, the list is empty.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common;

namespace RalmeBex.View
{
    /// <summary>
    /// 对象全路径表：当前工程的每个对象的全路径及其类型
    /// </summary>
    public class FullPathObjectMapWindow : Window
    {
        public FullPathObjectMapWindow()
        {
            Title = "对象全路径";
            Width = 600;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var objects = ServerHostManager.GetServerHost().Project?.Objects;
            // Each entry is the key, four spaces and the full type name; a null value leaves only
            // the key and the spaces.
            Content = new ListBox
            {
                ItemsSource = objects?.OrderBy(o => o.Key).Select(o => o.Key + "    " + o.Value?.GetType().FullName).ToList()
            };
        }

        public static void ShowDialogWindow()
        {
            new FullPathObjectMapWindow().ShowDialog();
        }
    }
}
