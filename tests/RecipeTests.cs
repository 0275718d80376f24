/*
 * Tests for the recipe module. Recipes builds an in-memory RecipeServer with one group and one
 * recipe. Start writes that server, a matching tag file and a project file into a temp folder,
 * then loads, inits and starts the project through ServerHostManager's host. The Runtime tests
 * share the "ServerHost" collection and close the project in finally. The other tests call the
 * server's Command directly after setting a temp FileName, and the CSV tests go through
 * RecipeHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.Recipe.Helper;
using ZALVIRIO.SCADA.Tag;
using Xunit;
using Record = ZALVIRIO.SCADA.Recipe.Record;

namespace Tests
{
    /// <summary>
    /// The recipe module: its file is written as the configuration saves it (RecipeServer saving its
    /// root group), and its command runs in a project loaded through ServerHost.
    /// </summary>
    public class RecipeTests
    {
        /// <summary>
        /// The project file gives this as the recipe module's RunType, in the same "type,assembly"
        /// form as the tag module's entry.
        /// </summary>
        private const string RecipeRunType = "ZALVIRIO.SCADA.Recipe.RecipeServer,ZALVIRIO.SCADA.Recipe.dll";

        /// <summary>
        /// Recipe.Line1.R1: Code (string, Tag.Line1.Code), Run (bool, Tag.Line1.Run), Note (no tag);
        /// records A and B.
        /// </summary>
        private static RecipeServer Recipes(string runTag = "Tag.Line1.Run")
        {
            // The runTag parameter lets a test link Run to a tag that the tag file does not
            // contain.
            var server = new RecipeServer();
            var recipe = new Recipe { Name = "R1" };
            recipe.AddRecipeElement(new Element { Name = "Code", DataType = typeof(string), LinkTagFullName = "Tag.Line1.Code" });
            recipe.AddRecipeElement(new Element { Name = "Run", DataType = typeof(bool), LinkTagFullName = runTag });
            recipe.AddRecipeElement(new Element { Name = "Note", DataType = typeof(string) });
            // Values follow element order (Code, Run, Note), so record A is Code "X1", Run true
            // and Note "n".
            recipe.AddRecipeRecord(new Record { Name = "A", Values = new object[] { "X1", true, "n" } });
            // B leaves Note null, which later asserts expect to stay null through updates and CSV
            // imports.
            recipe.AddRecipeRecord(new Record { Name = "B", Values = new object[] { "X2", false, null } });
            var line = new RecipeGroup { Name = "Line1" };
            line.Recipes.Add(recipe);
            server.RootGroup.RecipeGroups.Add(line);
            return server;
        }

        /// <summary>
        /// The caller must create dir and must close the project afterwards; the tags Code and Run
        /// in group Line1 are what the recipe's links Tag.Line1.Code and Tag.Line1.Run point to.
        /// </summary>
        private static IProject Start(string dir, RecipeServer recipes)
        {
            var tags = new TagServer();
            var line = new TagGroup { Name = "Line1" };
            line.Tags.Add(new StringTag { Name = "Code" });
            line.Tags.Add(new BoolTag { Name = "Run" });
            tags.RootTagGroup.TagGroups.Add(line);
            tags.SaveAs(Path.Combine(dir, "Modules", "TagInfo.scfg"));
            Assert.True(recipes.SaveAs(Path.Combine(dir, "Modules", "Recipe.scfg")));
            // In C# "Modules\\\\TagInfo.scfg" becomes Modules\\TagInfo.scfg in the JSON text,
            // which parses to Modules\TagInfo.scfg. This matches where both module files were
            // saved under dir.
            File.WriteAllText(Path.Combine(dir, "P.sproj"), "{\"Name\":\"P\",\"Modules\":["
                + "{\"Name\":\"TagServer\",\"RunType\":\"ZALVIRIO.SCADA.Tag.TagServer,ZALVIRIO.SCADA.Tag.dll\",\"FileName\":\"Modules\\\\TagInfo.scfg\"},"
                + "{\"Name\":\"RecipeServer\",\"RunType\":\"" + RecipeRunType + "\",\"FileName\":\"Modules\\\\Recipe.scfg\"}]}");
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.LoadProject(Path.Combine(dir, "P.sproj")));
            // Init comes before Start, the order a loaded project is brought up in.
            host.Project.Init();
            host.Project.Start();
            return host.Project;
        }

        [Collection("ServerHost")]
        public class Runtime
        {
            [Fact]
            public void ARecordIsLoadedToItsTagsAndUpdatedFromThemAndTheFileKeepsIt()
            {
                var dir = Directory.CreateTempSubdirectory("recipe").FullName;
                var project = Start(dir, Recipes());
                try
                {
                    var recipes = (RecipeCommand)project.Commands["RecipeCommand"];
                    // The command is registered under the same name in Objects as well as in
                    // Commands.
                    Assert.Same(recipes, project.Objects["RecipeCommand"]);
                    // A recipe's full name is "Recipe.", its group name and its own name, joined
                    // by dots.
                    Assert.Equal(new[] { "Recipe.Line1.R1" }, recipes.GetRecipeNames());
                    Assert.Equal(new[] { "Code", "Run", "Note" }, recipes.GetElements("Recipe.Line1.R1"));
                    var code = (ITag)project.Objects["Tag.Line1.Code"];
                    var run = (ITag)project.Objects["Tag.Line1.Run"];

                    Assert.True(recipes.LoadToTag("Recipe.Line1.R1", "A"));
                    // Note has no linked tag, so loading A writes only the two tags.
                    Assert.Equal(("X1", true), (code.Value, run.Value));

                    code.Value = "Y7";
                    run.Value = false;
                    // The update copies each linked tag's current value back into A. Note has no
                    // tag, so it keeps "n".
                    Assert.True(recipes.UpdateValueFromTag("Recipe.Line1.R1", "A"));
                    Assert.Equal(new object[] { "Y7", false, "n" }, recipes.GetRecordValues("Recipe.Line1.R1", "A"));

                    // A fresh server reading the module file shows the update was saved, with Run
                    // still typed as bool.
                    var saved = new RecipeServer();
                    saved.Load(Path.Combine(dir, "Modules", "Recipe.scfg"));
                    var r1 = saved.RootGroup.RecipeGroups["Line1"].Recipes["R1"];
                    Assert.Equal(new object[] { "Y7", false, "n" }, r1.Records["A"].Values);
                    Assert.Equal(typeof(bool), r1.Elements["Run"].DataType);

                    Assert.True(recipes.LoadToTag("Recipe.Line1.R1", "B"));
                    Assert.Equal(("X2", false), (code.Value, run.Value));
                }
                finally
                {
                    // Closing in finally leaves the host without a project even when an assert
                    // fails, so the next test can load its own.
                    ServerHostManager.GetServerHost().CloseProject();
                }
            }

            [Fact]
            public void AMissingTagFailsTheLoadAndTheUpdateButTheOtherElementsStillPass()
            {
                var dir = Directory.CreateTempSubdirectory("recipe").FullName;
                // Run now links to Tag.Line1.None, a tag that is not in the tag file.
                var project = Start(dir, Recipes("Tag.Line1.None"));
                try
                {
                    var recipes = (RecipeCommand)project.Commands["RecipeCommand"];
                    var code = (ITag)project.Objects["Tag.Line1.Code"];
                    // The load reports failure, yet Code is still written with "X1".
                    Assert.False(recipes.LoadToTag("Recipe.Line1.R1", "A"));
                    Assert.Equal("X1", code.Value);
                    // A record name that the recipe lacks also fails the load.
                    Assert.False(recipes.LoadToTag("Recipe.Line1.R1", "Z"));

                    code.Value = "Y";
                    // The update fails because of Run, but Code's value "Y" is still taken into B,
                    // and B's other values stay as they were.
                    Assert.False(recipes.UpdateValueFromTag("Recipe.Line1.R1", "B"));
                    Assert.Equal(new object[] { "Y", false, null }, recipes.GetRecordValues("Recipe.Line1.R1", "B"));
                }
                finally
                {
                    ServerHostManager.GetServerHost().CloseProject();
                }
            }
        }

        [Fact]
        public void RecordValuesMustFitTheElementsAndAreKeptAsTheirTypes()
        {
            var server = Recipes();
            // Setting FileName lets edits be saved to a temp file with no project loaded.
            server.FileName = Path.Combine(Directory.CreateTempSubdirectory("recipe").FullName, "Recipe.scfg");
            var recipes = (RecipeCommand)server.Command;

            // Two values for three elements are rejected, and so is "maybe" for the bool element.
            // A is unchanged after both calls.
            Assert.False(recipes.SetRecordValues("Recipe.Line1.R1", "A", new List<object> { "X", true }));
            Assert.False(recipes.SetRecordValues("Recipe.Line1.R1", "A", new List<object> { "X", "maybe", null }));
            Assert.Equal(new object[] { "X1", true, "n" }, recipes.GetRecordValues("Recipe.Line1.R1", "A"));
            // Values are converted to the element types: 5 becomes "5" and "true" becomes the bool
            // true.
            Assert.True(recipes.SetRecordValues("Recipe.Line1.R1", "A", new List<object> { 5, "true", null }));
            Assert.Equal(new object[] { "5", true, null }, recipes.GetRecordValues("Recipe.Line1.R1", "A"));

            // A record name already in use cannot be added again.
            Assert.False(recipes.AddRecord("Recipe.Line1.R1", "A", null, null));
            Assert.True(recipes.AddRecord("Recipe.Line1.R1", "C", null, "empty"));
            // The new record C starts with a null value for each of the three elements.
            Assert.Equal(new object[3], recipes.GetRecordValues("Recipe.Line1.R1", "C"));
            Assert.True(recipes.RemoveRecord("Recipe.Line1.R1", "C"));
            // A second remove of C fails because C is already gone.
            Assert.False(recipes.RemoveRecord("Recipe.Line1.R1", "C"));
            // A name without its group does not resolve to a recipe, so null comes back.
            Assert.Null(recipes.GetElements("Recipe.R1"));
        }

        [Fact]
        public void ARecipeGoesOutAndComesBackInTheCsvTheConfigurationExports()
        {
            var dir = Directory.CreateTempSubdirectory("recipe").FullName;
            var server = Recipes();
            server.FileName = Path.Combine(dir, "Recipe.scfg");
            var recipes = (RecipeCommand)server.Command;
            // The CSV starts with the recipe name and a comma, then a header row with one column
            // per record. A row of record descriptions follows (empty here), then one row per
            // element. Splitting on '\n' and trimming '\r' makes the check pass with either line
            // ending.
            var csv = recipes.ExportRecipeToHMI("Recipe.Line1.R1");
            Assert.Equal(new[] { "Recipe.Line1.R1,", "ElementName,ElementType,LinkTag,Description,A,B", ",,,,,", "Code,System.String,Tag.Line1.Code,,X1,X2" },
                csv.Split('\n').Take(4).Select(l => l.TrimEnd('\r')));
            // Import finds the recipe by the name in the first row and replaces B's Code, X2, with
            // Z9.
            Assert.True(recipes.ImportRecipeFromHMI(csv.Replace("X2", "Z9")));
            Assert.Equal(new object[] { "Z9", false, null }, recipes.GetRecordValues("Recipe.Line1.R1", "B"));
            // Import fails when the named recipe does not exist.
            Assert.False(recipes.ImportRecipeFromHMI(csv.Replace("Recipe.Line1.R1", "Recipe.R9")));

            var file = Path.Combine(dir, "r.csv");
            // Speed is declared System.Int32, so A's "10" is read as the int 10 and B's empty cell
            // becomes null.
            File.WriteAllText(file, "R,\nElementName,ElementType,LinkTag,Description,A,B\n,,,,da,db\nSpeed,System.Int32,Tag.S,speed,10,\n");
            var recipe = new Recipe();
            Assert.True(RecipeHelper.ImportRecipe(recipe, file));
            Assert.Equal(new object[] { 10 }, recipe.Records["A"].Values);
            Assert.Equal(new object[] { null }, recipe.Records["B"].Values);
            // An element type name that resolves to no type fails the import.
            File.WriteAllText(file, "R,\nElementName,ElementType,LinkTag,Description\n,,,\nSpeed,NoSuchType,,\n");
            Assert.False(RecipeHelper.ImportRecipe(new Recipe(), file));
        }

        [Fact]
        public void DescriptionsAndValuesWithCommasAndQuotesKeepTheirColumnsInTheCsv()
        {
            var recipe = Recipes().RootGroup.RecipeGroups["Line1"].Recipes["R1"];
            recipe.Description = "mix, then \"bake\"";
            recipe.Elements[0].Description = "a,b";
            recipe.Records["A"].Description = "x,y";
            // The value holds a comma and a newline, both of which must survive quoting.
            recipe.Records["A"].Values[0] = "1,2\n3";
            var back = new Recipe();
            // A write/read round trip through the CSV text, with no file involved.
            Assert.True(RecipeHelper.ReadRecipe(back, RecipeHelper.WriteRecipe(recipe)));
            Assert.Equal(("mix, then \"bake\"", "a,b", "x,y"), (back.Description, back.Elements[0].Description, back.Records["A"].Description));
            // Run comes back as the bool true, not as text, after the round trip.
            Assert.Equal(new object[] { "1,2\n3", true, "n" }, back.Records["A"].Values);
        }
    }
}
