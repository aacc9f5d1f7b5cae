// Stand-in for the tendering converter MuMqto.dll. Its tendering file is plain tab-separated text:
// a header line "Type WBS TextShort UnitType UnitPrice Key TextLong", then one row per line.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace alltool.MuMqto
{
    public class MuMimport
    {
        // Asks for the tendering file; writes its table (with schema) into tmpPath and returns the table's path, "" when cancelled.
        public string Convert_Tendering2DB(string language, string tmpPath, bool isUpdate, string rootTextLongXML, ref string initialDirectory)
        {
            Console.Write("Tendering file: ");
            string answer = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(answer))
                return "";
            string file = Path.GetFullPath(Path.Combine(initialDirectory ?? "", answer.Trim()));
            DataTable dt = new DataTable("Tendering");
            foreach (string column in new[] { "Type", "Id", "WBS", "TextShort", "UnitType", "UnitPrice", "Key", "TextLongTXT", "TextLongXML" })
                dt.Columns.Add(column, column == "Id" ? typeof(int) : column == "UnitPrice" ? typeof(double) : typeof(string));
            string[] lines = File.ReadAllLines(file);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = (lines[i] + "\t\t\t\t\t\t").Split('\t');
                object price = f[4] == "" ? (object)DBNull.Value : double.Parse(f[4], CultureInfo.InvariantCulture);
                dt.Rows.Add(f[0], i - 1, f[1], f[2], f[3], price, f[5], f[6], new XElement("TextLong", f[6]).ToString());
            }
            string path = Path.Combine(tmpPath, Guid.NewGuid() + ".xml");
            dt.WriteXml(path, XmlWriteMode.WriteSchema);
            initialDirectory = Path.GetDirectoryName(file);
            return path;
        }
    }

    public class MuMexport
    {
        // Writes <projCode>.tsv in the current folder: the project, the table's column names, its rows.
        public void Export_DB2Tendering(string language, string projCode, string projTitle, string tmpPath, string fileName, string rootTextLongXML)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(fileName);
            DataTable dt = ds.Tables[0];
            string file = Path.GetFullPath(projCode + ".tsv");
            using (var writer = new StreamWriter(file))
            {
                writer.WriteLine(projCode + "\t" + projTitle);
                writer.WriteLine(string.Join("\t", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in dt.Rows)
                    writer.WriteLine(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            Console.WriteLine(file);
        }
    }

    public class MuMfunction
    {
        // Writes <tmpPath>/<id>.html with the long text; null for empty or unreadable XML.
        public string Convert_TextLongXML2HTML(string textLongXML, string id, string tmpPath)
        {
            if (string.IsNullOrEmpty(textLongXML))
                return null;
            string text;
            try
            {
                text = XElement.Parse(textLongXML).Value;
            }
            catch (XmlException)
            {
                return null;
            }
            string file = Path.Combine(tmpPath, id + ".html");
            File.WriteAllText(file, "<html><body>" + WebUtility.HtmlEncode(text).Replace("\n", "<br>") + "</body></html>");
            return file;
        }
    }
}
