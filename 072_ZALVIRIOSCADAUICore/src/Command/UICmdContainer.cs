/*
 * Process-wide registry of module commands, built on the first GetInstance call. LoadCmd loads
 * each module assembly named by ServerHostManager's module infos, keeps every command object in
 * _devCmds and registers UI commands by ModuleType. Callers then fetch commands by module type or
 * by interface through GetUICmd and GetDevCmd. OpenBrowser merges the objects of the requested
 * modules into one ObjSource, shows them in a variable browser window and returns the chosen path.
 * Dispose clears both collections and resets the singleton, so the next GetInstance reloads every
 * assembly.
 */
namespace ZALVIRIO.SCADA.UICore.Command
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using ZALVIRIO.SCADA.Common;
    using ZALVIRIO.SCADA.Common.Log;
    using ZALVIRIO.SCADA.Common.PlugIn;
    using ZALVIRIO.SCADA.UICommon.ViewModel;
    using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
    using ZALVIRIO.SCADA.UICore.Workbench;
    using ZALVIRIO.SCADA.VariableBrowser;
    using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

    public class UICmdContainer : IDisposable
    {
        private static UICmdContainer _container;
        public static readonly object Obj = new object();
        /// <summary>
        /// Holds the window of the latest OpenBrowser call. SetPath reads this field when any
        /// browser window closes, so each new call replaces what the handler acts on.
        /// </summary>
        private VariableBrowserWindow _window;

        private UICmdContainer()
        {
            this.LoadCmd();
        }

        private List<IDevCmd> _devCmds = new List<IDevCmd> { };
        /// <summary>
        /// UI commands keyed by module type. LoadCmd only adds IOLink and TagServer modules here,
        /// while Register can add others.
        /// </summary>
        private Dictionary<ModuleType, IUICmd> _cmd = new Dictionary<ModuleType, IUICmd>();

        private void LoadCmd()
        {
            // A failure for one module, such as a bad DevType, a load error or a missing method,
            // is logged, and the loop moves on to the next module.
            foreach (var sys in ServerHostManager.GetModuleSysInfos().Values)
            {
                try
                {
                    if (string.IsNullOrEmpty(sys.DevType))
                    {
                        continue;
                    }

                    // DevType is read as a comma-separated pair whose second part is the assembly
                    // file under Modules, else beside the program; fewer parts throws and that module is
                    // only logged.
                    var ppp = Path.Combine(Environment.CurrentDirectory, "Modules", sys.DevType.Split(',')[1].Trim());
                    if (!File.Exists(ppp))
                    {
                        // 模组程序集也可以与程序在同一目录
                        ppp = Path.Combine(Environment.CurrentDirectory, sys.DevType.Split(',')[1].Trim());
                    }
                    if (!File.Exists(ppp))
                    {
                        continue;
                    }

                    var assembly = Assembly.LoadFrom(ppp);
                    if (assembly != null)
                    {
                        // Only the first type that implements IDevCmd is used, because of the
                        // break below. That type must have a public static parameterless
                        // GetInstance, since Invoke gets no target or arguments; if it is missing,
                        // the resulting exception is caught and logged.
                        foreach (var t in assembly.GetTypes())
                        {
                            if (t.GetInterfaces().Contains(typeof(IDevCmd)))
                            {
                                object obj = t.GetMethod("GetInstance").Invoke(null, null);
                                var cmd = obj as IUICmd;
                                if (cmd != null)
                                {
                                    // The module's Name picks the key: IOLink maps to IO and
                                    // TagServer to Tag. Any other UI command can only be reached
                                    // through GetDevCmd.
                                    if (sys.Name == "IOLink")
                                    {
                                        this.Register(ModuleType.IO, cmd);
                                    }
                                    else if (sys.Name == "TagServer")
                                    {
                                        this.Register(ModuleType.Tag, cmd);
                                    }
                                }

                                _devCmds.Add(obj as IDevCmd);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                }
            }
        }

        /// <summary>
        ///     获取指令实例
        /// </summary>
        /// <returns></returns>
        public static UICmdContainer GetInstance()
        {
            // Double-checked locking on Obj means concurrent first calls create only one
            // container.
            if (_container == null)
            {
                lock (Obj)
                {
                    if (_container == null)
                    {
                        _container = new UICmdContainer();
                    }
                }
            }
            return _container;
        }

        /// <summary>
        /// Replaces an existing command for the same key, including a key reached through an alias
        /// such as ModuleType.OPC for IO.
        /// </summary>
        public void Register(ModuleType name, IUICmd cmd)
        {
            if (_cmd.ContainsKey(name))
            {
                _cmd[name] = cmd;
            }
            else
            {
                _cmd.Add(name, cmd);
            }
        }

        public IUICmd GetUICmd(ModuleType name)
        {
            if (!_cmd.ContainsKey(name))
            {
                return null;
            }

            return _cmd[name];
        }

        /// <summary>
        /// Returns the first loaded command of type T, in module load order, or default(T) when
        /// none matches.
        /// </summary>
        public T GetDevCmd<T>()
        {
            foreach (var d in this._devCmds)
            {
                if (d is T)
                {
                    T t = (T)d;
                    return t;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Searches only the registered UI commands. Dictionary enumeration order is unspecified,
        /// so when several commands match, which one is returned is not fixed.
        /// </summary>
        public T GetUICmd<T>()
        {
            T result = default(T);
            foreach (var cmd in this._cmd.Values)
            {
                if (cmd is T)
                {
                    result = (T)cmd;
                    break;
                }
            }
            return result;
        }

        public void Dispose()
        {
            this._cmd.Clear();
            this._devCmds.Clear();
            _container = null;
        }


        public string OpenBrowser(List<ModuleType> types, string path = null, string projectPath = null,
            ValueEnum valueEnum = default(ValueEnum), bool doubleClickTree = false)
        {
            // With no module types, no window is opened and the given path comes back unchanged.
            if (types.Count <= 0)
            {
                return path;
            }

            this._window = new VariableBrowserWindow();
            var typesDict = new Dictionary<Type, SourceTypeModel>();
            var obj = new ObjSource();

            // Types without a registered command are skipped, and a module whose GetModuleObj
            // throws is logged and left out, so the browser may show fewer modules than requested.
            foreach (ModuleType type in types)
            {
                if (_cmd.ContainsKey(type))
                {
                    try
                    {
                        var source = this._cmd[type].GetModuleObj(projectPath, true);
                        obj.MergeSource(source);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException(ex);
                    }
                }
            }

            // typesDict.Add meets no duplicate here, because MergeSource already kept one entry
            // per type.
            foreach (var sourceType in obj.SourceType)
            {
                typesDict.Add(sourceType.Key,
                    new SourceTypeModel
                    {
                        FilterName = sourceType.Value.FilterName,
                        ColAndProperty = sourceType.Value.ColAndProperty,
                        NewColAndProperty = sourceType.Value.NewColAndProperty
                    });
            }

            this._window.VariableEditControllers = this.GetVariableEditControllers();
            this._window.Init(obj.Source, typesDict, path, valueEnum, false, doubleClickTree);

            MellariaWindowSetting win = new MellariaWindowSetting
            {
                Title = "变量浏览器",
                Height = 650,
                Width = 900,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = _window,
            };
            // SetPath runs when the window closes and empties Path unless ConfirmClicked is set;
            // Path is read after ShowWindow returns.
            win.Closed += SetPath;
            ScadaWorkbenchManager.ShowWindow(win);
            return this._window.Path;
        }

        private void SetPath(object sender, EventArgs e)
        {
            if (!this._window.ConfirmClicked)
            {
                this._window.Path = string.Empty;
            }
        }

        private IEnumerable<IVariableEditController> GetVariableEditControllers()
        {
            List<IVariableEditController> controllers = new List<IVariableEditController>();
            foreach (var keyValuePair in this._cmd)
            {
                var controller = keyValuePair.Value?.GetVariableEditController();
                if (controller != null)
                {
                    controllers.Add(controller);
                }
            }

            // Returns null, not an empty list, when no module supplies a controller.
            return controllers.Count == 0 ? null : controllers;
        }
    }
}
