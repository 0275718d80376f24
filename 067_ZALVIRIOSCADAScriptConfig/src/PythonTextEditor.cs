using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Microsoft.Scripting.Hosting;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.ScriptConfig
{
    public delegate void DescriptionUpdateDelegate(string description);

    /// <summary>
    /// 编辑器的自动完成:按光标所在行向 CompletionProvider 取候选项,显示在补全窗口中
    /// </summary>
    internal class PythonTextEditor
    {
        internal TextArea textArea;
        private readonly PythonEditControl _editor;
        private CompletionWindow _completionWindow;

        public PythonTextEditor(PythonEditControl editor)
        {
            _editor = editor;
            textArea = editor.TextArea;
            CompletionProvider = new PythonConsoleCompletionDataProvider();
        }

        public PythonConsoleCompletionDataProvider CompletionProvider { get; private set; }

        public bool WriteInProgress { get; private set; }

        public int TotalLines
        {
            get { return textArea.Document.Text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None).Length; }
        }

        /// <summary>
        /// 光标所在行从行首到光标的文本
        /// </summary>
        private string GetLineToCaret()
        {
            string text = textArea.Document.Text;
            int caret = Math.Min(textArea.Caret.Offset, text.Length);
            int start = text.LastIndexOfAny(new[] { '\n', '\r' }, Math.Max(caret - 1, 0)) + 1;
            if (caret == 0) start = 0;
            return text.Substring(start, caret - start);
        }

        /// <summary>
        /// 在输入的字符写入文档之后取候选项并打开补全窗口
        /// </summary>
        public void ShowCompletionWindow()
        {
            _editor.Dispatcher.BeginInvoke(new Action(() =>
            {
                string line = GetLineToCaret();
                if (string.IsNullOrEmpty(line) || CompletionProvider.AutocompletionInProgress)
                    return;
                ICompletionData[] items;
                try
                {
                    items = CompletionProvider.GenerateCompletionData(line);
                }
                catch
                {
                    return;
                }
                if (items == null || items.Length == 0)
                    return;
                StopCompletion();
                _completionWindow = new CompletionWindow(textArea);
                foreach (var item in items)
                    _completionWindow.CompletionList.CompletionData.Add(item);
                _completionWindow.Closed += (s, e) => _completionWindow = null;
                _completionWindow.Show();
            }), DispatcherPriority.Input);
        }

        public void RequestCompletioninsertion(TextCompositionEventArgs e)
        {
            if (_completionWindow == null)
                return;
            WriteInProgress = true;
            _completionWindow.CompletionList.RequestInsertion(e);
            WriteInProgress = false;
        }

        public void StopCompletion()
        {
            _completionWindow?.Close();
        }

        /// <summary>
        /// 光标下单词(含点号路径)的说明
        /// </summary>
        public string GetCurrentObjDescription()
        {
            string text = textArea.Document.Text;
            int caret = Math.Min(textArea.Caret.Offset, text.Length);
            Func<char, bool> isWordChar = c => char.IsLetterOrDigit(c) || c == '_' || c == '.';
            int start = caret;
            while (start > 0 && isWordChar(text[start - 1])) start--;
            int end = caret;
            while (end < text.Length && isWordChar(text[end])) end++;
            string word = text.Substring(start, end - start).Trim('.');
            if (word.Length == 0)
                return string.Empty;
            int lineStart = start == 0 ? 0 : text.LastIndexOfAny(new[] { '\n', '\r' }, start - 1) + 1;
            int lineEnd = text.IndexOfAny(new[] { '\n', '\r' }, end);
            string line = text.Substring(lineStart, (lineEnd < 0 ? text.Length : lineEnd) - lineStart);
            return CompletionProvider.GetCurrentObjDescription(line, word);
        }

        public void Close()
        {
            StopCompletion();
            CompletionProvider.Close();
        }
    }

    /// <summary>
    /// 补全候选项:名称、所属对象(stub)及图标;选中后替换已输入的部分
    /// </summary>
    public class PythonCompletionData : ICompletionData
    {
        private readonly string _stub;
        private readonly ScriptEngine _engine;
        private readonly bool _isInstance;

        public PythonCompletionData(string text, string stub, ScriptEngine engine, bool isInstance, ImageSource image)
        {
            Text = text;
            _stub = stub;
            _engine = engine;
            _isInstance = isInstance;
            Image = image;
        }

        public ImageSource Image { get; private set; }

        public string Text { get; private set; }

        public object Content
        {
            get { return Text; }
        }

        public object Description
        {
            get { return string.IsNullOrEmpty(_stub) ? Text : _stub + "." + Text; }
        }

        public double Priority
        {
            get { return 0; }
        }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment.Offset, completionSegment.Length, Text);
            textArea.Caret.Offset = completionSegment.Offset + Text.Length;
        }
    }
}
