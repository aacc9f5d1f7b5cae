/*
 * Holds one row of the flattened export: a project, WBS item, measurement or figure. ObjType and
 * Structure tell these kinds apart, and ObjGID and ObjParentGID link the rows into a tree.
 * mumExportTree fills only the properties that fit each kind and leaves the rest at their
 * defaults.
 */
using System;

namespace mum
    {
    public class mumExportTreeNode
        {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Sheet { get; set; }
        public string Label { get; set; }
        public string Unit { get; set; }
        public double Price { get; set; }
        public string WBSKey { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Set by mumExportTree to 1 for the project and 0002 items, 2 for 0003 items, 0 otherwise,
        /// 3 or -3 for measurements and 4 for figures.
        /// </summary>
        public int Structure { get; set; }
        public string Formula { get; set; }
        public string Expression { get; set; }
        public double Qnt { get; set; }
        public double MSRMNTValue { get; set; }
        public string MSRMNTExpr { get; set; }
        public string MSRMNTComments { get; set; }
        public double MSRMNTCount { get; set; }
        public double MSRMNTLength { get; set; }
        public double MSRMNTArea { get; set; }
        public double MSRMNTVolume { get; set; }
        public int MSRMNTColor { get; set; }
        public int MSRMNTType { get; set; }
        public string MSRMNTCategory { get; set; }
        public string MSRMNTFormulaNoSymbols { get; set; }
        public string MSRMNTInstanceParams { get; set; }
        public Guid MSRMNTGID { get; set; }
        public Guid ObjGID { get; set; }
        public Guid ObjParentGID { get; set; }
        public string ObjType { get; set; }

        public mumExportTreeNode()
            {
            } // mumExportTreeNode
        } // class mumExportTreeNode
    } // namespace mum
