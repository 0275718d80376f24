/*
 * Defines the abstract base for CNC devices. Its constructor stores the communication channel it
 * is given and fills ListenReg with a fixed set of monitored registers. Each register is keyed by
 * an internal string constant equal to its own identifier and carries a display type, an empty
 * unit and a Chinese label. Derived devices produce the actual values under these keys. Writing is
 * refused at this level: WriteReg returns false for every register and argument.
 */
using SCADA.Comm;
using SCADA.Drive;

namespace SCADA.CNC
{
    /// <summary>
    /// 必须继承至少一个<see cref="BaseDeviceAttribute"/>以表明当前设备的准入条件
    /// 认识条件可以是特征值,也可以是通过特征值组合OnQuerySerialNo函数而成的一个特征GUID
    /// </summary>
    public abstract class BaseCNCDevice : VirtualDevice
    {
        #region 监视的寄存器
        /// <summary>
        /// 设备序列号
        /// </summary>
        internal const string SeriesNo = nameof(SeriesNo);
        /// <summary>
        /// 主程序
        /// </summary>
        internal const string MainProgram = nameof(MainProgram);
        /// <summary>
        /// 当前控制轴数
        /// </summary>
        internal const string Axes = nameof(Axes);
        /// <summary>
        /// 实际进给率
        /// </summary>
        internal const string ActFeedRate = nameof(ActFeedRate);
        /// <summary>
        /// 最大轴数
        /// </summary>
        internal const string MaxAxes = nameof(MaxAxes);
        /// <summary>
        /// 系列
        /// </summary>
        internal const string Series = nameof(Series);
        /// <summary>
        /// NC版本
        /// </summary>
        internal const string Version = nameof(Version);
        /// <summary>
        /// 机械类型
        /// </summary>
        internal const string CncType = nameof(CncType);
        /// <summary>
        /// 当前程序
        /// </summary>
        internal const string CurrentProgram = nameof(CurrentProgram);
        /// <summary>
        /// 当前模式
        /// </summary>
        internal const string CurrentRunMode = nameof(CurrentRunMode);
        /// <summary>
        /// CNC执行状态
        /// </summary>
        internal const string Status = nameof(Status);
        /// <summary>
        /// 报警
        /// </summary>
        internal const string Alarm = nameof(Alarm);
        /// <summary>
        /// 急停
        /// </summary>
        internal const string Emergency = nameof(Emergency);
        /// <summary>
        /// 进给倍率
        /// </summary>
        internal const string OvFeedRate = nameof(OvFeedRate);
        /// <summary>
        /// 主轴倍率
        /// </summary>
        internal const string OvSpindleSpeed = nameof(OvSpindleSpeed);
        /// <summary>
        /// 实际主轴转速
        /// </summary>
        internal const string ActSpindleSpeed = nameof(ActSpindleSpeed);
        /// <summary>
        /// 开机时间,单位秒
        /// </summary>
        internal const string PowerOnTime = nameof(PowerOnTime);
        /// <summary>
        /// 切削时间
        /// </summary>
        internal const string AccumulateCuttingTime = nameof(AccumulateCuttingTime);
        /// <summary>
        /// 最后CYCLE切削时间
        /// </summary>
        internal const string CuttingTimePerCycle = nameof(CuttingTimePerCycle);
        /// <summary>
        /// 工作时间
        /// </summary>
        internal const string WorkTime = nameof(WorkTime);
        /// <summary>
        /// 切削数量
        /// </summary>
        internal const string PartCount = nameof(PartCount);
        /// <summary>
        /// 需求切削数量
        /// </summary>
        internal const string RequirePartCount = nameof(RequirePartCount);
        /// <summary>
        /// 总工件数
        /// </summary>
        internal const string TotalpartCount = nameof(TotalpartCount);
        /// <summary>
        /// 报警消息
        /// </summary>
        internal const string AlarmMessage = nameof(AlarmMessage);
        /// <summary>
        /// 刀号
        /// </summary>
        internal const string ToolNumber = nameof(ToolNumber);
        #endregion
        /// <summary>
        /// CNC设备
        /// </summary>
        /// <param name="comm"></param>
        protected BaseCNCDevice(IComm comm)
        {
            //提供一个默认的通信接口
            Comm = comm;

            //添加监视寄存器
            ListenReg.Add(SeriesNo, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "序列号" }, RegName = SeriesNo });
            // Each entry passes the same constant both as the key and as RegName, so the two
            // always agree; renaming one without the other would split the lookup key from the
            // reported name.
            ListenReg.Add(Series, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "系列" }, RegName = Series });
            // Axes uses RegViewType.Default, whereas MaxAxes just below is typed Int32, so the two
            // axis counts may be displayed differently.
            ListenReg.Add(Axes, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Default, Unit = "", Annotation = "当前控制轴数" }, RegName = Axes });
            // The label here reads "机床类型", while the constant's own doc says "机械类型"; the label is
            // what goes into the RegAnnotation.
            ListenReg.Add(CncType, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "机床类型" }, RegName = CncType });
            //0表示车削，1表示车削主轴，2表示车削辅助轴，3表示铣削，4表示圆柱研磨，5表示平面研磨
            ListenReg.Add(MaxAxes, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "最大轴数" }, RegName = MaxAxes });
            // Version is kept as a string, so derived devices should report it as text rather than
            // as a number.
            ListenReg.Add(Version, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "NC版本" }, RegName = Version });
            // Mode, program name, run status and alarm flag are all typed as strings, so derived
            // devices supply them as text.
            ListenReg.Add(CurrentRunMode, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "当前模式" }, RegName = CurrentRunMode });
            ListenReg.Add(CurrentProgram, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "当前程序名称" }, RegName = CurrentProgram });
            ListenReg.Add(Status, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "运行状态" }, RegName = Status });
            ListenReg.Add(Alarm, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "报警" }, RegName = Alarm });
            // The label defines the value codes derived devices should report: 0 normal, 1
            // emergency stop, 2 reset.
            ListenReg.Add(Emergency, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Default, Unit = "", Annotation = "急停状态 0:正常 1:急停 2:复位" }, RegName = Emergency });
            // Both override registers are typed Float. Their labels say "预设", while the constant
            // docs call them 倍率 (override rate).
            ListenReg.Add(OvFeedRate, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Float, Unit = "", Annotation = "预设进给率" }, RegName = OvFeedRate });
            ListenReg.Add(OvSpindleSpeed, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Float, Unit = "", Annotation = "预设主轴转速" }, RegName = OvSpindleSpeed });
            // Actual feed rate is a Float, but actual spindle speed on the next entry is an Int32,
            // so fractional spindle speeds are not expected.
            ListenReg.Add(ActFeedRate, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Float, Unit = "", Annotation = "实际进给率" }, RegName = ActFeedRate });
            ListenReg.Add(ActSpindleSpeed, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "实际主轴转速" }, RegName = ActSpindleSpeed });
            // The four time registers from here to WorkTime are Int32 with seconds stated in the
            // label. The Unit field stays empty, so the unit is visible only through the
            // annotation text.
            ListenReg.Add(PowerOnTime, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "开机时间(秒)" }, RegName = PowerOnTime });
            ListenReg.Add(AccumulateCuttingTime, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "切削时间(秒)" }, RegName = AccumulateCuttingTime });
            ListenReg.Add(CuttingTimePerCycle, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "Cycle time(秒)" }, RegName = CuttingTimePerCycle });
            ListenReg.Add(WorkTime, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "加工时间(秒)" }, RegName = WorkTime });
            // The three part counters (current, required, total) are all Int32. TotalpartCount
            // keeps its lowercase "p", and that spelling is the actual key string.
            ListenReg.Add(PartCount, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "工件数" }, RegName = PartCount });
            ListenReg.Add(RequirePartCount, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "需求工件数" }, RegName = RequirePartCount });
            ListenReg.Add(TotalpartCount, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.Int32, Unit = "", Annotation = "总工件数" }, RegName = TotalpartCount });
            // AlarmMessage holds the alarm text, separate from the Alarm status registered above.
            ListenReg.Add(AlarmMessage, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "报警内容" }, RegName = AlarmMessage });
            // The tool number is registered as a string, not an integer, so derived devices can
            // report non-numeric tool identifiers.
            ListenReg.Add(ToolNumber, new RegInfo { Comment = new RegAnnotation { ViewType = RegViewType.String, Unit = "", Annotation = "当前刀号" }, RegName = ToolNumber });

        }

        /// <summary>
        /// Ignores regName and params entirely, so any write to any register of a CNC device
        /// reports failure unless a subclass overrides this.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            // The cast from bool compiles only because ExecuteResult<bool> defines a conversion
            // operator from bool.
            return (ExecuteResult<bool>)false;
        }
    }
}
