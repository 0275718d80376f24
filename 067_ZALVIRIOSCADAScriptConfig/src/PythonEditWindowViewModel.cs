/*
 * Filters and expands the script-object tree shown beside a Python editor, and adds
 * indentation-based code folding and a timeout helper for tasks. The view model works on the
 * shared node dictionary from ScriptObjectManager.GetInstance().TreeNodes, which is keyed by
 * dotted full names. It changes each node's Visibility and IsExpanded in place. A refresh applies
 * the toggle flags first, then narrows by the search text, then shows and expands the ancestors of
 * each hit. Typing in the search box is debounced by a timer that starts the refresh on a
 * background Task, and ContentEmpty reports when a refresh starts and whether anything matched.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;
using System.Windows;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.ScriptConfig
{
    /// <summary>
    /// View model for the Python edit window; the Show flags and the search text together decide
    /// which tree nodes DisplayTreeNode leaves visible.
    /// </summary>
    public class PythonEditWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised twice per refresh by DisplayTreeNode: first with the string "加载中......" as
        /// sender, then with null as sender when no node matched, or with this view model when at
        /// least one did.
        /// </summary>
        public event EventHandler ContentEmpty;
        private bool _showObjectType = true;
        private bool _showCommandType = true;
        private bool _showProperty = true;
        private bool _showMethod = true;
        private bool _showObject;

        public string PropertyImagePath
        { get; set; } = "Images/Property.png";

        public string ObjectTypeImagePath
        { get; set; } = "Images/ParentObject.png";

        public string CommandTypeImagePath
        { get; set; } = "Images/Command.png";

        public string ObjectImagePath
        { get; set; } = "Images/Object.png";

        public string MethodImagePath
        { get; set; } = "Images/Method.png";


        public string ProgramString
        { get; set; }

        /// <summary>
        /// Starts true; the setter raises PropertyChanged on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        private bool _compliered=true;

        public bool Compliered
        {
            get { return _compliered; }
            set 
            { 
                _compliered = value;
                OnPropertyChanged(nameof(Compliered));
            }
        }

        /// <summary>
        /// A real change swaps the icon and at once shows or collapses every node whose DisplayName
        /// is "对象". It then notifies both the flag and ObjectTypeImagePath, because that
        /// auto-property raises no change event itself. Assigning the current value does nothing.
        /// </summary>
        public bool ShowObjectType
        {
            get { return _showObjectType; }
            set
            {
                if (_showObjectType != value)
                {
                    _showObjectType = value;
                    ObjectTypeImagePath = value ? "Images/ParentObject.png" : "Images/HideParent.png";
                    DisplayObjectType(value);
                    OnPropertyChanged(nameof(ShowObjectType));
                    OnPropertyChanged(nameof(ObjectTypeImagePath));
                }
            }
        }

        /// <summary>
        /// Same pattern as ShowObjectType, applied at once to every node whose DisplayName is "命令".
        /// </summary>
        public bool ShowCommandType
        {
            get { return _showCommandType; }
            set
            {
                if (_showCommandType != value)
                {
                    _showCommandType = value;
                    CommandTypeImagePath = value ? "Images/Command.png" : "Images/HideCommandType.png";
                    DisplayCommandType(value);
                    OnPropertyChanged(nameof(ShowCommandType));
                    OnPropertyChanged(nameof(CommandTypeImagePath));
                }
            }
        }
        /// <summary>
        /// Only stored and notified; DisplayTreeNode reads it together with ShowObjectType to
        /// decide whether matched paths are opened down to object level.
        /// </summary>
        public bool ShowObject
        {
            get { return _showObject; }
            set
            {
                if (_showObject != value)
                {
                    _showObject = value;
                    OnPropertyChanged(nameof(ShowObject));
                }
            }
        }
        /// <summary>
        /// Unlike the two type toggles, this flag is not applied to nodes here; it is pushed to the
        /// shared TreeViewModel, and ButtonFilterNodes reads it on the next refresh.
        /// </summary>
        public bool ShowProperty
        {
            get { return _showProperty; }
            set
            {
                if (_showProperty != value)
                {
                    _showProperty = value;
                    PropertyImagePath = value ? "Images/Property.png" : "Images/HideProperty.png";
                    ScriptObjectManager.GetInstance().TreeViewModel.ShowProperty = value;
                    OnPropertyChanged(nameof(ShowProperty));
                    OnPropertyChanged(nameof(PropertyImagePath));
                }
            }
        }
        /// <summary>
        /// Mirrors ShowProperty for method nodes, including the push to the shared TreeViewModel.
        /// </summary>
        public bool ShowMethod
        {
            get { return _showMethod; }
            set
            {
                if (_showMethod != value)
                {
                    _showMethod = value;
                    MethodImagePath = value ? "Images/Method.png" : "Images/HideMethod.png";
                    ScriptObjectManager.GetInstance().TreeViewModel.ShowMethod = value;
                    OnPropertyChanged(nameof(ShowMethod));
                    OnPropertyChanged(nameof(MethodImagePath));
                }
            }
        }
        /// <summary>
        /// The placeholder is the initial value, and every filter treats it like an empty search,
        /// so the placeholder never narrows the tree.
        /// </summary>
        private string _searchName="搜索...";
        public const string DefaultSearchName = "搜索...";

        public List<UserControl> TreeViews { get; set; }

        /// <summary>
        /// Each real change goes to SearchBarFilter, which restarts the debounce timer instead of
        /// filtering at once.
        /// </summary>
        public string SearchName
        {
            get { return _searchName; }
            set
            {
                if (_searchName != value)
                {
                    _searchName = value;
                    SearchBarFilter(value);
                    OnPropertyChanged(nameof(SearchName));
                }
            }
        }


        
        /// <summary>
        /// Created lazily by SearchBarFilter and left running with a 2000 ms period; each tick
        /// calls StartSearchBar.
        /// </summary>
        public Timer FilterTimer;

        /// <summary>
        /// The refresh currently running, if any; StartSearchBar and ButtonClickFilter start no new
        /// refresh while it is unfinished.
        /// </summary>
        public Task FilterTask;
        /// <summary>
        /// Search text of the last refresh that was started; a tick or a button click with the same
        /// text returns without doing any work.
        /// </summary>
        public string FilerCacheString { get; set; }

        private bool _firstFilter = true;
        /// <summary>
        /// LoadModel is an empty override, so construction only stores the script text.
        /// </summary>
        public PythonEditWindowViewModel(string programString)
        {
            ProgramString = programString;
            LoadModel();

        }
        

        /// <summary>
        /// 设置节点可视性
        /// 如果类型为命令，需要找出相关对象节点并将其设置为可视状态
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="showObjectType"></param>
        /// <param name="showCommandType"></param>
        /// <param name="showProperty"></param>
        /// <param name="showMethod"></param>
        internal void SetNodeVisibility(ScriptObjectGroup treeNode,bool showObjectType,bool showCommandType,bool showProperty,bool showMethod)
        {
            // The two category groups are matched by display name before the group type is
            // checked. For them the parent is also forced visible and expanded, so ParentNode must
            // not be null. Other nodes are shown for the Unknown, Group and Object types, follow
            // ShowProperty or ShowMethod for those two types, and any unlisted type throws
            // ArgumentOutOfRangeException.
            switch (treeNode.DisplayName)
            {
                case "对象":
                    var objectNode = treeNode;
                    objectNode.Visibility = showObjectType ? Visibility.Visible : Visibility.Collapsed;
                    treeNode.ParentNode.IsExpanded = true;
                    treeNode.ParentNode.Visibility = Visibility.Visible;
                    break;
                case "命令":
                    var commandNode = treeNode;
                    commandNode.Visibility = showCommandType ? Visibility.Visible : Visibility.Collapsed;
                    treeNode.ParentNode.IsExpanded = true;
                    treeNode.ParentNode.Visibility = Visibility.Visible;
                    break;
                default:
                    switch (treeNode.GroupType)
                    {
                        case ScriptObjectGroupType.Unknown:
                            treeNode.Visibility=Visibility.Visible;
                            break;
                        case ScriptObjectGroupType.Group:
                            treeNode.Visibility = Visibility.Visible;
                            break;
                        case ScriptObjectGroupType.Object:
                            treeNode.Visibility = Visibility.Visible;
                            break;
                        case ScriptObjectGroupType.Property:
                            treeNode.Visibility = showProperty ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case ScriptObjectGroupType.Method:
                            treeNode.Visibility = showMethod ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
            }
        }

        /// <summary>
        /// Resets every node to Visible before applying the toggles, so nodes collapsed by an
        /// earlier search come back. Returns a new dictionary holding only the nodes still visible,
        /// under their original keys, and an empty one for null input.
        /// </summary>
        private Dictionary<string, ScriptObjectGroup> ButtonFilterNodes(Dictionary<string, ScriptObjectGroup> dicTreeNodes)
        {
            Dictionary<string,ScriptObjectGroup> filterResult=new Dictionary<string, ScriptObjectGroup>();

            if (dicTreeNodes == null)
            {
                return filterResult;
            }
            

            foreach (var node in dicTreeNodes)
            {
                node.Value.Visibility = Visibility.Visible;
                SetNodeVisibility(node.Value,ShowObjectType,ShowCommandType,ShowProperty,ShowMethod);
                
                if (node.Value.Visibility == Visibility.Visible && !filterResult.ContainsKey(node.Key))
                {
                    filterResult.Add(node.Key,node.Value);
                }
            }

            return filterResult;
        }



        /// <summary>
        /// Case-insensitive substring match on Name; for example, the filter "pump" keeps a node
        /// named "Pump1". When the text is empty or equals the placeholder, or there is nothing to
        /// filter, the input dictionary itself is returned. Otherwise matches are re-keyed by
        /// FullName, and each miss is collapsed and folded.
        /// </summary>
        private Dictionary<string, ScriptObjectGroup> StringFilterNodes(Dictionary<string, ScriptObjectGroup> dic, string filterString)
        {
            if (string.IsNullOrEmpty(filterString) || filterString==DefaultSearchName || dic.Count == 0)
            {
                return dic;
            }
            Dictionary<string, ScriptObjectGroup> filterResult=new Dictionary<string, ScriptObjectGroup>();
            foreach (var node in dic)
            {
                if (node.Value.Name.ToLower().Contains(filterString.ToLower()))
                {
                    filterResult.Add(node.Value.FullName,node.Value);
                }
                else
                {
                    node.Value.Visibility = Visibility.Collapsed;
                    node.Value.IsExpanded = false;
                }
            }

            return filterResult;
        }
        /// <summary>
        /// Walks the cumulative prefixes of the node's dotted FullName and re-applies the toggles
        /// to each prefix found in nodes. This makes ancestors collapsed by StringFilterNodes
        /// visible again. For "Plant.Pump1.Start" the prefixes are "Plant", "Plant.Pump1" and
        /// "Plant.Pump1.Start".
        /// </summary>
        private void ExpandParentNode(ScriptObjectGroup treeNode,Dictionary<string,ScriptObjectGroup> nodes)
        {
            var argu = treeNode.FullName.Split('.');
            string tempResult = string.Empty;
            foreach (var p in argu)
            {
                tempResult += p + ".";
                // Drops the trailing dot appended above so the prefix matches a dictionary key.
                string currentNodeName=tempResult.Substring(0,tempResult.Length-1);
                if (nodes.ContainsKey(currentNodeName))
                {
                    var node = nodes[currentNodeName];
                    SetNodeVisibility(node,ShowObjectType,ShowCommandType,ShowProperty,ShowMethod);
                    //搜索后按分类
                    if (!string.IsNullOrEmpty(SearchName) && SearchName != DefaultSearchName)
                    {
                        // While a search is active, the ancestors are opened so the hit can be
                        // seen, and the hit itself stays folded.
                        if (currentNodeName == treeNode.FullName)
                        {
                            node.IsExpanded = false;
                        }
                        else
                        {
                            node.IsExpanded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order of the passes matters. Toggles go first, so string matching only sees allowed
        /// nodes. The search comes next. Ancestor expansion runs last, against the full dictionary,
        /// so parents hidden by the search reappear.
        /// </summary>
        public void DisplayTreeNode(string searchName)
        {
            ContentEmpty?.Invoke("加载中......",new EventArgs() );
            //先按按钮过滤
            Dictionary<string, ScriptObjectGroup> buttonFilter =
                ButtonFilterNodes(ScriptObjectManager.GetInstance().TreeNodes);
            //然后在过滤出来的基础上按搜索的名称过滤
            Dictionary<string,ScriptObjectGroup> stringFilter=StringFilterNodes(buttonFilter,searchName);
            //处理选中结果的展开情况节点
            Dictionary<string,ScriptObjectGroup> allResult=ScriptObjectManager.GetInstance().TreeNodes;
            
            //父展开
            if (stringFilter.Count != ScriptObjectManager.GetInstance().TreeNodes.Count)
            {
                // Ancestors are only fixed up when the result is smaller than the full dictionary;
                // when every node survived, none was hidden.
                foreach (var result in stringFilter)
                {
                    ExpandParentNode(result.Value, allResult);
                } 
            }
            //是否开启展开全部构建树

            if (ShowObjectType && ShowObject && stringFilter.Count!=0)
            {
                // Optional expand-to-object mode, used only when both object toggles are on and
                // something matched.
                ExpandToObject(stringFilter);
            } 
            // A null sender tells listeners that the result is empty.
            ContentEmpty?.Invoke(stringFilter.Count==0?null:this,new EventArgs() );

           
        }

        /// <summary>
        /// Handles every prefix of each result's path. "对象" groups and plain Group nodes are
        /// opened. "命令" groups and all other nodes are folded, including the result itself unless
        /// it is a Group. Lookups use the shared dictionary rather than dic, so ancestors outside
        /// the result set change too.
        /// </summary>
        private void ExpandToObject(Dictionary<string,ScriptObjectGroup> dic)
        {
            
            foreach (var  node in dic.Values)
            {
                var argu = node.FullName.Split('.');
                string tempResult = string.Empty;
                for (var i = 0; i < argu.Length; i++)
                {
                    tempResult += argu[i] + ".";
                    string currentNodeName=tempResult.Substring(0,tempResult.Length-1);
                    if (ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(currentNodeName))
                    {
                        var currentNode = ScriptObjectManager.GetInstance().TreeNodes[currentNodeName];
                        if (currentNode.DisplayName == "对象")
                        {
                            currentNode.IsExpanded = true;
                        }
                        else if (currentNode.DisplayName == "命令")
                        {
                            currentNode.IsExpanded = false;
                        }else if (currentNode.GroupType == ScriptObjectGroupType.Group)
                        {
                            currentNode.IsExpanded = true;
                        }
                        else
                        {
                            currentNode.IsExpanded = false;
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// Applies the toggle directly to every "命令" node without a full refresh; children keep
        /// their own Visibility.
        /// </summary>
        private void DisplayCommandType(bool value)
        {
            foreach (var node in ScriptObjectManager.GetInstance().TreeNodes.Where(node=>node.Value.DisplayName=="命令"))
            {
                node.Value.Visibility= value?Visibility.Visible:Visibility.Collapsed;
            }
        }

        private void DisplayObjectType(bool value)
        {
            foreach (var node in ScriptObjectManager.GetInstance().TreeNodes.Where(node => node.Value.DisplayName == "对象"))
            {
                node.Value.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Shows or hides the direct children of the given type. The parent's IsExpanded is set
        /// only when at least one child has that type, and a parent without children is left as it
        /// is.
        /// </summary>
        private void ExpandChildNode(ScriptObjectGroup parentNode,ScriptObjectGroupType type,bool isExpand)
        {
            if (parentNode.ChildViewModels.Count == 0)
            {
                return;
            }
            foreach (ScriptObjectGroup node in parentNode.ChildViewModels)
            {
                if (node.GroupType == type)
                {
                    node.Visibility = isExpand?Visibility.Visible:Visibility.Collapsed;
                    parentNode.IsExpanded = isExpand;
                }
            }
        }

        /// <summary>
        /// The first real text creates the timer, and each later change pushes the next tick back
        /// to 2000 ms, so filtering starts about two seconds after the last keystroke. Empty or
        /// placeholder text does not reset the timer. A timer that already exists keeps ticking and
        /// reads the current text, so clearing the box is still picked up on a later tick.
        /// </summary>
        private void SearchBarFilter(string value)
        {
            if (string.IsNullOrEmpty(value) || value == DefaultSearchName)
            {
                return;
            }

            if (FilterTimer == null)
            {
                FilterTimer=new Timer(StartSearchBar,null,2000,2000);
            }
            FilterTimer.Change(2000, 2000);
        }

        private void StartSearchBar(object state)
        {
            // Reads the field rather than the text passed to SearchBarFilter, so a tick always
            // uses the latest text; it runs on a thread-pool thread.
            string filterString = _searchName;
            // Periodic ticks with unchanged text end here, so the timer does no work between
            // edits.
            if (filterString == FilerCacheString)
            {
                return;
            }
            // While a refresh is busy, this tick is skipped without updating the cache, so the
            // next tick two seconds later retries the same text.
            if (FilterTask != null && !FilterTask.IsCompleted)
            {
                return;
            }

            FilerCacheString = filterString;
            // The lambda reads FilerCacheString when the task runs, not when the task is created.
            FilterTask=new Task(()=>DisplayTreeNode(FilerCacheString));
            FilterTask.Start();
        }

        /// <summary>
        /// Uses the same guards as StartSearchBar but does not wait for the timer. It compares only
        /// the search text, so it starts a refresh only when that text differs from the last one
        /// filtered.
        /// </summary>
        public void ButtonClickFilter()
        {
            string buttonFilter = _searchName;
            if (FilerCacheString == buttonFilter)
            {
                return;
            }
            if (FilterTask != null && !FilterTask.IsCompleted)
            {
                return;
            }

            FilerCacheString = buttonFilter;
            FilterTask=new Task(()=>DisplayTreeNode(FilerCacheString));
            FilterTask.Start();
        }
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {

        }

        /// <summary>
        /// Empties and drops the TreeViews list after the base class dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            TreeViews?.Clear();
            TreeViews = null;
        }
    }


    /// <summary>
    /// Builds AvalonEdit folds from indentation. A line indented deeper than the previous non-blank
    /// line opens a fold, and each dedent closes the folds it leaves.
    /// </summary>
    public class TabFoldingStrategy
    {
        public TabFoldingStrategy()
        {
        }
        /// <summary>
        /// Updates the document with the specified foldings.
        /// </summary>
        public void UpdateFoldings(ICSharpCode.AvalonEdit.Folding.FoldingManager manager, 
            ICSharpCode.AvalonEdit.Document.TextDocument document)
        {
            // Passes the offset from CreateNewFoldings, always -1 here, which FoldingManager
            // treats as a document without errors.
            int firstErrorOffset;
            var foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        /// <summary>
        /// Create <see cref="NewFolding"/>s for the specified document.
        /// </summary>
        public IEnumerable<ICSharpCode.AvalonEdit.Folding.NewFolding> CreateNewFoldings(
            ICSharpCode.AvalonEdit.Document.TextDocument document, out int firstErrorOffset)
        {
            // No parse errors are detected, so the offset is always -1.
            firstErrorOffset = -1;
            return CreateNewFoldings(document);
        }

        /// <summary>
        /// Create <see cref="NewFolding"/>s for the specified document.
        /// </summary>
        public IEnumerable<ICSharpCode.AvalonEdit.Folding.NewFolding> CreateNewFoldings(ICSharpCode.AvalonEdit.Document.ITextSource document)
        {
            // Scans the characters once. numSpaces counts tabs and spaces after the last line
            // break, one per character, so a tab and a space weigh the same. indentLevels holds
            // the indentation in force before each open fold, and startOffsets holds where each
            // open fold began.
            List<ICSharpCode.AvalonEdit.Folding.NewFolding> newFoldings = new List<ICSharpCode.AvalonEdit.Folding.NewFolding>();
            Stack<int> startOffsets = new Stack<int>();
            Stack<int> indentLevels = new Stack<int>();
            int lastNewLineOffset = 0;
            int numSpaces = -1;
            bool isFirstSpace = false;
            bool createFold;
            bool decreaseFold = false;
            int decreaseNum = -1;
            int decreaseStart = 0;
            int spaceBeginPos = 0;
            bool isFirstEnter = false;

            for (int i = 0; i < document.TextLength; i++)
            {
                createFold = false;
                decreaseFold = false;
                isFirstEnter = false;
                char c = document.GetCharAt(i);
                //如果是换行符，保存空格数，并准备开始记录新一行的空格
                if (c == '\n' || c == '\r')
                {
                    // For "\r\n" this runs twice, leaving spaceBeginPos at the '\n'.
                    numSpaces = 0;
                    isFirstSpace = true;
                    spaceBeginPos = i;
                }
                //如果是空格且已经开始准备记录空格
                if ((c == '\t' || c == ' ') && isFirstSpace)
                {
                    //记录空格数
                    numSpaces = numSpaces + 1;
                }
                //当字符为非空格非换行符时，结束本行空格记录
                if (c != '\t' && c != ' ' && c != '\n' && c != '\r' && isFirstSpace == true)
                {
                    // Only the first non-whitespace character of a line reaches here. Lines
                    // holding only whitespace never do, so blank lines leave lastNewLineOffset
                    // unchanged. The first line is never measured, since isFirstSpace starts
                    // false, so it counts as indentation 0.
                    isFirstEnter = true;
                    isFirstSpace = false;
                    //与上一行的空格比较，多则缩进 
                    if (numSpaces > lastNewLineOffset)
                    {
                        createFold = true;
                        indentLevels.Push(lastNewLineOffset);
                    }
                    //缩进减少
                    if (numSpaces < lastNewLineOffset)
                    {
                        decreaseFold = true;
                        // One fold is closed per open level whose starting indentation is not
                        // less than the new line's indentation.
                        decreaseNum = 0;
                        // Example: for indentations 0, 2, 4, 2, indentLevels is [0, 2] at the last
                        // line. The 2 is popped because 2 >= 2, the 0 stays, and one fold closes.
                        // A final line at 0 would pop both and close two folds.
                        while (indentLevels.Count > 0 && indentLevels.Peek() >= numSpaces)
                        {
                            indentLevels.Pop();
                            decreaseNum++;
                        }
                    }
                    lastNewLineOffset = numSpaces;
                }
                //创建折叠
                if (createFold)
                {
                    // The fold starts one character before the line break that precedes the deeper
                    // line, which is the end of the previous line when no blank lines lie between.
                    startOffsets.Push(spaceBeginPos - 1);
                }

                //折叠减少
                else if (decreaseFold)
                {
                    for (int j = 0; j < decreaseNum; j++)
                    {
                        if (startOffsets.Count > 0)
                        {
                            int startOffset = startOffsets.Pop();
                            // Closes the innermost folds first, each ending just before the line
                            // break that precedes the dedented line.
                            newFoldings.Add(new ICSharpCode.AvalonEdit.Folding.NewFolding(startOffset, spaceBeginPos - 1));
                        }
                    }
                }

            }
            // Folds still open at the end of the text run to the end of the text.
            while (startOffsets.Count > 0)
            {
                int startOffset = startOffsets.Pop();
                newFoldings.Add(new ICSharpCode.AvalonEdit.Folding.NewFolding(startOffset, document.TextLength));
            }

            // Closing adds the innermost folds first, so the list is sorted by start offset before
            // it goes to AvalonEdit.
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return newFoldings;
        }
    }

    public static class TaskWaitingExtensions
    {
        /// <summary>
        /// Races the task against a delay. When the task wins, the delay is cancelled and the task
        /// is awaited, so its result or exception passes through. When the delay wins,
        /// TimeoutException is thrown, but the task is not cancelled and keeps running.
        /// </summary>
        public static async Task<TResult> WaitAsync<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                }
                throw new TimeoutException("The operation has timed out.");
            }
        }
    }

    
}
