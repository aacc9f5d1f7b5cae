-- Stand-in for the host application's database: the tables and columns that the mum module and the host's stand-in use.
Create Table alcPMProjects (ProjGID uuid, ProjCode text, ProjTitle text, ProjType int);
Create Table alcPMWP (WPGID uuid, WPProjGID uuid, WPCode text, WPDescr text, WPUnit text, WPPrice float8, WPKeyEx text, WPPlainText bytea, WPUIText bytea);
Create Table alcTMTrees (ObjGID uuid, ObjParentGID uuid, ObjTreeRootGID uuid, ObjType text, ObjPos int);
Create Table alcPMDrawings (DRNGGID uuid, DRNGProjGID uuid, DRNGDrawingGID uuid, DRNGTitle text);
Create Table alcPMCategories (MCGID uuid, MCProjGID uuid, MCDescr text);
Create Table alcPMMeasurements (MSRMNTGID uuid, MSRMNTProjGID uuid, MSRMNTDRNGGID uuid, MSRMNTMCGID uuid, MSRMNTType int, MSRMNTDescr text, MSRMNTUnit text,
  MSRMNTColor int, MSRMNTExpr text, MSRMNTComments text, MSRMNTValue float8, MSRMNTCount float8, MSRMNTLength float8, MSRMNTArea float8);
Create Table alcPMMeasurementWPs (ProjGID uuid, WPGID uuid, MSRMNTGID uuid, Func text, Value float8, ConvertToWPUnit boolean);
Create Table alcPMMeasurementInstancesWPs (ProjGID uuid, WPGID uuid, MSRMNTGID uuid, InstanceId uuid, Value float8, Params text, Func text);
