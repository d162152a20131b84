using System.Collections;
using System.Collections.Generic;
using System.Linq;
using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Abbildung der Attributsatz für eine Klasse mit ihren Wertelisten
    /// </summary>
    public class XFeatureAttributeValue
    {
        public XFeatureAttribute Attribut { get; private set; }

        /// <summary>
        /// Liste der Werte für dieses Attrspt;
        /// kann bei einfach gefülltem Attribut auch leer oder mit nur einem Wert gefüllt sein;
        /// kann aber nie mehr als einen Wert enthalten!
        /// </summary>
        public IEnumerable<object> Values
        {
            get {return objects;}
            // Assigning replaces all values. An invalid cardinality leaves the list empty, nulls
            // are dropped, and a single-valued attribute keeps only the first non-null value.
            set
            {
                objects.Clear();

                if (value != null && Attribut.Cardinality.IsValid())
                {
                    object[] values = value.Where(i => i != null).ToArray();
                    if (Attribut.Cardinality.IsMultiple())
                        objects.AddRange(values);
                    else if (values.Length > 0)
                        objects.Add(values[0]);
                }
            }
        }

        private readonly List<object> objects = new List<object>();

        /// <summary>
        /// Values given here are stored as passed, without the null filter or cardinality limit
        /// that the Values setter applies.
        /// </summary>
        public XFeatureAttributeValue(XFeatureAttribute att, params object[] values)
        {
            if (values == null)
                values = new object[0];
            Attribut = att;
            objects.AddRange(values);
        }

        public void AddValue(object value)
        {
            if (value != null)
            {
                // A single-valued attribute keeps only the latest value; null is ignored.
                if (Attribut.Cardinality.IsSingle())
                {
                    objects.Clear();
                    objects.Add(value);
                }
                else
                {
                    objects.Add(value);
                }
            }
        }

        public override string ToString()
        {
            return Attribut.Name + ": " + objects.Count.ToString() + " Wert(e)";
        }
    }

    /// <summary>
    /// Eigenschaftensatz für ein Feature
    /// </summary>
    public class XFeatureAttributeValues : List<XFeatureAttributeValue>
    {
        /// <summary>
        /// Klasse des Objektes
        /// </summary>
        public XFeature FeatureClass { get; private set; }

        /// <summary>
        /// Erzeugt für eine Klasse einen Satz von Attributen (Name, Format) mit Wertelisten, soweit verfügbar
        /// Die Felder sind initial leer, es gibt keinen Wert!
        /// </summary>
        public XFeatureAttributeValues(XFeature feature)
        {
            // The list starts empty and is filled by the caller.
            FeatureClass = feature;
        }

        public override string ToString()
        {
            return FeatureClass.Name + ": " + Count.ToString() + "Eigenschaften";
        }
    }
}
