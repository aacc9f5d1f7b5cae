/*
 * Keeps a process-wide list of license folders read from Licenses.xml in the app-data folder and
 * hands it to the licensing interface. The first read of MumLicenses deserializes the file once
 * and caches it, and later reads reuse that cache. mumLicensingIntfc scans the cached folders for
 * the license file.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using ILVSLib;
using ILStandardLIB;

namespace mum
{
  [XmlRoot("mumLicenses")]
  public class mumLicenses
  {
    private const string LicensesFileName = "Licenses.xml";
    private static string AppDataFilename = ilStandardLIB.AppDataFolder + @"\" + LicensesFileName;
    private static mumLicenses m_Licenses = null;
    /// <summary>
    /// Load runs only on first access, so changes made to the file afterwards are not seen.
    /// </summary>
    public static List<mumLicense> MumLicenses { get { if (m_Licenses == null) m_Licenses = Load(); return m_Licenses.Licenses; } }

    public static mumLicenses Load()
    {
      string fileName = AppDataFilename;
      if (File.Exists(fileName))
      {
        try
        {
          mumLicenses mumLicenses = ilLIB.MscDeSerializeObjectTxt<mumLicenses>(fileName);
          bool repeat;
          // Each pass removes the first entry whose Path is empty or "?" and then starts over,
          // ending after a pass removes nothing; for "", "C:\L", "?" it takes three passes and
          // leaves "C:\L".
          do
          {
            repeat = true;
            for (int i = 0; i < mumLicenses.Licenses.Count; i++)
            {
              string rn = mumLicenses.Licenses[i].Path;
              if (string.IsNullOrEmpty(rn) || rn == "?")
              {
                mumLicenses.Licenses.RemoveAt(i);
                repeat = false;
                break;
              }
            }
          } while (!repeat);

          return mumLicenses;
        }
        catch { }
      }
      // A missing file, or any exception while reading it, yields an empty list.
      return new mumLicenses();
    }

    [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [XmlArrayItem(typeof(mumLicense))]
    public List<mumLicense> Licenses { get; set; }
    public mumLicenses()
    {
      Licenses = new List<mumLicense>();
    }
  } // mumLicenses

  public class mumLicensingIntfc : LicesingIntfc
  {
    public override string GetLicensingFilePath()
    {
      if (mumLicenses.MumLicenses.Count > 0)
      {
        // Returns the first folder, in file order, that contains QTOBooster.lic.
        foreach (var l in mumLicenses.MumLicenses)
          if (File.Exists(l.Path + @"\QTOBooster.lic")) return l.Path;
      }
      return null;
    }
  } // mumLicensingIntfc
}
