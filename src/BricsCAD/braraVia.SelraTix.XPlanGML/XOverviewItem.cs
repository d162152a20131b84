/*
 * Wraps one overview row that pairs a drawing object with an optional XPlanung entity and an
 * optional SC object. From these it derives the element id, the geometry and block flags, and an
 * image index used when the row is turned into a ListViewItem. For export, AddTo writes a selected
 * item into a TypedValueCollection as one nested list: handle, GUID and object, then SCDATA, flat
 * legacy pairs, CLASS, BOUND and ATTRIBS. AddTo needs an active transaction, because it reads
 * entity bounds and attribute values through it. RemoveXPInfo clears the entity, after which AddTo
 * skips the item.
 */
using braraVia.AutoCAD;
using braraVia.SelraTix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;


namespace braraVia.SelraTix.XPlanGML
{
    public class XOverviewItem
    {
        /// <summary>
        /// Holds the mode flag; CreateItem uses it so that in selection mode sub-items keep their
        /// own style instead of the item's style.
        /// </summary>
        private bool forselection;

        #region Properties

        public ObjectId Element { get; private set; }
        public bool IsGeometry { get; private set; }
        public bool IsBlock { get; private set; }

        public XEntity? XpObject { get; private set; }
        public ScObj? ScObject { get; private set; }
        public PolygonType? PolygonType { get; private set; }

        public bool Selected { get; set; }
        /// <summary>
        /// The SC object's topology takes precedence; without one, three feature class names select
        /// 6 or 7 and anything else keeps 5. Example: a Line that is a block gives 4, a plain Line
        /// gives 2.
        /// </summary>
        public int PictureIndex
        {
            get
            {
                #region Set picture

                int nIdx = 5; //Standard

                if (ScObject != null)
                {
                    //geometry
                    switch (ScObject.Topology)
                    {
                        case GeometryType.PointGeom:
                        case GeometryType.PointFromSpline:
                            nIdx = 4;
                            break;

                        case GeometryType.Line:
                            nIdx = IsBlock ? 4 : 2;
                            break;
                        case GeometryType.Text:
                            nIdx = 3;
                            break;
                        case GeometryType.Polygon:

                            nIdx = 11;
                            break;
                        case GeometryType.LineFromArea:
                            nIdx = 12;
                            break;
                        case GeometryType.LineFromSpline:
                            nIdx = 13;
                            break;
                        case GeometryType.TextFromScript:
                            nIdx = 14;
                            break;
                        case GeometryType.Symbol:
                            nIdx = 15;
                            break;
                        case GeometryType.TextStringFromText:
                            nIdx = 16;
                            break;

                        // Topologies not listed here give 0, whereas items without an SC object
                        // fall back to 5.
                        default:
                            nIdx = 0;
                            break;
                    }
                }
                else if (XpObject.HasValue && XpObject != null)
                {
                    //Attribute / Description
                    if (XpObject.Value.FeatureClass.Name == "BP_AbstandsMass")
                        nIdx = 6;
                    else if (XpObject.Value.FeatureClass.Name == "XP_TextAbschnitt")
                        nIdx = 7;
                    else if (XpObject.Value.FeatureClass.Name == "XP_BegruendungAbschnitt") 
                        nIdx = 7;
                }


                #endregion

                return nIdx;
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Element is taken from the SC object when present; otherwise from the entity, using its
        /// Attributes id when it is a dictionary. If both are missing, Element stays ObjectId.Null.
        /// </summary>
        public XOverviewItem(XEntity? xp, ScObj sc, bool sel)
        {

            forselection = sel;
            Element = ObjectId.Null;

            if (sc != null)
            {
                Element = sc.ObjectId;
                PolygonType = sc.PolygonType;
            }
            else if (xp.HasValue && xp != null)
                Element = xp.Value.IsDictionary? xp.Value.Attributes : xp.Value.ObjectId;
                
            

            XpObject = xp; 
            ScObject = sc;
            // Counts as geometry only when the id is set and its object class is not DICTIONARY,
            // so dictionary-backed entities get no extents in BOUND.
            IsGeometry = Element != ObjectId.Null && Element.ObjectClass.DxfName != "DICTIONARY";
            IsBlock = sc != null ? sc.IsBlock : false;
            // New items start selected; AddTo writes nothing for items whose Selected flag has
            // been cleared.
            Selected = true;
        }
        #endregion

        #region public members

        /// <summary>
        /// Builds six columns (code, name, profile name, special name, feature class name,
        /// description); the SC half or the XPlanung half is filled with empty strings when
        /// missing, and an item with neither gets one empty column.
        /// </summary>
        public ListViewItem CreateItem()
        {
            String[] strItems = null;

            if (ScObject != null && XpObject.HasValue)
            {
                strItems = new String[] {   ScObject.ScData.Code, ScObject.Name, ScObject.ScData.ProfName, ScObject.SpecialName ?? string.Empty,
                                            XpObject.Value.FeatureClass.Name, GetDescription(XpObject) };
            }
            else if (ScObject != null)
            {
                strItems = new String[] {   ScObject.ScData.Code, ScObject.Name, ScObject.ScData.ProfName, ScObject.SpecialName ?? string.Empty,
                                            string.Empty, string.Empty };
            }
            else if (XpObject.HasValue)
            {
                strItems = new String[] {   string.Empty, string.Empty, string.Empty, string.Empty,
                                            XpObject.Value.FeatureClass.Name, GetDescription(XpObject) };
            }
            else
                strItems = new String[]{ string.Empty };

            // Tag points back to this item so list code can recover it from the row.
            ListViewItem oItem = new ListViewItem(strItems, PictureIndex)
            {
                Tag = this,
                UseItemStyleForSubItems = !forselection
            };
            
            //Signatur  ohne XPlanung
            if (this.PolygonType.HasValue && (this.PolygonType.Value == braraVia.SelraTix.PolygonType.Xplan || this.PolygonType.Value == braraVia.SelraTix.PolygonType.Error)
                && XpObject.HasValue)
                oItem.BackColor = Color.Salmon;

            return oItem;
        }

        /// <summary>
        /// Entfernt die Informationen zum XPlanung-Objekt (z.B. weil die Objektdaten zwischenzeitlich
        /// gelöscht wurden)
        /// </summary>
        public void RemoveXPInfo()
        {
            XpObject = null;
        }

        /// <summary>
        /// Fügt dieses Element an den Typed Value Collector an
        /// </summary>
        /// <param name="oTrans"></param>
        /// <param name="coll"></param>
        public void AddTo(Transaction oTrans, ref TypedValueCollection coll)
        {
            #region Prüfung

            // Writes nothing unless there is a real element, an entity whose HasFeature is true,
            // and the Selected flag; in those cases no list is added at all.
            if (Element == ObjectId.Null || XpObject == null || !XpObject.Value.HasFeature || !Selected)
                return;

            #endregion

            //Element gefunden
            coll.AddListBegin();
            coll.Add(Convert.ToDouble(Element.Handle.Value)); //int32!
            coll.AddDottedPair("GUID", XpObject.Value.Id);
            coll.AddDottedPair("OBJ", Element);

            //SC-Data    
            coll.AddListBegin();
            // When there is no SC object, the SCDATA list holds only its tag; otherwise VALID is
            // written as 1.
            coll.Add("SCDATA");
            if (ScObject != null)
            {
                coll.AddDottedPair("PROF", ScObject.ScData.Prof);
                coll.AddDottedPair("CODE", ScObject.ScData.Code);
                coll.AddDottedPair("VALID", 1);
                coll.AddDottedPair("FLAECHE", ScObject.Topology.ToInt());
                coll.AddDottedPair("MITSYMB", ScObject.HasSymbol ? 1 : 0);
            }
            coll.AddListEnd();

            //Old method of Serialize
            coll.AddDottedPair("CODE", ScObject?.ScData.Code);
            // These legacy pairs, like the CODE pair above, carry null values when there is no SC
            // object.
            coll.AddDottedPair("PROF",ScObject?.ScData.ProfName); 
            coll.AddDottedPair("TYPUS",ScObject?.Name); 
            coll.AddDottedPair("SONDER", ScObject?.SpecialName);


            //XP Data  
            coll.AddListBegin();
            coll.Add("CLASS");
            coll.AddListBegin();
            // CLASS wraps a nested list of the feature class id and name, followed by an empty
            // dotted pair.
            coll.Add(XpObject.Value.FeatureClass.Id);
            coll.Add(XpObject.Value.FeatureClass.Name);
            coll.AddDottedPair();
            coll.AddListEnd();

            coll.AddListBegin();
            coll.Add("BOUND");
            // BOUND receives min and max points only for geometry whose Bounds has a value;
            // otherwise it contains just its tag.
            if (IsGeometry)
            {

                // The element is opened through the caller's transaction, so AddTo must run while
                // oTrans is active.
                Entity oEnt = oTrans.GetObject(Element, OpenMode.ForRead) as Entity;
                Extents3d? oExt = oEnt.Bounds;
                if (oExt.HasValue)
                {
                    coll.Add(oExt.Value.MinPoint);
                    coll.Add(oExt.Value.MaxPoint);
                }
            }
            coll.AddListEnd();

            //Add all values
            coll.AddDottedPair("XPOBJ", XpObject.Value.FeatureClass.Name);
            coll.AddListBegin();
            coll.Add("ATTRIBS");

            XFeature feature = XpObject.Value.FeatureClass;
            if (feature != null)
            {
                IEnumerable<XFeatureAttributeValue> attValues = null;
                attValues = XpObject.Value.GetAttributeValues(oTrans);

                foreach (XFeatureAttributeValue att in attValues)
                {
                    // An attribute without values still emits one entry at pos -1 so its metadata
                    // is present; with n values it emits n entries. Example: three values give
                    // entries for positions 0, 1 and 2.
                    if (att.Values.Count() == 0)
                        AddAttribute(ref coll, att);    //No values specified
                    else
                    {
                        //One or more values specified
                        for (int i = 0; i < att.Values.Count(); i++)
                            AddAttribute(ref coll, att, i);
                    }
                }
            }

            // The first end closes ATTRIBS and the second closes the outer list opened for this
            // element.
            coll.AddListEnd();
            coll.AddListEnd();
        }
        #endregion

        #region private members

        /// <summary>
        /// Fügt ein Attribut an, ggf. mit Position (wenn mehrere Werte vorhanden sind)
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="attitem"></param>
        /// <param name="pos"></param>
        private void AddAttribute(ref TypedValueCollection coll, XFeatureAttributeValue attitem, int pos = -1)
        {
            // Each entry holds fixed metadata pairs followed by REFOBJ_ID, REFOBJ_NAME and
            // ATT_VALUE, in that order.
            coll.AddListBegin();
            coll.AddDottedPair("ID", attitem.Attribut.Id);
            coll.AddDottedPair("ATT_OBJ", attitem.Attribut.FeatureClass.Id);
            coll.AddDottedPair("ATT_NAME", attitem.Attribut.Name);
            coll.AddDottedPair("ATT_DESC", attitem.Attribut.Description);
            coll.AddDottedPair("ATT_ISREL", attitem.Attribut.IsRelation ? 1 : 0);
            coll.AddDottedPair("ATT_SBN", attitem.Attribut.SbnName);
            coll.AddDottedPair("ATT_ISIDENT", attitem.Attribut.IsIdent ? 1 : 0);
            coll.AddDottedPair("ATT_ISSONDER", attitem.Attribut.IsSpecialName ? 1 : 0);
            coll.AddDottedPair("ATT_TYPE", (int)attitem.Attribut.Type);
            coll.AddDottedPair("ATT_LIST", attitem.Attribut.DomainId);
            coll.AddDottedPair("ATT_POS", attitem.Attribut.Orderid);
            coll.AddDottedPair("ATT_CARD", (int)attitem.Attribut.Cardinality);
            coll.AddDottedPair("OBJ_NAME", attitem.Attribut.FeatureClass.Name);

            object value = null;

            // The assignment inside the condition reads the value at pos; both pos -1 and a null
            // value fall back to the declared reference object and a null ATT_VALUE.
            if (pos == -1 || (value = attitem.Values.ElementAt(pos)) == null)
            {
                coll.AddDottedPair("REFOBJ_ID", attitem.Attribut.RefObjectId);
                coll.AddDottedPair("REFOBJ_NAME", attitem.Attribut.RefObjectName);
                coll.AddDottedPair("ATT_VALUE", null);
            }
            else
            {
                // A value that is itself a set of attribute values is written as a nested
                // ATT_VALUE list with one pair per inner value, keyed by the inner attribute's
                // name; inner attributes without values are left out.
                XFeatureAttributeValues refobj = value as XFeatureAttributeValues;
                if (refobj != null)
                {
                    coll.AddDottedPair("REFOBJ_ID", refobj.FeatureClass.Id);
                    coll.AddDottedPair("REFOBJ_NAME", refobj.FeatureClass.Name);
                    coll.AddListBegin();
                    coll.Add("ATT_VALUE");

                    foreach (XFeatureAttributeValue refval in refobj)
                        if (refval.Values.Count() > 0)
                            foreach (var refitem in refval.Values)
                                coll.AddDottedPair(refval.Attribut.Name, refitem);

                    coll.AddListEnd();
                }
                else
                {
                    // Plain values keep the attribute's declared reference object and are written
                    // unchanged.
                    coll.AddDottedPair("REFOBJ_ID", attitem.Attribut.RefObjectId);
                    coll.AddDottedPair("REFOBJ_NAME", attitem.Attribut.RefObjectName);
                    coll.AddDottedPair("ATT_VALUE", value);
                }
            }

            coll.AddListEnd();
        }

        /// <summary>
        /// Returns the class description, or the class name when the description is null or empty,
        /// and an empty string when there is no entity or class.
        /// </summary>
        private String GetDescription(XEntity? ent)
        {
            if (ent.HasValue && ent.Value.FeatureClass != null)
                return string.IsNullOrEmpty(ent.Value.FeatureClass.Description)? ent.Value.FeatureClass.Name: ent.Value.FeatureClass.Description;

            return string.Empty;
        }
        #endregion
    }
}
