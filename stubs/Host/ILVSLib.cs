// Stand-in for the host application's ILVSLib library: only the members that the mum module uses.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ILStandardLIB;

namespace ILVSLib
{
    public static class ilLIB
    {
        public static bool DevMode { get; set; }

        public static string LanguageTwoLetters
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }

        public static string o2s(object o)
        {
            return o == null || o == DBNull.Value ? string.Empty : o.ToString();
        }

        public static Guid o2g(object o)
        {
            Guid g;
            return o is Guid ? (Guid)o : Guid.TryParse(o2s(o), out g) ? g : Guid.Empty;
        }

        public static double o2d(object o)
        {
            return o == null || o == DBNull.Value ? 0 : Convert.ToDouble(o, CultureInfo.InvariantCulture);
        }

        public static int o2i(object o, int defaultValue)
        {
            return o == null || o == DBNull.Value ? defaultValue : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        public static bool IsZero(double d)
        {
            return Math.Abs(d) < 1e-9;
        }

        public static DataTable ToDataTable<T>(List<T> list, string name)
        {
            DataTable dt = new DataTable(name);
            var properties = typeof(T).GetProperties();
            foreach (var p in properties)
                dt.Columns.Add(p.Name, p.PropertyType);
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (var p in properties)
                    row[p.Name] = p.GetValue(item) ?? DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }

        public static T MscDeSerializeObjectTxt<T>(string fileName)
        {
            using (var reader = new StreamReader(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        // Numbers of an invariant-culture formula, shown with the current culture's decimal separator.
        public static string Num2View(string formula)
        {
            return Regex.Replace(formula ?? string.Empty, @"(\d)\.(\d)", "$1" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "$2");
        }

        public static string Func2View(string function)
        {
            return Num2View(function);
        }

        public static void ToXLS(DataTable dt, string fileName)
        {
            dt.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }

        public static void OpenFile(string fileName)
        {
            Process.Start(fileName);
        }
    }

    // Validates nothing: the host checks the licence file that GetLicensingFilePath finds.
    public abstract class LicesingIntfc
    {
        public abstract string GetLicensingFilePath();
    }

    public class ilAppSettings
    {
        private static ilAppSettings m_AppSettings;

        private static string FileName
        {
            get { return Path.Combine(ilStandardLIB.AppDataFolder, "AppSettings.xml"); }
        }

        public static ilAppSettings AppSettings
        {
            get
            {
                if (m_AppSettings == null)
                    m_AppSettings = File.Exists(FileName) ? ilLIB.MscDeSerializeObjectTxt<ilAppSettings>(FileName) : new ilAppSettings();
                return m_AppSettings;
            }
        }

        public string mumInitialDirectory { get; set; } = string.Empty;

        public void Save()
        {
            using (var writer = new StreamWriter(FileName))
                new XmlSerializer(typeof(ilAppSettings)).Serialize(writer, this);
        }
    }
}
