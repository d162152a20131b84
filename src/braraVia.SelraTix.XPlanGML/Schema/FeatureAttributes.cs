/*
 * List of a feature type's attributes that can be searched by name through
 * FeatureAttribute.SimilarTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace braraVia.SelraTix.XPlanGML.Schema
{
    public class FeatureAttributes : List<FeatureAttribute>
    {
        #region Propertys

        public FeatureType Parent { get; private set; }

        /// <summary>
        /// Hides the inherited indexer for strings; returns null when no attribute matches.
        /// </summary>
        public new FeatureAttribute this[String name]
        {
            get
            {
                FeatureAttribute item = Find(fatt => fatt.SimilarTo(name));
                return item;
            }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Parent may be null when the list is not tied to a feature type.
        /// </summary>
        public FeatureAttributes(FeatureType parent = null)
            : base()
        {
            this.Parent = parent;
        }

        #endregion

        #region Methoden

        public Boolean Contains(String name)
        {
            return this.Any(fatt => fatt.SimilarTo(name));
        }

        #endregion
    }
}
