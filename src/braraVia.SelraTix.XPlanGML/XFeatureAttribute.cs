/*
 * Describes one attribute of a feature class in a schema version: its type, cardinality, flags,
 * optional reference target and optional value-list id. It also turns stored raw values into
 * display texts. The static GetDisplayValue finds the feature and attribute by name and passes the
 * work to the instance method, which queries the value-list description for domain and boolean
 * attributes. AsRecord flattens the metadata, plus an optional value, into a database record.
 */
using System;
using System.Linq;
using braraVia.ADO;
using braraVia.Common;
using braraVia.SelraTix.XPlanGML;

namespace braraVia.SelraTix.XPlanGML
{
    public partial class XFeatureAttribute
    {
        public static string GetDisplayValue(SchemaVersion schema, string objectname, string attribname, string attribvalue)
        {
            // The raw value is returned when it is empty, when no feature has exactly that name,
            // or when the feature has no such attribute.
            string value = attribvalue;
            if (!string.IsNullOrEmpty(attribvalue))
            {
                XFeature xfc = schema.Features.FirstOrDefault(f => f.Name == objectname);
                if (xfc != null)
                {
                    XFeatureAttribute xfa = xfc.Attributes[attribname];
                    if(xfa != null)
                        value = xfa.GetDisplayValue(schema, attribvalue);
                }
            }

            return value;
        }


        /// <summary>
        /// Id des Attributs
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// Objektklasse, in welcher das Attribut benutzt wird
        /// </summary>
        public XFeature FeatureClass { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string SbnName { get; private set; }

        /// <summary>
        /// Kardinalität des Verweisattributs
        /// </summary>
        public CardinalityType Cardinality { get; private set; }
        /// <summary>
        /// ist Eigenschaft als besonders gekennzeichnet?
        /// </summary>
        public bool IsSpecialName { get; private set; }
        /// <summary>
        /// Attribut ist Identifikationsmerkmal?
        /// </summary>
        public bool IsIdent { get; private set; }
        /// <summary>
        /// An attribute is mandatory when its cardinality requires a value: AtLeastOne or
        /// ExactlyOne.
        /// </summary>
        public bool IsMandatory { get { return Cardinality == CardinalityType.AtLeastOne || Cardinality == CardinalityType.ExactlyOne; } }
        /// <summary>
        /// Attribut ist Verweis
        /// </summary>
        public bool IsRelation { get; private set; }
        public int? RefObjectId { get; private set; }
        public string RefObjectName { get; private set; }
        public XFeatureAttributeType Type { get; private set; }
        /// <summary>
        /// gibt die ID der Wertetabelle an
        /// </summary>
        public int? DomainId { get; private set; }

        /// <summary>
        /// importiert werden alle String-, Listen- und Boolesch-Attribute sowie ebene und wert, ausgenommen uuid und flaechenschluss
        /// </summary>
        public bool ImportRelated
        {
            get
            {
                // Name checks take precedence over type: "ebene" and "wert" are included whatever
                // their type, while "uuid" and "flaechenschluss" are excluded even when they are
                // strings.
                return ((this.Type == XFeatureAttributeType.String || this.Type == XFeatureAttributeType.Domain || this.Type == XFeatureAttributeType.Boolean ||
                        this.Name == "ebene" || this.Name == "wert") && this.Name != "uuid" && this.Name != "flaechenschluss");
            }
        }
        public int Orderid { get; private set; }


        public XFeatureAttribute(int id, string name, XFeature obj)
        {
            Id = id;
            Name = name;
            FeatureClass = obj;
        }

        public XFeatureAttribute(int id, string name, XFeatureAttributeType type, XFeature obj, int? domainid = null)
            : this(id, name, obj)
        {
            Type = type;
            DomainId = domainid;
        }

        /// <summary>
        /// refobjid is a plain int, so this constructor never leaves RefObjectId null; AsRecord
        /// treats 0 or below as no reference.
        /// </summary>
        public XFeatureAttribute(int id, string name, string desc, string sbn, CardinalityType card, bool issonder, bool isident,
                                bool isrel, int orderid, int refobjid, string refobjname, XFeatureAttributeType type, XFeature obj, int? domainid = null)
            :this(id, name, type, obj, domainid)
        {
            Description = desc;
            SbnName = sbn;
            Cardinality = card;
            IsSpecialName = issonder;
            IsIdent = isident;
            IsRelation = isrel;
            Orderid = orderid;
            RefObjectId = refobjid;
            RefObjectName = refobjname;
        }

        public string GetDisplayValue(SchemaVersion schema, string attribvalue)
        {
            string value = attribvalue;
            if (!string.IsNullOrEmpty(attribvalue) &&
                ((Type == XFeatureAttributeType.Domain && DomainId.HasValue) || Type == XFeatureAttributeType.Boolean))
            {
                // Boolean attributes use value list 1 and domain attributes use their own
                // DomainId; quotes in the value are doubled for the SQL text. A null result keeps
                // the raw value.
                object res = ADO.SQLite.ExecuteScalar(schema.DatabaseFile, SQL.ResourceHelper.GetSQL("GetAttDescForListAndValue", Type == XFeatureAttributeType.Boolean ? 1 : DomainId.Value, attribvalue.Replace("'", "''")), out string err);
                if (res != null)
                    value = res.ToString();
            }

            return value;
        }

        /// <summary>
        /// erstellt aus der Datenstruktur einen DataRecord für die DB
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public DataRecord AsRecord(object value = null)
        {
            // ATT_GRDTYPE is always 0, and ATT_LIST is null when there is no value list.
            // FeatureClass must be set, because its Id and Name are read.
            DataRecord rec = new DataRecord
            {
                { "ID", Id },
                { "ATT_OBJ", FeatureClass.Id },
                { "ATT_NAME", Name },
                { "ATT_DESC", Description },
                { "ATT_ISREL", IsRelation },
                { "ATT_SBN", SbnName },
                { "ATT_ISIDENT", IsIdent },
                { "ATT_ISSONDER", IsSpecialName },
                { "ATT_GRDTYPE", (int)0 },
                { "ATT_TYPE", (int)Type },
                { "ATT_LIST", DomainId.HasValue ? DomainId.Value : (int?)null },
                { "ATT_POS", Orderid },
                { "ATT_CARD", (int)Cardinality }
            };

            // A reference id of 0 or below is written as null rather than as an id.
            if (RefObjectId.HasValue && RefObjectId.Value > 0)
                rec.Add("REFOBJ_ID", RefObjectId.Value);
            else
                rec.Add("REFOBJ_ID", null);

            rec.Add("REFOBJ_NAME", RefObjectName);

            rec.Add("OBJ_NAME", FeatureClass.Name);
            rec.Add("ATT_VALUE", value);

            return rec;
        }

        public override string ToString()
        {
            // Gives "feature.attribute", for example "F.name"; FeatureClass must be set.
            return FeatureClass.Name + "." + Name;
        }
    }
}
