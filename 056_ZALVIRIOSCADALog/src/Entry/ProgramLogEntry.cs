/*
 * Program log record carrying a thread number, a script name and an indexed subsystem name, with
 * no table attribute given here.
 */
using ZALVIRIO.SCADA.DataHelper.Entities;
using ZALVIRIO.SCADA.SqlSugar;
using System;

namespace ZALVIRIO.SCADA.Log.Entry
{
    /// <summary>
    /// 程序日志
    /// </summary>
    public class ProgramLogEntry : BaseLogEntry
    {
        public override string ClassType
        {
            // Built from the full type name, a comma and the defining module's file name, and
            // assignments are discarded.
            get { return typeof(ProgramLogEntry).FullName + "," + typeof(ProgramLogEntry).Assembly.ManifestModule.Name; }
            set { }
        }
        /// <summary>
        /// 线程号
        /// </summary>
        public int ThreadNum { get; set; }
        /// <summary>
        /// 脚本名称
        /// </summary>
        public String ScriptName { get; set; }
        /// <summary>
        /// 子系统
        /// </summary>
        [DbColumn(IsIndex = true)]
        public String System { get; set; }
       
    }


   

}
