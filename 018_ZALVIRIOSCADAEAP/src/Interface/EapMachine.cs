/*
 * Base class for machines that exchange tag values with the project. Compare and DownloadTask read
 * and write tags by object path, and Alarm and DownRecipe call project commands by name through
 * reflection. Tag access swallows every exception, so a missing or non-tag path reads as null and
 * a failed write is skipped.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.EAP.Interface
{
    public abstract class EapMachine : IEap
    {
        private readonly IProject _project = ServerHostManager.GetServerHost().Project;

        /// <summary>
        /// 获取模组配置信息判断是否存在该标签的值（便于提取添加报警信息等操作）
        /// </summary>
        public virtual bool Compare(IDictionary<string, object> args)
        {
            // Returns false at the first key whose tag already equals the given value, else true;
            // empty input or unreadable tags give true. Equals on boxed values also compares type,
            // so a tag holding int 1 does not match a long 1.
            foreach (var kv in args)
            {
                var value = GetITagValue(kv.Key);
                if (value!=null&&value.Equals(kv.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 添加报警
        /// </summary>
        public void Alarm()
        {
            _project.Commands.TryGetValue  ("AlarmCommand",out IBaseCommand command);
            object[] p = {};
            command.GetType().GetMethod("AddAlarm").Invoke(command, p);
        }

        /// <summary>
        /// 下载配方
        /// </summary>
        public bool? DownRecipe(string fullName, string record)
        {
            _project.Commands.TryGetValue("RecipeCommand", out IBaseCommand command);
            object[] p = { fullName,record };
            // The as-cast turns any non-bool return value into null.
            return command.GetType().GetMethod("LoadToTag").Invoke(command, p) as bool?;
        }

        /// <summary>
        /// 下载任务
        /// 标签绑定数据 防止模组没有配置对外开放标签等操作
        /// </summary>
        public virtual void DownloadTask(IDictionary<string, object> taskdetails)
        {
            foreach (var kv in taskdetails)
            {
                SetITagValue(kv.Key, kv.Value);
            }
        }

        private object GetITagValue(string path)
        {
            try
            {
                var tag = _project.Objects[path] as ITag;
                return tag?.Value;
            }
            catch
            {
            }
            return null;
        }

        private void SetITagValue(string path,object value)
        {
            try
            {
                var tag = _project.Objects[path] as ITag;
                tag.Value = value;
            }
            catch
            {
            }
        }

    }
}
