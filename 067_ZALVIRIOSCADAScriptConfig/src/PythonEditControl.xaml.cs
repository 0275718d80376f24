/*
 * Hosts an AvalonEdit text editor for Python scripts in the SCADA script configuration, and routes
 * keystrokes and caret moves to a PythonTextEditor helper that owns completion and the scripting
 * engine. The static constructor runs once per process. It loads three completion icons and
 * registers the "Python" and "Json" highlighting definitions, adding command names from the server
 * host's project to the Python one. Each instance raises PythonScriptHelper.IsScriptEditMode when
 * constructed, and Close lowers it. Complier runs the editor text in the completion provider's
 * scope, while SyntaxCheck only compiles it. Both return an empty string on success and formatted
 * error text otherwise.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using ZALVIRIO.SCADA.Common.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;

namespace ZALVIRIO.SCADA.ScriptConfig
{
    /// <summary>
    /// PythonEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class PythonEditControl : TextEditor
    {
        /// <summary>
        /// Shared completion icons, assigned once in the static constructor from pack URIs into the
        /// UICommon assembly's resources.
        /// </summary>
        public static ImageSource ObjectImage;
        public static ImageSource MethodImage;
        public static ImageSource PropertyImage;

        /// <summary>
        /// Created lazily by UpdataFolding together with _foldingManager; both stay null until the
        /// first fold update made while CanFold is true.
        /// </summary>
        private TabFoldingStrategy _foldingStrategy;
        private FoldingManager _foldingManager;
        /// <summary>
        /// Zero-based index of the caret line last seen by CaretPositionChanged;
        /// _currentLineContent holds that line's text from the same moment, so a later caret move
        /// can tell whether the line was edited.
        /// </summary>
        private int _currentLine;
        private string _currentLineContent;
        /// <summary>
        /// Defaults to false, so Ctrl+Space only swallows the space until a caller enables this.
        /// </summary>
        private bool allowCtrlSpaceAutocompletion;

        /// <summary>
        /// When false, UpdataFolding returns at once and no folding manager is ever installed.
        /// </summary>
        public bool CanFold
        {
            get { return _canFold; }
            set { _canFold = value; }
        }

        /// <summary>
        /// Controls whether typing a dot or a quote opens the completion window; true by default
        /// through its field initializer.
        /// </summary>
        public bool AllowFullAutocompletion
        {
            get { return allowFullAutocompletion; }
            set { allowFullAutocompletion = value; }
        }

        public bool AllowCtrlSpaceAutocompletion
        {
            get
            {
                return allowCtrlSpaceAutocompletion;
            }

            set
            {
                allowCtrlSpaceAutocompletion = value;
            }
        }

        /// <summary>
        /// Created in the constructor with this control passed in; the handlers and the compile
        /// methods reach completion, the engine and the scope through it.
        /// </summary>
        internal PythonTextEditor PythonTextEditor { get; set; }

        /// <summary>
        /// Runs before the first instance exists, so the highlighting definitions are registered
        /// before any editor uses them; a missing embedded xshd resource makes InitLanguage throw
        /// here.
        /// </summary>
        static PythonEditControl()
        {
            ObjectImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Object.png", UriKind.Relative));
            MethodImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Method.png", UriKind.Relative));
            PropertyImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Property.png", UriKind.Relative));
            InitLanguage();
        }

        private bool _canFold = true;
        private bool allowFullAutocompletion = true;

        public PythonEditControl()
        {
            InitializeComponent();
            // Static flag that stays raised while an editor is open; Close lowers it again.
            PythonScriptHelper.IsScriptEditMode = true;
            PythonTextEditor = new PythonTextEditor(this);
            // TextEntering fires before the typed text is inserted, which lets its handler cancel
            // Ctrl+Space through e.Handled; TextEntered fires after insertion, when the new line
            // already exists for folding.
            TextArea.TextEntering += new TextCompositionEventHandler(TextArea_TextEntering);
            TextArea.TextEntered += new TextCompositionEventHandler(TextArea_TextEntered);
            TextArea.Caret.PositionChanged += new EventHandler(CaretPositionChanged);
        }

        void CaretPositionChanged(object sender, EventArgs e)
        {
            int line = TextArea.Caret.Line - 1;
            if (!Equals(line, _currentLine))
            {
                // The whole document is split on every line change, and CRLF, LF and CR endings
                // are all handled so that indices match the editor's lines.
                var array = PythonTextEditor.textArea.Document.Text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                //程序加载完毕时,TotalLines为0,已加载TotalLines不为0并赋值_currentLine,产生IndexOutOfRangeException,并不影响加载
                if (PythonTextEditor.TotalLines - 1 >= _currentLine)
                {
                    // Text now on the line the caret just left.
                    string preLineContent = array[_currentLine];
                    //数组重新赋值前的_currentLine不为preLineContent的值,说明上一行内容改变
                    if (!Equals(_currentLineContent, preLineContent))
                    {
                        // Only a changed line is passed to UpdataObject. For example, after typing
                        // on index 2 and moving away, the snapshot taken on arrival differs from
                        // the new text, so the new text is sent.
                        PythonTextEditor.CompletionProvider.UpdataObject(preLineContent);
                    }
                }
                _currentLine = line;
                // Snapshot of the newly entered line, compared when the caret leaves it.
                _currentLineContent = array[_currentLine];
            }
        }

        void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // A typed newline triggers a fold refresh; other characters leave the folds untouched
            // until the next newline.
            if (e.Text[0] == '\n')
            {
                UpdataFolding();
            }
        }

        void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            // Any character that is not a letter or digit, such as a space, dot or bracket, goes
            // to RequestCompletioninsertion before it is inserted.
            if (e.Text.Length > 0 && !char.IsLetterOrDigit(e.Text[0]))
            {
                PythonTextEditor.RequestCompletioninsertion(e);
            }

            if (e.Text[0] == '\n')
            {
                OnEnterKeyPressed();
            }

            // A dot, double quote or single quote opens completion, but only while
            // AllowFullAutocompletion is true.
            if (e.Text[0] == '.' || e.Text[0] == '"' || e.Text[0] == '\'')
            {
                if (allowFullAutocompletion)
                {
                    PythonTextEditor.ShowCompletionWindow();
                }
            }

            // Ctrl+Space is always swallowed, so no space is inserted, whether or not the window
            // then opens.
            if (e.Text[0] == ' ' && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;

                if (allowCtrlSpaceAutocompletion)
                {
                    PythonTextEditor.ShowCompletionWindow();
                }
            }
        }

        private void OnEnterKeyPressed()
        {
            // Enter ends any completion in progress before the newline is inserted.
            PythonTextEditor.StopCompletion();
            bool writeInProgress = PythonTextEditor.WriteInProgress;
        }

        private static void InitLanguage()
        {
            IHighlightingDefinition py3Highlighting;
            string xshdPath = Path.GetTempFileName();
            using (Stream s = typeof(PythonEditControl).Assembly.GetManifestResourceStream("ZALVIRIO.SCADA.ScriptConfig.Resources.Python.xshd"))
            {
                if (s == null)
                    throw new InvalidOperationException("Could not find embedded resource");

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(s);

                // Command names are appended as extra Word elements under the keyword node; if
                // that node cannot be found, the stock definition is used unchanged.
                XmlNode keywordsNode = FindKeywordsNode(xmlDoc);
                if (keywordsNode != null)
                {
                    foreach (string cmdKeyword in GetCmdKeywords())
                    {
                        XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, "Word", "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008");
                        newNode.InnerText = cmdKeyword;
                        keywordsNode.AppendChild(newNode);
                    }
                }
                // The edited definition is written to a temporary file in the user's temp
                // directory, read back by the loader, and then deleted.
                xmlDoc.Save(xshdPath);
            }

            using (XmlReader reader = new XmlTextReader(xshdPath))
            {
                py3Highlighting =
                    HighlightingLoader.Load(reader, HighlightingManager.Instance);
            }
            File.Delete(xshdPath);
            // Registered under the name "Python" with the ".cool" extension; the Json definition
            // is then loaded from its own resource.
            HighlightingManager.Instance.RegisterHighlighting("Python", new string[] { ".cool" }, py3Highlighting);
            InitJson();
        }

        private static XmlNode FindKeywordsNode(XmlDocument xmlDoc)
        {
            try
            {
                // Walks a fixed path: second top-level node, then its eighth child, then that
                // node's sixth child. A missing node at any step throws, and the catch turns that
                // into null.
                return xmlDoc.ChildNodes[1].ChildNodes[7].ChildNodes[5];
            }
            catch
            {
                return null;
            }
        }

        private static List<string> GetCmdKeywords()
        {
            var cmdKeyword = new List<string>();
            try
            {
                // If the server host, its project or its command table cannot be reached, the
                // exception is swallowed and the list stays empty, so "EventSender" is not added
                // either.
                cmdKeyword.AddRange(ZALVIRIO.SCADA.Common.ServerHostManager.GetServerHost().Project.Commands.Keys);
                cmdKeyword.Add("EventSender");
            }
            catch
            {
            }
            return cmdKeyword;
        }

        private static void InitJson()
        {
            IHighlightingDefinition py3Highlighting;
            using (Stream s = typeof(PythonEditControl).Assembly.GetManifestResourceStream("ZALVIRIO.SCADA.ScriptConfig.Resources.Json.xshd"))
            {
                if (s == null)
                    throw new InvalidOperationException("Could not find embedded resource");
                // Loaded straight from the resource stream, with no keywords added, unlike the
                // Python definition.
                using (XmlReader reader = new XmlTextReader(s))
                {
                    py3Highlighting =
                        HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }
            HighlightingManager.Instance.RegisterHighlighting("Json", new string[] { ".cool" }, py3Highlighting);
        }

        internal void UpdataFolding()
        {
            if (!CanFold) return;
            if (_foldingStrategy == null)
            {
                // install folding manager
                _foldingStrategy = new TabFoldingStrategy();
                // Installed once per control; later calls reuse the manager and only recompute the
                // folds for the current document.
                _foldingManager = FoldingManager.Install(TextArea);
            }
            _foldingStrategy?.UpdateFoldings(_foldingManager, this.Document);
        }


        /// <summary>
        /// 程序初始前,初始化一个定义随时命令的变量
        /// </summary>
        public void InitGolbalVariables(Dictionary<string, object> variables)
        {
            // Each key becomes a variable in the completion provider's scope, replacing any
            // existing value of that name; Complier executes in this same scope, so the script can
            // see these values.
            foreach (var variable in variables)
            {
                PythonTextEditor.CompletionProvider.Scope.SetVariable(variable.Key, variable.Value);
            }
        }

        /// <summary>
        /// 编译(指示命令)
        /// </summary>
        /// <returns></returns>
        public string Complier()
        {
            var sErrorInfo = string.Empty;
            try
            {
                ScriptSource ss = null;
                // The editor text is read on the UI thread through Dispatcher.Invoke, so Complier
                // can be called from a worker thread; execution itself runs on the calling thread.
                this.Dispatcher.Invoke(new Action(delegate
                {
                    ss = PythonTextEditor.CompletionProvider.PythonEngine.CreateScriptSourceFromString(this.Text, SourceCodeKind.Statements);
                }));
                ss.Execute(PythonTextEditor.CompletionProvider.Scope);
            }
            catch (ThreadAbortException exp)
            {
                // Only an abort carrying KeyboardInterruptException is reset; in either case the
                // result is the KeyboardInterrupt text.
                if (exp.ExceptionState is KeyboardInterruptException)
                {
                    Thread.ResetAbort();
                }
                sErrorInfo = "KeyboardInterrupt" + Environment.NewLine;
                return sErrorInfo;
            }
            catch (SyntaxErrorException ex)
            {
                // Syntax errors are formatted without a trailing newline, while other exceptions
                // get one appended.
                sErrorInfo = PythonTextEditor.CompletionProvider.Scope.Engine.GetService<ExceptionOperations>().FormatException(ex);
            }
            catch (Exception ex)
            {
                sErrorInfo = PythonTextEditor.CompletionProvider.Scope.Engine.GetService<ExceptionOperations>().FormatException(ex) + Environment.NewLine;
            }
            return sErrorInfo;
        }

        /// <summary>
        /// 显示命令语句的语法检Python语句中语法错误的位置和原因
        /// </summary>
        /// <returns></returns>
        public string SyntaxCheck()
        {
            var sErrorInfo = string.Empty;
            try
            {
                // Compile only parses and compiles the text; it does not run it or change the
                // scope's variables.
                PythonTextEditor.CompletionProvider.PythonEngine.CreateScriptSourceFromString(this.Text, SourceCodeKind.Statements).Compile();
            }
            catch (ThreadAbortException exp)
            {
                if (exp.ExceptionState is KeyboardInterruptException)
                {
                    Thread.ResetAbort();
                }
                sErrorInfo = "KeyboardInterrupt" + Environment.NewLine;
                return sErrorInfo;
            }
            catch (SyntaxErrorException ex)
            {
                sErrorInfo = PythonTextEditor.CompletionProvider.Scope.Engine.GetService<ExceptionOperations>().FormatException(ex);
            }
            catch (Exception ex)
            {
                sErrorInfo = PythonTextEditor.CompletionProvider.Scope.Engine.GetService<ExceptionOperations>().FormatException(ex) + Environment.NewLine;
            }
            return sErrorInfo;
        }

        public void Close()
        {
            // Closes the helper first, then lowers the static edit-mode flag raised in the
            // constructor.
            PythonTextEditor.Close();
            PythonScriptHelper.IsScriptEditMode = false;
        }
    }
}
