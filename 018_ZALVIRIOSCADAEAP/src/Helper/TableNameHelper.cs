/*
 * Lists the table names of three entity types. Each name is the table name of a SugarTable
 * attribute on the type or a base type; a type without the attribute gives its class name instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Recipe.Models;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.TaskScheduler;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// EAP数据库中可查询的表（EapCommand.QueryEap）
    /// </summary>
    public static class TableNameHelper
    {
        public static List<string> GetTableNames()
        {
            return new[] { typeof(TaskItem), typeof(RecipeModel), typeof(TaskItem_Record) }
                .Select(TableName)
                .ToList();
        }

        private static string TableName(Type type)
        {
            return type.GetCustomAttribute<SugarTableAttribute>(true)?.TableName ?? type.Name;
        }
    }
}
