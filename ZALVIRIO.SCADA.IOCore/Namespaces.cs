// 以下命名空间由界面与运行时引用，在此声明以便引用可解析。
namespace ZALVIRIO.SCADA.IOCore.Tag.Extra { public static class ExtraTagNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Tag.Multi { public static class MultiTagNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.IO { public static class IONamespace { } }
namespace ZALVIRIO.SCADA.IOCore.IOSource { public static class IOSourceNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Manager { public static class ManagerNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Plugins { public static class PluginsNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Channels { public static class ChannelsNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Drivers { public static class DriversNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Networks { public static class NetworksNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Nodes { public static class NodesNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.BaseModel { public static class BaseModelNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Variable { public static class VariableNamespace { } }
namespace ZALVIRIO.SCADA.IOCore.Common { public static class CommonNamespace { } }
