/*
 * Wraps the external MuMqto.dll converter and manages a per-process temp folder. On first use,
 * each converter call loads the assembly from the application folder and creates one instance of
 * the needed type. It caches that instance with the method and invokes it by reflection on later
 * calls. All calls share the temp folder, which is passed to the converter.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;
using exnLib;
using HostServices;
using ILVSLib;

namespace mum
    {
    public static class mumUtils
        {
        private static string m_TempPath;
        public static string TempPath
            {
            // Created lazily under the system temp folder with a GUID suffix, and reused until
            // DeleteTempPath clears it.
            get
              {
              if (string.IsNullOrEmpty(m_TempPath))
                {
                m_TempPath = System.IO.Path.GetTempPath() +
                  string.Format("alcMuM_{0}", Guid.NewGuid().ToString());
                Directory.CreateDirectory(m_TempPath);
                }
              return m_TempPath;
              }
            }

        /// <summary>
        /// Removes the folder with its contents and resets the field, so the next TempPath read
        /// creates a new folder.
        /// </summary>
        public static void DeleteTempPath()
          {
          if (!string.IsNullOrEmpty(m_TempPath))
            {
            if (Directory.Exists(m_TempPath))
              Directory.Delete(m_TempPath, true);
            m_TempPath = null;
            }
          }

        private static MethodInfo Convert_Tendering2DBFunc = null;
        private static object MuMimportDll = null;
        public static string Convert_Tendering2DB(
          string nLanguage,
          string nTmpPath,
          bool nIsUpdate,
          string nRootTextLongXML,
          ref string nInitialDirectoryImport)
          {
          // Assembly loading, instance creation and method lookup happen once; later calls reuse
          // the cached MethodInfo and instance.
          if (Convert_Tendering2DBFunc == null)
            {
            Assembly mumImportAss = Assembly.LoadFrom(ILStandardLIB.ilStandardLIB.ApplicationFolder + "\\MuMqto.dll");
            Type mumImport = mumImportAss.GetType("alltool.MuMqto.MuMimport");
            if (MuMimportDll == null) MuMimportDll = Activator.CreateInstance(mumImport);
            Convert_Tendering2DBFunc = mumImport.GetMethod("Convert_Tendering2DB");
            }
          var param = new object[] { nLanguage, nTmpPath, nIsUpdate, nRootTextLongXML, nInitialDirectoryImport };
          object ret = Convert_Tendering2DBFunc.Invoke(MuMimportDll, param);
          // Reflection writes a ref parameter's new value back into the argument array, which is
          // how the chosen directory reaches the caller.
          nInitialDirectoryImport = param[4].ToString();
          return ret.ToString();
          } // Convert_Tendering2DB

        private static MethodInfo Convert_TextLongXML2HTMLFunc = null;
        private static object MuMfunctionDll = null;
        public static string Convert_TextLongXML2HTML(string textLongXML, string id)
          {
          if (Convert_TextLongXML2HTMLFunc == null)
            {
            Assembly mumFunctionAss = Assembly.LoadFrom(ILStandardLIB.ilStandardLIB.ApplicationFolder + "\\MuMqto.dll");
            Type mumFunction = mumFunctionAss.GetType("alltool.MuMqto.MuMfunction");
            if (MuMfunctionDll == null) MuMfunctionDll = Activator.CreateInstance(mumFunction);
            Convert_TextLongXML2HTMLFunc = mumFunction.GetMethod("Convert_TextLongXML2HTML");
            }
          var ret = Convert_TextLongXML2HTMLFunc.Invoke(MuMfunctionDll, new object[] { textLongXML, id, TempPath });
          // A null result comes back as an empty string.
          return (ret==null)?"":ret.ToString();
          } // Convert_TextLongXML2HTML

        private static MethodInfo Export_DB2TenderingFunc = null;
        private static object MuMexportDll = null;
        public static void Export_DB2Tendering(
          string fileName,
          DataTable dt,
          string nRootTextLongXML,
          string nProjectCode,
          string nProjectTitle)
          {
          // The table and its schema are written first, because the converter receives only the
          // file path.
          dt.WriteXml(fileName, XmlWriteMode.WriteSchema);
          if (Export_DB2TenderingFunc == null)
            {
            Assembly mumExportAss = Assembly.LoadFrom(ILStandardLIB.ilStandardLIB.ApplicationFolder + "\\MuMqto.dll");
            Type mumExport = mumExportAss.GetType("alltool.MuMqto.MuMexport");
            if (MuMexportDll == null) MuMexportDll = Activator.CreateInstance(mumExport);
            Export_DB2TenderingFunc = mumExport.GetMethod("Export_DB2Tendering");
            }
          object[] param = new object[] { 
            ilLIB.LanguageTwoLetters,
            nProjectCode,
            nProjectTitle,
            TempPath, 
            fileName, 
            nRootTextLongXML };
          Export_DB2TenderingFunc.Invoke(MuMexportDll, param);
          } // Export_DB2Tendering
        } // class mumUtils
    } // Namespace mum
