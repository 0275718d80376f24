/*
 * Builds a throwaway project on disk with tag, event and program modules, loads it through
 * ServerHost and checks how Python programs run against the project's tags. Run saves each module
 * with its server's SaveAs, loads the project and hands it to the test body. The body must call
 * Init and Start itself and Stop at the end, while Run closes the project and deletes the
 * directory even when an assertion fails. Scripts report what happened by writing string tags,
 * which the helpers read back as text or as run counts. The class sits in the ServerHost xUnit
 * collection, so its tests do not run in parallel with the other tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.Server;
using ZALVIRIO.SCADA.Tag;

namespace Tests
{
    /// <summary>Python programs of the program module run by a project on the tags of its tag module.</summary>
    [Collection("ServerHost")]
    public class ProgramTests
    {
        /// <summary>
        /// Writes a project of the tag module (string tags Tag.T.&lt;name&gt;, and the bool tags
        /// Tag.T.Go and Tag.T.Stop), the event module holding the event items and the program module
        /// holding the programs in a sub-group, saved as the configuration views save them; runs it
        /// and hands the project to the body.
        /// </summary>
        private static void Run(string[] stringTags, ProgramItem[] programs, Action<IProject> body, params EventItem[] events)
        {
            var dir = Directory.CreateTempSubdirectory("program").FullName;
            // The program module's file name uses a backslash while the others use '/', and
            // loading is expected to succeed with both.
            File.WriteAllText(Path.Combine(dir, "P.sproj"), """
                { "Name": "P", "Modules": [
                  { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "Modules/TagInfo.scfg" },
                  { "Name": "EventServer", "RunType": "ZALVIRIO.SCADA.Event.EventServer,ZALVIRIO.SCADA.Event.dll", "FileName": "Modules/Event.scfg" },
                  { "Name": "ProgramServer", "RunType": "ZALVIRIO.SCADA.Program.ProgramServer,ZALVIRIO.SCADA.Program.dll", "FileName": "Modules\\Program.scfg" } ] }
                """);
            var tags = new TagServer();
            // Group T under the root gives the tags the full names Tag.T.<name> that the scripts
            // and helpers use.
            var group = new TagGroup { Name = "T" };
            tags.RootTagGroup.TagGroups.Add(group);
            foreach (var name in stringTags)
            {
                group.Tags.Add(new StringTag { Name = name });
            }
            group.Tags.Add(new BoolTag { Name = "Go" });
            group.Tags.Add(new BoolTag { Name = "Stop" });
            tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
            var eventServer = new EventServer();
            foreach (var item in events)
            {
                eventServer.RootGroup.Items.Add(item);
            }
            eventServer.SaveAs(Path.Combine(dir, "Modules", "Event.scfg"));
            var server = new ProgramServer();
            // Programs go into the sub-group Line, so their full names become Program.Line.<name>,
            // as the first test checks.
            var line = new ProgramGroup { Name = "Line" };
            server.ProgramGroup.ProgramGroups.Add(line);
            foreach (var program in programs)
            {
                line.Programs.Add(program);
            }
            server.SaveAs(Path.Combine(dir, "Modules", "Program.scfg"));

            var host = ServerHost.GetInstance(false);
            try
            {
                // LoadProject reports failure by returning false, so the assertion catches a
                // project that does not load.
                Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
                var project = host.Project;
                // Set casts the script object to ProgramScriptObject, so that cast depends on this
                // type check.
                Assert.IsType<ProgramScriptObject>(project.ScriptObject);
                body(project);
            }
            finally
            {
                // The project is closed before its directory is deleted, so the loaded modules are
                // shut down before their files go.
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A null strategy gets a new ScriptStrategy, whose thread number the first test reads back
        /// as -1.
        /// </summary>
        private static ProgramItem Program(string name, string script, ScriptStrategy strategy = null)
        {
            // As a new row of the view: enabled, thread "Auto" (-1), empty parameter check.
            return new ProgramItem { Name = name, Enable = true, ParaCheckExpress = string.Empty, ScriptContent = script, ScriptStrategy = strategy ?? new ScriptStrategy() };
        }

        /// <summary>A script that counts its runs in the string tag Tag.T.&lt;tag&gt;.</summary>
        private static string Count(string tag)
        {
            // An unset tag gives None in Python, so "or 0" starts the count at 0; e.g. the first
            // run writes 1 and the next 2, read back as "1" and "2".
            return $"mellaria.SetPropertyValue(\"Tag.T.{tag}\", \"Value\", int(mellaria.GetPropertyValue(\"Tag.T.{tag}\", \"Value\") or 0) + 1)";
        }

        /// <summary>The tag's value as text ("" for none).</summary>
        private static string Value(IProject project, string tag)
        {
            // Convert.ToString turns a null value into "", which is how an unset tag reads in
            // these tests.
            return Convert.ToString(project.Objects["Tag.T." + tag].GetPropertyValue("Value"));
        }

        private static int Runs(IProject project, string tag)
        {
            // Text that is not an integer, including "", counts as 0 runs.
            return int.TryParse(Value(project, tag), out var runs) ? runs : 0;
        }

        /// <summary>
        /// Writes through the project's script object by the full name Tag.T.&lt;tag&gt;.
        /// </summary>
        private static void Set(IProject project, string tag, object value)
        {
            ((ProgramScriptObject)project.ScriptObject).SetPropertyValue("Tag.T." + tag, "Value", value);
        }

        private static void WaitFor(IProject project, string tag, string value)
        {
            // Polls for up to 5000 ms; on timeout the message shows the tag's last value, e.g.
            // "Out = 21".
            Assert.True(SpinWait.SpinUntil(() => Equals(Value(project, tag), value), 5000), tag + " = " + Value(project, tag));
        }

        [Fact]
        public void A_saved_python_program_run_by_the_project_reads_one_tag_and_writes_another()
        {
            // Reads In as text "21", doubles int("21") and writes "42" back as text; the lines are
            // joined with "\r\n".
            const string script = "n = mellaria.GetPropertyValue(\"Tag.T.In\", \"Value\")\r\nmellaria.SetPropertyValue(\"Tag.T.Out\", \"Value\", str(int(n) * 2))";
            Run(new[] { "In", "Out" }, new[] { Program("script1", script) }, project =>
            {
                var server = project.PlugIns.OfType<ProgramServer>().Single();
                var program = Assert.Single(server.ProgramGroup.ProgramGroups["Line"].Programs);
                // The program reloaded from its saved file keeps its group path in its full name
                // and the default thread number -1.
                Assert.Equal(("Program.Line.script1", -1), (program.FullName, program.ScriptStrategy.ThreadNum));
                Assert.True(project.Init());
                // In is set after Init but before Start, so the program's first run already sees
                // 21.
                Set(project, "In", "21");
                Assert.True(project.Start());
                WaitFor(project, "Out", "42");
                project.Stop();
                // Stopping the project is expected to stop the program server too.
                Assert.False(server.IsRunning);
            });
        }

        [Fact]
        public void Strategies_run_once_a_count_of_times_or_until_the_stop_rule_and_start_on_their_condition_types()
        {
            ScriptStrategy Strategy(ExecuteType type, IScriptRule start = null, IScriptRule stop = null, int count = 1, int thread = -1)
            {
                // When no rule is given, both start and stop rules are NoneScriptRule.
                return new ScriptStrategy { ExecuteType = type, ExecuteCount = count, ExecuteInterval = 50, StartScriptRule = start ?? new NoneScriptRule(), StopScriptRule = stop ?? new NoneScriptRule(), ThreadNum = thread };
            }
            IScriptRule Go(ExpressionConditionType type)
            {
                // The start rule reads the Go tag; the condition type sets whether runs follow Go
                // being true, Go being false or Go changing.
                return new ExpressionScriptRule { Expression = "mellaria.GetPropertyValue(\"Tag.T.Go\", \"Value\")", ConditionType = type };
            }
            // Expected results: once runs 1 time, three runs 3 times, until repeats until Stop is
            // true, whileTrue and whileFalse repeat while Go holds that state, onChange runs once
            // when Go changes.
            var programs = new[]
            {
                Program("once", Count("Once"), Strategy(ExecuteType.Once)),
                Program("three", Count("Three"), Strategy(ExecuteType.Recycle, count: 3, thread: 1)),
                Program("until", Count("Until"), Strategy(ExecuteType.Until, stop: new ExpressionScriptRule { Expression = "mellaria.GetPropertyValue(\"Tag.T.Stop\", \"Value\")" }, thread: 1)),
                Program("whileTrue", Count("WhileTrue"), Strategy(ExecuteType.Once, Go(ExpressionConditionType.Positive))),
                Program("whileFalse", Count("WhileFalse"), Strategy(ExecuteType.Once, Go(ExpressionConditionType.Reverse))),
                Program("onChange", Count("OnChange"), Strategy(ExecuteType.Once, Go(ExpressionConditionType.Chanage))),
            };
            Run(new[] { "Once", "Three", "Until", "WhileTrue", "WhileFalse", "OnChange" }, programs, project =>
            {
                Assert.True(project.Init() && project.Start());
                WaitFor(project, "Three", "3");
                // While Go is not yet set, the Reverse rule lets whileFalse run at least twice.
                Assert.True(SpinWait.SpinUntil(() => Runs(project, "WhileFalse") >= 2, 5000));
                // Stop is set before Go, so until's count stops growing before the snapshot below.
                Set(project, "Stop", true);
                Set(project, "Go", true);
                // Flipping Go to true is the change the Chanage rule waits for, giving exactly one
                // run.
                WaitFor(project, "OnChange", "1");
                Assert.True(SpinWait.SpinUntil(() => Runs(project, "WhileTrue") >= 2, 5000));
                // Snapshot the counts that can keep growing, then wait 300 ms and check that
                // nothing has moved and that once, three and onChange kept their exact counts.
                var until = Value(project, "Until");
                var whileFalse = Value(project, "WhileFalse");
                Thread.Sleep(300);
                Assert.Equal(("1", "3", until, whileFalse, "1"), (Value(project, "Once"), Value(project, "Three"), Value(project, "Until"), Value(project, "WhileFalse"), Value(project, "OnChange")));
                project.Stop();
            });
        }

        [Fact]
        public void A_failed_run_is_retried_while_the_retry_condition_holds_and_a_failed_parameter_check_skips_the_run()
        {
            // AccomplishExpress "False" marks each run as failed; with Count 2 and StuffScript
            // "True" the program runs 1 + 2 = 3 times and LogScript runs once per retry, giving 2.
            var retried = Program("retried", Count("Runs"));
            retried.AccomplishExpress = "False";
            retried.Retry = new RetryStrategy { Enabled = true, Count = 2, Interval = 10, LogScript = Count("Logged"), StuffScript = "True" };
            // The exception fails the run, but StuffScript "False" refuses any retry, so its
            // LogScript never writes Refused.
            var refused = Program("refused", "raise Exception('x')");
            refused.Retry = new RetryStrategy { Enabled = true, Count = 5, Interval = 10, LogScript = Count("Refused"), StuffScript = "False" };
            var skipped = Program("skipped", Count("Skipped"));
            // The parameter check reads Go, which this test never sets true, so the program is
            // expected never to run and Skipped stays "".
            skipped.ParaCheckExpress = "mellaria.GetPropertyValue(\"Tag.T.Go\", \"Value\")";
            Run(new[] { "Runs", "Logged", "Refused", "Skipped" }, new[] { retried, refused, skipped }, project =>
            {
                Assert.True(project.Init() && project.Start());
                WaitFor(project, "Runs", "3");
                // The pause lets any extra run show up before the counts are compared.
                Thread.Sleep(200);
                Assert.Equal(("3", "2", "", ""), (Value(project, "Runs"), Value(project, "Logged"), Value(project, "Refused"), Value(project, "Skipped")));
                project.Stop();
            });
        }

        [Fact]
        public void An_event_rule_runs_the_program_when_an_event_item_of_the_project_occurs_and_hands_it_the_event()
        {
            // The program has no start of its own: it waits for the event item Event.Door.
            var strategy = new ScriptStrategy { ExecuteInterval = 50, StartScriptRule = new EventScriptRule { Events = { "Event.Door" } } };
            // EventSender.EventArg.ObjData hands the triggering argument's data to the script.
            var program = Program("onEvent", Count("Runs") + "\nmellaria.SetPropertyValue(\"Tag.T.Data\", \"Value\", EventSender.EventArg.ObjData)", strategy);
            Run(new[] { "Runs", "Data" }, new[] { program }, project =>
            {
                Assert.True(project.Init() && project.Start());
                var door = (EventItem)project.Objects["Event.Door"];
                // Waiting here shows that starting the project alone does not run the program.
                Thread.Sleep(200);
                Assert.Equal(0, Runs(project, "Runs"));
                // The argument's ObjData "opened" is expected to reach the Data tag, and the
                // program to run once.
                door.Trigger(new CustomEnventArg { FullName = "CustomEvent.Open", ObjData = "opened" });
                WaitFor(project, "Data", "opened");
                Assert.Equal("1", Value(project, "Runs"));
                project.Stop();
            }, new EventItem { Name = "Door", ModuleName = "CustomEvent", EventName = "EventTrigger" });
        }
    }
}
