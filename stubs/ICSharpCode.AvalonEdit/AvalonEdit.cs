// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): a text editor control that keeps its text in a
// TextDocument, with selection, caret line, file load/save, foldings and registered highlighting
// definitions held as data. It draws no text area of its own.
// Its completion window keeps its entries as data and shows no popup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public TextEditor()
        {
            TextArea = new TextArea();
        }

        public TextArea TextArea { get; }

        public TextDocument Document
        {
            get { return TextArea.Document; }
        }

        public string Text
        {
            get { return Document.Text; }
            set
            {
                // As in AvalonEdit: new text clears the selection and puts the caret at the start.
                Document.Text = value ?? string.Empty;
                Select(0, 0);
            }
        }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        /// <summary>
        /// Selects the given range and puts the caret at its end.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
            TextArea.Caret.Offset = start + length;
        }

        public void Load(string fileName)
        {
            Text = File.ReadAllText(fileName);
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, Text);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control
    {
        public TextArea()
        {
            Document = new TextDocument();
            Caret = new Caret(this);
        }

        public TextDocument Document { get; }

        public Caret Caret { get; }

        // Raised by typed input, which the stand-in does not take.
#pragma warning disable CS0067
        public event TextCompositionEventHandler TextEntering;

        public event TextCompositionEventHandler TextEntered;
#pragma warning restore CS0067
    }

    public class Caret
    {
        private readonly TextArea _textArea;
        private int _offset;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return _offset; }
            set
            {
                int offset = Math.Max(0, Math.Min(value, _textArea.Document.TextLength));
                if (offset == _offset)
                    return;
                _offset = offset;
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 1-based line of the caret; "\r\n", "\n" and "\r" each end a line.
        /// </summary>
        public int Line
        {
            get
            {
                string text = _textArea.Document.Text;
                int line = 1;
                for (int i = 0; i < _offset && i < text.Length; i++)
                {
                    if (text[i] == '\n' || (text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n')))
                        line++;
                }
                return line;
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }

        int EndOffset { get; }
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int Offset { get { return StartOffset; } }

        public int EndOffset { get { return StartOffset + Length; } }
    }

    public interface ITextSource
    {
        string Text { get; }

        int TextLength { get; }

        char GetCharAt(int offset);
    }

    public class TextDocument : ITextSource
    {
        private readonly StringBuilder _text = new StringBuilder();

        public string Text
        {
            get { return _text.ToString(); }
            set
            {
                _text.Clear();
                _text.Append(value);
            }
        }

        public int TextLength
        {
            get { return _text.Length; }
        }

        public char GetCharAt(int offset)
        {
            return _text[offset];
        }

        public void Insert(int offset, string text)
        {
            _text.Insert(offset, text);
        }

        public void Replace(int offset, int length, string text)
        {
            _text.Remove(offset, length);
            _text.Insert(offset, text);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }
    }

    public class FoldingManager
    {
        private List<NewFolding> _foldings = new List<NewFolding>();

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }

        /// <summary>
        /// Replaces the foldings; the stand-in keeps them and draws no folding margin.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            _foldings = newFoldings.OrderBy(f => f.StartOffset).ToList();
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private readonly Dictionary<string, IHighlightingDefinition> _byName = new Dictionary<string, IHighlightingDefinition>();
        private readonly Dictionary<string, IHighlightingDefinition> _byExtension = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            _byName[name] = highlighting;
            foreach (string extension in extensions)
                _byExtension[extension] = highlighting;
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>
        /// Reads an .xshd document through; the stand-in colours nothing, so it keeps no rules.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            reader.MoveToContent();
            reader.Skip();
            return new XshdDefinition();
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        System.Windows.Media.ImageSource Image { get; }

        string Text { get; }

        object Content { get; }

        object Description { get; }

        double Priority { get; }

        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>
    /// The completion list of a CompletionWindow: its entries and the selected one (no list drawn).
    /// </summary>
    public class CompletionList
    {
        internal CompletionWindow Window;

        public IList<ICompletionData> CompletionData { get; } = new List<ICompletionData>();

        public ICompletionData SelectedItem { get; set; }

        /// <summary>
        /// Closes the window and completes the selected entry, if any, over the text typed since the window opened.
        /// </summary>
        public void RequestInsertion(EventArgs e)
        {
            var item = SelectedItem;
            if (item != null)
            {
                int end = Math.Max(Window.StartOffset, Window.TextArea.Caret.Offset);
                item.Complete(Window.TextArea, new TextSegment { StartOffset = Window.StartOffset, Length = end - Window.StartOffset }, e);
            }
            Window.Close();
        }
    }

    /// <summary>
    /// Completion window over a text area, starting at the caret; kept as data, no popup is shown.
    /// </summary>
    public class CompletionWindow
    {
        public CompletionWindow(TextArea textArea)
        {
            TextArea = textArea;
            StartOffset = textArea.Caret.Offset;
            CompletionList = new CompletionList { Window = this };
        }

        public TextArea TextArea { get; }

        public CompletionList CompletionList { get; }

        public int StartOffset { get; set; }

        public bool IsOpen { get; private set; }

        public event EventHandler Closed;

        public void Show()
        {
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
