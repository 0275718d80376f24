/*
 * Completion lists and member descriptions for an IronPython console, computed by evaluating text
 * in one shared engine and scope or by looking names up in the ScriptObjectManager tree. The
 * constructor seeds the scope with mellaria (only when the project has a script object) and
 * loglevel, then binds command nodes as variables. GenerateCompletionData takes one of three
 * paths: property names after the second argument's opening quote of mellaria.GetPropertyValue or
 * SetPropertyValue; child names of a script group while a quote is open; otherwise members of the
 * last dotted word, found by CLR reflection or Python dir(). Descriptions prefer tree-node
 * tooltips and fall back to evaluating __doc__. UpdataObject runs definition-like lines in the
 * same scope on a background task, so later lookups can see the new names.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.ScriptConfig.ScriptObject;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.ScriptConfig
{
    /// <summary>
    /// Code completion over CLR types.
    /// </summary>
    /// <remarks>
    /// It's a minimal example, it doesn't work with aliases,
    /// some Python constructs, it's only intended for a basic demo.
    /// </remarks>
    public class PythonConsoleCompletionDataProvider
    {
        /// <summary>
        /// True while this provider is running its own text in the shared scope. It is volatile, so
        /// a read on another thread sees the latest write without a lock.
        /// </summary>
        internal volatile bool AutocompletionInProgress = false;
        /// <summary>
        /// Backs ExcludeCallables. It is read only by GenerateCompletionData.
        /// </summary>
        private bool excludeCallables = false;

        internal ScriptEngine PythonEngine
        {
            get;
            set;
        }
        internal ScriptScope Scope
        {
            get;
            set;
        }

        public bool ExcludeCallables
        {
            get
            {
                return excludeCallables;
            }

            set
            {
                excludeCallables = value;
            }
        }

        /// <summary>
        /// Root groups for completion, filled by IntiScriptObjects. FindRootGroup searches them in
        /// list order.
        /// </summary>
        public List<ScriptObjectGroup> ScriptObjGroups { get; set; } = new List<ScriptObjectGroup>();
        /// <summary>
        /// Group 1 lazily captures the first argument up to the comma before the second argument's
        /// opening double quote. For mellaria.GetPropertyValue("Plant.Pump1", " it captures
        /// "Plant.Pump1" with its quotes, which callers strip off to get a tree-node key.
        /// </summary>
        const string ExpressionPattern = @"mellaria\.[G|S]etPropertyValue\s*\((.*?),\s*""";

        public PythonConsoleCompletionDataProvider()
        {
            // Project may be null. In that case scriptObj is null and mellaria is never defined.
            var scriptObj = Common.ServerHostManager.GetServerHost().Project?.ScriptObject;
            var dict = new Dictionary<string, object>();
            // mellaria is defined only when the project has a script object. loglevel is always
            // defined.
            if (scriptObj != null)
            {
                dict.Add("mellaria", scriptObj);
            }
            dict.Add("loglevel", new loglevel());

            PythonEngine = IronPython.Hosting.Python.CreateEngine(dict);
            // The script DLL paths come first in the list and the engine's default paths are
            // appended. An import therefore searches the script DLL folders first.
            var search = ZALVIRIO.SCADA.Common.Helper.PythonScriptHelper.GetScriptDllPath();
            search.AddRange(PythonEngine.GetSearchPaths());
            PythonEngine.SetSearchPaths(search);
            // The scope is built from the same dictionary, so mellaria and loglevel are visible to
            // evaluated text.
            Scope = PythonEngine.CreateScope(dict);
            // This must run after Scope is assigned, because command nodes are written into Scope.
            IntiScriptObjects();
        }

        /// <summary>
        /// Both completion and description evaluate text in this Scope, so a variable set here
        /// becomes completable.
        /// </summary>
        public void SetVariable(string key, object value)
        {
            Scope.SetVariable(key, value);
        }

        /// <summary>
        /// Walks every tree node. Groups with the object display name become completion roots.
        /// Command nodes whose FullName is a key of project.Commands are bound under that FullName,
        /// in both the runtime globals and the scope. Other nodes are ignored.
        /// </summary>
        private void IntiScriptObjects()
        {
            var project = Common.ServerHostManager.GetServerHost().Project;
            foreach (var g in ScriptObjectManager.GetInstance().GetScriptTreeNodes().Values)
            {
                if (g.DisplayName == "对象")
                {
                    ScriptObjGroups.Add(g);
                }
                else if (g.DisplayName == "命令" && project.Commands.ContainsKey(g.FullName))
                {
                    PythonEngine.Runtime.Globals.SetVariable(g.FullName, project.Commands[g.FullName]);
                    Scope.SetVariable(g.FullName, project.Commands[g.FullName]);
                }
            }
        }

        /// <summary>
        /// Gets all autocompletion items for the given statement.
        /// </summary>
        /// <param name="line">The text, representing the statement.</param>
        /// <returns></returns>
        public ICompletionData[] GenerateCompletionData(string line)
        {
            List<PythonCompletionData> items = new List<PythonCompletionData>();

            // A line ending in a quote gets property names only when the quote count is odd,
            // meaning a string has just been opened.
            if (line.Last() == '\'' || line.Last() == '"')
            {
                if (IsStrInQuotes(line))//判断是否在引号内
                {
                    var matches = Regex.Matches(line, ExpressionPattern);
                    if (matches != null && matches.Count > 0)
                    {
                        var reResult = matches[matches.Count - 1];
                        var match = reResult.Groups[0].Value;
                        // The last match must end the line, so the cursor sits right after the
                        // opening quote of the second argument. For `v =
                        // mellaria.GetPropertyValue("Plant.Pump1", "` the match ends the line. A
                        // call followed by more text yields nothing.
                        if (line.EndsWith(match))
                        {
                            // Text after any comma inside group 1 is dropped, and single and
                            // double quotes are removed. `'Plant.Pump1'` becomes the tree key
                            // Plant.Pump1.
                            string path = reResult.Groups[1].Value.Split(',')[0].Trim().Replace("'", "");
                            path = path.Replace(@"""", "");
                            // isGet is true only for GetPropertyValue. For SetPropertyValue,
                            // GetPropertyItems narrows the children it lists.
                            GetPropertyItems(path, match.Contains("mellaria.GetPropertyValue"), items);
                        }
                    }
                }
            }
            else if (!IsMellariaObjOrCmd(line, items))
            {
                // GetName gives the last dotted word with one trailing dot removed. `x =
                // mellaria.Objects.` becomes `mellaria.Objects`.
                var name = GetName(line);
                if (excludeCallables && name.Contains(')'))
                {
                    return null;
                }

                double res;
                // A numeric word such as "5.0" has no members to list, so the method returns null
                // instead of an array. Callers must accept a null result.
                if (double.TryParse(name, out res))
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(name))
                {
                    // The output stream is saved before running any text. Both catches swallow
                    // exceptions, so the restore at the end is reached unless a thread abort that
                    // was not reset continues past its catch.
                    var savedOutput = Scope.Engine.Runtime.IO.OutputStream;
                    try
                    {
                        AutocompletionInProgress = true;
                        Type type = TryGetType(name);
                        // Objects whose CLR type is in IronPython.Runtime or is a COM wrapper are
                        // listed with Python dir() instead of reflection. The dir() path is also
                        // used when the type lookup fails.
                        if (type != null && type.Namespace != "IronPython.Runtime" && type.Name != "__ComObject")
                        {
                            PopulateFromCLRType(items, type, name);
                        }
                        else
                        {
                            // The word is run as Python code, so any side effect of evaluating it
                            // happens here. For example, "mellaria" becomes "dir(mellaria)".
                            string dirCommand = "dir(" + name + ")";
                            object d = Scope.Engine.CreateScriptSourceFromString(dirCommand, Microsoft.Scripting.SourceCodeKind.Statements).Execute(Scope);
                            AutocompletionInProgress = false;

                            // If the result is not a PythonList, list is null and the foreach
                            // throws. The generic catch then swallows that, and only the items
                            // added so far are returned.
                            IronPython.Runtime.PythonList list = d as IronPython.Runtime.PythonList;
                            foreach (var m in list)
                            {
                                // Every dir() entry gets the method icon and isInstance false,
                                // whether it names a method or an attribute.
                                items.Add(new PythonCompletionData((string)m, name, PythonEngine, false, ScriptObjectManager.GetImageSource(ImageType.Method)));
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException ex)
                    {
                        // An abort caused by a console keyboard interrupt is reset so this thread
                        // keeps running. Any other ThreadAbortException is raised again at the end
                        // of this catch.
                        if (ex.ExceptionState is Microsoft.Scripting.KeyboardInterruptException)
                        {
                            System.Threading.Thread.ResetAbort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    Scope.Engine.Runtime.IO.SetOutput(savedOutput, Encoding.UTF8);
                    AutocompletionInProgress = false;
                }
            }


            return items.ToArray();
        }

        /// <summary>
        /// Lists the children of the tree node keyed by path. An unknown path adds nothing.
        /// IsExpandedChanged(true) is called on the node and on each child before their
        /// ChildViewModels are read. For Get, every child is listed. For Set, only children with
        /// more than one child view model are listed.
        /// </summary>
        private void GetPropertyItems(string path, bool isGet, List<PythonCompletionData> items)
        {
            if (ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(path))
            {
                var node = ScriptObjectManager.GetInstance().TreeNodes[path];

                node.IsExpandedChanged(true);

                foreach (ScriptObjectGroup child in node.ChildViewModels)
                {
                    child.IsExpandedChanged(true);
                    if (isGet || child.ChildViewModels.Count > 1)
                    {
                        items.Add(new PythonCompletionData(child.Name, path, PythonEngine, false, ScriptObjectManager.GetImageSource(ImageType.Property)));
                    }
                }
            }
        }

        /// <summary>
        /// Gets type at runtime.
        /// </summary>
        /// <param name="name">Variable, which type we want to find out.</param>
        /// <returns></returns>
        protected Type TryGetType(string name)
        {
            // "mellaria" becomes "mellaria.GetType()", which runs in the scope. The method returns
            // null when evaluation throws or when the result is not a Type.
            string typeCommand = name + ".GetType()";
            object type_o = null;
            try
            {
                type_o = Scope.Engine.CreateScriptSourceFromString(typeCommand, Microsoft.Scripting.SourceCodeKind.Statements).Execute(Scope);
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                if (ex.ExceptionState is Microsoft.Scripting.KeyboardInterruptException)
                {
                    System.Threading.Thread.ResetAbort();
                }
            }
            catch
            {
            }

            return type_o as Type;
        }

        /// <summary>
        /// Populates autocompletion items from the provided CLR type.
        /// </summary>
        /// <param name="items">List to populate.</param>
        /// <param name="type">Type to use for reflection.</param>
        /// <param name="name">Variable name in the real code.</param>
        protected void PopulateFromCLRType(List<PythonCompletionData> items, Type type, string name)
        {
            // Types that ScriptObjectManager recognises list only their registered members, so
            // reflection and the sort below are skipped.
            if (CheckIsMELLARIAObject(items, type, name))
            {
                return;
            }

            // Holds names already added, so overloads appear once. Methods are added first, which
            // means a property or field sharing a method's name is dropped.
            List<string> added = new List<string>();

            var methods = type.GetMethods();
            var properties = type.GetProperties();
            var fields = type.GetFields();


            foreach (var m in methods)
            {
                // Excludes compiler-generated accessor and event methods (get_, set_, add_,
                // remove_) and any name starting with a double underscore.
                if (m.IsPublic
                 && m.Name.IndexOf("get_") != 0
                 && m.Name.IndexOf("set_") != 0
                 && m.Name.IndexOf("add_") != 0
                 && m.Name.IndexOf("remove_") != 0
                 && m.Name.IndexOf("__") != 0
                 && !added.Contains(m.Name))
                {
                    added.Add(m.Name);
                    // isInstance true makes GenerateDescription look up the doc as
                    // type(stub).item.__doc__.
                    items.Add(new PythonCompletionData(m.Name, name, PythonEngine, true, ScriptObjectManager.GetImageSource(ImageType.Method)));
                }
            }

            foreach (var p in properties)
            {
                if (!added.Contains(p.Name))
                {
                    added.Add(p.Name);
                    items.Add(new PythonCompletionData(p.Name, name, PythonEngine, true, ScriptObjectManager.GetImageSource(ImageType.Property)));
                }
            }

            foreach (var f in fields)
            {
                if (!added.Contains(f.Name))
                {
                    added.Add(f.Name);
                    items.Add(new PythonCompletionData(f.Name, name, PythonEngine, true, ScriptObjectManager.GetImageSource(ImageType.Property)));
                }
            }
            // Sorts the whole list with culture-aware string comparison, including any items that
            // were already in it before this call.
            items.Sort(delegate (PythonCompletionData x, PythonCompletionData y)
            {
                return x.Text.CompareTo(y.Text);
            });
        }

        /// <summary>
        /// Returns true only when IsScriptType recognises the type. The registered members are then
        /// added once per name, with isInstance false, so their descriptions come from the tree
        /// lookup.
        /// </summary>
        private bool CheckIsMELLARIAObject(List<PythonCompletionData> items, Type type, string name)
        {
            bool isObject = false;
            ClassInfo info;
            if (ScriptObjectManager.GetInstance().IsScriptType(type, out info))
            {
                List<string> added = new List<string>();
                isObject = true;
                foreach (var v in info.MemberInfoAndAttrs)
                {
                    if (!added.Contains(v.Key.Name))
                    {
                        items.Add(new PythonCompletionData(v.Key.Name, name, PythonEngine, false, GetImageType(v.Key)));
                        added.Add(v.Key.Name);
                    }
                }
            }

            return isObject;
        }

        /// <summary>
        /// Properties and fields get the property icon. Every other member kind gets the method
        /// icon.
        /// </summary>
        private ImageSource GetImageType(MemberInfo info)
        {
            if (info.MemberType == MemberTypes.Property || info.MemberType == MemberTypes.Field)
            {
                return ScriptObjectManager.GetImageSource(ImageType.Property);
            }
            else
            {
                return ScriptObjectManager.GetImageSource(ImageType.Method);
            }
        }

        /// <summary>
        /// Produces a description for item on stub and always passes it to updateDescription, but
        /// only when item is non-empty. Instance items use type(stub).item.__doc__. Other items
        /// resolve stub to a tree key, either directly or through the evaluated FullName, and use
        /// the matching child's tooltip. If neither resolves, stub.item.__doc__ is evaluated.
        /// </summary>
        public void GenerateDescription(string stub, string item, DescriptionUpdateDelegate updateDescription, bool isInstance)
        {
            var savedOutput = Scope.Engine.Runtime.IO.OutputStream;
            string result = "";
            if (!string.IsNullOrEmpty(item))
            {
                try
                {
                    AutocompletionInProgress = true;


                    bool found = false;
                    string descriptionCommand = "";
                    if (isInstance)
                    {
                        descriptionCommand = "type(" + stub + ")." + item + ".__doc__";
                    }
                    else
                    {
                        Dictionary<string, ScriptObjectGroup> dic = ScriptObjectManager.GetInstance().TreeNodes;
                        string newStub = "";
                        if (dic.ContainsKey(stub))
                        {
                            newStub = stub;
                        }
                        else
                        {
                            // GetFullName runs stub.FullName in the scope and returns an empty
                            // string on failure. If the result is not a tree key, the code falls
                            // back to __doc__.
                            newStub = GetFullName(stub);
                        }
                        if (ScriptObjectManager.GetInstance().TreeNodes.ContainsKey(newStub))
                        {
                            result = GetChildDescription(ScriptObjectManager.GetInstance().TreeNodes[newStub], item);
                            found = true;
                        }
                        else
                        {
                            descriptionCommand = stub + "." + item + ".__doc__";
                        }

                    }

                    if (!found)
                    {
                        // The dynamic result is converted to string at runtime. A non-string doc
                        // makes the conversion throw, and the catch leaves result empty.
                        result = Scope.Engine.CreateScriptSourceFromString(descriptionCommand, Microsoft.Scripting.SourceCodeKind.Statements).Execute(Scope);
                    }
                    AutocompletionInProgress = false;
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    if (ex.ExceptionState is Microsoft.Scripting.KeyboardInterruptException)
                    {
                        System.Threading.Thread.ResetAbort();
                    }
                    AutocompletionInProgress = false;
                }
                catch
                {
                    AutocompletionInProgress = false;
                }



                Scope.Engine.Runtime.IO.SetOutput(savedOutput, Encoding.UTF8);

                // Also called after a failed lookup, with an empty string.
                updateDescription(result);
            }
        }

        /// <summary>
        /// Retrieves the last variable from the python statement e.g for 'five==5.0' will return '5.0'
        /// </summary>
        /// <param name="text">The input text.</param>
        /// <returns>The variable text.</returns>
        private string GetName(string text)
        {
            // Strips one trailing dot: "mellaria.Objects." becomes "mellaria.Objects", and a lone
            // "." becomes empty.
            var lastPn = GetLastWord(text);

            // Strips one trailing dot: "mellaria.Objects." becomes "mellaria.Objects", and a lone "."
            // becomes empty.
            if (lastPn.Length > 0 && lastPn.Last() == '.')
            {
                if (lastPn.Length > 1)
                {
                    lastPn = lastPn.Substring(0, lastPn.Length - 1);
                }
                else
                {
                    lastPn = string.Empty;
                }
            }

            return lastPn;
        }

        /// <summary>
        /// Scans back from the end to the last character that is not a letter, digit, underscore or
        /// dot, and returns the text after it. "five==5.0" gives "5.0" and `f("Plant.` gives
        /// "Plant.". Empty text gives an empty result.
        /// </summary>
        private string GetLastWord(string text)
        {
            var wordStart = 0;
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (!Char.IsLetterOrDigit(text[i]) && text[i] != '_' && text[i] != '.')
                {
                    wordStart = i + 1;
                    break;
                }
            }

            return text.Substring(wordStart);
        }

        /// <summary>
        /// Starts a thread-pool task and returns without waiting. Names defined by the line may
        /// therefore not exist yet for the next completion. Any exception from running the line is
        /// swallowed.
        /// </summary>
        internal void UpdataObject(string line)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    if (CheckCanGetObj(line))
                    {
                        PythonEngine.CreateScriptSourceFromString(line).Execute(Scope);
                    }
                }
                catch (Exception)
                {

                }
            });
        }
        private bool CheckCanGetObj(string line)
        {
            // These are plain substring tests. Any line containing "=" passes, including
            // comparisons such as "a == b", and "import " can appear anywhere in the line.
            return line.Contains("import ") || line.Contains("clr.AddReference") || line.Contains("=") || line.Trim().StartsWith("class") || line.Trim().StartsWith("def");
        }

        /// <summary>
        /// Returns true whenever the quote count is odd, even if no group matches, which keeps
        /// GenerateCompletionData from evaluating the text. For `f("Plant.`, name is "Plant" and
        /// the non-dummy children of that group are offered with the object icon.
        /// </summary>
        private bool IsMellariaObjOrCmd(string itemForCompletion, List<PythonCompletionData> completions)
        {
            var name = this.GetName(itemForCompletion);
            if (IsStrInQuotes(itemForCompletion))
            {
                var group = GetScriptGroup(name);
                if (group != null)
                {
                    foreach (DisplayTreeViewModel child in group.ChildViewModels)
                    {
                        if (!child.Dummy)
                        {
                            completions.Add(new PythonCompletionData(child.Name, name, PythonEngine, false, ScriptObjectManager.GetImageSource(ImageType.Object)));
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves a dotted name one segment at a time. The first segment goes through
        /// FindRootGroup and each later segment matches a child name. "Plant.Area1" finds root
        /// "Plant", then its child "Area1". The result is null as soon as any step fails.
        /// </summary>
        private ScriptObjectGroup GetScriptGroup(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var nameArry = name.Split('.');
                var group = FindRootGroup(nameArry[0]);
                if (group == null || nameArry.Length <= 1)
                {
                    return group;
                }
                else
                {
                    for (int i = 1; i < nameArry.Length; i++)
                    {
                        if (group == null)
                        {
                            return null;
                        }
                        group = FindGroup(group, nameArry[i]);
                    }
                    return group;
                }

            }

            return null;
        }

        /// <summary>
        /// Returns the first child whose Name equals name exactly. Returns null if there is no
        /// match or if the matching child is not a ScriptObjectGroup.
        /// </summary>
        private ScriptObjectGroup FindGroup(ScriptObjectGroup group, string name)
        {
            ScriptObjectGroup child = null;
            foreach (DisplayTreeViewModel cl in group.ChildViewModels)
            {
                if (object.Equals(cl.Name, name))
                {
                    child = cl as ScriptObjectGroup;
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Checks roots in list order. A root matches on FullName. A root whose FullName is "Net"
        /// also has its direct children checked by Name. A Net child match returns at once, while
        /// later roots are tried only if nothing earlier matched.
        /// </summary>
        private ScriptObjectGroup FindRootGroup(string path)
        {
            ScriptObjectGroup group = null;
            foreach (var or in ScriptObjGroups)
            {
                if (object.Equals(path, or.FullName))
                {
                    group = or;
                    break;
                }
                else if (object.Equals(or.FullName, "Net"))
                {
                    foreach (DisplayTreeViewModel cl in or.ChildViewModels)
                    {
                        if (object.Equals(path, cl.Name))
                        {
                            group = cl as ScriptObjectGroup;
                            return group;
                        }
                    }


                }
            }
            return group;
        }

        /// <summary>
        /// Counts single and double quotes together, and an odd total means a string is open.
        /// `f("a` has one quote and `f("a", '` has three, so both count as inside.
        /// </summary>
        private bool IsStrInQuotes(string itemForCompletion)
        {
            string result = itemForCompletion.Replace("'", "");
            result = result.Replace("\"", "");
            return (itemForCompletion.Length - result.Length) % 2 != 0;
        }

        /// <summary>
        /// Empties the root list and disposes the shared ScriptObjectManager instance.
        /// </summary>
        public void Close()
        {
            ScriptObjGroups.Clear();
            ScriptObjectManager.GetInstance().Dispose();
        }

        /// <summary>
        /// Finds a tooltip for the word under the cursor. A dotted name uses the child tooltip
        /// under its stub. A quoted bare name is treated as a property of the line's last Get or
        /// SetPropertyValue call. Any other name uses its own tree node's tooltip. Each case falls
        /// back to the evaluated __doc__, except the quoted case, which returns empty.
        /// </summary>
        internal string GetCurrentObjDescription(string line, string fullName)
        {
            string result = "";
            Dictionary<string, ScriptObjectGroup> dic = ScriptObjectManager.GetInstance().TreeNodes;
            if (fullName.Contains('.'))
            {
                // Split at the last dot: "mellaria.Pump.Speed" gives stub "mellaria.Pump" and item
                // "Speed".
                int index = fullName.LastIndexOf('.');
                string stub = fullName.Substring(0, index);
                string item = fullName.Substring(index + 1);
                if (dic.ContainsKey(stub))
                {
                    ScriptObjectGroup group = dic[stub];
                    result = GetChildDescription(group, item);
                }
                else
                {
                    string newStub = GetFullName(stub);
                    if (dic.ContainsKey(newStub))
                    {
                        ScriptObjectGroup group = dic[newStub];
                        result = GetChildDescription(group, item);
                    }
                    else
                    {
                        result = GetDescriptionByScope(fullName);
                    }
                }
            }
            else if (line.Contains(string.Format("\"{0}\"", fullName)))
            {
                // Unlike GenerateCompletionData, this does not require the match to end the line.
                // The last call in the line always supplies the path.
                var matches = Regex.Matches(line, ExpressionPattern);
                if (matches != null && matches.Count > 0)
                {
                    var reResult = matches[matches.Count - 1];
                    string path = reResult.Groups[1].Value.Split(',')[0].Trim().Replace("'", "");
                    path = path.Replace(@"""", "");
                    if (dic.ContainsKey(path))
                    {
                        result = GetChildDescription(dic[path], fullName);
                    }
                }
            }
            else if (dic.ContainsKey(fullName))
            {
                result = dic[fullName].ToolTip;
            }
            else
            {
                string newStub = GetFullName(fullName);
                if (dic.ContainsKey(newStub))
                {
                    result = dic[newStub].ToolTip;
                }
                else
                {
                    result = GetDescriptionByScope(fullName);
                }
            }
            return result;
        }

        /// <summary>
        /// Calls IsExpandedChanged(true) on the node before reading its children. Returns the
        /// tooltip of the first child whose name matches exactly, or an empty string when none
        /// does.
        /// </summary>
        private string GetChildDescription(ScriptObjectGroup node, string name)
        {
            string result = "";
            node.IsExpandedChanged(true);
            foreach (DisplayTreeViewModel child in node.ChildViewModels)
            {
                if (child.Name == name)
                {
                    result = child.ToolTip;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates name.FullName in the scope. Returns an empty string if evaluation throws or
        /// the result is not a string.
        /// </summary>
        internal string GetFullName(string name)
        {
            string result = "";
            string command = name + ".FullName";
            try
            {
                result = (string)Scope.Engine.CreateScriptSourceFromString(command, Microsoft.Scripting.SourceCodeKind.Statements).Execute(Scope);
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Evaluates fullName.__doc__. Returns an empty string on any failure. A None doc comes
        /// back as null.
        /// </summary>
        internal string GetDescriptionByScope(string fullName)
        {
            try
            {
                string command = fullName + ".__doc__";
                return (string)Scope.Engine.CreateScriptSourceFromString(command, Microsoft.Scripting.SourceCodeKind.Statements).Execute(Scope);
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// The scope receives an instance of this class as loglevel. Each constant's value is identical
    /// to its name.
    /// </summary>
    public class loglevel
    {
        public const string Debug = "Debug";
        public const string Info = "Info";
        public const string Trace = "Trace";
        public const string Warn = "Warn";
        public const string Error = "Error";
    }
}
