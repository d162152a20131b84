/*
 * Value type for renaming a feature type; ToString shows "old -> new".
 */
using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    struct FeatureTypeMapping
    {
        #region Propertys

        public string OldName { get; private set; }
        public string NewName { get; private set; }
        /// <summary>
        /// Only the two-argument constructor sets this to true, so default(FeatureTypeMapping)
        /// reports false and can stand for no mapping found.
        /// </summary>
        public bool IsValid { get; private set; }

        #endregion

        #region Konstruktoren

        public FeatureTypeMapping(string oldName, string newName)
            : this()
        {
            this.OldName = oldName;
            this.NewName = newName;
            this.IsValid = true;
        }

        #endregion

        #region Methoden

        public override string ToString()
        {
            return OldName + " -> " + NewName;
        }

        #endregion
    }
}
