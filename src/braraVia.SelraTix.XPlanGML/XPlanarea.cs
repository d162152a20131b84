/*
 * Simple id/name pair for a plan area with value equality. Equals compares Id and Name, treating a
 * null name and an empty name as the same, and GetHashCode combines the same fields so equal
 * instances hash alike.
 */
using braraVia.ADO;
using braraVia.Common;
using System.Data.Common;
using braraVia.SelraTix.XPlanGML.SQL;

namespace braraVia.SelraTix.XPlanGML
{
    public class XPlanarea
    {
        /// <summary>
        /// Both properties are settable and both take part in equality and hashing, so changing
        /// them changes the instance's hash.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }

        public XPlanarea(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Vergleichsoperator
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public static bool operator ==(XPlanarea c1, XPlanarea c2)
        {
            //check for null
            if (((object)c1 == null) && ((object)c2 == null))
                return true;

            // With exactly one side null the areas are unequal; when both are set, Equals decides.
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
        public static bool operator !=(XPlanarea c1, XPlanarea c2)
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
            // A null Name and an empty Name hash the same, which matches the comparison in Equals.
            int hash = 37;
            hash = hash * 23 + GetType().FullName.GetHashCode();
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + ((string.IsNullOrEmpty(Name) ? "" : Name).GetHashCode());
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

            // Only exact XPlanarea instances compare, and equality is decided by matching Id and
            // Name.
            if (obj.GetType() != typeof(XPlanarea))
                return false;

            XPlanarea other = (XPlanarea)obj;
            return Id == other.Id
                && (string.IsNullOrEmpty(Name) ? "" : Name) == (string.IsNullOrEmpty(other.Name) ? "" : other.Name);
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
