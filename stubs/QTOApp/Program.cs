// Stand-in for the QTO application, the host that loads the mum module: it finds the server, opens the project,
// calls the module's class for the command and prints the outcome.
using System;
using System.Data;
using System.IO;
using exnLib;
using HostServices;
using ILStandardLIB;
using mum;
using Npgsql;

static class Program
{
    private const string Usage = "Usage: QTOApp <server> <project code> import|update|export|text <WBS code>\n       QTOApp licence";

    static int Main(string[] args)
    {
        try
        {
            return Run(args);
        }
        finally
        {
            mumUtils.DeleteTempPath();
        }
    }

    static int Run(string[] args)
    {
        if (args.Length == 1 && args[0] == "licence")
        {
            Console.WriteLine(new mumLicensingIntfc().GetLicensingFilePath() ?? "No licence file found");
            return 0;
        }
        if (args.Length < 3 || (args[2] == "text" && args.Length < 4))
        {
            Console.WriteLine(Usage);
            return 2;
        }
        mumServer server = mumServers.GetServer(args[0]);
        if (server == null)
        {
            Console.WriteLine("Unknown server: " + args[0]);
            return 1;
        }
        bool windows = server.Authentication == mumServer.WindowsAuthentication;
        var datastore = new Datastore(new NpgsqlConnectionStringBuilder
        {
            Host = server.ServerName,
            Database = server.DBName,
            Username = windows ? Environment.UserName : server.User,
            Password = windows ? null : server.Password
        }.ToString());
        DataTable projects = datastore.CreateAndLoadDatatable("proj",
            string.Format("Select ProjGID From alcPMProjects Where ProjCode = '{0}'", args[1].Replace("'", "''")));
        if (projects.Rows.Count == 0)
        {
            Console.WriteLine("Unknown project: " + args[1]);
            return 1;
        }
        var project = new ProjectDomain(datastore, (Guid)projects.Rows[0][0]);
        switch (args[2])
        {
            case "import":
            case "update":
                Console.WriteLine("Result: " + new mumImportWBS(project).Execute(args[2] == "import"));
                return 0;
            case "export":
                new mumExport(project).Execute(new Msrmnts2dAnalysisV2(project));
                return 0;
            case "text":
                DataRow[] items = project.WBS.Select(string.Format("WPCode = '{0}'", args[3].Replace("'", "''")));
                if (items.Length == 0)
                {
                    Console.WriteLine("Unknown WBS code: " + args[3]);
                    return 1;
                }
                string html = mumUtils.Convert_TextLongXML2HTML(ilStandardLIB.ByteArrToStr((byte[])items[0]["WPUIText"]), args[3]);
                Console.WriteLine(html == "" ? "No long text" : File.ReadAllText(html));
                return 0;
        }
        Console.WriteLine(Usage);
        return 2;
    }
}
