/*
 * Sets up a shared test fixture. Open wipes the public schema, reloads schema.sql and sample.sql,
 * and returns a project for P1. Query reads the first cell of a SQL result, and Links uses it.
 * Import writes a tab-separated tender to a temp file and passes its path through console input to
 * the importer.
 */
using System;
using System.IO;
using System.Linq;
using exnLib;
using HostServices;
using ILStandardLIB;
using mum;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The sample project (stubs/Host/sample.sql) on a fresh database, and tenders for it.
static class Sample
{
    public static readonly Guid P1 = new Guid("a0000000-0000-0000-0000-000000000001");

    public static ProjectDomain Open()
    {
        var datastore = new Datastore("Host=localhost;Username=postgres;Database=mumtests");
        // Dropping the schema with Cascade removes every table from earlier runs, so each Open
        // starts from the same sample data.
        datastore.ExecScript("Drop Schema public Cascade; Create Schema public;" +
            File.ReadAllText(Path.Combine(ilStandardLIB.ApplicationFolder, "schema.sql")) +
            File.ReadAllText(Path.Combine(ilStandardLIB.ApplicationFolder, "sample.sql")), null);
        return new ProjectDomain(datastore, P1);
    }

    public static string Query(ProjectDomain project, string sql)
    {
        // Only row 0, column 0 is read, so a query returning no rows throws.
        return project.Services.ProjectsHostServices.Datastore.CreateAndLoadDatatable("q", sql).Rows[0][0].ToString();
    }

    // Answers the file question with a tender of these rows, then imports (or updates) it.
    public static int Import(ProjectDomain project, bool isImport, params string[] rows)
    {
        string file = Path.GetTempFileName();
        // Each row string must already follow this seven-column tab-separated order.
        File.WriteAllLines(file, new[] { "Type\tWBS\tTextShort\tUnitType\tUnitPrice\tKey\tTextLong" }.Concat(rows));
        // The importer reads the file path from the console, and the newline ends that answer.
        Console.SetIn(new StringReader(file + "\n"));
        return new mumImportWBS(project).Execute(isImport);
    }

    // Each link as "item code:measurement number(instances)", by code.
    public static string Links(ProjectDomain project)
    {
        // right(...,1) keeps only the last character of the measurement id, so an id ending in 3
        // shows as 3.
        return Query(project, "Select string_agg(WPCode || ':' || right(l.MSRMNTGID::text, 1) || '(' || " +
            "(Select count(*) From alcPMMeasurementInstancesWPs i Where i.WPGID = l.WPGID and i.MSRMNTGID = l.MSRMNTGID) || ')', ' ' Order By WPCode) " +
            "From alcPMMeasurementWPs l Join alcPMWP On alcPMWP.WPGID = l.WPGID");
    }
}
