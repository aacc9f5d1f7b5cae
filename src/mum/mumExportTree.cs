/*
 * Flattens a project's WBS, its measurement links and the 2D measurement analysis into one list of
 * mumExportTreeNode rows, then into a DataTable named WBS. Build loads the lookup tables into
 * fields and then walks the WBS depth-first from the top parent. Each item is added before its
 * children, leaf items pull in their measurements, and measurements with a non-zero type pull in
 * one row per figure of each instance. Quantities return up the call chain, so a leaf's Qnt is the
 * sum of its measurement quantities. Rows are linked by ObjGID and ObjParentGID, and the list
 * follows the walk's pre-order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace mum
    {
    public class mumExportTree
        {
        /// <summary>
        /// Rows in the pre-order of the WBS walk; cleared at the start of each Build.
        /// </summary>
        public List <mumExportTreeNode> mumExportTreeNodes { get; set; }
        /// <summary>
        /// Set only at the end of Build, from mumExportTreeNodes.
        /// </summary>
        public DataTable mumExportTable { get; set; }
        private exnLib.IProjectDomainExt m_Proj;
        /// <summary>
        /// Links between measurements and WBS items, one row per pair, each carrying the link's
        /// Func.
        /// </summary>
        private DataTable m_MsrmntWPs = null;
        private DataTable m_Msrmnts2d = null;
        private DataTable m_Drawings;
        private DataTable m_WBSInstncs = null;
        /// <summary>
        /// Analysis given to Build; the measurement and figure lookups match its nodes by NodeId
        /// and ParentId.
        /// </summary>
        private HostServices.IMsrmnts2dAnalysisV2 m_Msrmnts2DAnalysisV2 = null;

        public mumExportTree(exnLib.IProjectDomainExt proj)
            {
            m_Proj = proj;
            this.mumExportTreeNodes = new List<mumExportTreeNode>();
            } // constructor

        public void Build(HostServices.IMsrmnts2dAnalysisV2 msrmnts2DAnalysisV2)
            {
            // Clearing first lets the same instance be built again without duplicating rows.
            this.mumExportTreeNodes.Clear();
            m_MsrmntWPs = m_Proj.MdtrExec(exnLib.ProjMdtrActions.GetMeasurementsWPS, null, false) as DataTable;
            m_Msrmnts2d = m_Proj.MdtrExec(exnLib.ProjMdtrActions.GetMeasurements, null, false) as DataTable;
            m_Msrmnts2DAnalysisV2 = msrmnts2DAnalysisV2;
            // ------------------------------------------------------
            m_Drawings = m_Proj.Services.LoadData(
                m_Proj.OperationId, null, new HostServices.DataItem[] { HostServices.DataItem.RepositoryDrawing }, new string[] { m_Proj.ProjGID.ToString() },
                new object[] { new HostServices.DrawingsLoadParams()
                                    {
                                    SkipTreeEx = true,
                                    FieldsToLoad = "DRNGGID,DRNGDrawingGID,DRNGTitle",
                                    OperationMode = new int[] { 0, 1 }
                                    }
                                },
                HostServices.ObjectUseMode.omForReadOnlyUse, null).Tables[0];

            m_WBSInstncs = m_Proj.Services.ProjectsHostServices.LoadMeasurementInstancesWPs(
                System.Guid.Empty,
                null,
                null);

            // Every node method reads the lookup fields above, so they must be loaded before the
            // walk starts.
            this.AddWBSChildren(GetTopParent());
            mumExportTable = ILVSLib.ilLIB.ToDataTable(mumExportTreeNodes, "WBS");

            } // Build

        /// <summary>
        /// For a project of type 1, the top WBS items hang directly under the project id and no
        /// project row is emitted. Otherwise a project row whose ObjGID is the project id is added,
        /// and the walk starts at top items whose parent is Guid.Empty. AddWBSNode then re-points
        /// those items to the project id, so they end up under that row.
        /// </summary>
        private Guid GetTopParent()
            {
            if (((HostServices.IProjectDomain)m_Proj).ProjType == 1) return m_Proj.ProjGID;
            AddProject();
            return Guid.Empty;
            }

        private bool AddWBSChildren(System.Guid parentId)
            {
            // Returns false when the item has no children, which is how AddWBSNode recognises a
            // leaf.
            DataRow[] drs = m_Proj.WBS.Select(string.Format("ObjParentGID = '{0}'", parentId));
            if (drs.Length == 0) return false;
            // Siblings are ordered by code compared as strings, so 1.10 comes before 1.2.
            List<DataRow> drsSorted = (from dr in drs
                                       orderby dr["WPCode"].ToString()
                                       select dr).ToList();
            foreach (var dr in drsSorted)
                {
                this.AddWBSNode(dr);
                } // Add WBS's children
            return true;
            } // AddWBSChildren - recursivity

        private string AddProject()
            {
            // Assumes the project row exists; Rows[0] throws on an empty result.
            System.Data.DataTable dt = ((HostServices.Service)m_Proj.Services.ProjectsHostServices).Datastore.CreateAndLoadDatatable(
            "proj",
            "Select * From alcPMProjects Where ProjGID = " + ((HostServices.Service)m_Proj.Services.ProjectsHostServices).GuidToStr(m_Proj.ProjGID),
            null);
            mumExportTreeNode n = new mumExportTreeNode()
                {
                ObjGID = m_Proj.ProjGID,
                Description = ILVSLib.ilLIB.o2s(dt.Rows[0]["ProjTitle"]),
                ObjParentGID = System.Guid.Empty,
                ObjType = "0001",
                Id = 1,
                Structure = 1
                };
            this.mumExportTreeNodes.Add(n);
            return n.Description;
            } // AddProject

        private void AddWBSNode(DataRow dr)
            {
            // Structure depends on where 02 or 03 appears in the type code: 0002 gives IndexOf 2
            // and so 1, 0003 gives 2, and codes without either after the first character give 0.
            // Adding the row before recursing puts each item ahead of its subtree.
            mumExportTreeNode n = new mum.mumExportTreeNode()
                {
                ObjGID = ILVSLib.ilLIB.o2g(dr["WPGID"]),
                Code = ILVSLib.ilLIB.o2s(dr["WPCode"]),
                Description = ILVSLib.ilLIB.o2s(dr["WPDescr"]),
                Unit = ILVSLib.ilLIB.o2s(dr["WPUnit"]),
                Price = ILVSLib.ilLIB.o2d(dr["WPPrice"]),
                WBSKey = ILVSLib.ilLIB.o2s(dr["WPKeyEx"]),
                ObjParentGID = ILVSLib.ilLIB.o2g(dr["ObjParentGID"]),
                ObjType = ILVSLib.ilLIB.o2s(dr["ObjType"]),
                Id = ILVSLib.ilLIB.o2i(dr["ObjPos"], 0),
                Structure = ILVSLib.ilLIB.o2s(dr["ObjType"]).IndexOf("02") > 0 ? 1 : ILVSLib.ilLIB.o2s(dr["ObjType"]).IndexOf("03") > 0 ? 2 : 0,
                Qnt = 0
                };
            // Top items with an empty parent are attached to the project id, so they link to the
            // project row or the project root.
            if (n.ObjParentGID == Guid.Empty) n.ObjParentGID = m_Proj.ProjGID;
            this.mumExportTreeNodes.Add(n);
            // Only leaves take a quantity; items with children keep Qnt 0 and are not summed from
            // below.
            if (!this.AddWBSChildren(n.ObjGID)) n.Qnt = this.AddWBSItemMsrmnts(n.ObjGID, n.Code);
            } // AddWBSNode

        /// <summary>
        /// Returns the summed quantity of every measurement linked to the item, or 0 when none is
        /// linked.
        /// </summary>
        private double AddWBSItemMsrmnts(Guid wbsItemId, string wbsItemCode)
            {
            DataRow[] drs = m_MsrmntWPs.Select(string.Format("WPGID = '{0}'", wbsItemId));
            if (drs.Length == 0) return 0;
            double qnt = 0;
            foreach (var dr in drs) qnt += this.AddWBSMsrmntNode(wbsItemId, dr, wbsItemCode);
            return qnt;
            } // AddWBSItemMsrmnts

        private double AddWBSMsrmntNode(Guid wbsItemId, DataRow dr, string wbsItemCode)
            {
            Guid msrmntId = ILVSLib.ilLIB.o2g(dr["MSRMNTGID"]);
            // Both the measurement row and the analysis node below are read at index 0. Each
            // linked measurement must therefore exist in the measurements table and also in the
            // analysis under this WBS item.
            DataRow[] drs = m_Msrmnts2d.Select(string.Format("MSRMNTGID = '{0}'", msrmntId));
            string sheetTitle = string.Empty;
            string drngTitle = string.Empty;
            // Fills the sheet and drawing titles from the drawings table; both stay empty when the
            // sheet id does not resolve.
            this.GetDrawings(
                ILVSLib.ilLIB.o2g(drs[0]["MSRMNTDRNGGID"]),
                ref sheetTitle,
                ref drngTitle);
            // One measurement can sit under several WBS items, so the analysis node is matched on
            // both the measurement id and this item.
            List<HostServices.IMsrmnts2dAnalysisNodeV2> msrmnt = m_Msrmnts2DAnalysisV2.AnalysisTree.Where(p => p.NodeId == msrmntId && p.ParentId == wbsItemId).ToList<HostServices.IMsrmnts2dAnalysisNodeV2>();
            var type = ILVSLib.ilLIB.o2i(drs[0]["MSRMNTType"], 0);
            // Each row gets a fresh ObjGID, because a measurement linked to several items yields
            // one row per link. Volume is filled only for type 4, from the measured value.
            // Structure is -3 instead of 3 when the analysis reports that the children's sum
            // differs.
            mumExportTreeNode n = new mumExportTreeNode()
                {
                ObjGID = System.Guid.NewGuid(),
                MSRMNTGID = msrmntId,
                Description = ILVSLib.ilLIB.o2s(drs[0]["MSRMNTDescr"]),
                Sheet = msrmnt[0].MsrmntPath,
                MSRMNTColor = ILVSLib.ilLIB.o2i(drs[0]["MSRMNTColor"], 0),
                Unit = ILVSLib.ilLIB.o2s(drs[0]["MSRMNTUnit"]),
                Formula = ILVSLib.ilLIB.Func2View(ILVSLib.ilLIB.o2s(dr["Func"])),
                MSRMNTExpr = ILVSLib.ilLIB.Func2View(ILVSLib.ilLIB.o2s(drs[0]["MSRMNTExpr"])),
                MSRMNTType = type,
                MSRMNTComments = ILVSLib.ilLIB.o2s(drs[0]["MSRMNTComments"]),
                MSRMNTValue = ILVSLib.ilLIB.o2d(drs[0]["MSRMNTValue"]),
                MSRMNTCount = ILVSLib.ilLIB.o2d(drs[0]["MSRMNTCount"]),
                MSRMNTLength = ILVSLib.ilLIB.o2d(drs[0]["MSRMNTLength"]),
                MSRMNTArea = ILVSLib.ilLIB.o2d(drs[0]["MSRMNTArea"]),
                MSRMNTVolume = type == 4 ? ILVSLib.ilLIB.o2d(drs[0]["MSRMNTValue"]) : 0,
                MSRMNTCategory = this.GetCateg(ILVSLib.ilLIB.o2g(drs[0]["MSRMNTMCGID"])),
                ObjParentGID = ILVSLib.ilLIB.o2g(dr["WPGID"]),
                ObjType = "MM",
                Structure = msrmnt[0].ChildrenSumDiffers ? -3 : 3,
                Code = wbsItemCode
                };
            this.mumExportTreeNodes.Add(n);
            // Both branches take Qnt from the analysis node's WbsQnt; typed measurements also get
            // instance formulas and figure rows.
            if (n.MSRMNTType != 0)
                {
                this.AddInstanceFormulaAndParams(n);
                this.AddMsrmntFigsNodes(n);
                }
            else
                {
                n.Expression = ILVSLib.ilLIB.Func2View(msrmnt[0].WbsExpression);
                n.Qnt = msrmnt[0].WbsQnt;
                }
            return n.Qnt;
            } // AddWBSMsrmntNode

        /// <summary>
        /// Builds the combined formula and parameter text from this measurement's instance rows
        /// under its WBS item. Instance funcs a, b and c give (a)+(b)+(c), while a single instance
        /// gives just a. Params are wrapped but not joined, so p and q give (p)(q). Expression and
        /// Qnt then come from the analysis node, as in the type 0 path.
        /// </summary>
        private void AddInstanceFormulaAndParams(mumExportTreeNode msrmntNode)
            {
            string filterMsrmnt = string.Format("(WPGID = '{0}') and (MSRMNTGID = '{1}')", msrmntNode.ObjParentGID, msrmntNode.MSRMNTGID);
            DataRow[] instncs = this.m_WBSInstncs.Select(filterMsrmnt);
            string qntFormula = "";
            string paramFormula = "";
            bool isSingleInstnc = (instncs.Length == 1);
            for (int i = 0; i < instncs.Length; i++)
                {
                var instnc = instncs[i];
                if (!string.IsNullOrEmpty(instnc["Func"].ToString()))
                    {
                    qntFormula += string.Format(isSingleInstnc ? "{0}" : "{1}({0})", instnc["Func"].ToString(), i > 0 ? "+" : "");
                    }
                if (!string.IsNullOrEmpty(instnc["Params"].ToString()))
                    {
                    paramFormula += string.Format(isSingleInstnc ? "{0}" : "({0})", instnc["Params"].ToString());
                    }
                }
            msrmntNode.MSRMNTFormulaNoSymbols = ILVSLib.ilLIB.Num2View(qntFormula);
            msrmntNode.MSRMNTInstanceParams = ILVSLib.ilLIB.Num2View(paramFormula);
            List<HostServices.IMsrmnts2dAnalysisNodeV2> analysis = m_Msrmnts2DAnalysisV2.AnalysisTree.Where(p => p.NodeId == msrmntNode.MSRMNTGID && p.ParentId == msrmntNode.ObjParentGID).ToList<HostServices.IMsrmnts2dAnalysisNodeV2>();
            msrmntNode.Expression = ILVSLib.ilLIB.Func2View(analysis[0].WbsExpression);
            msrmntNode.Qnt = analysis[0].WbsQnt;
            } // AddInstanceFormulaAndParams

        /// <summary>
        /// Returns the description only when exactly one category matches; zero or several matches
        /// give an empty string.
        /// </summary>
        private string GetCateg(Guid categId)
            {
            DataRow[] drs = m_Proj.Categories.Select(string.Format("MCGID = '{0}'", categId));
            if (drs.Length == 1)
                return drs[0]["MCDescr"].ToString();
            else
                return string.Empty;
            } // GetCateg

        /// <summary>
        /// Resolves the sheet row, then the row named by its DRNGDrawingGID in the same table, so a
        /// sheet and its drawing both live in m_Drawings. Titles are assigned only on a single
        /// match; otherwise the caller's values are left as they were.
        /// </summary>
        private void GetDrawings(Guid sheetId, ref string sheetTitle, ref string drngTitle)
            {
            DataRow[] drs = m_Drawings.Select(string.Format("DRNGGID = '{0}'", sheetId));
            if (drs.Length == 1)
                {
                sheetTitle = ILVSLib.ilLIB.o2s(drs[0]["DRNGTitle"]);
                drs = m_Drawings.Select(string.Format("DRNGGID = '{0}'", ILVSLib.ilLIB.o2g(drs[0]["DRNGDrawingGID"])));
                if (drs.Length == 1)
                    drngTitle = ILVSLib.ilLIB.o2s(drs[0]["DRNGTitle"]);
                }
            } // GetDrawings

        /// <summary>
        /// Walks three analysis levels: the measurement node under the WBS item, its instance nodes
        /// by ParentId, then each instance's figure nodes. Figures become direct children of the
        /// measurement row, so the instance level does not appear in the output.
        /// </summary>
        private void AddMsrmntFigsNodes(mumExportTreeNode msrmntNode)
            {
            List<HostServices.IMsrmnts2dAnalysisNodeV2> msrmnt = m_Msrmnts2DAnalysisV2.AnalysisTree.Where(p => p.NodeId == msrmntNode.MSRMNTGID && p.ParentId == msrmntNode.ObjParentGID).ToList<HostServices.IMsrmnts2dAnalysisNodeV2>();
            List<HostServices.IMsrmnts2dAnalysisNodeV2> msrmntInstances = m_Msrmnts2DAnalysisV2.AnalysisTree.Where(p => p.ParentId == msrmnt[0].Id).ToList<HostServices.IMsrmnts2dAnalysisNodeV2>();
            foreach (var instnc in msrmntInstances)
                {
                List<HostServices.IMsrmnts2dAnalysisNodeV2> msrmntInstanceFigs = m_Msrmnts2DAnalysisV2.AnalysisTree.Where(p => p.ParentId == instnc.Id).ToList<HostServices.IMsrmnts2dAnalysisNodeV2>();
                foreach (var figAnalysis in msrmntInstanceFigs)
                    this.AddDtlNode(msrmntNode, figAnalysis);
                }
            } // AddMsrmntFigsNodes

        private void AddDtlNode(mumExportTreeNode msrmntNode, HostServices.IMsrmnts2dAnalysisNodeV2 msrmnts2DAnalysisNodeV2)
            {
            // Figures whose WBS quantity is zero are left out of the export.
            if (ILVSLib.ilLIB.IsZero(msrmnts2DAnalysisNodeV2.WbsQnt)) return;
            // The parent is the measurement row's generated ObjGID, not the measurement id, so
            // each figure stays under the right link when a measurement appears in several items.
            mumExportTreeNode n = new mumExportTreeNode()
                {
                ObjGID = System.Guid.NewGuid(),
                Label = msrmnts2DAnalysisNodeV2.Label,
                MSRMNTValue = msrmnts2DAnalysisNodeV2.MsrmnQnt,
                MSRMNTExpr = ILVSLib.ilLIB.Func2View(msrmnts2DAnalysisNodeV2.MsrmntExpression),
                ObjParentGID = msrmntNode.ObjGID,
                ObjType = "FIG",
                Structure = 4,
                Code = msrmntNode.Code,
                Expression = ILVSLib.ilLIB.Func2View(msrmnts2DAnalysisNodeV2.WbsExpression),
                Qnt = msrmnts2DAnalysisNodeV2.WbsQnt
                };
            this.mumExportTreeNodes.Add(n);
            } // AddDtlNode
        } // class mumExportTree
    } // namespace mum
