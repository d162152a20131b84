/*
 * Base for schema data types: Key is the name up to its first underscore (e.g. "XP_Plan" gives
 * "XP"), and SimilarTo compares names without regard to case.
 */
using System;


namespace braraVia.SelraTix.XPlanGML.Schema
{
    public abstract class DataType
    {
        #region Propertys

        public Int32 Id { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }

        public String Key
        {
            get
            {
                return this.Name.Split('_')[0];
            }
        }

        #endregion

        #region Methoden

        public override string ToString()
        {
            return this.Name;
        }

        public Boolean SimilarTo(String name)
        {
            return this.Name.ToUpper() == name.ToUpper();
        }

        #endregion
    }
}
