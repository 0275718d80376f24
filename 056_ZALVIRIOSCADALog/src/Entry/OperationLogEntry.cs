/*
 * Operation log record mapped to the OperationLog table, adding the user name and the performed
 * operation to the base entry.
 */
using ZALVIRIO.SCADA.SqlSugar;
using System;

namespace ZALVIRIO.SCADA.Log.Entry
{
    /// <summary>
    /// 操作日志
    /// </summary>
    [SugarTable("OperationLog")]
    public class OperationLogEntry : BaseLogEntry
    {
        public override string ClassType { 
            get { return typeof(OperationLogEntry).FullName + "," + typeof(OperationLogEntry).Assembly.ManifestModule.Name; } 
            // The empty setter discards assigned values, so ClassType always reports this type.
            set { } }
        /// <summary>
        /// 用户名
        /// </summary>
        public String UserName { get; set; }
        /// <summary>
        /// 操作
        /// </summary>
        public String Operation { get; set; }
    }
}
