/*
 * Holds the loaded feature types, links them into inheritance chains and plans, derives geometry
 * and overlay flags, and writes everything into SQLite definition tables. Callers add types with
 * Add, then call SetReferences before WriteToDatabase. The order matters because WriteToDatabase
 * reads Plans, BaseType, Plan, Geometry and IsOverlay, which SetReferences fills. Lookups by name
 * go through FeatureType.SimilarTo and return the first match. Writing fills one DataSet through
 * one adapter: it inserts plans, types, attributes and structure rows, then updates the plan rows
 * and inserts the inheritance rows.
 */
using braraVia.ADO;
using static braraVia.ADO.SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    public class FeatureTypes : List<FeatureType>
    {
        /// <summary>
        /// These selects only give the data tables their columns and existing rows; new rows are
        /// added to those tables and inserted through the adapter.
        /// </summary>
        const string sqlSelObjects = "select ID, OBJ_NAME, OBJ_TYPE, OBJ_DESC, OBJ_ISOVL, OBJ_PLAN, OBJ_TOPOL from DEF_OBJNAME";
        const string sqlSelPlans = "select ID, PLAN_NAME, PLAN_OBJID from CONV_PLANART";
        const string sqlSelRefs = "select ID, OBJ_ID, REF_ID, POS_ID from DEF_OBJREFS";
        const string sqlSelProps = "select ID, ATT_OBJ, ATT_NAME, ATT_DESC, ATT_ISREL, ATT_SBN, ATT_ISIDENT, ATT_ISSONDER, ATT_GRDTYPE, ATT_TYPE, ATT_LIST, ATT_POS, ATT_CARD from DEF_ATTNAME";
        const string sqlSelStruc = "select ATT_ID, OBJ_ID from DEF_ATTSTRUC";
        /// <summary>
        /// Copies the rows produced by the query into DEF_OBJREFS_ALL; it is the last step of
        /// WriteToDatabase.
        /// </summary>
        const string sqlInsRefs = "insert into DEF_OBJREFS_ALL (OBJ_ID, REF_ID, POS_ID) select OBJ_ID, REF_ID, POS_ID from qry_OBJREF_ORDERPARENT";
        /// <summary>
        /// Filled by SetReferences and null until then, so WriteToDatabase cannot run before it.
        /// </summary>
        public List<Plan> Plans { get; set; }

        /// <summary>
        /// Returns the first type for which SimilarTo(name) is true, or null when none matches.
        /// </summary>
        public FeatureType this[string name]
        {
            get
            {
                FeatureType found = Find(
                    delegate (FeatureType ftype)
                    {
                        return ftype.SimilarTo(name);
                    });
                return found;
            }
        }

        /// <summary>
        /// Appends a line to FeatureType.LOG in the DBK directory before creating the type, so
        /// every call grows that log; a null base type is logged as "null".
        /// </summary>
        public FeatureType Add(string name, string type, string basetype = null, bool isabstract = false)
        {
            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(ScProduct.GetDir("DBK"), "FeatureType.LOG"), true))
            {
                sw.WriteLine("FeatureType: " + name + " " + type + " " + (basetype == null ? "null" : basetype));
            }
            FeatureType ftype = new FeatureType(name, type, basetype, isabstract);
            // Resolves to List.Add(FeatureType), not to this method.
            this.Add(ftype);
            return ftype;
        }

        /// <summary>
        /// Uses the same matching as the indexer: true when any type is similar to name.
        /// </summary>
        public bool Contains(string name)
        {
            return this.Any(
                delegate (FeatureType ftype)
                {
                    return ftype.SimilarTo(name);
                });
        }

        public IEnumerable<FeatureType> GetChilds(FeatureType baseType)
        {
            return baseType.GetChilds(this);
        }

        /// <summary>
        /// Builds Plans, links each type to its base type and plan, copies geometry down
        /// inheritance chains, and sets overlay flags for polygon features; the geometry and
        /// overlay walks need BaseType to be set first.
        /// </summary>
        public void SetReferences()
        {
            List<FeatureType> planList;
            // Plan candidates are non-abstract types whose name ends with "_Plan"; this suffix
            // test is case-sensitive, while the match below ignores case.
            planList = this.Where(e => !e.IsAbstract && e.Name.EndsWith("_Plan")).ToList();
            Plans = new List<Plan>();

            Dictionary<string, string> plantypes = new Dictionary<string, string>();

            plantypes.Add("FP_Plan", "Flächennutzungsplan");
            plantypes.Add("BP_Plan", "Bebauungsplan");
            plantypes.Add("LP_Plan", "Landschaftsplan");
            plantypes.Add("RP_Plan", "Regionalplan");
            plantypes.Add("SO_Plan", "Sonstige Planwerke");

            // Known plan names get the mapped display name, and each match is removed from
            // planList so it is not added twice; plan ids follow the order in which Plans is
            // built.
            foreach (string pname in plantypes.Keys)
            {
                FeatureType ftype = planList.Find(delegate (FeatureType f) { return f.Name.ToUpper() == pname.ToUpper(); });
                if (ftype != null)
                {
                    Plans.Add(new Plan(plantypes[pname], ftype));
                    planList.Remove(ftype);
                }
            }
            // Any other candidate, for example XY_Plan, becomes a plan named after the type
            // itself.
            if (planList.Count > 0)
            {
                foreach (FeatureType ftype in planList)
                    Plans.Add(new Plan(ftype.Name, ftype));
            }

            // Keyed by TypeName; two types with the same TypeName make Dictionary.Add throw.
            Dictionary<string, FeatureType> types = new Dictionary<string, FeatureType>();
            foreach (FeatureType ftype in this)
                types.Add(ftype.TypeName, ftype);

            foreach (FeatureType ftype in this)
            {
                // A base name that is not in the list leaves BaseType unchanged.
                if (!string.IsNullOrEmpty(ftype.BaseTypeName) && types.ContainsKey(ftype.BaseTypeName))
                    ftype.BaseType = types[ftype.BaseTypeName];
            }
            foreach (FeatureType ftype in this.ToList())
            {
                // Only a type whose Key equals a plan's base type Key gets that Plan; all other
                // types keep their current value.
                Plan plan = Plans.Find(delegate (Plan p) { return p.BaseType.Key == ftype.Key; });
                if (plan != null)
                    ftype.Plan = plan;
            }

            // Each feature takes the geometry of its nearest ancestor whose geometry is not None.
            // For example, with the chain A, B(None), C(Polygon), A ends as Polygon. If all base
            // types are None the feature ends as None; a feature without a base keeps its own
            // value.
            foreach (FeatureType ftype in this.Where(t => t.Usage == UsageType.Feature).ToList())
            {
                FeatureType basetype = ftype.BaseType;
                while (basetype != null)
                {
                    if ((ftype.Geometry = basetype.Geometry) != GeometryType.None)
                        break;
                    (basetype) = basetype.BaseType;
                }
            }
            // A polygon feature is an overlay unless the walk reaches a base-layer ancestor before
            // an overlay ancestor; with neither it is an overlay. IsOverlay is assigned inside
            // this loop, so an ancestor handled earlier may already carry the value set here.
            foreach (FeatureType ftype in this.Where(t => t.Usage == UsageType.Feature && t.Geometry == GeometryType.Polygon).ToList())
            {
                FeatureType basetype = ftype.BaseType;
                bool tmpbaselayer = true;
                while (basetype != null)
                {
                    if (basetype.IsBaseLayer)
                    {
                        tmpbaselayer = false;
                        break;
                    }
                    if (basetype.IsOverlay)
                    {
                        break;
                    }
                    basetype = basetype.BaseType;
                }
                ftype.IsOverlay = tmpbaselayer;
            }
        }

        /// <summary>
        /// oSet must not already hold tables with these names, since Tables.Add would throw.
        /// </summary>
        public void WriteToDatabase(SQLiteConnection oConn, ref SQLiteDataAdapter oAdp, ref DataSet oSet)
        {
            DataTable dtObjs = oSet.Tables.Add("DEF_OBJNAME");
            oAdp.SelectCommand = new SQLiteCommand(sqlSelObjects, oConn);
            oAdp.Fill(oSet, "DEF_OBJNAME");

            SQLiteCommand cmd;
            DataTable dtPlan = oSet.Tables.Add("CONV_PLANART");
            cmd = new SQLiteCommand(sqlSelPlans, oConn);
            oAdp.SelectCommand = cmd;
            oAdp.Fill(oSet, "CONV_PLANART");
            SQLiteCommand cmd3 = new SQLiteCommand(sqlSelRefs, oConn);
            DataTable dtRef = oSet.Tables.Add("DEF_OBJREFS");
            oAdp.SelectCommand = cmd3;
            oAdp.Fill(oSet, "DEF_OBJREFS");

            SQLiteCommand cmd1 = new SQLiteCommand(sqlSelProps, oConn);
            DataTable dtProps = oSet.Tables.Add("DEF_ATTNAME");
            oAdp.SelectCommand = cmd1;
            oAdp.Fill(oSet, "DEF_ATTNAME");

            SQLiteCommand cmd2 = new SQLiteCommand(sqlSelStruc, oConn);
            DataTable dtStruc = oSet.Tables.Add("DEF_ATTSTRUC");
            oAdp.SelectCommand = cmd2;
            oAdp.Fill(oSet, "DEF_ATTSTRUC");

            foreach (Plan plan in Plans)
            {
                DataRow oRow = dtPlan.NewRow();
                oRow["ID"] = plan.Id;
                oRow["PLAN_NAME"] = plan.Name;
                dtPlan.Rows.Add(oRow);
            }
            foreach (FeatureType ftype in this)
            {
                DataRow oRow = dtObjs.NewRow();
                oRow["ID"] = ftype.Id;
                oRow["OBJ_NAME"] = ftype.Name;
                oRow["OBJ_TYPE"] = (int)ftype.Usage;
                oRow["OBJ_TOPOL"] = (int)ftype.Geometry;
                // Description and plan stay DBNull when they are missing.
                if (!string.IsNullOrEmpty(ftype.Description))
                    oRow["OBJ_DESC"] = ftype.Description;
                oRow["OBJ_ISOVL"] = ftype.IsOverlay ? 1 : 0;
                if (ftype.Plan != null)
                    oRow["OBJ_PLAN"] = ftype.Plan.Id;

                dtObjs.Rows.Add(oRow);

                // For each type, appends a header line and one line per attribute to
                // 61_import.log.
                StreamWriter oWriter = new StreamWriter(System.IO.Path.Combine(ScProduct.GetDir("DBK"), "61_import.log"), true);
                oWriter.WriteLine("FTYPE;ATT_NAME;ATT_DESC;PROPDOMAIN;ATT_LIST");
                foreach (FeatureAttribute fattr in ftype.Properties)
                {
                    DataRow oPropRow = dtProps.NewRow();
                    oPropRow["ID"] = fattr.Id;
                    oPropRow["ATT_OBJ"] = fattr.Feature.Id;
                    oPropRow["ATT_NAME"] = fattr.Name;
                    // A null description becomes empty; a fixed set of numeric character
                    // references is replaced by the characters written beside them.
                    oPropRow["ATT_DESC"] = fattr.Description == null ? "" : fattr.Description.Replace("&#228;", "ä").Replace("&#246;", "ö").Replace("&#252;", "ü").Replace("&#167;", "§").Replace("&#223;", "ß").Replace("&#214;", "Ö").Replace("&#220;", "Ü").Replace("&#196;", "Ä");
                    oPropRow["ATT_ISREL"] = fattr.IsRelation;
                    if (!string.IsNullOrEmpty(fattr.BuildingSitePropertyName)) oPropRow["ATT_SBN"] = fattr.BuildingSitePropertyName;
                    oPropRow["ATT_ISIDENT"] = fattr.IsBaseIdentifier;
                    oPropRow["ATT_ISSONDER"] = fattr.IsDetailedIdentifier;
                    oPropRow["ATT_GRDTYPE"] = (int)fattr.InputType;
                    oPropRow["ATT_TYPE"] = (int)fattr.Type;
                    if (fattr.Domain != null)
                    {
                        oWriter.WriteLine(ftype.Name + ";" + fattr.Name + ";" + oPropRow["ATT_DESC"]?.ToString() + ";" + fattr.Domain.Name + ";" + fattr.Domain.Id);
                        oPropRow["ATT_LIST"] = fattr.Domain.Id;
                    }
                    else
                    {
                        oWriter.WriteLine(ftype.Name + ";" + fattr.Name + ";" + oPropRow["ATT_DESC"]?.ToString() + ";null;null");
                    }
                    oPropRow["ATT_POS"] = fattr.Position;
                    oPropRow["ATT_CARD"] = (int)fattr.Cardinality;

                    dtProps.Rows.Add(oPropRow);

                    // Only references whose runtime type is exactly FeatureType get a structure
                    // row, because subclasses fail the GetType equality.
                    if (fattr.ReferenceType != null && fattr.ReferenceType.GetType() == typeof(FeatureType))
                    {
                        DataRow oStrucRow = dtStruc.NewRow();
                        oStrucRow["ATT_ID"] = fattr.Id;
                        oStrucRow["OBJ_ID"] = ((FeatureType)fattr.ReferenceType).Id;
                        dtStruc.Rows.Add(oStrucRow);
                    }
                }
                oWriter.Flush();
                oWriter.Close();
            }
            foreach (FeatureType ftype in this.Where(f => f.BaseType != null))
                dtRef.Rows.Add(0, ftype.Id, ftype.BaseType.Id, 1);
            // Inserts run plans first, then types, attributes and structure rows, each with its
            // own generated insert command.
            oAdp.InsertCommand =
                braraVia.ADO.SQLite.CreateInsertCommand(oConn, dtPlan);
            oAdp.Update(oSet, "CONV_PLANART");
            oAdp.InsertCommand =
                braraVia.ADO.SQLite.CreateInsertCommand(oConn, dtObjs);
            oAdp.Update(oSet, "DEF_OBJNAME");
            oAdp.InsertCommand =
                braraVia.ADO.SQLite.CreateInsertCommand(oConn, dtProps);
            oAdp.Update(oSet, "DEF_ATTNAME");
            oAdp.InsertCommand =
                braraVia.ADO.SQLite.CreateInsertCommand(oConn, dtStruc);
            oAdp.Update(oSet, "DEF_ATTSTRUC");

            // After Update the inserted rows count as unchanged, so setting PLAN_OBJID here marks
            // them modified, and the builder bound to the plan select turns them into updates.
            foreach (DataRow oRow in dtPlan.Rows)
            {
                Plan plan = Plans.Find(delegate (Plan p)
                {
                    return p.SimilarTo(oRow["PLAN_NAME"].ToString());
                });
                oRow["PLAN_OBJID"] = plan.BaseType.Id;
            }
            oAdp.SelectCommand = cmd;
            using (SQLiteCommandBuilder cmdBldr = new SQLiteCommandBuilder(oAdp))
            {
                oAdp.UpdateCommand = cmdBldr.GetUpdateCommand();
                oAdp.Update(dtPlan);
            }
            // The builder bound to the DEF_OBJREFS select derives the insert for the added
            // inheritance rows.
            oAdp.SelectCommand = cmd3;
            using (SQLiteCommandBuilder cmdBldr = new SQLiteCommandBuilder(oAdp))
            {
                oAdp.InsertCommand = cmdBldr.GetInsertCommand();
                oAdp.Update(dtRef);
            }
            // Runs only after the inheritance rows have been stored.
            using (SQLiteCommand cmd4 = new SQLiteCommand(sqlInsRefs, oConn))
            {
                cmd4.ExecuteNonQuery();
            }
        }
    }
}
