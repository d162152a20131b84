/*
 * Identifies the plan a feature class belongs to by plan id and name, and by the id and name of
 * the plan's feature class. Equality takes the type name, Id and Name into a hash code, leaving
 * out FClassId and FClassName, and compares those hashes.
 */
using System;
using braraVia.SelraTix.XPlanGML.Schema;


namespace braraVia.SelraTix.XPlanGML
{
    public class XPlan
    {
        #region Propertys

        public int Id { get; set; }
        public string Name { get; set; }
        public int FClassId { get; set; }
        public string FClassName { get; set; }

        #endregion

        #region Konstruktoren

        public XPlan(int id, string name, int idObj, string strObj)
        {
            Id = id;
            Name = name;
            FClassId = idObj;
            FClassName = strObj;
        }

        #endregion

        #region Methoden

        #region Equals und GetHashCode

        /// <summary>
        /// Null-aware: two nulls are equal, one null is unequal, otherwise Equals decides.
        /// </summary>
        public static bool operator ==(XPlan c1, XPlan c2)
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

        public static bool operator !=(XPlan c1, XPlan c2)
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
        /// Starts at 41 and multiplies by 23 for each field; a null Name hashes like an empty
        /// string.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 41;
            hash = (hash * 23) + this.GetType().FullName.GetHashCode();
            hash = (hash * 23) + this.Id.GetHashCode();
            hash = (hash * 23) + (this.Name == null ? "" : this.Name).GetHashCode();
            return hash;
        }

        /// <summary>
        /// Requires exactly the XPlan type; two plans with the same Id and Name compare equal even
        /// if their feature class fields differ.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || obj.GetType() != typeof(XPlan))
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
