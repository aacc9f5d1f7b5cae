/*
 * Holds database server connection entries read from Servers.xml in the app-data folder. They are
 * loaded into a static cache on the first read of MumServers. Load drops entries whose ServerName
 * is empty or "?", and GetServer looks an entry up by name through that same cache.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using ILVSLib;
using ILStandardLIB;

namespace mum
{
  public class mumServer
  {
    /// <summary>
    /// Named values for the Authentication property.
    /// </summary>
    public const string WindowsAuthentication = "Windows";
    public const string SQLServerAuthentication = "SQLServer";
    public string ServerName { get; set; } 
    public string DBName { get; set; } 
    public string User { get; set; } 
    public string Password { get; set; } 
    public string Authentication { get; set; } 
  }

  [XmlRoot("mumServers")]
  public class mumServers
  {
    private const string ServersFileName = "Servers.xml";
    private static string AppDataFilename = ilStandardLIB.AppDataFolder + @"\" + ServersFileName;
    private static mumServers m_Servers = null;
    public static List<mumServer> MumServers     { get { if (m_Servers == null) m_Servers = Load(); return m_Servers.Servers; } }

    private static mumServers Load()
    {
      string fileName = AppDataFilename;
      if (File.Exists(fileName))
      {
        try
        {
          mumServers mumServers = ilLIB.MscDeSerializeObjectTxt<mumServers>(fileName);
          bool done;
          // The scan restarts after each removal, so the loop ends only after a full pass finds no
          // empty or "?" ServerName.
          do
          {
            done = true;
            for (int i = 0; i < mumServers.Servers.Count; i++)
            {
              string sn = mumServers.Servers[i].ServerName;
              if (string.IsNullOrEmpty(sn) || sn == "?")
              {
                mumServers.Servers.RemoveAt(i);
                done = false;
                break;
              }
            }
          } while (!done);

          return mumServers;
        }
        catch { }
      }
      // Any read or deserialization exception is swallowed, and the caller gets an empty list
      // instead.
      return new mumServers();
    }

    public static mumServer GetServer(string serverName)
    {
      // The match ignores case and the first hit wins, so with "SRV" and "srv" both listed,
      // GetServer("Srv") returns whichever comes first in the file; no match gives null.
      foreach (mumServer s in MumServers)
        if (string.Compare(s.ServerName, serverName, true) == 0) return s;
      return null;
    }

    [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [XmlArrayItem(typeof(mumServer))]
    public List<mumServer> Servers { get; set; }
    public mumServers()
    {
      Servers = new List<mumServer>();
    }
  } // mumServers
}
