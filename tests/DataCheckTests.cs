/*
 * Tests the data check module first through a loaded project, as the gateway runs it, and then one
 * rule type at a time. The first test writes a module file, a tag file and a project file into a
 * temporary folder. It runs that project on the shared server host and queries items through the
 * module's command. It then saves an edit and reloads the file into a new server. The second test
 * covers the older bare-group file layout and missing or unreadable files, and the remaining tests
 * build items in code and feed values through Expect.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.DataCheck.Helper;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace Tests
{
    /// <summary>The data check module run by a project as the gateway runs it, then the rules it rests on.</summary>
    [Collection("ServerHost")]
    public class DataCheckTests
    {
        /// <summary>
        /// Type name and assembly of the module. It is written into the project's module entry and
        /// later compared with the loaded server's ClassType, so both uses must change together.
        /// </summary>
        private const string RunType = "ZALVIRIO.SCADA.DataCheck.DataCheckServer,ZALVIRIO.SCADA.DataCheck.dll";

        /// <summary>
        /// One group Line1 with five items, one per rule class. The Limit item's upper bound is the
        /// tag path Tag.Max instead of a number, and the Condition limit is a JSON number instead
        /// of a string. The Switch item keeps two disabled items that must survive a save.
        /// </summary>
        private const string ModuleFile = """
            { "Name": "DataCheckManager", "RootGroup": { "Name": "DataCheck", "DataCheckGroups": [ { "Name": "Line1", "DataCheckItems": [
              { "Name": "Limit", "RuleTemplate": { "Name": "Template", "RulesTemplate": [ { "ClassType": "AnalogLimitRule", "ChildRules": [
                { "ClassType": "AnalogCalculatorRuleItem", "Name": "MoreThan", "CalculationType": "Morethan", "LimitValue": "10", "Enable": true },
                { "ClassType": "AnalogCalculatorRuleItem", "Name": "LessThan", "CalculationType": "Lessthan", "LimitValue": "Tag.Max", "Enable": true } ] } ] } },
              { "Name": "Deviation", "RuleTemplate": { "RulesTemplate": [ { "ClassType": "AnalogDeviationRule", "ChildRules": [
                { "ClassType": "DeviationRuleItem", "Name": "Minor", "LimitValue": "50", "DeviationValue": "5", "Enable": true } ] } ] } },
              { "Name": "Condition", "RuleTemplate": { "RulesTemplate": [ { "ClassType": "AnalogConditionRule", "ChildRules": [
                { "ClassType": "AnalogCalculatorRuleItem", "Name": "Seven", "CalculationType": "Equal", "LimitValue": 7, "Enable": true } ] } ] } },
              { "Name": "Switch", "RuleTemplate": { "RulesTemplate": [ { "ClassType": "DigitalPresetRule", "ChildRules": [
                { "ClassType": "DigitalCalculatorRuleItem", "Name": "On", "Enable": true },
                { "ClassType": "DigitalCalculatorRuleItem", "Name": "Off", "Enable": false },
                { "ClassType": "DigitagChangedRuleItem", "Name": "BoolChanged", "Enable": false } ] } ] } },
              { "Name": "Text", "RuleTemplate": { "RulesTemplate": [ { "ClassType": "StringPresetRule", "ChildRules": [
                { "ClassType": "StringCalculatorRuleItem", "Name": "Ok", "LimitValue": "OK", "Enable": true } ] } ] } } ] } ] } }
            """;

        [Fact]
        public void Project_runs_the_data_check_module_on_tag_values_and_saves_it()
        {
            // Every file the project reads goes into this new folder, which the finally block
            // deletes.
            var dir = Directory.CreateTempSubdirectory("datacheck").FullName;
            var file = Path.Combine(dir, "DataCheck.json");
            File.WriteAllText(file, ModuleFile);
            // Max backs the Limit item's upper bound and T1 is the value read by path; 60 lies
            // between the lower bound 10 and Max 100.
            var tags = new ZALVIRIO.SCADA.Tag.TagServer();
            tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "Max", InitValue = 100.0 });
            tags.RootTagGroup.Tags.Add(new ZALVIRIO.SCADA.Tag.DoubleTag { Name = "T1", InitValue = 60.0 });
            Assert.True(tags.SaveAs(Path.Combine(dir, "TagInfo.scfg")));
            // The data check module's FileName is the bare file name, which is the file written
            // above in the same folder as the project.
            File.WriteAllText(Path.Combine(dir, "Demo.sproj"),
                $$"""{ "Name": "Demo", "Modules": [ { "Name": "TagServer", "RunType": "ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll", "FileName": "TagInfo.scfg" }, { "Name": "DataCheck", "RunType": "{{RunType}}", "FileName": "DataCheck.json" } ] }""");
            // The host is shared by the ServerHost collection, so the project it loads must be
            // closed in finally, even when an assertion fails.
            var host = ServerHostManager.GetServerHost();
            try
            {
                Assert.True(host.LoadProject(Path.Combine(dir, "Demo.sproj")));
                var project = host.Project;
                Assert.True(project.Init());
                // The tag is looked up from the project's objects after Init, so changing this
                // instance is what the Limit item must see.
                var max = (ITag)project.Objects["Tag.Max"];
                Assert.True(project.Start());
                var cmd = (DataCheckCommand)project.Commands["DataCheckCommand"];
                const string line = "DataCheck.Line1.";

                // Reads Tag.T1 and requires every listed path to pass: 60 > 10 and 60 < 100.
                Assert.True(cmd.CheckPathAnd(line + "Limit", new[] { "Tag.T1" }));
                max.Value = 50.0; // the upper limit follows its tag
                // With Max at 50 the same value 60 now fails the upper bound, so the bound follows
                // the tag's current value.
                Assert.False(cmd.CheckPathAnd(line + "Limit", new[] { "Tag.T1" }));
                // The band is 50 ± 5, that is 45 through 55: 40 falls outside and 54 inside, so
                // the Or form passes on 54 alone.
                Assert.True(cmd.CheckValueOr(line + "Deviation", new object[] { 40, 54 }));
                // The And form fails because 40 is outside the band.
                Assert.False(cmd.CheckValueAnd(line + "Deviation", new object[] { 40, 54 }));
                var names = new[] { line + "Condition", line + "Switch", line + "Text" };
                // Pair forms check names[i] against values[i]: 7.00000001 counts as equal to 7,
                // true passes the enabled On item, and OK matches the string item exactly.
                Assert.True(cmd.CheckValueAndPair(names, new object[] { 7.00000001, true, "OK" }));
                // All three fail, so even the Or form is false: 8 is not 7, false is not taken
                // when only On is enabled, and ok differs from OK in case.
                Assert.False(cmd.CheckValueOrPair(names, new object[] { 8, false, "ok" }));
                // An item path that does not exist gives false instead of throwing.
                Assert.False(cmd.CheckValueAnd(line + "Missing", new object[] { 1 }));

                Assert.True(project.Stop());
                // The server is found in PlugIns by its module name and edited after Stop; Save
                // writes to the file it was loaded from, as the reload below shows.
                var server = (DataCheckServer)project.PlugIns["DataCheck"];
                // ClassType holds the RunType string from the project's module entry.
                Assert.Equal(RunType, server.ClassType);
                var text = server.DataCheckManager.RootGroup.DataCheckGroups["Line1"].DataCheckItems["Text"];
                text.RuleTemplate.RulesTemplate[0].ChildRules[0].LimitValue = "GOOD";
                Assert.True(server.Save());

                // A separate server reads the saved file, so these assertions test what was
                // written and not what is in memory.
                var reloaded = new DataCheckServer();
                reloaded.Load(file);
                var items = reloaded.DataCheckManager.RootGroup.DataCheckGroups["Line1"].DataCheckItems;
                // Items keep their file order across a save.
                Assert.Equal(new[] { "Limit", "Deviation", "Condition", "Switch", "Text" }, items.Keys);
                Assert.Equal(new[] { "AnalogLimitRule", "AnalogDeviationRule", "AnalogConditionRule", "DigitalPresetRule", "StringPresetRule" },
                    items.Select(i => i.RuleTemplate.RulesTemplate[0].ClassType));
                // All three Switch items are written back, including the two disabled ones.
                Assert.Equal(3, items["Switch"].RuleTemplate.RulesTemplate[0].ChildRules.OfType<IRuleItem>().Count());
                Assert.Equal("GOOD", items["Text"].RuleTemplate.RulesTemplate[0].ChildRules[0].LimitValue);
            }
            finally
            {
                // Closing first leaves the shared host empty for the next test in the collection.
                host.CloseProject();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Load_converts_the_bare_group_form_and_starts_empty_on_a_missing_or_unreadable_file()
        {
            var dir = Directory.CreateTempSubdirectory("datacheck").FullName;
            try
            {
                var file = Path.Combine(dir, "Old.json");
                // The older layout: one group object with items directly under it and no
                // DataCheckManager wrapper.
                File.WriteAllText(file, """
                    { "Name": "DataCheck", "DataCheckItems": [ { "Name": "Text", "RuleTemplate": { "RulesTemplate": [ { "ClassType": "StringPresetRule",
                      "ChildRules": [ { "ClassType": "StringCalculatorRuleItem", "Name": "Ok", "LimitValue": "OK", "Enable": true } ] } ] } } ] }
                    """);
                var server = new DataCheckServer();
                // Load succeeds and makes that group the root group, so its item is found under
                // RootGroup.DataCheckItems.
                Assert.True(server.Load(file));
                // Start runs before Check, as Item does for the items built in code.
                server.Start();
                Assert.True(server.DataCheckManager.RootGroup.DataCheckItems["Text"].Check("OK"));
                var again = new DataCheckServer();
                again.Load(file); // the file was rewritten in manager form
                // After the old form is loaded, the file on disk names the manager, and the second
                // load reads that form.
                Assert.Contains("\"DataCheckManager\"", File.ReadAllText(file));
                Assert.NotNull(again.DataCheckManager.RootGroup.DataCheckItems["Text"]);

                var broken = Path.Combine(dir, "Broken.json");
                File.WriteAllText(broken, "not json");
                // An unreadable file and a missing one both give an empty manager named
                // DataCheckManager, and Load still reports success.
                foreach (var name in new[] { broken, Path.Combine(dir, "Missing.json") })
                {
                    var empty = new DataCheckServer();
                    Assert.True(empty.Load(name));
                    Assert.Equal("DataCheckManager", empty.DataCheckManager.Name);
                    Assert.Empty(empty.DataCheckManager.RootGroup.DataCheckItems);
                }
                // Falling back to empty leaves the unreadable file as it was and does not create
                // the missing one.
                Assert.Equal("not json", File.ReadAllText(broken));
                Assert.False(File.Exists(Path.Combine(dir, "Missing.json")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Builds an enabled analog calculator item whose name joins type and limit; for example,
        /// Morethan and 90 give Morethan90, so items in one rule get distinct names.
        /// </summary>
        private static AnalogCalculatorRuleItem Calc(CalculationType type, object limit)
        {
            return new AnalogCalculatorRuleItem { Name = type.ToString() + limit, CalculationType = type, LimitValue = limit, Enable = true };
        }

        /// <summary>
        /// Builds a rule of class T with the given items added in argument order.
        /// </summary>
        private static T Rule<T>(params IRuleItem[] items) where T : BaseAlarmRule, new()
        {
            var rule = new T();
            foreach (var item in items)
            {
                rule.ChildRules.Add(item);
            }
            return rule;
        }

        /// <summary>A system default rule with its items switched on, as the designer does.</summary>
        private static IDataCheckRule Enabled(IDataCheckRule rule)
        {
            foreach (var item in rule.ChildRules)
            {
                item.Enable = true;
            }
            return rule;
        }

        /// <summary>A started item whose template holds the given rules.</summary>
        private static DataCheckItem Item(params IDataCheckRule[] rules)
        {
            var item = new DataCheckItem { Name = "Item", RuleTemplate = new RuleTemplate() };
            foreach (var rule in rules)
            {
                item.RuleTemplate.RulesTemplate.Add(rule);
            }
            // Start receives null here; the items these tests build need no server.
            item.Start(null);
            return item;
        }

        /// <summary>
        /// Checks each (value, pass) pair in turn; the message names the value that broke, printing
        /// null as null.
        /// </summary>
        private static void Expect(DataCheckItem item, params (object value, bool pass)[] cases)
        {
            foreach (var (value, pass) in cases)
            {
                Assert.True(pass == item.Check(value), $"value {value ?? "null"} should {(pass ? "pass" : "fail")}");
            }
        }

        [Fact]
        public void Limit_rule_needs_each_configured_direction_met()
        {
            // The system default: at least 0 and at most 100; the last match of each direction is tried first.
            Expect(Item(Enabled(RuleItemHelper.GenerateLimitRule())), (50, true), (150, false), (-1, false), (100, true), ("abc", false));
            // Upper limits only, registered out of order; a limit that is not a number is left out, not read as 0.
            var upper = Item(Rule<AnalogLimitRule>(Calc(CalculationType.Morethan, 90), Calc(CalculationType.Morethan, 80), Calc(CalculationType.Morethan, "x")));
            // 85 exceeds 80 but not 90 and still passes, so one limit of a direction is enough; 75
            // exceeds neither.
            Expect(upper, (95, true), (85, true), (75, false));
        }

        [Fact]
        public void Deviation_and_condition_rules()
        {
            // The default band takes 90 and 110 at its edges but not 110.1, and a non-number
            // fails.
            Expect(Item(Enabled(RuleItemHelper.GenerateDeviationRule())), (90, true), (110, true), (110.1, false), ("x", false));
            // Condition items are alternatives: a value passes when any one of them matches.
            var condition = Rule<AnalogConditionRule>(Calc(CalculationType.Equal, 7), Calc(CalculationType.Lessthan, 0), Calc(CalculationType.Between, 5));
            // 7.00000001 counts as equal to 7 while 7.001 does not. -3 passes through Lessthan 0,
            // and 5 is not taken by Between with the single limit 5, so it fails.
            Expect(Item(condition), (7.00000001, true), (7.001, false), (-3, true), (5, false));
        }

        [Fact]
        public void Deviation_rule_passes_a_value_within_any_enabled_band()
        {
            var rule = Rule<AnalogDeviationRule>(
                new DeviationRuleItem { Name = "Wide", LimitValue = "100", DeviationValue = "10", Enable = true },
                new DeviationRuleItem { Name = "Narrow", LimitValue = "50", DeviationValue = "5", Enable = true });
            // Wide covers 90 to 110 and Narrow 45 to 55: 95 is in Wide, 52 in Narrow, and 70 in
            // neither.
            Expect(Item(rule), (95, true), (52, true), (70, false));
        }

        [Fact]
        public void Deviation_item_without_a_deviation_value_is_switched_off_at_start()
        {
            // No DeviationValue is set, so the band has no width.
            var item = new DeviationRuleItem { Name = "NoWidth", LimitValue = "100", Enable = true };
            item.Start();
            // Start clears Enable on such an item.
            Assert.False(item.Enable);
        }

        [Fact]
        public void Digital_and_string_presets()
        {
            // Both booleans pass the default digital rule, while the integer 1 is not taken as a
            // boolean.
            Expect(Item(Enabled(RuleItemHelper.GenerateDigitalRule())), (true, true), (false, true), (1, false));
            // With only On enabled, the string true passes, so text is parsed, and false fails.
            Expect(Item(Rule<DigitalPresetRule>(new DigitalCalculatorRuleItem { Name = "On", Enable = true })), ("true", true), (false, false));
            // The string comparison is case-sensitive, and null fails.
            Expect(Item(Rule<StringPresetRule>(new StringCalculatorRuleItem { Name = "Ok", LimitValue = "OK", Enable = true })),
                ("OK", true), ("ok", false), (null, false));
        }

        [Fact]
        public void Item_passes_when_every_rule_with_an_enabled_item_passes()
        {
            // Enable is left at its default, which these assertions show to be off.
            var disabled = Rule<StringPresetRule>(new StringCalculatorRuleItem { Name = "Ok", LimitValue = "OK" });
            // 50 passes both the 0 to 100 limit and Equal 50. 60 passes the limit but not Equal
            // 50, so the item fails. The disabled rule counts in neither case.
            Expect(Item(Enabled(RuleItemHelper.GenerateLimitRule()), Rule<AnalogConditionRule>(Calc(CalculationType.Equal, 50)), disabled),
                (50, true), (60, false));
            // An item holding only a rule with no enabled item fails instead of passing by
            // default.
            Expect(Item(disabled), ("OK", false));
            // A bare item with no template, never started, fails.
            Assert.False(new DataCheckItem().Check(1));
        }

        [Fact]
        public void Item_checked_with_its_server_passes_a_value_that_every_rule_passes()
        {
            var item = Item(Rule<StringPresetRule>(new StringCalculatorRuleItem { Name = "Ok", LimitValue = "OK", Enable = true }));
            var server = new DataCheckServer();
            // The overload taking a server gives the same results as the one Expect uses, here
            // with a literal string limit.
            Assert.True(item.Check("OK", server));
            Assert.False(item.Check("ok", server));
        }
    }
}
