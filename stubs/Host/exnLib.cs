// Stand-in for the host application's exnLib library: the project domain, opened on a Datastore and a project.
using System;
using System.Data;
using HostServices;

namespace exnLib
{
    public enum ProjMdtrActions { GetMeasurementsWPS, GetMeasurements }

    public interface IProjectDomainExt
    {
        Guid ProjGID { get; }
        Guid OperationId { get; }
        Services Services { get; }
        DataTable WBS { get; }
        DataTable Categories { get; }
        object MdtrExec(ProjMdtrActions action, object args, bool refresh);
        bool SetProjType(int projType);
    }

    public class ProjectDomain : IProjectDomainExt, IProjectDomain
    {
        private readonly Datastore m_Datastore;

        public ProjectDomain(Datastore datastore, Guid projGID)
        {
            m_Datastore = datastore;
            ProjGID = projGID;
            Services = new Services(datastore, projGID);
            ProjType = (int)Load("alcPMProjects", "Select ProjType From alcPMProjects Where ProjGID = '{0}'").Rows[0][0];
            WBS = Load("WBS", "Select alcPMWP.*, ObjParentGID, ObjType, ObjPos From alcPMWP Inner Join alcTMTrees on (WPGID = ObjGID) Where WPProjGID = '{0}'");
            Categories = Load("alcPMCategories", "Select * From alcPMCategories Where MCProjGID = '{0}'");
        }

        public Guid ProjGID { get; }
        public Guid OperationId { get; } = Guid.NewGuid();
        public int ProjType { get; private set; }
        public Services Services { get; }
        public DataTable WBS { get; }
        public DataTable Categories { get; }

        public object MdtrExec(ProjMdtrActions action, object args, bool refresh)
        {
            if (action == ProjMdtrActions.GetMeasurementsWPS)
                return Load("alcPMMeasurementWPs", "Select * From alcPMMeasurementWPs Where ProjGID = '{0}'");
            return Load("alcPMMeasurements", "Select * From alcPMMeasurements Where MSRMNTProjGID = '{0}'");
        }

        public bool SetProjType(int projType)
        {
            if (m_Datastore.ExecScript(string.Format("Update alcPMProjects Set ProjType = {0} Where ProjGID = '{1}'", projType, ProjGID), null) == 0)
                return false;
            ProjType = projType;
            return true;
        }

        private DataTable Load(string name, string sql)
        {
            return m_Datastore.CreateAndLoadDatatable(name, string.Format(sql, ProjGID));
        }
    }
}
