/*
 * Replaces a project's WBS with one read from a tendering file, carrying the project's existing
 * measurement links over to the new items. Execute has an external converter produce an XML file.
 * Load then snapshots the current links and prepares empty tables with the same schemas,
 * BuildWBSTree fills them from the XML rows, and SaveData writes them with OnBeforeSave removing
 * the project's old rows. Existing links are matched to new items by WBS code on import and by key
 * on update, so the old links must be read by Load before they are deleted.
 */
using System;
using System.Data;
using System.Windows.Forms;
using exnLib;
using ILVSLib;
using ILStandardLIB;
using HostServices;
using System.Collections.Generic;

namespace mum
    {
    public partial class mumImportWBS
        {
        private IProjectDomainExt m_ProjectDomain = null;
        /// <summary>
        /// Three tables in fixed order: new WBS rows at index 0, measurement links at 1 and
        /// instance links at 2; GetQnt and BuildWBSTree index them by position.
        /// </summary>
        private DataSet m_NewData = null;
        private DataTable m_ExistingMsrmntWBS = null;
        private DataTable m_ExistingMsrmntInstncsWBS = null;

        public mumImportWBS(IProjectDomainExt projectDomain)
          {
          m_ProjectDomain = projectDomain;
          } // constructor

        /// <summary>
        /// Returns -1 when the converter gives no file name, 1 after a save that also set the
        /// project type to 1, and 0 when the save ran but the type could not be set.
        /// </summary>
        public int Execute(bool isImport)
          {
          int ret = -1;
          Cursor oldCursor = Cursor.Current;
          try
            {
            string nInitialDirectoryImport = ilAppSettings.AppSettings.mumInitialDirectory;
            DataTable dt = ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore.CreateAndLoadDatatable(
                "Text",
                string.Format(
                    "Select WPUIText From alcPMWP Inner Join alcTMTrees on (alcPMWP.WPGID = alcTMTrees.ObjGID) Where (WPProjGID = '{0}') and (ObjPos = 0)",
                    m_ProjectDomain.ProjGID)
                    );
            string nRootTextLongXML = dt.Rows.Count==0 ? string.Empty : ILStandardLIB.ilStandardLIB.ByteArrToStr((byte[])dt.Rows[0]["WPUIText"]);
            // The update flag is the inverse of isImport. nInitialDirectoryImport comes back
            // holding the converter's folder and is stored in the settings only when a file name
            // is returned.
            string fileName = mumUtils.Convert_Tendering2DB(
                ilLIB.LanguageTwoLetters,
                mumUtils.TempPath,
                !isImport,
                nRootTextLongXML,
                ref nInitialDirectoryImport);
            if (!string.IsNullOrEmpty(fileName))
                {
                ilAppSettings.AppSettings.mumInitialDirectory = nInitialDirectoryImport;
                ilAppSettings.AppSettings.Save();
                Cursor.Current = Cursors.WaitCursor;
                DataSet XMLds = new DataSet("temp");
                // Only the first table of the file is used as the source of WBS rows.
                XMLds.ReadXml(fileName);
                Load();
                // An unknown row type throws here, before SaveData, so nothing is written; the
                // finally block still restores the cursor.
                BuildWBSTree(XMLds.Tables[0], isImport);
                m_ProjectDomain.Services.SaveData(
                  System.Guid.Empty,
                  m_NewData,
                  null,
                  new BeforeSave(OnBeforeSave),
                  null,
                  false,
                  false);
                if (m_ProjectDomain.SetProjType(1))
                    ret = 1;
                else
                    ret = 0;
                }
            }
          finally
            {
            Cursor.Current = oldCursor;
            }
          return ret;
          } // Execute

        /// <summary>
        /// Deletes the project's measurement links, instance links, WBS items and tree entries of
        /// type 0002 or 0003, all on one transaction. That transaction is the one passed in, or one
        /// fetched for the measurement repository when it is null. Load and GetQnt have already
        /// copied the links onto the new items.
        /// </summary>
        private void OnBeforeSave(Dictionary<int, object> activeTransactions, object txn, int dummy)
          {
          object t = txn != null ? txn : m_ProjectDomain.Services.GetTransactionOnDB(DataItem.RepositoryMsrmntWP, activeTransactions, true);
          ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore.ExecScript(
              string.Format("Delete From alcPMMeasurementWPs Where ProjGID = '{0}'", m_ProjectDomain.ProjGID),
              t);
          ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore.ExecScript(
              string.Format("Delete From alcPMMeasurementInstancesWPs Where ProjGID = '{0}'", m_ProjectDomain.ProjGID),
              t);
          ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore.ExecScript(
              string.Format("Delete From alcPMWP Where WPProjGID = '{0}'", m_ProjectDomain.ProjGID),
              t);
          ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore.ExecScript(
              string.Format(
              "Delete From alcTMTrees Where (ObjTreeRootGID = '{0}') and ((ObjType = '{1}{2}') or (ObjType = '{1}{3}'))",
              m_ProjectDomain.ProjGID,
              "00",
              "02",
              "03"),
              t);
          } // OnBeforeSave

        // --------------------------------------------------------------------------
        // Existing measurements of the project, with code and key of their wbs item;
        // new data: wbs, measurements of the wbs items, their instances
        // --------------------------------------------------------------------------
        private void Load()
          {
          Datastore ds = ((HostServices.Service)m_ProjectDomain.Services.ProjectsHostServices).Datastore;
          m_ExistingMsrmntWBS = ds.CreateAndLoadDatatable(
              "alcPMMeasurementWPs",
              string.Format(
                  "Select alcPMMeasurementWPs.*, WPCode, WPKeyEx From alcPMMeasurementWPs Inner Join alcPMWP on (alcPMMeasurementWPs.WPGID = alcPMWP.WPGID) Where (ProjGID = '{0}')",
                  m_ProjectDomain.ProjGID)
                  );
          m_ExistingMsrmntInstncsWBS = ds.CreateAndLoadDatatable(
              "alcPMMeasurementInstancesWPs",
              string.Format(
                  "Select alcPMMeasurementInstancesWPs.*, WPCode, WPKeyEx From alcPMMeasurementInstancesWPs Inner Join alcPMWP on (alcPMMeasurementInstancesWPs.WPGID = alcPMWP.WPGID) Where (ProjGID = '{0}')",
                  m_ProjectDomain.ProjGID)
                  );
          m_NewData = new DataSet("WBS");
          // Clone copies only the schema, so the new tables start empty but accept the same
          // columns, including the joined WPCode and WPKeyEx.
          m_NewData.Tables.Add(m_ProjectDomain.WBS.Clone());
          m_NewData.Tables.Add(m_ExistingMsrmntWBS.Clone());
          m_NewData.Tables.Add(m_ExistingMsrmntInstncsWBS.Clone());
          } // Load

        // --------------------------------------------------------------------------
        // Import existing measurements from tender, for wbs items, using column key
        // --------------------------------------------------------------------------
        private void GetQnt(bool isImport, string key, Guid wbsId)
            {
            // Quotes are doubled for the DataTable filter syntax, so a key A'1 becomes 'A''1'; a
            // null key matches rows whose column is empty.
            string filter = string.Format(isImport ? "WPCode = '{0}'" : "WPKeyEx = '{0}'", (key ?? string.Empty).Replace("'", "''"));
            DataRow[] drs = m_ExistingMsrmntWBS.Select(filter);
            if (drs.Length > 0)
                {
                DataTable dtMsrmnt_wps = m_NewData.Tables[1];
                foreach (var dr in drs)
                    {
                    DataRow newDr = dtMsrmnt_wps.NewRow();
                    newDr["ProjGID"] = m_ProjectDomain.ProjGID;
                    // The link is re-pointed to the new item id, while the measurement id and
                    // values are kept.
                    newDr["WPGID"] = wbsId;
                    newDr["MSRMNTGID"] = dr["MSRMNTGID"];
                    newDr["Func"] = dr["Func"];
                    newDr["Value"] = dr["Value"];
                    newDr["ConvertToWPUnit"] = dr["ConvertToWPUnit"];
                    dtMsrmnt_wps.Rows.Add(newDr);
                    }
                }
            drs = m_ExistingMsrmntInstncsWBS.Select(filter);
            if (drs.Length > 0)
                {
                DataTable dtMsrmnt_instances_wps = m_NewData.Tables[2];
                foreach (var dr in drs)
                    {
                    DataRow newDr = dtMsrmnt_instances_wps.NewRow();
                    newDr["ProjGID"] = m_ProjectDomain.ProjGID;
                    newDr["WPGID"] = wbsId;
                    newDr["MSRMNTGID"] = dr["MSRMNTGID"];
                    newDr["InstanceId"] = dr["InstanceId"];
                    newDr["Value"] = dr["Value"];
                    newDr["Params"] = dr["Params"];
                    newDr["Func"] = dr["Func"];
                    dtMsrmnt_instances_wps.Rows.Add(newDr);
                    }
                }
            } // GetQnt

        // ----------------------------------------------------------------------
        // Import new wbs tree
        // ----------------------------------------------------------------------
        private void BuildWBSTree(DataTable dt, bool isImport)
          {
          DataTable dtWBS = m_NewData.Tables[0];
          // Holds the last item id seen at each of ten levels; index 0 holds the root.
          Guid[] lastLevelIds = new Guid[] { Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty };
          int last = 0;
          foreach (DataRow dr in dt.Rows)
            {
            DataRow newDr = dtWBS.NewRow();
            mumNodeType wbsType = GetNodeType(dr["Type"].ToString().Trim());
            Guid newId = Guid.NewGuid();
            newDr["ObjPos"] = dr["Id"];
            if (wbsType == mumNodeType.mntRoot)
              {
              last = 0;
              newDr["ObjType"] = "0002";
              newDr["ObjParentGID"] = m_ProjectDomain.ProjGID;
              lastLevelIds[last] = newId;
              }
            else if (wbsType == mumNodeType.mntTitle)
              { 
              newDr["ObjType"] = "0002";
              // A title sits one level below its code depth. For example, 01.02 gives GetLevel 1,
              // so level 2 with its parent at lastLevelIds[1]. A title code with more than nine
              // non-empty segments would index past the array.
              last = this.GetLevel(dr["WBS"].ToString()) + 1;
              newDr["ObjParentGID"] = lastLevelIds[last - 1];
              lastLevelIds[last] = newId;
              }
            else
              {
              newDr["ObjType"] = "0003";
              // Text and item rows attach to the most recent root or title, not by their own code.
              newDr["ObjParentGID"] = lastLevelIds[last];
              }
            newDr["WPProjGID"] = m_ProjectDomain.ProjGID;
            newDr["WPGID"] = newId;
            newDr["WPCode"] = dr["WBS"];
            newDr["WPDescr"] = dr["TextShort"];
            newDr["WPUnit"] = dr["UnitType"];
            newDr["WPPrice"] = dr["UnitPrice"];
            newDr["WPKeyEx"] = dr["Key"];
            // Long texts are stored as byte arrays, with plain text and UI text kept separately.
            newDr["WPPlainText"] = ILStandardLIB.ilStandardLIB.StrToByteArr(dr["TextLongTXT"].ToString());
            newDr["WPUIText"] = ILStandardLIB.ilStandardLIB.StrToByteArr(dr["TextLongXML"].ToString());
            dtWBS.Rows.Add(newDr);
            // Existing links are looked up by the row's WBS code on import and by its key on
            // update.
            this.GetQnt(isImport, isImport ? dr["WBS"].ToString() : dr["Key"].ToString(), newId);
            } // foreach row
          } // BuildWBSTree

        /// <summary>
        /// Counts the non-empty dot-separated segments and subtracts one, so 1.2. has two and gives
        /// 1. Empty or null codes give 0, the same as a single segment.
        /// </summary>
        private int GetLevel(string code)
          {
          if (code == null || code.Trim() == "") return 0;
          string[] codes = code.Split('.');
          int nros = 0;
          foreach (string s in codes)
            {
            if (!string.IsNullOrEmpty(s.Trim()))
              nros += 1;
            }
          return nros-1;
          } // GetLevel

        /// <summary>
        /// Text and TextRemark map to the same type; any other value throws and aborts the import.
        /// </summary>
        private mumNodeType GetNodeType(string tp)
          {
          switch (tp)
            {
            case "Root":
              return mumNodeType.mntRoot;
            case "Text":
            case "TextRemark":
              return mumNodeType.mntText;
            case "Title":
              return mumNodeType.mntTitle;
            case "Item":
              return mumNodeType.mntItem;
            default:
              throw new Exception("Unknown type");
            }
          } // GetNodeType

        } // class mumImportWBS
    } // namespace mum
