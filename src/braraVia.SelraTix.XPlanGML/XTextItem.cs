/*
 * Models a text section of a plan that holds either its own text or an external reference, plus
 * key, legal base and legal character. Every setter sets Modified, and a reference assigned
 * through Reference passes its own changes on through its Modified event. Plan type and text type
 * are read from the name of the feature class passed in.
 */
using System;

using braraVia.ADO;
using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML
{
    public class XTextItem
    {
        private string key, legalbase, text, legalcharacter;
        private XReference xref;

        public string Key
        { 
            get { return key; } 
            set { key = value; Modified = true; }
        }

        public string LegalBase
        { 
            get { return legalbase; } 
            set { legalbase = value; Modified = true; }
        }

        public string Text
        { 
            get { return text; }
            set { text = value; Modified = true; }
        }

        public XReference Reference
        { 
            get { return xref; }
            set { 
                xref = value;
                // Subscribing here makes edits inside the reference mark this item as modified
                // too.
                if (value != null) xref.Modified += OnReferenceModified;
                Modified = true; 
            }
        }

        public string LegalCharacter
        {
            get { return legalcharacter; }
            set { legalcharacter = value; Modified = true; }
        }

        public SchemaVersion Schema { get; private set; }

        public PlanType PlanType
        {
            get {
                return PlanTypeExtension.GetPlanType(FeatureClass.Name[0]);
            }
        }

        public XTextType TextType
        {
            get
            {
                // Names ending in "P_TextAbschnitt", e.g. "BP_TextAbschnitt", count as sections;
                // every other class counts as SO_Inhalt.
                return (FeatureClass.Name.EndsWith("P_TextAbschnitt") ? XTextType.Abschnitt : XTextType.SO_Inhalt);
            }
        }

        public XFeature FeatureClass { get; private set; }

        public bool IsReference
        {
            get { return Reference != null; }
        }

        public bool Modified { get; protected set; }

        /// <summary>
        /// Example: key "1" and text "a\r\nb" give "1: a b"; CRLF pairs become spaces so the value
        /// fits on one line.
        /// </summary>
        public string DisplayValue 
        {
            get {
                string value = string.Empty;
                if (!string.IsNullOrEmpty(Key))
                    value += Key + ": ";
                if (!IsReference)
                    value += Text;
                else
                    value += Reference.ToString();

                value = value.Replace("\r\n", " ");
                return value; 
            }
        }

        public bool IsValid
        {
            get
            {
                // Valid means either text without a reference or a valid reference with empty
                // text, and in both cases a legal character unless the plan type is None.
                return (string.IsNullOrEmpty(Text) && (Reference != null) && Reference.IsValid || ((Reference == null) && !string.IsNullOrEmpty(Text)))
                    && (!string.IsNullOrEmpty(LegalCharacter) || (PlanType == braraVia.SelraTix.XPlanGML.PlanType.None));
            }
        }

        public XTextItem(SchemaVersion schema, XFeature fclass)
        {
            this.Schema = schema;
            this.FeatureClass = fclass;
        }

        public override string ToString()
        {
            return DisplayValue;
        }

        private void OnReferenceModified(object sender, EventArgs e)
        {
            Modified = true;
        }
    }
}
