/*
 * Wraps one program item as an editable data-grid row. LoadModel copies the item's enable flag,
 * name, script, execution strategy, check and completion expressions, retry settings, thread
 * number and description into properties, and SaveModel writes them back. Most setters raise
 * change notification and set IsModify. Each multi-line script property also sets a matching title
 * property to its first line, and that title is what the grid column shows. The edit commands open
 * modal editors (a Python editor, a strategy window or a retry window) and copy their result back
 * through the same setters. Clone builds a separate program item from the current row values.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using System.Collections.Generic;
using Program = ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.ProgramConfig.View;
using ZALVIRIO.SCADA.ScriptConfig;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using UICommon = ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    /// <summary>
    /// program的ViewModel类
    /// </summary>
    public class ProgramInfoViewModel : UICommon.ViewModel.BaseCustomDataGridRow, ICloneable
    {
        #region 成员变量
        private bool _used;
        private string _programString;
       
        /// <summary>
        /// Cache for the Strategy column text. The getter rebuilds it from IScriptStrategy on every
        /// read, so text stored through the setter only lasts until the next read.
        /// </summary>
        private string _strategy;
        private Program.IScriptStrategy _iScriptStrategy;
        private Program.IRetry _iRetry; 

        /// <summary>
        /// Holds either "Auto" or a decimal integer string from -1 to 99, as enforced by the
        /// ThreadNum setter.
        /// </summary>
        private string _threadNum;


        private string _programTille;

        private string _parameterCheckTite;
        private string _parameterCheck;

        private string _retryStuffStr;

        

        private string _accomplishTille;


        /// <summary>
        /// Backs ReteryRuleEnabled, which the retry-condition and retry-rule columns use as their
        /// IsEnableSource.
        /// </summary>
        private bool _reteryRuleEnabled;

        private string _RetryStuffTitle;
        private string _RetryTitle;

       
        /// <summary>  
        /// 完成规则
        /// </summary> 
        private string _accomplishExpress;
        #endregion

        #region 属性

        #region 隐藏
        /// <summary>
        /// Bound as IsReadOnlySource by the button-combo columns; it starts as true.
        /// </summary>
        public bool ReadOnly { get; set; } = true;
        #endregion
        /// <summary>  
        /// 执行策略
        /// </summary> 
        public Program.IScriptStrategy IScriptStrategy

        {
            get
            {
                return _iScriptStrategy;
            }
            set
            {
                // Only a different reference raises the notification. This setter leaves IsModify
                // and ReteryRuleEnabled alone, so callers follow it with ChangeExcuteType, as
                // EditStrategy and LoadModel do.
                if(this._iScriptStrategy != value)
                {
                    _iScriptStrategy = value;
                    OnPropertyChanged("IScriptStrategy");
                }
            }
        }

        /// <summary>
        /// The retry columns are enabled only when the strategy runs once; Recycle and Until
        /// disable them. This reads IScriptStrategy, so it must run after a strategy has been
        /// assigned.
        /// </summary>
        private void ChangeExcuteType()
        {
            if (IScriptStrategy.ExecuteType==Program.ExecuteType.Once)
            {
                ReteryRuleEnabled = true;
            }
            else
            {
                ReteryRuleEnabled = false;
            }
        }
        

        public Program.IRetry IRetry
        {
            get
            {
                return _iRetry;
            }
            set
            {
                // A new reference raises the notification and rebuilds RetryTitle. IsModify is set
                // even when the same instance is assigned again, which is why LoadModel clears
                // IsModify at its end.
                if (this._iRetry!=value)
                {
                    _iRetry = value;
                    OnPropertyChanged("IRetry");
                    UpdateReryConfig();
                }
                IsModify = true;
            }
        }


        

        /// <summary>  
        /// 编辑程序命令 
        /// </summary> 
        public UICommand EditProgramCommand { get; set; }

        /// <summary>  
        /// 删除程序命令 
        /// </summary> 
        public UICommand DeleteProgramCommand { get; set; }

        /// <summary>  
        /// 编辑命令 
        /// </summary> 
        public UICommand EditStrategyCommand { get; set; }

        /// <summary>  
        /// 删除命令 
        /// </summary> 
        public UICommand DeleteStrategyCommand { get; set; }

        /// <summary>  
        /// 编辑校验命令 
        /// </summary> 
        public UICommand EditParaCheckCommand { get; set; }

        /// <summary>  
        /// 删除校验命令 
        /// </summary> 
        public UICommand DeleteParaCheckCommand { get; set; }

        /// <summary>  
        /// 编辑完成规则命令 
        /// </summary> 
        public UICommand EditAccomplishCommand { get; set; }

        /// <summary>  
        /// 删除完成规则命令 
        /// </summary> 
        public UICommand DeleteAccomplishCommand { get; set; }

        /// <summary>  
        /// 程序转换
        /// </summary> 
        public TextConverter ProgramStringConverter { get; set; }

        /// <summary>  
        /// 配置重试命令 
        /// </summary> 
        public UICommand RetryConfigCommand { get; set; }

        public UICommand DeleteRetryConfigCommand { get; set; }
        #region 命令

        /// <summary>  
        /// 编辑重试条件程序
        /// </summary> 
        public UICommand RetryStuffCommand { get; set; }

        public UICommand DeleteRetryStuffCommand { get; set; }

        #endregion

        /// <summary>  
        /// 程序名字
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.TextBox, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // A name that is null, empty or already used in the parent list is dropped and the
                // old name kept. The notification is raised either way, so a bound cell reads back
                // the name actually stored.
                base.Name = (IsUnique(value) ? value : base.Name);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>  
        /// 程序是否使用
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.CheckBox, "是否启用", "Used", MinWidth = 60)]
        public bool Used
        {
            get
            {
                return _used;
            }
            set
            {
                if (_used == value)
                    return;
                _used = value;
                OnPropertyChanged("Used");
                IsModify = true;
            }
        }



        /// <summary>  
        /// 方式
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "执行策略", "Strategy", ChooseButtonCommand = "EditStrategyCommand",
            DeleteButtonCommand = "DeleteStrategyCommand", IsReadOnlySource = "ReadOnly", MinWidth = 200)]
        public string Strategy
        {
            get
            {
                // Rebuilt on every read as five semicolon-terminated fields: start condition mode,
                // execute type, execute count, execute interval and stop condition mode. For
                // example, an Expression start, Recycle type, count 3, interval 1000 and None stop
                // give "表达式;多次;3;1000;无条件;". IScriptStrategy and both of its rules must be
                // non-null here.
                _strategy = string.Format("{0};{1};{2};{3};{4};", ConvertModel(IScriptStrategy.StartScriptRule.ScriptMode),
                                                                                    ConvertExecuteType(IScriptStrategy.ExecuteType),
                                                                                    IScriptStrategy.ExecuteCount,
                                                                                    IScriptStrategy.ExecuteInterval,
                                                                                    ConvertModel(IScriptStrategy.StopScriptRule.ScriptMode));

                return _strategy;
            }
            set
            {
                if (_strategy != value)
                {
                    _strategy = value;
                    OnPropertyChanged("Strategy");
                    IsModify = true;
                }

            }

        }

        /// <summary>
        /// Maps the execute type to its Strategy column label. Any value outside the three handled
        /// ones gives an empty field, which still keeps its semicolon.
        /// </summary>
        private string  ConvertExecuteType(Program.ExecuteType type)
        {
            switch (type)
            {
                case Program.ExecuteType.Once:
                    return "一次";
                case Program.ExecuteType.Recycle:
                    return "多次";
                case Program.ExecuteType.Until:
                    return "直到";
                default:return string.Empty;
            }

        }
        /// <summary>
        /// Maps a start or stop condition mode to its Strategy column label. An unhandled mode
        /// gives an empty field.
        /// </summary>
        private string  ConvertModel(ScriptConditionMode type)
        {
            switch (type)
            {
                case ScriptConditionMode.None:
                    return "无条件";
                case ScriptConditionMode.Expression:
                    return "表达式";
                case ScriptConditionMode.Event:
                    return "事件";
                default:return string.Empty;
            }
        }

        /// <summary>  
        /// 校验标题
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "参数校验", "ParameterCheckTitle", ChooseButtonCommand = "EditParaCheckCommand",
           DeleteButtonCommand = "DeleteParaCheckCommand", IsReadOnlySource = "ReadOnly", MinWidth = 200, MaxWidth = 200)]
        public string ParameterCheckTitle
        {
            get
            {
                return _parameterCheckTite;
            }
            set
            {
                // This title is normally set by ParameterCheck to the first line of the
                // expression.
                if (_parameterCheckTite != value)
                {
                    _parameterCheckTite = value;
                    IsModify = true;
                    OnPropertyChanged("ParameterCheckTitle");
                }
            }
        }

        /// <summary>  
        /// 程序标题
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "程序", "ProgramTille", ChooseButtonCommand = "EditProgramCommand",
            DeleteButtonCommand = "DeleteProgramCommand", IsReadOnlySource = "ReadOnly", MinWidth = 200, MaxWidth = 400)]
        public string ProgramTille
        {
            get
            {
                return _programTille;
            }
            set
            {
                if (_programTille != value)
                {
                    _programTille = value;
                    IsModify = true;
                    OnPropertyChanged("ProgramTille");
                }
            }
        }

        /// <summary>  
        /// 程序
        /// </summary> 
        public string ProgramString
        {
            get
            {
                return this._programString;
            }
            set
            {
                if (this._programString == value)
                    return;
                this._programString = value;
                // The grid title is the first line, splitting on both CRLF and LF; "x = 1\r\ny =
                // 2" gives "x = 1". An empty string gives an empty title, because Split returns
                // one empty element, but a null value would throw here.
                this.ProgramTille = value.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None).First();
                this.OnPropertyChanged("ProgramString");
                this.IsModify = true;
            }
        }

        /// <summary>  
        /// 校验表达式
        /// </summary> 
        public string ParameterCheck
        {
            get
            {
                return _parameterCheck;
            }
            set
            {
                if (_parameterCheck != value)
                {
                    _parameterCheck = value;
                    // Applies the same first-line rule as ProgramString. LoadModel turns a null
                    // check expression into an empty string before it reaches this setter.
                    ParameterCheckTitle = value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).First();
                    OnPropertyChanged("ParameterCheck");
                    IsModify = true;
                }

            }
        }
        /// <summary>  
        /// 执行失败必备条件表达式
        /// </summary> 
        public string RetryStuffString
        {
            get
            {
                return this._retryStuffStr;
            }
            set
            {
                if (this._retryStuffStr != value)
                {
                    _retryStuffStr = value;
                    // The retry-condition column shows only this first line of the script.
                    RetryStuffTitle =  value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).First();
                   OnPropertyChanged("RetryStuffString");
                    IsModify = true;

                }
            }
        }

        /// <summary>  
        /// 线程号
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.ComboBoxColumn, "线程号", "ThreadNum", ComboBoxItemSource = "ThreadNumList",
            ComboBoxTxtDataSource = "ThreadNum", MinWidth = 50)]
        public string ThreadNum
        {
            get
            {
                return _threadNum;
            }
            set
            {
                if (_threadNum != value)
                {
                    // "auto" in any letter case is stored as "Auto". A null value skips this
                    // branch and then fails TryParse.
                    if (value?.ToLower() == "auto")
                    {
                        _threadNum = "Auto";
                        IsModify = true;
                    }
                    else
                    {
                        int num;
                        // Anything that is not an integer from -1 to 99 is dropped with no
                        // notification. An accepted number is stored in normalized form, so " 07"
                        // becomes "7" and "100" is rejected.
                        if (!int.TryParse(value, out num) || num < -1 || num > 99)
                        {
                            return;
                        }
                        _threadNum = num.ToString();
                        IsModify = true;
                    }

                }
                // Reached for accepted values and for unchanged ones; a rejected value returns
                // earlier without any notification.
                OnPropertyChanged("ThreadNum");

            }
        }

        /// <summary>  
        /// 完成规则
        /// </summary> 
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "完成规则", "AccomplishTille", ChooseButtonCommand = "EditAccomplishCommand",
                   DeleteButtonCommand = "DeleteAccomplishCommand", IsReadOnlySource = "ReadOnly", MinWidth = 200,MaxWidth = 200)]
        public string AccomplishTille
        {
            get
            {
                return _accomplishTille;
            }
            set
            {
                if (_accomplishTille != value)
                {
                    _accomplishTille = value;
                    IsModify = true;
                    OnPropertyChanged("AccomplishTille");
                }
            }
        }

        /// <summary>  
        /// 是否生效
        /// </summary> 
        public bool ReteryRuleEnabled
        {
            get
            {
                return _reteryRuleEnabled;
            }
            set
            {
                if (_reteryRuleEnabled != value)
                {
                    _reteryRuleEnabled = value;
                    IsModify = true;
                    OnPropertyChanged("ReteryRuleEnabled");
                }
            }
        }
        /// <summary>
        /// Shows the first line of RetryStuffString. The column is disabled unless
        /// ReteryRuleEnabled is true.
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "重试条件", "RetryStuffTitle", ChooseButtonCommand = "RetryStuffCommand", IsEnableSource = "ReteryRuleEnabled",
            DeleteButtonCommand = "DeleteRetryStuffCommand", IsReadOnlySource = "ReadOnly", MinWidth = 120, MaxWidth = 120)]
        public string RetryStuffTitle
        {
            get { return _RetryStuffTitle; }
            set
            {
                if (_RetryStuffTitle != value)
                {
                    _RetryStuffTitle = value;
                    IsModify = true;
                    OnPropertyChanged("RetryStuffTitle");
                }
            }
        }

        /// <summary>
        /// Shows the retry settings as Enabled;Count;Interval, built by UpdateReryConfig. The
        /// column is enabled only while ReteryRuleEnabled is true.
        /// </summary>
        [CustomDatagridColAttribute(ColumnType.MultiButtonComboEditColumn, "重试规则", "RetryTitle", ChooseButtonCommand = "RetryConfigCommand", IsEnableSource = "ReteryRuleEnabled",
            DeleteButtonCommand = "DeleteRetryConfigCommand", IsReadOnlySource = "ReadOnly", MinWidth = 120, MaxWidth = 120)]
        public string RetryTitle
        {
            get { return _RetryTitle; }
            set
            {
                if (_RetryTitle != value)
                {
                    _RetryTitle = value;
                    IsModify = true;
                    OnPropertyChanged("RetryTitle");
                }
            }
        }

        /// <summary>  
        /// 完成规则
        /// </summary> 
        public string AccomplishExpress
        {
            get
            {
                return _accomplishExpress;
            }
            set
            {
                if (_accomplishExpress != value)
                {
                    _accomplishExpress = value;
                    // The completion-rule column shows only this first line of the expression.
                    AccomplishTille = value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).First(); ;
                    OnPropertyChanged("AccomplishExpress");
                    IsModify = true;
                }

            }
        }

        /// <summary>
        /// Combo box choices for ThreadNum, with the same text as key and display value. The setter
        /// also accepts -1 and numbers up to 99, which are not listed here.
        /// </summary>
        private Dictionary<string, string> _threadNumList = new Dictionary<string, string>() {
                { "Auto","Auto"},
                { "0","0"},
                { "1","1"},
                { "2","2"},
                { "3","3"},
                { "4","4"},
                { "5","5"},
                { "6","6"},
                { "7","7"},
                { "8","8"},
                { "9","9"}};
        public Dictionary<string, string> ThreadNumList
        {
            get { return _threadNumList; }
            set
            {
                if (_threadNumList!=value)
                {
                    _threadNumList = value;
                    OnPropertyChanged("ThreadNumList");
                }
            } }
        /// <summary>  
        /// 描述
        /// </summary>  
        private string _description = "";
        [CustomDatagridColAttribute(ColumnType.TextBox, "描述", "Description")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// A null item leaves every command property null and loads no model. The commands are
        /// created before LoadModel runs. LoadModel ends by clearing IsModify, so a newly built row
        /// starts unmodified.
        /// </summary>
        public ProgramInfoViewModel(Program.IProgramItem programInItem)
        {
            #region 判断空值
            if (programInItem == null)
            {
                return;
            }
            #endregion
            this.Model = programInItem;
            this.EditProgramCommand   =   new UICommand(this.EditProgram);
            this.DeleteProgramCommand =   new UICommand(this.DeleteProgram);
            this.EditStrategyCommand  =   new UICommand(this.EditStrategy);
            this.DeleteStrategyCommand =  new UICommand(this.DeleteStrategy);
            this.EditParaCheckCommand  =  new UICommand(this.EditParaCheck);
            this.DeleteParaCheckCommand = new UICommand(this.DeleteParaChcek);
            
            this.EditAccomplishCommand  = new UICommand(this.EditAccomplish);
            this.DeleteAccomplishCommand = new UICommand(this.DeleteAccomplish);

            this.RetryConfigCommand = new UICommand(this.RetryCofig);
            this.DeleteRetryConfigCommand = new UICommand(this.DeleteRetryConfig);

            RetryStuffCommand = new UICommand(EditRetryStuff);
            DeleteRetryStuffCommand = new UICommand(DeleteRetryStuff);


            this.LoadModel();

        }
        private object DeleteStrategy(object[] paremeters)
        {
    
            return null;
        }
        private object EditStrategy(object[] paremeters)
        {
      
   
            // The strategy window edits the current IScriptStrategy through its own view model.
            // The row changes only if the window reports confirmation.
            ScriptStrategyViewModel scriptStrategyViewModel = new ScriptStrategyViewModel(IScriptStrategy);
            View.StrategyConfig strategyView  = new View.StrategyConfig(scriptStrategyViewModel);

            // ShowWindow returns a nullable bool. Only an explicit true counts, so closing the
            // window or a null result leaves the strategy untouched.
            var result = UICommon.WindowManage.ScadaWindowManager.ShowWindow(strategyView.CreateWindowSetting());
            if (result.HasValue && result.Value)
            {
                // SaveModel writes the window's edits into its model before that model becomes the
                // new strategy. Strategy is notified explicitly because its text is computed.
                // ChangeExcuteType then updates the retry columns for the new execute type.
                scriptStrategyViewModel.SaveModel();
                Program.IScriptStrategy iScripts = scriptStrategyViewModel.Model as Program.IScriptStrategy;
                IScriptStrategy = iScripts;
                OnPropertyChanged("Strategy");
                ChangeExcuteType();
                IsModify = true;
            }
            return null;
        }
        private object DeleteParaChcek(object[] paremeters)
        {
            ParameterCheck = string.Empty;
            return null;
        }
        private object EditParaCheck(object[] paremeters)
        {
      
            // The editor starts from the current check expression and receives an EventSender
            // variable built from newly created, empty event objects.
            var parameterWindow = new PythonEditWindow(new PythonEditWindowViewModel(ParameterCheck), "参数校验-编辑器");
            parameterWindow.Owner = System.Windows.Application.Current.MainWindow;
            parameterWindow.SetVariable("EventSender", new Program.ScriptsRule.EventSender(new Event.EventItem(), new Common.Event.EventValueArg()));

            parameterWindow.ShowDialog();
            ScriptObjectManager.GetInstance().Dispose();

            // A saved editor supplies EditorString; an unsaved one supplies its view model's
            // ProgramString. The ParameterCheck setter refreshes the title and IsModify only if
            // the text differs.
            ParameterCheck = parameterWindow.IsSave ? parameterWindow.EditorString : parameterWindow.PythonEditWindowViewModel.ProgramString;
          

          

            return null;
        }
        private object DeleteProgram(object[] paremeters)
        {
           
            // Clearing goes through the setter, so the program title also becomes empty and the
            // row is marked modified if it held text.
            ProgramString = string.Empty;
            return null;
        }
        private object EditAccomplish(object[] paremeters)
        {


    
            // Uses the same editor flow as EditParaCheck, applied to the completion expression.
            var parameterWindow = new PythonEditWindow(new PythonEditWindowViewModel(AccomplishExpress), "完成规则-编辑器");
            parameterWindow.Owner = System.Windows.Application.Current.MainWindow;
            parameterWindow.SetVariable("EventSender", new Program.ScriptsRule.EventSender(new Event.EventItem(), new Common.Event.EventValueArg()));
            parameterWindow.ShowDialog();

            ScriptObjectManager.GetInstance().Dispose();

            // The result goes through AccomplishExpress, which also sets the completion column
            // title to its first line.
            AccomplishExpress = parameterWindow.IsSave ? parameterWindow.EditorString : parameterWindow.PythonEditWindowViewModel.ProgramString;
          

           
            return null;
        }

        private object DeleteAccomplish(object[] paremeters)
        {
            AccomplishExpress = string.Empty;
            return null;
        }

        private object EditProgram(object[] paremeters)
        {
       
            // Uses the same editor flow, applied to the program script itself.
            var parameterWindow = new PythonEditWindow(new PythonEditWindowViewModel(ProgramString), "程序-编辑器");
            parameterWindow.Owner = System.Windows.Application.Current.MainWindow;
            parameterWindow.SetVariable("EventSender", new Program.ScriptsRule.EventSender(new Event.EventItem(), new Common.Event.EventValueArg()));
            parameterWindow.ShowDialog();
            ScriptObjectManager.GetInstance().Dispose();
            ProgramString = parameterWindow.IsSave ? parameterWindow.EditorString : parameterWindow.PythonEditWindowViewModel.ProgramString;
          
          
            return null;
        }
        private object EditRetryStuff(object[] paremeters)
        {
      
            // Uses the same editor flow, applied to the retry-condition script. This command is
            // bound to a column that is disabled unless ReteryRuleEnabled is true.
            var parameterWindow = new PythonEditWindow(new PythonEditWindowViewModel(RetryStuffString), "重试条件-编辑器");
            parameterWindow.Owner = System.Windows.Application.Current.MainWindow;
            parameterWindow.SetVariable("EventSender", new Program.ScriptsRule.EventSender(new Event.EventItem(), new Common.Event.EventValueArg()));

            parameterWindow.ShowDialog();
            ScriptObjectManager.GetInstance().Dispose();

            RetryStuffString = parameterWindow.IsSave ? parameterWindow.EditorString : parameterWindow.PythonEditWindowViewModel.ProgramString;
        
           
          
            return null;
        }

        /// <summary>
        /// Does nothing while the retry columns are disabled. On confirmation, the edited retry
        /// object replaces IRetry and RetryTitle is rebuilt. Any exception is caught and logged as
        /// a warning.
        /// </summary>
        private object RetryCofig(object[] parameters)
        {
            try
            {
                if (!ReteryRuleEnabled)
                {
                    return null;
                }

                RetryViewModel retryViewModel = new RetryViewModel(IRetry);
                RetryConfigView retryConfigView = new RetryConfigView(retryViewModel)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };

                // ShowDialog returns a nullable bool; only true applies the edits.
                var show = retryConfigView.ShowDialog();
                if (show == true)
                {
                    // The log script is read straight from the window's editor text, so it must be
                    // assigned before Save is called.
                    retryViewModel.LogScript = retryConfigView.LogEditor.Text;
                    retryViewModel.Save();
                    Program.IRetry iRetry  = retryViewModel.Model as Program.IRetry;
                    IRetry = iRetry;
                    // The IRetry setter rebuilds the title only when the reference changes. This
                    // call also covers the case where the same instance comes back.
                    UpdateReryConfig();
                }
            }
            catch (Exception e)
            {
                Logger.Warn("配置脚本失败"+e.Message);
            }
            return null;
        }


        private void UpdateReryConfig()
        {
            // The null-conditional calls turn a null IRetry into empty pieces, giving ";;".
            // Otherwise, for example, Enabled true, Count 3 and an interval that prints as 500
            // give "True;3;500".
            RetryTitle = IRetry?.Enabled.ToString() + ";" + IRetry?.Count.ToString() + ";" +
            IRetry?.Interval.ToString();
        }


        private object DeleteRetryConfig(object[] parameters)
        {
            // Replaces the retry settings with a new, disabled RetryStrategy. The IRetry setter
            // fills RetryTitle, which is then cleared so the column shows nothing.
            IRetry = new Program.RetryStrategy { Enabled = false };
            RetryTitle = string.Empty;
            return null;
        }

        private object DeleteRetryStuff(object[] parameters)
        {
            RetryStuffString = string.Empty;
            return null;
        }

        /// <summary>
        /// Copies the model into the row through the public setters, so titles and the retry-column
        /// flag are filled as a side effect. An exception is logged and leaves the remaining fields
        /// unset. IsModify is cleared at the end in every case.
        /// </summary>
        public override void LoadModel()
        {
            Program.IProgramItem program = this.Model as Program.IProgramItem;

            if (program == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                this.Used = program.Enable;
                // Name goes through IsUnique, so a name already used by another row in the parent
                // list is not applied.
                this.Name = program.Name;
                this.ProgramString = program.ScriptContent;
                IScriptStrategy = program.ScriptStrategy;
                ChangeExcuteType();
                // The ParameterCheck setter splits its value, which would throw on null. A missing
                // check expression is therefore set to empty in the model first.
                if(program.ParaCheckExpress == null)
                {
                    program.ParaCheckExpress = string.Empty;
                }
                ParameterCheck = program?.ParaCheckExpress;
                AccomplishExpress = program.AccomplishExpress;
                
                IRetry = program.Retry;
                // The retry-condition script is read from the retry object, so program.Retry must
                // be non-null here.
                RetryStuffString = IRetry.StuffScript;
                // A stored thread number of -1 is shown as "Auto", and any other number as its
                // digits. A number outside -1 to 99 is rejected by the setter, and the field keeps
                // its earlier value.
                ThreadNum = program.ScriptStrategy.ThreadNum.ToString().ToLower() == "-1" ? "Auto" : program.ScriptStrategy.ThreadNum.ToString();
                Description = program.Description;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            IsModify = false;
        }
        /// <summary>
        /// Writes the row back into the model, setting each field in order. An exception is logged
        /// and stops the remaining fields from being written.
        /// </summary>
        public override void SaveModel()
        {
            Program.IProgramItem program = this.Model as Program.IProgramItem;

            if (program == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {

                program.Enable = this.Used;
                program.Name = this.Name;
                program.ScriptContent = this.ProgramString;
                program.ScriptStrategy = IScriptStrategy;
                // "Auto" maps back to -1, matching LoadModel; any other text is parsed as an
                // integer, which the ThreadNum setter has kept within -1 to 99. ThreadNum must be
                // non-null here, so a row whose thread number was never accepted ends in the catch
                // below.
                program.ScriptStrategy.ThreadNum = ThreadNum.ToLower() == "auto" ? -1 : Convert.ToInt32(ThreadNum) ;
                program.ParaCheckExpress = this.ParameterCheck;
                program.AccomplishExpress = AccomplishExpress;
                // The retry-condition script is stored inside the retry object, so it is written
                // onto IRetry before that object is assigned to the model.
                IRetry.StuffScript = this.RetryStuffString; 
                program.Retry = IRetry;
                program.Description = this.Description;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }


        /// <summary>
        /// 判断当前的值在列表中是否唯一
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            // A null or empty name counts as not unique, so the Name setter never accepts one.
            if (string.IsNullOrEmpty(value))
                return false;


            ProgramInfosViewModel parent = this.Parent as ProgramInfosViewModel;
            // A row that has no parent list accepts any non-empty name.
            if (parent == null)
                return true;

      
            // Every child is checked, including this row. Assigning the current name again
            // therefore returns false, and the Name setter keeps the same value.
            foreach (UICommon.ViewModel.BaseViewModel vm in parent.ChildViewModels)
            {
                var tl = vm as ProgramInfoViewModel;
                if (tl.Name == value)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a new ProgramItem from the row's current values rather than copying this view
        /// model. New ScriptStrategy and RetryStrategy instances are passed to the existing
        /// objects' Clone methods, and the strings are assigned directly. The retry-condition
        /// script is first written onto the row's own IRetry, so that object changes as a side
        /// effect. The ThreadNum property is not applied to the copy.
        /// </summary>
        public object Clone()
        {
            IRetry.StuffScript = RetryStuffString;
            var scriptStr = new Program.ScriptStrategy();
            IScriptStrategy.Clone(scriptStr);
            var retry = new Program.RetryStrategy();
            IRetry.Clone(retry);
            var programItem = new Program.ProgramItem
            {
                Enable = Used,
                Name = Name,
                ScriptContent = ProgramString,
                ScriptStrategy = scriptStr,
                ParaCheckExpress = ParameterCheck,
                AccomplishExpress = AccomplishExpress,
                Retry = retry,
                Description = Description,
            };


            // The result is a program item, not a ProgramInfoViewModel, so callers must wrap it to
            // show it as a row.
            return programItem;
        }
    }
}
