using System;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// 枚数可能会根据功能需求进行调整，若未存在相应类型需在末尾添加
    /// </summary>
    public enum IconType
    {
        /// <summary>
        /// 源图片路径
        /// </summary>
        Custom,
        /// <summary>
        /// 插入
        /// </summary>
        Insert,
        /// <summary>
        /// 添加
        /// </summary>
        Add,
        /// <summary>
        /// 批量添加
        /// </summary>
        BatchAdd,
        /// <summary>
        /// 删除
        /// </summary>
        Delete,
        /// <summary>
        /// 保存
        /// </summary>
        Save,
        /// <summary>
        /// 关闭
        /// </summary>
        Close,
        /// <summary>
        /// 导入
        /// </summary>
        Import,
        /// <summary>
        /// 导出
        /// </summary>
        Export,
        /// <summary>
        /// 退出
        /// </summary>
        Exit,
        /// <summary>
        /// 消除
        /// </summary>
        LabelClear,
        /// <summary>
        /// 移动
        /// </summary>
        Move,
        /// <summary>
        /// 全选
        /// </summary>
        SelectedAll,
        /// <summary>
        /// 搜索
        /// </summary>
        Search,
        /// <summary>
        /// 修改
        /// </summary>
        Modify,
        /// <summary>
        /// 编辑
        /// </summary>
        Edit,
        /// <summary>
        /// 重命名
        /// </summary>
        Rename,
        /// <summary>
        /// 筛算
        /// </summary>
        Filter,
        /// <summary>
        /// 复制
        /// </summary>
        Copy,
        /// <summary>
        /// 粘贴
        /// </summary>
        Paste,
        /// <summary>
        /// 剪切
        /// </summary>
        Cut,
        /// <summary>
        /// 新增实体
        /// </summary>
        AddEntity,
        /// <summary>
        /// 新增标签
        /// </summary>
        AddLabel,
        /// <summary>
        /// 备份
        /// </summary>
        Backup,
        /// <summary>
        /// 检查
        /// </summary>
        Check,
        Closed,
        Dev,
        DevGroup,
        Favorites,
        Group,
        Installation,
        OpenFile,
        Play,
        Queue,
        /// <summary>
        /// 恢复
        /// </summary>
        Recovery,
        Warning,
		WebApi,
        /// <summary>
        /// 刷新
        /// </summary>
        Refresh,
        Earth,
        OK,
        MoveUp,
        MoveDown,
        Object,
        Property,
        Method,
        ParentObject,
        Command,
        Stop,
        Empty,
        Log,
        Recipe,
        EventGroup,
        Event,
        Notification,
        Database,
        Tree,
        About,
        BasicDelete,
        CancelSelectAll,
        ChangeDeviceProperty,
        Chemical_Plant_150px,
        ClearScreen,
        Configure,
        Controlaxis,
        Controlcancelallcoil,
        Yesdataswitch,
        DataLink,
        Database_32,
        DelTag,
        DeviceSet,
        DetailsTableModel,
        FormattedList,
        InsertItem,
        RealtyTrend,
        Device,
        Invalid,
        RecentlyWatched,
        FullScreen,
        Opposite,
        Refresh2,
        Run,
        SelectAll,
        SelectInvert,
        Start,
        Test,
        View,
        reload,
        保存,
        卡片预览,
        命令,
        对象,
        对象_1,
        属性,
        方法,
        模组,
        数据库,
        配置,
    }

    /// <summary>
    /// UI 界面显示的命令的类型
    /// </summary>
    [Flags]
    public enum UICommandType
    {
        /// <summary>
        /// Button类型
        /// </summary>
        Button = 0x01,
        /// <summary>
        /// MenuItem类型
        /// </summary>
        MenuItem = 0x02,
    }
}
