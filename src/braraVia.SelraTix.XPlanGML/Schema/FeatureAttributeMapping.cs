/*
 * Value type for a renamed attribute of one feature type; ToString shows it as "Type: old -> new".
 */
using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    struct FeatureAttributeMapping
    {
        #region Propertys

        public string FeatureType { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Chaining to this() sets every field to its default before the auto-properties of the
        /// struct are assigned.
        /// </summary>
        public FeatureAttributeMapping(string featureName, string oldName, string newName)
            : this()
        {
            this.FeatureType = featureName;
            this.OldName = oldName;
            this.NewName = newName;
        }

        #endregion

        #region Methoden

        public override string ToString()
        {
            return FeatureType + ": " + OldName + " -> " + NewName;
        }

        #endregion
    }
}
