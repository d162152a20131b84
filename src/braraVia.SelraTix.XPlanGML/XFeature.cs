/*
 * Describes one feature class of a schema database: its id, name, geometry type, owning plan and
 * attributes. ByName runs resource SQL against the version's SQLite file, builds the feature and
 * its XPlan from the first record, and then loads the attributes. Equality combines type, Id,
 * Name, geometry type and plan in GetHashCode and compares those hash codes, and both operators
 * handle null first.
 */
using System;
using System.Collections.Generic;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML.Schema;
using braraVia.ADO;
using System.Linq;


namespace braraVia.SelraTix.XPlanGML
{
    public class XFeature
    {
        #region Propertys

        public Int32 Id { get; private set; }
        public String Name { get; private set; }
        public String Description { get; private set; }
        public GeometryType GeometryType { get; private set; }
        public XPlan Plan { get; private set; }
        public SchemaVersion Schema { get; private set; }
        public XFeatureAttributes Attributes {get; private set;}

        /// <summary>
        /// True for the two raster names and for every name ending in "P_RasterplanAenderung", e.g.
        /// both "BP_RasterplanAenderung" and "FP_RasterplanAenderung".
        /// </summary>
        public Boolean IsRaster
        {
            get
            {
                return (this.Name == "XP_Rasterdarstellung")
                       || (this.Name == "XP_RasterplanBasis")
                       || this.Name.EndsWith(@"P_RasterplanAenderung");
            }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Every constructor chains here, so Attributes is never null, even when ByName finds no
        /// attribute rows.
        /// </summary>
        XFeature()
        {
            this.Attributes = new XFeatureAttributes();
        }

        public XFeature(SchemaVersion schema, Int32 id, String name, GeometryType gtype, XPlan plan, String desc)
            : this()
        {
            this.Schema = schema;
            this.Id = id;
            this.Name = name;
            this.Description = desc;
            this.GeometryType = gtype;
            this.Plan = plan;
        }

        #endregion

        #region Factorys

        /// <summary>
        /// Loads a feature class by name, ignoring case. A database error message becomes an
        /// Exception, and an unknown name an ArgumentException. forImport chooses the
        /// distinguishable-attribute query instead of the full attribute query.
        /// </summary>
        public static XFeature ByName(SchemaVersion version, String name, Boolean forImport = false)
        {
            XFeature fclass = null;
            // The name is upper-cased and single quotes are doubled, so "a'b" becomes 'A''B' and
            // stays inside the SQL literal compared with upper(o.obj_name).
            String sql = SQL.ResourceHelper.GetSQL("GetFeature", new object[] { " where upper(o.obj_name) = '" + name.ToUpper().Replace("'", "''") + "'" });
            String errmsg;
            // The error comes back through errmsg, not as an exception, so it is checked after
            // each query.
            var recordset = SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out errmsg);
            if (!String.IsNullOrEmpty(errmsg))
                throw new Exception(errmsg);
            if (recordset.Count > 0)
            {
                // Only the first record is used if several rows match the name.
                var record = recordset[0];
                // The plan is built from the same row (PLAN_ID, PLAN_NAME, PLAN_OBJID,
                // PLAN_OBJNAME), and OBJ_TOPOL is turned into a GeometryType.
                fclass = new XFeature(version, record.GetInt("ID"), record.GetString("OBJ_NAME"),
                                          record.GetInt("OBJ_TOPOL").ToGeometryType(),
                                          new XPlan(record.GetInt("PLAN_ID"), record.GetString("PLAN_NAME"),
                                                    record.GetInt("PLAN_OBJID"), record.GetString("PLAN_OBJNAME"))
                                         , record.GetString("OBJ_DESC")
                                         );
                // The feature Id is inserted into the chosen SQL resource, so attributes can only
                // be read after the feature row.
                sql = SQL.ResourceHelper.GetSQL(forImport ? "GetDistinguishableAttributesForObject" : "GetFeatureAttributes", new object[] { fclass.Id });
                recordset = SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out errmsg);
                if (!String.IsNullOrEmpty(errmsg))
                    throw new Exception(errmsg);
                if (recordset != null && recordset.Count > 0)
                    fclass.Attributes.AddRange(recordset.Select(att => new XFeatureAttribute(fclass, att)));
            }
            else
                throw new ArgumentException("FeatureClass not found: " + name, "name");
            return fclass;
        }

        #endregion

        #region Methoden

        #region Equals und GetHashCode

        /// <summary>
        /// Both null counts as equal and one null as unequal; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(XFeature c1, XFeature c2)
        {
            if ((object)c1 == null && (object)c2 == null)
                return true;
            else if ((object)c1 == null && (object)c2 != null)
                return false;
            else if ((object)c1 != null && (object)c2 == null)
                return false;
            else
                return c1.Equals(c2);
        }

        public static bool operator !=(XFeature c1, XFeature c2)
        {
            if ((object)c1 == null && (object)c2 == null)
                return false;
            else if ((object)c1 == null && (object)c2 != null)
                return true;
            else if ((object)c1 != null && (object)c2 == null)
                return true;
            else
                return !c1.Equals(c2);
        }

        /// <summary>
        /// Queries the database on every call; Select is lazy, so each enumeration of the result
        /// creates new XFeatureAttribute objects.
        /// </summary>
        public IEnumerable<XFeatureAttribute> GetDistinguishableAttributes()
        {
            String sql = SQL.ResourceHelper.GetSQL("GetDistinguishableAttributesForObject", new object[] { this.Id });
            String errmsg;
            var recordset = SQLite.SelectWithUpperKeys(this.Schema.DatabaseFile, sql, out errmsg);
            if (!String.IsNullOrEmpty(errmsg))
                throw new Exception(errmsg);
            return recordset.Select(att => new XFeatureAttribute(this, att));
        }

        /// <summary>
        /// Each step multiplies by 23 and adds the next field's hash, starting at 37; a null Name
        /// hashes as an empty string and a null Plan as 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 37;
            hash = (hash * 23) + this.GetType().FullName.GetHashCode();
            hash = (hash * 23) + this.Id.GetHashCode();
            hash = (hash * 23) + (this.Name == null ? "" : this.Name).GetHashCode();
            hash = (hash * 23) + this.GeometryType.GetHashCode();
            hash = (hash * 23) + (this.Plan == null ? 0 : this.Plan.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Needs exactly the XFeature type, not a subclass, and then compares the values of
        /// GetHashCode, so equal hashes mean equal features.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || obj.GetType() != typeof(XFeature))
                return false;
            else
                return this.GetHashCode() == obj.GetHashCode();
        }

        #endregion

        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
