/*
 * User log record storing the module and user name alongside the base entry fields.
 */
using ZALVIRIO.SCADA.SqlSugar;
using System;

namespace ZALVIRIO.SCADA.Log.Entry
{
    /// <summary>
    /// 用户日志
    /// </summary>
    public class UserLogEntry : BaseLogEntry
    {
        public override string ClassType { 
            get { return typeof(UserLogEntry).FullName + "," + typeof(UserLogEntry).Assembly.ManifestModule.Name; } 
            // The empty setter means any assigned value is ignored in favour of this type's fixed
            // name.
            set { } }

        /// <summary>
        /// 模块
        /// </summary>
        public String Module { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public String UserName { get; set; }

       
    }


    


}
