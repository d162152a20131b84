/*
 * Represents an import schema by its database id, name and description, and lets the user pick one
 * in a modal selection dialog. The dialog opens with the given schema preselected. OK returns the
 * chosen schema, and any other dialog result returns null. Equality compares hashes of the type,
 * id, name and description.
 */
using braraVia.SelraTix.XPlanGML.Forms;
using System.Windows.Forms;

namespace braraVia.SelraTix.XPlanGML
{
    public class XImportSchema
    {
        /// <summary>
        /// Used as both name and description when only an id is known, as for the placeholder
        /// schemas XExchange builds from ids.
        /// </summary>
        private const string UnknownPlan = "Unbekannter Plan";

        /// <summary>
        /// Id in der Datenbank
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// Name des Schemas
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// um welchen Planart handelt es sich
        /// </summary>
        public string Description { get; private set; }

        public XImportSchema(int id)
            : this(id, UnknownPlan, UnknownPlan)
        {
        }
        public XImportSchema(int id, string name, string desc)
        {
            Id = id;
            Name = name;
            Description = desc;
        }

        /// <summary>
        /// Auswahl eines Standardschemas
        /// </summary>
        /// <returns></returns>
        public static XImportSchema Select(XImportSchema schema = null)
        {
            // The dialog is disposed after use. Any result other than OK returns null, even when a
            // schema was passed in as the preselection.
            using (ImportTableSelectDialog lp = new ImportTableSelectDialog())
            {
                lp.SelectedSchema = schema;
                if (lp.ShowDialog() == DialogResult.OK)
                    schema = lp.SelectedSchema;
                else
                    schema = null;
            }

            return schema;
        }


        /// <summary>
        /// Auswahl eines Standardschemas
        /// </summary>
        /// <returns></returns>
        public static XImportSchema Select(XImportSchema schema = null, SchemaVersion version = null)
        {
            // The version's release is passed to the dialog, so version is dereferenced here and
            // must be non-null.
            using (ImportTableSelectDialog lp = new ImportTableSelectDialog(version.Release))
            {
                lp.SelectedSchema = schema;
                if (lp.ShowDialog() == DialogResult.OK)
                    schema = lp.SelectedSchema;
                else
                    schema = null;
            }

            return schema;
        }

        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator ==(XImportSchema c1, XImportSchema c2)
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
        public static bool operator !=(XImportSchema c1, XImportSchema c2)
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
            // Combines the type name, Id, Name and Description, with null and empty strings
            // treated alike.
            int hash = 17;
            hash = hash * 23 + GetType().FullName.GetHashCode();
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + ((string.IsNullOrEmpty(Name) ? "" : Name).GetHashCode());
            hash = hash * 23 + ((string.IsNullOrEmpty(Description) ? "" : Description).GetHashCode());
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

            if (obj.GetType() != typeof(XImportSchema))
                return false;

            // Equality is decided by matching hashes, so two schemas with the same id but
            // different names or descriptions are unequal.
            return GetHashCode() == ((XImportSchema)obj).GetHashCode();
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
