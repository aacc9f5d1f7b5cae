/*
 * Tests of the export path, each run on the sample project from Sample.Open with a fresh
 * Msrmnts2dAnalysisV2 built from it. The first test checks the tab-separated file that mumExport
 * leaves in the current folder. The second checks the nodes that mumExportTree builds directly,
 * after changing one measurement's type in the database.
 */
using System;
using System.IO;
using System.Linq;
using exnLib;
using HostServices;
using mum;
using Xunit;

public class ExportTests
{
    [Fact]
    public void ExportWritesTheWBSWithMeasuredQuantities()
    {
        ProjectDomain project = Sample.Open();
        // The current folder becomes a new random temporary folder, so the relative "P1.tsv" read
        // below can only be the file this run wrote.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);

        new mumExport(project).Execute(new Msrmnts2dAnalysisV2(project));

        string[] lines = File.ReadAllLines("P1.tsv");
        string[] columns = lines[1].Split('\t');
        // Skips the project line and the header line. Each remaining row is cut down to the listed
        // columns, found by their position in the header, then joined by spaces and trimmed. Empty
        // fields therefore leave runs of spaces, as in "1        0  0".
        var rows = lines.Skip(2).Select(line => string.Join(" ", new[] { "Structure", "Code", "Sheet", "MSRMNTCategory", "Formula", "MSRMNTFormulaNoSymbols",
            "MSRMNTInstanceParams", "Label", "MSRMNTValue", "Expression", "Qnt" }.Select(c => line.Split('\t')[Array.IndexOf(columns, c)])).Trim());
        Assert.Equal("P1\tSample house", lines[0]);
        // Only the 02.01.0020 measurement row carries -3 where the others carry 3. In the analysis
        // its link quantity is (20)*0.25 = 5. Its instances add up to (2.4 + 1.6) + (3.6 + 2.4) =
        // 10, the case where ChildrenSumDiffers is set.
        Assert.Equal(new[]
        {
            "1        0  0", "1 01       0  0", "2 01.0010       0  12", "3 01.0010 Ground floor/Plan Earthworks Q    12 (12) 12",
            "1 02       0  0", "1 02.01       0  0", "2 02.01.0010       0  10", "3 02.01.0010 Ground floor/Plan Concrete Q Q   10 (10) 10",
            "4 02.01.0010      1 2.5 (2.5) 2.5", "4 02.01.0010      2 4 (4) 4", "4 02.01.0010      4 3.5 (3.5) 3.5",
            "2 02.01.0020       0  5", "-3 02.01.0020 Ground floor/Section Concrete Q*0.25 (Q*0.2)+(Q*0.3) (h=0.2)(h=0.3)  20 (20)*0.25 5",
            "4 02.01.0020      1 12 (12)*0.2 2.4", "4 02.01.0020      2 8 (8)*0.2 1.6", "4 02.01.0020      1 12 (12)*0.3 3.6", "4 02.01.0020      2 8 (8)*0.3 2.4"
        }, rows);
    }

    [Fact]
    public void TypeZeroMeasurementTakesTheAnalysisQuantityWithoutInstancesOrFigures()
    {
        ProjectDomain project = Sample.Open();
        // With MSRMNTType 0, Msrmnts2dAnalysisV2 stops after the link node for this measurement,
        // so 02.01.0020 gets no instance or figure nodes.
        project.Services.ProjectsHostServices.Datastore.ExecScript("Update alcPMMeasurements Set MSRMNTType = 0 Where MSRMNTDescr = 'Slab'", null);
        var tree = new mumExportTree(project);

        tree.Build(new Msrmnts2dAnalysisV2(project));

        // Only the measurement node below the item is expected: quantity 5 from (20)*0.25, and no
        // formula without symbols.
        Assert.Equal("3 5 (20)*0.25 none", string.Join("|", tree.mumExportTreeNodes.Where(n => n.Code == "02.01.0020" && n.Structure > 2)
            .Select(n => n.Structure + " " + n.Qnt + " " + n.Expression + " " + (n.MSRMNTFormulaNoSymbols ?? "none"))));
    }
}
