/*
 * Tests of WBS import and update through mumImportWBS. Sample.Import feeds it tendering lines in
 * the converter's tab-separated column order: Type, WBS, TextShort, UnitType, UnitPrice, Key,
 * TextLong. It passes true in the import tests and false in the update test, and the checks then
 * query the database. The sample project's 7 WBS rows and its links are the baseline that
 * cancelled or failing runs must leave as they are.
 */
using System;
using System.IO;
using exnLib;
using mum;
using Xunit;

public class ImportTests
{
    /// <summary>
    /// Sample.Links text for the untouched sample project. A full import that keeps the same WBS
    /// codes is expected to give it back unchanged.
    /// </summary>
    private const string SampleLinks = "01.0010:1(0) 02.01.0010:2(1) 02.01.0020:3(2)";

    [Fact]
    public void ImportReplacesTheWBSAndCarriesLinksByCode()
    {
        ProjectDomain project = Sample.Open();

        int ret = Sample.Import(project, true,
            "Root\t\tNew house\t\t\t\tThe tender",
            "Title\t01\tEarthworks",
            "Item\t01.0010\tSite clearing\tm2\t3.5\tK1\tClear all",
            "Text\t\tRemark\t\t\t\tSee drawings",
            "Title\t02\tConcrete",
            "Title\t02.01\tFoundations",
            "Item\t02.01.0010\tFoundation walls\tm\t85\tK9\tWalls & footings",
            "Item\t02.01.0020\tFloor slab\tm3\t125\tK3\tSlab");

        Assert.Equal(1, ret);
        // A full import is expected to set the project's ProjType to 1.
        Assert.Equal("1", Sample.Query(project, "Select ProjType From alcPMProjects"));
        // The expected tree in ObjPos order reads "position type code<parent code". The Root row
        // is position 0 with an empty code, and coalesce shows the project code P1 as its parent.
        // Root and Title rows get type 0002, while Item and Text rows get 0003. The Text row,
        // which has no code, sits under the title 01 before it.
        Assert.Equal("0 0002 <P1|1 0002 01<|2 0003 01.0010<01|3 0003 <01|4 0002 02<|5 0002 02.01<02|6 0003 02.01.0010<02.01|7 0003 02.01.0020<02.01",
            Sample.Query(project, "Select string_agg(ObjPos || ' ' || ObjType || ' ' || w.WPCode || '<' || coalesce(p.WPCode, ProjCode), '|' Order By ObjPos) " +
                "From alcPMWP w Join alcTMTrees t On w.WPGID = ObjGID Left Join alcPMWP p On p.WPGID = ObjParentGID Left Join alcPMProjects On ProjGID = ObjParentGID " +
                "Where ObjTreeRootGID = '" + Sample.P1 + "'"));
        // Price, key and long text land in WPPrice, WPKeyEx and WPPlainText. The last is stored as
        // UTF-8 bytes with "&" kept as plain text.
        Assert.Equal("85 K9 Walls & footings", Sample.Query(project, "Select WPPrice || ' ' || WPKeyEx || ' ' || convert_from(WPPlainText, 'UTF8') From alcPMWP Where WPCode = '02.01.0010'"));
        Assert.Equal(SampleLinks, Sample.Links(project));
    }

    [Fact]
    public void UpdateCarriesLinksByKeyWhenTheCodeChanged()
    {
        ProjectDomain project = Sample.Open();

        // Neither new code exists in the sample, so the expected links on 02.0015 and 02.0025 can
        // only follow the keys K2 and K3. 01.0010 has no row here, and its link is expected to be
        // gone.
        Sample.Import(project, false, "Root\t\tNew house", "Title\t02\tConcrete", "Item\t02.0015\tFoundation walls\tm\t85\tK2", "Item\t02.0025\tFloor slab\tm3\t9\tK3");

        Assert.Equal("02.0015:2(1) 02.0025:3(2)", Sample.Links(project));
    }

    [Fact]
    public void LongTextIsShownAsHTML()
    {
        ProjectDomain project = Sample.Open();
        Sample.Import(project, true, "Root\t\tNew house", "Item\t01\tWalls\tm\t85\tK1\tWalls & footings");
        string xml = Sample.Query(project, "Select convert_from(WPUIText, 'UTF8') From alcPMWP Where WPCode = '01'");

        string file = mumUtils.Convert_TextLongXML2HTML(xml, "01");

        // The "&" of the long text must come back HTML-encoded in the written file.
        Assert.Contains("Walls &amp; footings", File.ReadAllText(file));
        // An empty XML is expected to give an empty string instead of a file path.
        Assert.Equal("", mumUtils.Convert_TextLongXML2HTML("", "02"));
    }

    [Fact]
    public void CancelledFileChoiceLeavesTheWBS()
    {
        ProjectDomain project = Sample.Open();
        // The empty line answers the converter's console prompt for the tendering file, which
        // cancels the choice. Execute is expected to return -1 and leave all 7 rows.
        Console.SetIn(new StringReader("\n"));

        Assert.Equal(-1, new mumImportWBS(project).Execute(true));
        Assert.Equal("7", Sample.Query(project, "Select count(*) From alcPMWP"));
    }

    [Fact]
    public void UnknownTypeSavesNothing()
    {
        ProjectDomain project = Sample.Open();

        // "Chapter" is not a known row type. The import must throw with "Unknown type", and the
        // checks below expect neither WBS rows nor links to have changed.
        var e = Assert.Throws<Exception>(() => Sample.Import(project, true, "Root\t\tNew house", "Chapter\t01\tWalls"));

        Assert.Equal("Unknown type", e.Message);
        Assert.Equal("7", Sample.Query(project, "Select count(*) From alcPMWP"));
        Assert.Equal(SampleLinks, Sample.Links(project));
    }
}
