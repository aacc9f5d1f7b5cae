// Stand-in for the host application's ILStandardLIB library: only the members that the mum module uses.
using System;
using System.IO;
using System.Text;

namespace ILStandardLIB
{
    public static class ilStandardLIB
    {
        public static string ByteArrToStr(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        public static byte[] StrToByteArr(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string ApplicationFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        public static string AppDataFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QTO")).FullName; }
        }
    }
}
