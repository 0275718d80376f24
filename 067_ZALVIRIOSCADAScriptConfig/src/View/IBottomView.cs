using System.Collections.Generic;

namespace ZALVIRIO.SCADA.ScriptConfig.View
{
    public enum BottomControlType
    {
        Error,
        Help
    }

    /// <summary>
    /// 编辑窗口底部的信息页(错误、帮助)
    /// </summary>
    public interface IBottomView
    {
        void ShowInfo(List<string> infos);

        void Close();
    }
}
