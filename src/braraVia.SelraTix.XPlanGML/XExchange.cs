/*
 * Links a case to a data exchange code (profile and code, plus optional text) and optionally to an
 * import schema. It produces the records and SQL where-clauses for writing that link to an export
 * table or to an import table tied to a schema. Instances are built from explicit objects, from
 * bare ids (case and schema are then placeholders that carry only an id), or by reading the
 * GetImportForSchemaAndCase query. GetOrCreateFor resolves or stores the case through
 * XCase.GetOrCreateFor before looking up the code, because that lookup needs the case id.
 */
using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML.SQL;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Verbindung eines Falls mit einem Datenaustausch-Code
    /// </summary>
    public class XExchange
    {
        public int Id { get; private set; }
        public ScCode Code { get; private set; }
        public XCase Case { get; private set; }
        public string Text { get; private set; }
        public XImportSchema ImportSchema { get; private set; }

        /// <summary>
        /// Record for the export table; Code and Case must both be set.
        /// </summary>
        public DataRecord ExportTableRecord
        {
            get
            {
                return new DataRecord(new string[] { "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" },
                                      new object[] { Code.Prof, Code.Code, Text, Case.Id });
            }
        }

        /// <summary>
        /// Same columns as the export record plus SCHEMA_ID; throws when no import schema is
        /// attached.
        /// </summary>
        public DataRecord ImportTableRecord
        {
            get
            {
                if (ImportSchema == null)
                    throw new System.NullReferenceException("Schema nicht angegeben!");

                return new DataRecord(new string[] { "SCHEMA_ID", "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" },
                                      new object[] { ImportSchema.Id, Code.Prof, Code.Code, Text, Case.Id });
            }
        }

        /// <summary>
        /// Matches rows with the same profile and code, the same trimmed text (or a null or blank
        /// text when Text is empty), and a case whose feature belongs to this case's plan.
        /// Case.Feature and its Plan must be set, and a case built from a bare id has no feature.
        /// </summary>
        public string ExportTableCondition
        {
            get
            {
                string cond = string.Format(" where SC_PROF='{0}' and SC_CODE='{1}'", EscapeSql(Code.Prof), EscapeSql(Code.Code));

                string txt = string.Empty;
                if (string.IsNullOrEmpty(Text))
                    txt = " and (SC_TEXT is null or length(trim(SC_TEXT))=0)";
                else
                    txt = string.Format(" and trim(SC_TEXT)='{0}'", EscapeSql(Text));

                string fct = string.Format(" and CASE_ID in (select ID from CONV_CASES where OBJ_ID in (select ID from DEF_OBJNAME where OBJ_PLAN={0}))", Case.Feature.Plan.Id);

                return cond + txt + fct;
            }
        }

        public string ImportTableCondition
        {
            get
            {
                // Keys the row by schema id and case id only; code and text take no part.
                return string.Format(" where SCHEMA_ID={0} and CASE_ID='{1}'", ImportSchema.Id, Case.Id);
            }
        }

        /// <summary>
        /// Doubles single quotes so the values can sit inside quoted SQL literals; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        public XExchange(int id, ScCode code, XCase xcase, string text = null)
        {
            Id = id;
            Code = code;
            Case = xcase;
            Text = text;
        }


        public XExchange(int id, XImportSchema schema, ScCode code, XCase xcase, string text = null)
            :this(id, code, xcase, text)
        {
            ImportSchema = schema;
        }


        /// <summary>
        /// The case comes from the explicit int cast, so caseid must be positive or the cast
        /// throws.
        /// </summary>
        public XExchange(int id, int caseid, string prof, string code, string text = null)
        {
            Id = id;
            Code = new ScCode(prof, code);
            Text = text;
            Case = (XCase)caseid;
        }


        public XExchange(int id, int schemaid, int caseid, string prof, string code, string text = null)
            :this(id, caseid, prof, code, text)
        {
            // The schema is a placeholder that carries only the id, with "Unbekannter Plan" as its
            // name and description.
            ImportSchema = new XImportSchema(schemaid);
        }


        /// <summary>
        /// erzeugt aus einem Fall und einer (optionalen) Importtabelle mit ihren Codes ein Austauschobjekt
        /// </summary>
        /// <param name="version"></param>
        /// <param name="schema"></param>
        /// <param name="xcase"></param>
        public XExchange(SchemaVersion version, XImportSchema schema, XCase xcase)
            :this(0, schema, null, xcase, null)
        {
            // Without a version or schema, Code and Text stay null. Only the first row returned is
            // used, and the code is taken only when both profile and code are non-null.
            if(version != null && schema != null)
            {
                string sql = ResourceHelper.GetSQL("GetImportForSchemaAndCase",schema.Id, xcase.Id);
                DataRecords recs = ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out string err);
                if(recs.Count > 0)
                {
                    DataRecord rec = recs[0];

                    if (!rec.IsNull("SC_PROF") && !rec.IsNull("SC_CODE"))
                        Code = new ScCode(rec.GetString("SC_PROF"), rec.GetString("SC_CODE"));

                    if (!rec.IsNull("SC_TEXT"))
                        Text = rec.GetString("SC_TEXT");
                }
            }
        }


        /// <summary>
        /// ermittelt anhand der Feature-Klasse, der GeometryType, der Attribute und des Schemas einen Fall und ggf. einen Austauschcode
        /// </summary>
        /// <param name="version"></param>
        /// <param name="schema"></param>
        /// <param name="fclass"></param>
        /// <param name="gtype"></param>
        /// <param name="atts"></param>
        /// <returns></returns>
        public static XExchange GetOrCreateFor(SchemaVersion version, XImportSchema schema, XFeature fclass, GeometryType gtype, XCaseAttributes atts)
        {
            XCase xcase = XCase.GetOrCreateFor(version, fclass, gtype, atts);
            if (xcase != null && xcase.Id > 0)
            {
                // The result carries no import schema. Without a schema or a matching row, Id
                // stays 0 and Code and Text stay null.
                XExchange xex = new XExchange(0, null, xcase, null);
                if (schema != null)
                {
                    string sql = ResourceHelper.GetSQL("GetImportForSchemaAndCase",schema.Id, xcase.Id);
                    DataRecords recs = ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out string err);
                    if (recs.Count > 0)
                    {
                        // Takes id, text and code from the first matching row.
                        xex.Id = System.Convert.ToInt32(recs[0]["ID"]);
                        xex.Text = recs[0]["SC_TEXT"].ToString();
                        xex.Code = new ScCode(recs[0]["SC_PROF"].ToString(), recs[0]["SC_CODE"].ToString());
                    }
                }
                return xex;
            }
            return null;
        }


        /// <summary>
        /// erstellt aus dem Austauschobjekt der Datenstruktur einen DataRecord
        /// </summary>
        /// <returns></returns>
        public DataRecord AsRecord()
        {
            // ID is always present. Case columns are added only when a case is set, and SC_TEXT
            // only together with a code.
            DataRecord rec = new DataRecord();
            rec.Add("ID", Id);

            if (Case != null)
            {
                rec.Add("CASE_ID", Case.Id);
                rec.Add("CASE_NAME", Case.Name);
            }

            if (Code != null)
            {
                rec.Add("SC_PROF", Code.Prof);
                rec.Add("SC_CODE", Code.Code);
                rec.Add("SC_TEXT", Text);
            }

            return rec;
        }

        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator ==(XExchange c1, XExchange c2)
        {
            //check for null
            if (((object)c1 == null) && ((object)c2 == null))
                return true;

            if (((object)c1 == null) && ((object)c2 != null))
                return false;

            if (((object)c1 != null) && ((object)c2 == null))
                return false;

            return c1.Equals(c2);
        }


        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator !=(XExchange c1, XExchange c2)
        {
            //check for null
            if (((object)c1 == null) && ((object)c2 == null))
                return false;

            if (((object)c1 == null) && ((object)c2 != null))
                return true;

            if (((object)c1 != null) && ((object)c2 == null))
                return true;

            return !c1.Equals(c2);
        }

        /// <summary>
        /// Hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Combines the type name, Id, the combined code and the case's hash. Text and
            // ImportSchema take no part, and Equals compares these hashes, so it ignores them too.
            int hash = 19;
            hash = hash * 23 + GetType().FullName.GetHashCode();
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + ((Code == null ? "" : Code.Comb).GetHashCode());
            hash = hash * 23 + (Case == null ? 0 : Case.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj.GetType() != typeof(XExchange))
                return false;

            return GetHashCode() == ((XExchange)obj).GetHashCode();
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "ID=" + Id.ToString();
        }
    }
}
