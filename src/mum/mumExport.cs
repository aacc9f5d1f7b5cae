/*
 * Exports the project's WBS and its measurements to a tendering file. Execute builds a
 * mumExportTree from the given 2D measurement analysis and takes its flattened table. It reads the
 * root WBS item's long text and the project's code and title from the datastore. It hands all of
 * these to mumUtils.Export_DB2Tendering, which writes the table to a uniquely named XML file in
 * the shared temp folder before passing it on. In developer mode the table is also saved and
 * opened as a spreadsheet first.
 */
namespace mum
    {
    public class mumExport
        {
        private exnLib.IProjectDomainExt m_Proj = null;

        private const int MaxExpressionLength = 4000;

        public mumExport(exnLib.IProjectDomainExt proj)
            {
            m_Proj = proj;
            }

        public void Execute(HostServices.IMsrmnts2dAnalysisV2 msrmnts2DAnalysisV2)
            {
            mum.mumExportTree t = new mum.mumExportTree(m_Proj);
            t.Build(msrmnts2DAnalysisV2);
            System.Data.DataTable dt = t.mumExportTable;
            // A new GUID per call keeps successive exports from overwriting each other's XML file
            // in the shared temp folder.
            string filename = mumUtils.TempPath + string.Format("\\{0}.xml", System.Guid.NewGuid());
            // -----------------------------------------------
            dbgDataTableExport(dt);
            // The root WBS item is this project's tree entry at position 0; when there is none,
            // the root text passed on is empty.
            System.Data.DataTable dtRoot = ((HostServices.Service)m_Proj.Services.ProjectsHostServices).Datastore.CreateAndLoadDatatable(
              "Text",
              string.Format(
                "Select WPUIText From alcPMWP Inner Join alcTMTrees on (alcPMWP.WPGID = alcTMTrees.ObjGID) Where (WPProjGID = '{0}') and (ObjPos = 0)",
                m_Proj.ProjGID)
                );
            System.Data.DataTable dtProj = ((HostServices.Service)m_Proj.Services.ProjectsHostServices).Datastore.CreateAndLoadDatatable(
              "Proj",
              string.Format("Select ProjCode, ProjTitle From alcPMProjects Where ProjGID = '{0}'", m_Proj.ProjGID));
            // -----------------------------------------------
            string nRootTextLongXML = dtRoot.Rows.Count > 0 ? ILStandardLIB.ilStandardLIB.ByteArrToStr((byte[])dtRoot.Rows[0]["WPUIText"]) : string.Empty;
            // Indexing Rows[0] assumes the project row exists; with no match this throws before
            // any file is written.
            mum.mumUtils.Export_DB2Tendering(filename, dt, nRootTextLongXML, dtProj.Rows[0]["ProjCode"].ToString(), dtProj.Rows[0]["ProjTitle"].ToString());
            } // Execute

        // ---------------------------------------------------------------------------------------
        private void dbgDataTableExport(System.Data.DataTable dt)
            {
            if (ILVSLib.ilLIB.DevMode)
                {
                // Errors while writing or opening the spreadsheet are swallowed, so the debug copy
                // never stops the export.
                try
                    {
                    // Save Datatable to Excel - just for review
                    string fName = "c:\\0_c\\" + dt.TableName + ".";
                    ILVSLib.ilLIB.ToXLS(dt, fName + "xlsx");
                    ILVSLib.ilLIB.OpenFile(fName + "xlsx");
                    }
                catch { }
                }
            }

        } // class mumExport        
    } // Namespace mum
