/*
 * Text box that raises SearchRequested with its current text when Enter is pressed or the text
 * becomes empty, so clearing the box also triggers a search with an empty FilterStr.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// 搜索框：按回车或清空文字时发出SearchRequested，FilterStr为当前文字
    /// </summary>
    public class ExplorerSearchBox : TextBox
    {
        public event EventHandler<SearchBoxEventArgs> SearchRequested;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                RaiseSearchRequested();
                // Marking Enter as handled stops the key from bubbling on to parent handlers.
                e.Handled = true;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrEmpty(Text))
            {
                RaiseSearchRequested();
            }
        }

        private void RaiseSearchRequested()
        {
            SearchRequested?.Invoke(this, new SearchBoxEventArgs { FilterStr = Text });
        }
    }
}
