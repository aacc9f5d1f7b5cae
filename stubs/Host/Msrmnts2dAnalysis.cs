// Stand-in for the host's 2D measurement analysis: a node per measurement link, under it a node per instance of the link,
// under each instance a figure node per +-term of the measurement's expression. Functions are invariant-culture arithmetic
// (DataTable.Compute) where Q stands for the measured quantity; an empty function is Q.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using exnLib;
using ILVSLib;

namespace HostServices
{
    public class Msrmnts2dAnalysisNodeV2 : IMsrmnts2dAnalysisNodeV2
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid NodeId { get; set; }
        public Guid ParentId { get; set; }
        public string Label { get; set; }
        public string MsrmntPath { get; set; }
        public double MsrmnQnt { get; set; }
        public string MsrmntExpression { get; set; }
        public double WbsQnt { get; set; }
        public string WbsExpression { get; set; }
        public bool ChildrenSumDiffers { get; set; }
    }

    public class Msrmnts2dAnalysisV2 : IMsrmnts2dAnalysisV2
    {
        public Msrmnts2dAnalysisV2(IProjectDomainExt project)
        {
            var links = (DataTable)project.MdtrExec(ProjMdtrActions.GetMeasurementsWPS, null, false);
            var msrmnts = (DataTable)project.MdtrExec(ProjMdtrActions.GetMeasurements, null, false);
            var instances = project.Services.ProjectsHostServices.LoadMeasurementInstancesWPs(project.OperationId, null, null);
            var drawings = project.Services.LoadData(project.OperationId, null, new[] { DataItem.RepositoryDrawing }, new[] { project.ProjGID.ToString() },
                new object[] { new DrawingsLoadParams { FieldsToLoad = "DRNGGID, DRNGDrawingGID, DRNGTitle" } }, ObjectUseMode.omForReadOnlyUse, null).Tables[0];
            foreach (DataRow link in links.Rows)
            {
                DataRow msrmnt = msrmnts.Select(string.Format("MSRMNTGID = '{0}'", link["MSRMNTGID"]))[0];
                DataRow sheet = drawings.Select(string.Format("DRNGGID = '{0}'", msrmnt["MSRMNTDRNGGID"]))[0];
                DataRow drawing = drawings.Select(string.Format("DRNGGID = '{0}'", sheet["DRNGDrawingGID"]))[0];
                var node = Add(new Msrmnts2dAnalysisNodeV2
                {
                    NodeId = ilLIB.o2g(link["MSRMNTGID"]),
                    ParentId = ilLIB.o2g(link["WPGID"]),
                    MsrmntPath = drawing["DRNGTitle"] + "/" + sheet["DRNGTitle"]
                }, link["Func"], ilLIB.o2d(msrmnt["MSRMNTValue"]).ToString("R", CultureInfo.InvariantCulture));
                if (ilLIB.o2i(msrmnt["MSRMNTType"], 0) == 0)
                    continue;
                DataRow[] linkInstances = instances.Select(string.Format("WPGID = '{0}' and MSRMNTGID = '{1}'", link["WPGID"], link["MSRMNTGID"]));
                double sum = 0;
                foreach (DataRow i in linkInstances)
                {
                    var instance = new Msrmnts2dAnalysisNodeV2 { NodeId = ilLIB.o2g(i["InstanceId"]), ParentId = node.Id };
                    var figures = ilLIB.o2s(msrmnt["MSRMNTExpr"]).Split('+').Select((term, k) => Add(new Msrmnts2dAnalysisNodeV2
                    {
                        ParentId = instance.Id,
                        Label = (k + 1).ToString(),
                        MsrmnQnt = Compute(term),
                        MsrmntExpression = term
                    }, i["Func"], term)).ToList();
                    instance.WbsQnt = figures.Sum(f => f.WbsQnt);
                    instance.WbsExpression = string.Join("+", figures.Select(f => f.WbsExpression));
                    AnalysisTree.Add(instance);
                    sum += instance.WbsQnt;
                }
                node.ChildrenSumDiffers = linkInstances.Length > 0 && !ilLIB.IsZero(node.WbsQnt - sum);
            }
        }

        public List<IMsrmnts2dAnalysisNodeV2> AnalysisTree { get; } = new List<IMsrmnts2dAnalysisNodeV2>();

        // The function with Q = q as the node's WbsExpression, its value as WbsQnt.
        private Msrmnts2dAnalysisNodeV2 Add(Msrmnts2dAnalysisNodeV2 node, object function, string q)
        {
            string f = ilLIB.o2s(function);
            node.WbsExpression = (f == "" ? "Q" : f).Replace("Q", "(" + q + ")");
            node.WbsQnt = Compute(node.WbsExpression);
            AnalysisTree.Add(node);
            return node;
        }

        private static double Compute(string expression)
        {
            return Convert.ToDouble(new DataTable().Compute(expression, ""), CultureInfo.InvariantCulture);
        }
    }
}
