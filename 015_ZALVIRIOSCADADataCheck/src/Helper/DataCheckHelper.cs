/*
 * Static helpers that classify tags and look them up in the running server's project object table.
 * Analog tags are recognized by interface, while digital and string tags are recognized by their
 * ClassType text, so a tag can fall in none of the groups. IsRunner reads the project's
 * DataCheckCommand object and turns any failure into false.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataCheck.Helper
{
    public class DataCheckHelper
    {
        public static bool IsAnalog(ITag tag)
        {
            return tag is IRealTag;
        }

        public static bool IsDigital(ITag tag)
        {
            if (null == tag)
                return false;

            string type = ((IBaseObject)tag).ClassType;

            // Matching is exact and case-sensitive against the two class names; any other
            // ClassType, such as a real tag's, gives false.
            if (Equals(type, "BoolIOTag") || Equals(type, "BoolTag"))
            {
                return true;
            }
            return false;
        }

        public static bool IsString(ITag tag)
        {
            if (null == tag)
                return false;

            string type = ((IBaseObject)tag).ClassType;

            if (Equals(type, "StringIOTag") || Equals(type, "StringTag"))
            {
                return true;
            }
            return false;
        }

        public static ITag GetTag(string tagPath)
        {
            if (string.IsNullOrEmpty(tagPath))
                return null;

            IBaseObject tag;
            // A missing path leaves tag null, and an object that is not an ITag also yields null,
            // so callers see the same null for both cases.
            ServerHostManager.GetServerHost().Project.Objects.TryGetValue(tagPath, out tag);
            return tag as ITag;
        }


        public static bool IsTag(string tagPath, out ITag tag)
        {
            tag = null;
            if (string.IsNullOrEmpty(tagPath))
                return false;
            ITag jTag = ServerHostManager.GetServerHost().Project.Objects[tagPath] as ITag;

            if (null != jTag)
            {
                tag = jTag;
            }

            return tag != null;
        }

        /// <summary>
        /// 验证是否主采
        /// </summary>
        /// <returns></returns>
        public static bool IsRunner()
        {
            try
            {
                // A missing object, or one of another type, ends in an exception that the catch
                // turns into false.
                var datacheckCommand = ServerHostManager.GetServerHost().Project.Objects["DataCheckCommand"] as DataCheckCommand;
                return datacheckCommand.IsRunner();
            }
            catch(Exception exp)
            {
                Logger.WarnException(exp);
                
                return false;
            }
        }

        internal static string GetDefaultKey(string linkAlarmPath, string alarmRuleType, string alarmType)
        {
            // Parts are joined with no separator: ("IO.T1", "Limit", "High") gives
            // "IO.T1LimitHigh", and a null part adds nothing.
            return string.Format("{0}{1}{2}", linkAlarmPath, alarmRuleType, alarmType);
        }
    }
}
