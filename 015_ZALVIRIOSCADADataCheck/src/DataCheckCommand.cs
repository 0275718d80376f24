/*
 * Script-callable checks that test raw values, or the current values of tags, against check items
 * looked up by full name in the project's object table. Each method resolves the rule name through
 * _project.Objects, casts it to DataCheckItem and calls its single-argument Check, which C#
 * overload resolution picks over the overload with the optional server parameter. The And forms
 * stop at the first failure and the Or forms at the first success. The Pair forms match the i-th
 * rule name to the i-th value or path. Any exception is logged as a warning and turned into false,
 * including a rule name whose object is not a DataCheckItem, since the cast then yields null.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckCommand : BaseObject, Common.Command.IBaseCommand
    {
        private readonly DataCheckServer _server;

        private IProject _project;   

        public DataCheckCommand(DataCheckServer server, string name = "DataCheckCommand")
        {
            Name = "DataCheckCommand";
            this._server = server;
            // The project is read once, here, so the command keeps using the project that was
            // current when the server's Init created it.
            _project = ServerHostManager.GetServerHost().Project;
        }

        public bool IsRunner()
        {
            return true;
        }

        #region 校验API

        /// <summary>
        /// An unknown rule name returns false before any value is tested. An empty value collection
        /// returns true because the loop never meets a failure. Example: with values {5, 50} and a
        /// rule that accepts only 5, the loop stops at 50 and returns false.
        /// </summary>
        [Script(VisibleLevel.Normal, "值组和规则校验,数组所有的值都符合校验规则返回true结果", "fullName:校验规则的全路径名（string）", "value:校验值组(object[])", "返回：校验结果（bool）")]
        [API]
        public bool CheckValueAnd(string fullName, ICollection<object> value)
        {
            if (!_project.Objects.ContainsKey(fullName))
            {
                return false;
            }
            try
            {
                DataCheckItem item = _project.Objects[fullName] as DataCheckItem;
                foreach (object val in value)
                {
                    if (!item.Check(val))
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckValueAnd Error:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as one value passes; an empty collection, an unknown rule name or
        /// an exception all give false. Example: with values {50, 5} and the same rule, the second
        /// value passes.
        /// </summary>
        [Script(VisibleLevel.Normal, "值组或规则校验，数组一个值都符合校验规则返回true结果", "fullName:校验规则的全路径名（string）", "value:校验值组(object[])", "返回：校验结果（bool）")]
        [API]
        public bool CheckValueOr(string fullName, ICollection<object> value)
        {
            if (!_project.Objects.ContainsKey(fullName))
            {
                return false;
            }
            try
            {
                DataCheckItem item = _project.Objects[fullName] as DataCheckItem;
                foreach (object val in value)
                {
                    if (item.Check(val))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckValueOr Error:" + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Each path is looked up as a project object, and that tag's current Value is checked.
        /// Paths that are not in the project are skipped rather than failing, so a list of only
        /// unknown paths returns true, just like an empty list. A path that names a non-tag object
        /// makes the cast yield null; the Value access then throws and the result is false.
        /// </summary>
        [Script(VisibleLevel.Normal, "变量路径组和规则校验,变量路径集合所有的值都符合校验规则返回true结果", "fullName:校验规则的全路径名（string）", "路径组:校验值(string)", "返回：校验结果（bool）")]
        [API]
        public bool CheckPathAnd(string fullName, ICollection<string> Paths)
        {
            if (!_project.Objects.ContainsKey(fullName))
            {
                return false;
            }
            try
            {
                DataCheckItem item = _project.Objects[fullName] as DataCheckItem;
                foreach (string val in Paths)
                {
                    if (_project.Objects.ContainsKey(val))
                    {
                        Common.ITag t = _project.Objects[val] as Common.ITag;
                        if (!item.Check(t.Value))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckPathAnd Error:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// As in CheckPathAnd, unknown paths are skipped; here that means they can never make the
        /// result true, so an empty or all-unknown list returns false.
        /// </summary>
        [Script(VisibleLevel.Normal, "变量路径组或规则校验，变量路径集合一个值符合校验规则返回true结果", "fullName:校验规则的全路径名（string）", "路径组:校验值(string)", "返回：校验结果（bool）")]
        [API]
        public bool CheckPathOr(string fullName, ICollection<string> Paths)
        {
            if (!_project.Objects.ContainsKey(fullName))
            {
                return false;
            }
            try
            {
                DataCheckItem item = _project.Objects[fullName] as DataCheckItem;
                foreach (string val in Paths)
                {
                    if (_project.Objects.ContainsKey(val))
                    {
                        Common.ITag t = _project.Objects[val] as Common.ITag;
                        if (item.Check(t.Value))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckPathOr Error:" + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// More rule names than values returns false up front, and values beyond the rule count are
        /// ignored. A rule name that is missing from the project fails the whole check. Example:
        /// rules {A, B} with values {1, 2, 3} check A against 1 and B against 2, and 3 is never
        /// looked at.
        /// </summary>
        [Script(VisibleLevel.Normal, "规则值对和规则校验,一个值对应一个规则，所有的值都符合校验规则返回true结果", "fullName:校验规则的全路径名（string[]）", "数值组:校验值(object)", "返回：校验结果（bool）")]
        [API]
        public bool CheckValueAndPair(ICollection<string> fullNames, ICollection<object> values)
        {
            if (fullNames.Count > values.Count)
            {
                return false;
            }
            try
            {
                // Copying to lists gives index access, which ICollection lacks, so that rule i can
                // be paired with value i.
                List<string> _ruleNames = fullNames.ToList();
                List<object> objs = values.ToList();
                for (int i = 0; i < _ruleNames.Count; i++)
                {
                    if (!_project.Objects.ContainsKey(_ruleNames[i]))
                    {
                        return false;
                    }
                    DataCheckItem item = _project.Objects[_ruleNames[i]] as DataCheckItem;
                    if (!item.Check(objs[i]))
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckValueAndPair Error:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The counts are not compared first: with fewer values than rules, reading past the end
        /// throws, and the caught exception gives false unless an earlier pair has already passed.
        /// A rule name missing from the project returns false at once, even if a later pair would
        /// pass.
        /// </summary>
        [Script(VisibleLevel.Normal, "规则值对或规则校验,一个值对应一个规则，一个值符合校验规则返回true结果", "fullName:校验规则的全路径名（string[]）", "数值组:校验值(object)", "返回：校验结果（bool）")]
        [API]
        public bool CheckValueOrPair(ICollection<string> fullNames, ICollection<object> values)
        {
            List<string> _ruleNames = fullNames.ToList();
            List<object> objs = values.ToList();
            try
            {
                for (int i = 0; i < fullNames.Count; i++)
                {
                    if (!_project.Objects.ContainsKey(_ruleNames[i]))
                    {
                        return false;
                    }
                    DataCheckItem item = _project.Objects[_ruleNames[i]] as DataCheckItem;
                    if (item.Check(objs[i]))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckValueOrPair Error:" + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Both the rule name and the path at each index must exist in the project, or the result
        /// is false. Unlike CheckPathAnd, an unknown path counts as a failure here, not a skip.
        /// Paths beyond the rule count are ignored.
        /// </summary>
        [Script(VisibleLevel.Normal, "规则变量路径对和规则校验,一个值对应一个规则，所有的值都符合校验规则返回true结果", "fullName:校验规则的全路径名（string[]）", "路径组:校验值(string)", "返回：校验结果（bool）")]
        [API]
        public bool CheckPathAndPair(ICollection<string> fullNames, ICollection<string> paths)
        {
            if (fullNames.Count > paths.Count)
            {
                return false;
            }
            try
            {
                List<string> _ruleNames = fullNames.ToList();
                List<string> objs = paths.ToList();
                for (int i = 0; i < fullNames.Count; i++)
                {
                    if (!_project.Objects.ContainsKey(_ruleNames[i]))
                    {
                        return false;
                    }
                    if (!_project.Objects.ContainsKey(objs[i]))
                    {
                        return false;
                    }
                    DataCheckItem item = _project.Objects[_ruleNames[i]] as DataCheckItem;

                    Common.ITag t = _project.Objects[objs[i]] as Common.ITag;
                    if (!item.Check(t.Value))
                    {
                        return false;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckPathAndPair Error:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// An unknown rule name ends the check with false, while an unknown path only skips that
        /// pair. With fewer paths than rules, indexing past the end throws, and the caught
        /// exception gives false unless an earlier pair has passed.
        /// </summary>
        [Script(VisibleLevel.Normal, "规则变量路径对或规则校验,一个值对应一个规则，一组校验值符合校验规则返回true结果", "fullName:校验规则的全路径名（string[]）", "路径组:校验值(string)", "返回：校验结果（bool）")]
        [API]
        public bool CheckPathOrPair(ICollection<string> fullNames, ICollection<string> paths)
        {
            try
            {
                List<string> _ruleNames = fullNames.ToList();
                List<string> objs = paths.ToList();
                for (int i = 0; i < fullNames.Count; i++)
                {
                    if (!_project.Objects.ContainsKey(_ruleNames[i]))
                    {
                        return false;
                    }
                    if (!_project.Objects.ContainsKey(objs[i]))
                    {
                        continue;
                    }
                    DataCheckItem item = _project.Objects[_ruleNames[i]] as DataCheckItem;

                    Common.ITag t = _project.Objects[objs[i]] as Common.ITag;
                    if (item.Check(t.Value))
                    {
                        return true;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Logger.Warn("CheckPathOrPair Error:" + ex.Message);
                return false;
            }
            return false;
        }

        #endregion 校验API
    }
}
