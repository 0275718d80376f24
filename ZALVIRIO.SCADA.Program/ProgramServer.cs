/*
 * Loads and saves the program tree as JSON and, when started, runs each enabled program through a
 * ProgramExecutor on worker threads. Start first stops any earlier run. It then builds one
 * IronPython engine and one globals dictionary that all executors share, and groups the executors
 * by thread number. Each group gets a thread that ticks its executors about every 10 ms until the
 * shared cancellation token is cancelled. Stop cancels the token, joins the threads and disposes
 * the executors, so Start and Stop can be called again and again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IronPython.Hosting;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 程序模块：模块文件保存根程序组 "Program"；运行时以 IronPython 执行启用的程序，
    /// 脚本以 mellaria 读写工程对象，工程的命令以其名称可用
    /// </summary>
    public class ProgramServer : Runner
    {
        /// <summary>
        /// With TypeNameHandling.Auto, a type name is written wherever the actual type differs from
        /// the declared one. That is how interface-typed members such as ScriptStrategy, Retry and
        /// the rules come back as their concrete classes.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly List<ProgramExecutor> _executors = new List<ProgramExecutor>();
        private readonly List<Thread> _threads = new List<Thread>();
        private CancellationTokenSource _cancellation;

        public ProgramServer()
        {
            Name = "ProgramServer";
        }

        public ProgramGroup ProgramGroup { get; set; } = new ProgramGroup { Name = "Program" };

        /// <summary>
        /// 脚本中的 mellaria
        /// </summary>
        [JsonIgnore]
        public ProgramScriptObject ScriptObject { get; } = new ProgramScriptObject();

        /// <summary>
        /// A missing file leaves an empty root group. The project being loaded gets the script
        /// object, so the script editor offers mellaria too.
        /// </summary>
        public override bool Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                // If the file deserializes to null, the current group is kept.
                ProgramGroup = JsonConvert.DeserializeObject<ProgramGroup>(File.ReadAllText(fileName), Settings) ?? ProgramGroup;
            }
            var project = ServerHostManager.GetServerHost().Project;
            if (project != null)
            {
                project.ScriptObject = ScriptObject;
            }
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // GetFullPath makes a bare file name resolve against the current directory. Without
            // it, GetDirectoryName would return an empty string, and CreateDirectory rejects that.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonConvert.SerializeObject(ProgramGroup, Formatting.Indented, Settings));
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        /// <summary>
        /// Programs with the same thread number take turns on one thread; each program with
        /// thread number -1 (Auto) has a thread of its own.
        /// </summary>
        public override bool Start()
        {
            // Cancels and joins the threads of a previous run and clears its executors, so a
            // second Start does not run any program twice.
            Stop();
            var engine = Python.CreateEngine();
            // The script DLL paths go before the engine's own search paths in the list given back
            // to the engine.
            var search = PythonScriptHelper.GetScriptDllPath();
            search.AddRange(engine.GetSearchPaths());
            engine.SetSearchPaths(search);
            // One dictionary is shared by every executor. Commands are added after mellaria, so a
            // command with that name would replace the script object.
            var globals = new Dictionary<string, object> { ["mellaria"] = ScriptObject };
            foreach (var command in ServerHostManager.GetServerHost().Project.Commands)
            {
                globals[command.Key] = command.Value;
            }
            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            // Programs with a null strategy are skipped, as well as disabled ones.
            foreach (var item in AllPrograms(ProgramGroup).Where(p => p.Enable && p.ScriptStrategy != null))
            {
                _executors.Add(new ProgramExecutor(item, engine, globals, token));
            }
            var counter = 0;
            // Each executor with a negative thread number gets a unique key (auto0, auto1, ...)
            // and so forms a group of its own; the others group by their number. Example: thread
            // numbers -1, 2, -1, 2 give the groups auto0, 2 and auto1, which makes three threads.
            foreach (var group in _executors.GroupBy(e => e.Item.ScriptStrategy.ThreadNum < 0 ? "auto" + counter++ : e.Item.ScriptStrategy.ThreadNum.ToString()))
            {
                // The group is copied to a list, so the thread works on a fixed set of executors.
                var executors = group.ToList();
                var thread = new Thread(() =>
                {
                    while (!token.IsCancellationRequested)
                    {
                        // One timestamp is taken per pass, so every executor in the group sees the
                        // same time.
                        var now = System.DateTime.Now;
                        executors.ForEach(e => e.Tick(now));
                        // Waiting on the token's handle instead of sleeping lets Stop wake the
                        // thread at once.
                        token.WaitHandle.WaitOne(10);
                    }
                }) { IsBackground = true, Name = "Program " + group.Key };
                _threads.Add(thread);
                thread.Start();
            }
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            _cancellation?.Cancel();
            // Join waits for each thread to finish its current pass, so executors are disposed
            // only once no thread is ticking them.
            _threads.ForEach(t => t.Join());
            _threads.Clear();
            _executors.ForEach(e => e.Dispose());
            _executors.Clear();
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }

        private static IEnumerable<IProgramItem> AllPrograms(ProgramGroup group)
        {
            // Programs come in depth-first order: a group's own programs first, then each
            // subgroup's programs in turn.
            return group.Programs.Concat(group.ProgramGroups.SelectMany(AllPrograms));
        }
    }
}
