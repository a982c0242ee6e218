/*
 * Tests HazardMappingPfs by saving settings to a file in a temporary folder and loading them into
 * a second tool, by reading a hand-written file, and by checking output-file validation and
 * selection strings. Each test gets its own folder, which Dispose deletes afterwards. Table builds
 * a DataTable from cell values, Cells turns one into text for comparing, and SaveAndLoad writes
 * one tool's file and loads it into a target that the test passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LANNOLOR.FloodWorkbenchEditor.Data;
using LANNOLOR.HazardMapping.Data;
using Xunit;

namespace LANNOLOR.HazardMapping.Tests
{
    public class HazardMappingPfsTests : IDisposable
    {
        /// <summary>
        /// The test class gets one new folder each time it is created, so files from different
        /// tests never share a path.
        /// </summary>
        private readonly string m_Folder = Directory.CreateTempSubdirectory("hazard").FullName;

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Cells are joined with commas and rows with semicolons, so rows {a, 1} and {b, 2} give
        /// "a,1;b,2".
        /// </summary>
        private static string Cells(DataTable table)
        {
            return string.Join(";", table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
        }

        /// <summary>
        /// The first row sets the column count, so at least one row must be passed, and a later row
        /// with more cells than the first makes Rows.Add throw.
        /// </summary>
        private static DataTable Table(params object[][] rows)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < rows[0].Length; i++)
            {
                table.Columns.Add();
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// The target is passed in so a test can give it values first and check what Load
        /// overwrites.
        /// </summary>
        private HazardMappingPfs SaveAndLoad(HazardMappingPfs tool, HazardMappingPfs target)
        {
            string file = Path.Combine(m_Folder, "tool.pfs");
            tool.Save(file);
            target.Load(file);
            return target;
        }

        [Fact]
        public void SaveThenLoad_BringsBackEverySetting()
        {
            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            tool.HazardData = Table(new object[] { "Speed/depth", 0.5, 1.0, 2.0 }, new object[] { 0.25, 0.1, 0.2, 0.3 }, new object[] { 1.5, 0.4, 0.5, 0.6 });
            tool.CoeffHazard = Table(new object[] { "Coefficient (v * h)", 0.5, 1.25 }, new object[] { "Hazard", 1.0, 2.0 });
            tool.TemplateName = "Hazard (v * h)";
            tool.IsUKOne = false;
            tool.UK_n = 0.75f;
            tool.LandUse = "Urban";
            tool.Fac = 0.25f;
            tool.Threshoalds[2, 0] = 0.125f;
            tool.Threshoalds[3, 2] = 0.375f;
            tool.SelectedAnalysis[0, 3] = false;
            tool.SelectedAnalysis[2, 5] = true;
            tool.ResultFile = "/data/run.dfs2";
            tool.ResultItem = 3;
            tool.OutputFile = "/out/hazard.dfs2";

            HazardMappingPfs loaded = SaveAndLoad(tool, new HazardMappingPfs(new RootPfs()));

            Assert.Equal(Cells(tool.HazardData), Cells(loaded.HazardData));
            Assert.Equal(Cells(tool.CoeffHazard), Cells(loaded.CoeffHazard));
            Assert.Equal("Hazard (v * h)", loaded.TemplateName);
            Assert.False(loaded.IsUKOne);
            Assert.Equal(0.75f, loaded.UK_n);
            Assert.Equal("Urban", loaded.LandUse);
            Assert.Equal(0.25f, loaded.Fac);
            Assert.Equal(tool.Threshoalds, loaded.Threshoalds);
            Assert.Equal(tool.SelectedAnalysis, loaded.SelectedAnalysis);
            Assert.Equal("/data/run.dfs2", loaded.ResultFile);
            Assert.Equal(3, loaded.ResultItem);
            Assert.True(loaded.IsGridBasedResult);
            Assert.Equal("/out/hazard.dfs2", loaded.OutputFile);

            // WriteLine indents three spaces for each open section, so six spaces means two levels
            // deep and three spaces means one level deep.
            string[] text = File.ReadAllLines(Path.Combine(m_Folder, "tool.pfs"));
            Assert.Contains("      Analysis_Name = 'TabularVxH'", text);
            Assert.Contains("      [UK_Method]", text);
            Assert.Contains("   [Output]", text);
        }

        [Fact]
        public void SaveThenLoad_DefaultToolKeepsSingleLabelTables()
        {
            // The target starts with these short tables so the test can check what replaces them
            // when it loads the file of a tool that was never changed.
            HazardMappingPfs target = new HazardMappingPfs(new RootPfs());
            target.HazardData = Table(new object[] { "Speed/depth", 0.5 }, new object[] { 1.0, 2.0 });
            target.CoeffHazard = Table(new object[] { "Coefficient (v * h)", 0.5 }, new object[] { "Hazard", 1.0 });

            HazardMappingPfs loaded = SaveAndLoad(new HazardMappingPfs(new RootPfs()), target);

            Assert.Equal("Speed/depth", Cells(loaded.HazardData));
            Assert.Equal("Coefficient (v * h);Hazard", Cells(loaded.CoeffHazard));
            Assert.Equal("Hazard (v ; h)", loaded.TemplateName);
        }

        [Fact]
        public void SaveThenLoad_KeepsOneSpeedRow()
        {
            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            tool.HazardData = Table(new object[] { "Speed/depth", 0.5, 1.0 }, new object[] { 0.25, 0.1, 0.2 });

            HazardMappingPfs loaded = SaveAndLoad(tool, new HazardMappingPfs(new RootPfs()));

            Assert.Equal(Cells(tool.HazardData), Cells(loaded.HazardData));
        }

        [Fact]
        public void Load_HandWrittenFile()
        {
            string file = Path.Combine(m_Folder, "hand.pfs");
            // Load splits these lines into values. |mesh.dfsu| gives mesh.dfsu, '' gives one empty
            // value, and 'Max,Dynamic' stays one value because the comma is inside quotes.
            File.WriteAllLines(file, new[]
            {
                "[FWE_HazardMapping]",
                "[TwoD_Results]", "TwoD_File_Name = |mesh.dfsu|", "EndSect",
                "[Data]", "Analysis_Name = 'Custom'",
                "[Thresholds]", "Velocity_start = 0.25", "Velocity_duration = 'long'", "EndSect",
                "EndSect",
                "[Output]", "Output_Hazard = ''", "Output_Velocity = 'Max,Dynamic'", "EndSect",
                "EndSect"
            });
            // These two values are set before Load, and the test expects them to stay unchanged
            // because the file has neither keyword.
            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            tool.ResultItem = 4;
            tool.UK_n = 0.875f;

            tool.Load(file);

            Assert.Equal(4, tool.ResultItem);
            Assert.Equal(0.875f, tool.UK_n);
            Assert.Equal(new[] { 0.25f, 0.25f, 0.001f }, new[] { tool.Threshoalds[1, 0], tool.Threshoalds[1, 1], tool.Threshoalds[1, 2] });
            Assert.Equal("", tool.BuildSelectionString(0));
            // The file lists Max before Dynamic, but the expected string follows the fixed order
            // checked in BuildSelectionString_ListsNamesInOrder.
            Assert.Equal("Dynamic,Max", tool.BuildSelectionString(1));
            Assert.False(tool.IsGridBasedResult);
            Assert.Equal("Custom", tool.TemplateName);
        }

        /// <summary>
        /// Each case gives the output name, the grid flag and the one message expected, or null
        /// when validation should pass with no message.
        /// </summary>
        [Theory]
        [InlineData("", true, "Please input the output hazard mapping file name.")]
        [InlineData("missing/hazard.dfs2", true, "The output file path or name is invalid.")]
        [InlineData("hazard.dfs2", false, "The format of the output file is invalid")]
        [InlineData("hazard.dfsu", true, "The format of the output file is invalid")]
        [InlineData("hazard.dfs2", true, null)]
        public void ValidateData_ChecksOutputFile(string output, bool gridResult, string expected)
        {
            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            // An empty name stays empty for the first case. Any other name is put under the test
            // folder, so "missing/hazard.dfs2" points into a subfolder that doesn't exist.
            tool.OutputFile = output.Length == 0 ? output : Path.Combine(m_Folder, output);
            tool.IsGridBasedResult = gridResult;
            List<string> messages = new List<string>();

            bool valid = tool.ValidateData("", messages, 0);

            Assert.Equal(expected == null, valid);
            // Messages may come back in the list or through AddError, so the two are joined before
            // they are compared.
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, messages.Concat(tool.Errors));
        }

        [Fact]
        public void BuildSelectionString_ListsNamesInOrder()
        {
            // Clearing these three flags leaves row 3 with no names, so the test expects that
            // row's other flags to start false.
            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            tool.SelectedAnalysis[3, 0] = false;
            tool.SelectedAnalysis[3, 3] = false;
            tool.SelectedAnalysis[3, 4] = false;

            Assert.Equal("Dynamic,Max,Min,TimeToStart,TimeToPeak,Duration", tool.BuildSelectionString(0));
            Assert.Equal("Dynamic,TimeToStart", tool.BuildSelectionString(1));
            Assert.Equal("", tool.BuildSelectionString(3));
        }
    }
}
