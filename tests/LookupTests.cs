/*
 * Tests of the lookups that read XML lists from ilStandardLIB.AppDataFolder: Licenses.xml for the
 * licence folder and Servers.xml for server settings. Each test overwrites its file in that shared
 * folder before looking it up.
 */
using System.IO;
using ILStandardLIB;
using mum;
using Xunit;

public class LookupTests
{
    [Fact]
    public void LicenceFolderIsTheFirstListedThatHoldsTheFile()
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string without = Directory.CreateDirectory(Path.Combine(root, "without")).FullName;
        string with = Directory.CreateDirectory(Path.Combine(root, "with")).FullName;
        File.WriteAllText(Path.Combine(with, "QTOBooster.lic"), "");
        // The first entry is "?" and the second folder lacks QTOBooster.lic, so the expected
        // answer is the third entry, the first whose folder holds the file.
        File.WriteAllText(Path.Combine(ilStandardLIB.AppDataFolder, "Licenses.xml"),
            "<mumLicenses><Licenses><mumLicense><Path>?</Path></mumLicense><mumLicense><Path>" + without +
            "</Path></mumLicense><mumLicense><Path>" + with + "</Path></mumLicense></Licenses></mumLicenses>");

        Assert.Equal(with, new mumLicensingIntfc().GetLicensingFilePath());
    }

    [Fact]
    public void ServerIsFoundByNameWhateverItsCase()
    {
        File.WriteAllText(Path.Combine(ilStandardLIB.AppDataFolder, "Servers.xml"),
            "<mumServers><Servers><mumServer><ServerName>?</ServerName><DBName>none</DBName></mumServer>" +
            "<mumServer><ServerName>LocalHost</ServerName><DBName>mum</DBName></mumServer></Servers></mumServers>");

        // "localhost" is expected to match the entry named "LocalHost". "?" is expected to give
        // null even though an entry carries that name.
        Assert.Equal("mum", mumServers.GetServer("localhost").DBName);
        Assert.Null(mumServers.GetServer("?"));
    }
}
