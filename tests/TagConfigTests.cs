/*
 * Checks tag configuration at two points. First, grid rows are exported to an xlsx workbook
 * through the tag columns and imported back unchanged. Second, a tag group saved to a module file
 * is loaded by a project built from a hand-written project file, and its initialised objects must
 * carry the saved values. A second test shows that an unsupported data type makes the import
 * return null with an error naming the cell it stopped at. Both tests work in a fresh temporary
 * directory that is removed in finally, and the class is in the "ServerHost" collection because it
 * uses the shared server host.
 */
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.TagConfig.Common;
using Xunit;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace Tests
{
    /// <summary>
    /// The tag configuration: a group's tags go to Excel and back through the tag grid's columns and
    /// rules, and the tag module's file (TagInfo.scfg, as the tag tree saves it) loads in a project
    /// run through ServerHost.
    /// </summary>
    [Collection("ServerHost")]
    public class TagConfigTests
    {
        /// <summary>
        /// The tag grid's rows are TagViewModels (WPF); this row has their imported properties and
        /// the constructor the columns build rows with.
        /// </summary>
        public class Row
        {
            public Row(object parent, object tag)
            {
            }

            public string Name { get; set; }
            public int DataType { get; set; }
            public string MaxValue { get; set; }
            public string MinValue { get; set; }
            public string Digits { get; set; }
            public string InitValue { get; set; }
            public bool IsSaveInitValue { get; set; }
            public string ExtendedDomain { get; set; }
            public string Unit { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Joins all ten imported properties with "|" so one sequence comparison checks every
        /// column of every row. string.Join writes null as empty, so a property left unset compares
        /// equal to an empty cell read back.
        /// </summary>
        private static string Text(Row r) => string.Join("|", r.Name, r.DataType, r.MaxValue, r.MinValue, r.Digits, r.InitValue, r.IsSaveInitValue, r.ExtendedDomain, r.Unit, r.Description);

        [Fact]
        public void TagsGoToExcelAndBackAndTheSavedTagFileStartsInAProject()
        {
            // A new, uniquely named directory, so the workbook, module file and project file never
            // clash with those of another run.
            var dir = Directory.CreateTempSubdirectory("tagcfg").FullName;
            try
            {
                var columns = TagExcelColumns.Create(new object[] { null, null });
                var rows = new[]
                {
                    new Row(null, null) { Name = "T1", DataType = (int)DataType.Int32, MaxValue = "100", MinValue = "0", Digits = "N/A", InitValue = "5", IsSaveInitValue = true, Unit = "m", Description = "length" },
                    new Row(null, null) { Name = "F1", DataType = (int)DataType.Float, MaxValue = "10", MinValue = "0", Digits = "2", InitValue = "1.5" },
                    new Row(null, null) { Name = "B1", DataType = (int)DataType.Bool, MaxValue = "N/A", MinValue = "N/A", Digits = "N/A", InitValue = "True", ExtendedDomain = "x" }
                };
                var xlsx = Path.Combine(dir, "Line1.xlsx");
                Assert.True(ImportAndExportHelper.Export(xlsx, rows, columns, out _));
                var back = ImportAndExportHelper.Import<Row>(xlsx, columns, out string error);
                // If the import returns null, its error text becomes the failure message.
                Assert.True(back != null, error);
                // Order matters: the import must give rows back in the order they were written.
                Assert.Equal(rows.Select(Text), back.Select(Text));

                // The tree saves each row's tag (the class its data type names) into its group.
                var tags = new TagServer();
                var line = new TagGroup { Name = "Line1" };
                line.Tags.Add(new Int32Tag { Name = "T1", InitValue = "5", MaxValue = "100", MinValue = "0", Unit = "m" });
                line.Tags.Add(new FloatTag { Name = "F1", InitValue = "1.5", MaxValue = "10", Digits = 2 });
                line.Tags.Add(new BoolTag { Name = "B1", InitValue = "True" });
                tags.RootTagGroup.TagGroups.Add(line);
                // Saving under Modules matches the relative FileName that the project file below
                // gives the tag module.
                Assert.True(tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg")));
                // Backslashes are doubled twice, once for C# and once for JSON, so the stored path
                // reads Modules\TagInfo.scfg relative to the project.
                File.WriteAllText(Path.Combine(dir, "P.sproj"), "{\"Name\":\"P\",\"Modules\":[{\"Name\":\"TagServer\","
                    + "\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"}]}");

                var host = ServerHostManager.GetServerHost();
                Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
                var project = host.Project;
                project.Init();
                // After Init the project exposes each tag under "Tag", its group name and its own
                // name, as the concrete tag class that was saved.
                var t1 = Assert.IsType<Int32Tag>(project.Objects["Tag.Line1.T1"]);
                // The value 5 comes from InitValue "5" once Init has run, and max, min and unit
                // survive the save and load.
                Assert.Equal((5, 100, 0, "m"), ((int)t1.Value, (int)t1.MaxValue, (int)t1.MinValue, t1.Unit));
                var f1 = Assert.IsType<FloatTag>(project.Objects["Tag.Line1.F1"]);
                Assert.Equal((1.5f, (byte)2), ((float)f1.Value, f1.Digits));
                Assert.Equal(true, ((ITag)project.Objects["Tag.Line1.B1"]).Value);
                // The project is stopped before finally deletes the directory holding its files.
                project.Stop();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ATypeNoTagIsMadeOfStopsTheImportAtItsCell()
        {
            var dir = Directory.CreateTempSubdirectory("tagcfg").FullName;
            try
            {
                var columns = TagExcelColumns.Create(new object[] { null, null });
                var xlsx = Path.Combine(dir, "bad.xlsx");
                var rows = new[] { new Row(null, null) { Name = "T1", DataType = (int)DataType.Int64 }, new Row(null, null) { Name = "T2", DataType = (int)DataType.BCD } };
                Assert.True(ImportAndExportHelper.Export(xlsx, rows, columns, out _));
                // Export accepts both rows; only the import checks that a tag can be made of each
                // data type.
                Assert.Null(ImportAndExportHelper.Import<Row>(xlsx, columns, out string error));
                // The message names the third sheet row, which is T2's when the header takes the
                // first and T1 the second. So the Int64 row passed and the BCD row is where the
                // import stopped.
                Assert.StartsWith("第3行[数据类型]", error);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
