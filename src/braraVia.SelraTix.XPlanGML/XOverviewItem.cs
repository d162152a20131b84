/*
 * Wraps one overview entry, which is an optional ScObj, an optional XEntity, or both, around a
 * drawing ObjectId. The constructor resolves that id from the ScObj if there is one, otherwise
 * from the XEntity. CreateItem turns the entry into a six-column ListView row with an image index
 * and a highlight colour. AddTo writes selected entries into a TypedValueCollection as nested
 * lists, and AddAttribute emits one list per attribute value. GetDescription supplies the class
 * description text used by both.
 */
using braraVia.AutoCAD;
using braraVia.SelraTix;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using braraVia.Common.CommonMsg;

namespace braraVia.SelraTix.XPlanGML
{
  public class XOverviewItem
  {
    /// <summary>
    /// Stays ObjectId.Null when neither an ScObj nor an XEntity was given.
    /// </summary>
    public ObjectId Element { get; private set; }

    public bool IsGeometry { get; private set; }

    public bool IsBlock { get; private set; }
    
    public XEntity? XpObject { get; private set; }
    
    public ScObj ScObject { get; private set; }

    /// <summary>
    /// In selection mode sub-items keep their own style; see CreateItem.
    /// </summary>
    private bool forselection;

    public PolygonType? PolygonType { get; private set; }
    
    /// <summary>
    /// Set to true in the constructor; AddTo writes nothing for an entry that is deselected.
    /// </summary>
    public bool Selected { get; set; }

    public int PictureIndex
    {
      // The ScObj topology decides first; only without an ScObj do the three XEntity class names
      // apply. An entry with neither keeps 5, and an unlisted topology gives 0.
      get
      {
        int nPitIdx = 5;
        
        if (ScObject != null)
        {
          switch (ScObject.Topology)
          {
            case SelraTix.GeometryType.Point:
              nPitIdx = 4;
              break;
            case SelraTix.GeometryType.PointOf:
              nPitIdx = 4;
              break;
            case SelraTix.GeometryType.Grid:
              // Grid topology shares index 4 with points when the object is a block and uses 2
              // otherwise.
              nPitIdx = (IsBlock ? 4 : 2);
              break;
            case SelraTix.GeometryType.Polyline:
              nPitIdx = 3;
              break;
            case SelraTix.GeometryType.Symbol:
              nPitIdx = 11;
              break;
            case SelraTix.GeometryType.Surface:
              nPitIdx = 13;
              break;
            case SelraTix.GeometryType.Void:
              nPitIdx = 12;
              break;
            case SelraTix.GeometryType.Border:
              nPitIdx = 16;
              break;
            case SelraTix.GeometryType.Intersection:
              nPitIdx = 15;
              break;
            case SelraTix.GeometryType.SurfaceBorders:
              nPitIdx = 14;
              break;
            default:
              nPitIdx = 0;
              break;
          }
        }
        else if (XpObject.HasValue && XpObject.HasValue)
        {
          // Any class name other than these three leaves the index at 5; the two section classes
          // share 7.
          if (XpObject.Value.FeatureClass.Name == "BP_AbstandsMass")
            nPitIdx = 6;
          else if (XpObject.Value.FeatureClass.Name == "XP_TextAbschnitt")
            nPitIdx = 7;
          else if (XpObject.Value.FeatureClass.Name == "XP_BegruendungAbschnitt")
            nPitIdx = 7;
        }
        return nPitIdx;
      }
    }

    public XOverviewItem(XEntity? xp, braraVia.SelraTix.ScObj sc, bool sel)
    {
      forselection = sel;
      this.Element = ObjectId.Null;
      // The ScObj takes precedence for Element, and PolygonType stays null when there is no ScObj.
      if (sc != null) {
        this.Element = sc.ObjectId;
        this.PolygonType = sc.PolygonType;
      }
      else if (xp.HasValue && xp.HasValue)
        this.Element = (xp.Value.IsDictionary ? xp.Value.Attributes : xp.Value.ObjectId);
      this.XpObject = xp;
      this.ScObject = sc;
      // False for a null id or a DICTIONARY object; AddTo only opens the element and reads its
      // bounds when this is true.
      this.IsGeometry = (this.Element != ObjectId.Null && this.Element.ObjectClass.DxfName != "DICTIONARY");
      this.IsBlock = (sc != null && sc.IsBlock);
      this.Selected = true;
    }
    
    /// <summary>
    /// The columns are code, name, profile name, special name, feature class name and description.
    /// The missing half is padded with empty strings, and an entry with neither part gets a single
    /// empty column.
    /// </summary>
    public ListViewItem CreateItem()
    {
      string[] values = null;
      if (ScObject != null && XpObject.HasValue)
      {
        values = new[]
        {
          ScObject.ScData.Code,
          ScObject.Name,
          ScObject.ScData.ProfName,
          ScObject.SpecialName ?? string.Empty,
          XpObject.Value.FeatureClass.Name,
          GetDescription(XpObject)
        };
      }
      else if (ScObject != null)
      {
        values = new[]
        {
          ScObject.ScData.Code,
          ScObject.Name,
          ScObject.ScData.ProfName,
          ScObject.SpecialName ?? string.Empty,
          string.Empty,
          string.Empty
        };
      }
      else if (XpObject.HasValue)
      {
        values = new[] {
          string.Empty,
          string.Empty,
          string.Empty,
          string.Empty,
          XpObject.Value.FeatureClass.Name,
          GetDescription(XpObject)
        };
      }
      else
        values = new [] { string.Empty };

      ListViewItem li = new ListViewItem(values, PictureIndex);
      // The row points back to this entry, so code that holds the ListViewItem can get the
      // XOverviewItem again.
      li.Tag = this;
      li.UseItemStyleForSubItems = !forselection;
      // The salmon highlight needs a Sketch or Illegal polygon type and an attached XEntity; the
      // same polygon without XEntity data keeps the default colour.
      if (this.PolygonType.HasValue && (this.PolygonType.Value == SelraTix.PolygonType.Sketch ||
                                        this.PolygonType.Value == SelraTix.PolygonType.Illegal) && XpObject.HasValue)
        li.BackColor = System.Drawing.Color.Salmon;
      return li;
    }

    /// <summary>
    /// Once this is cleared, AddTo skips the entry and CreateItem falls back to the ScObj-only or
    /// the empty row.
    /// </summary>
    public void RemoveXPInfo()
    {  
      XpObject = null;
    }
    
    public void AddTo(Transaction oTrans, ref TypedValueCollection coll)
    {
      // Writes one list, (handle, GUID, OBJ, (SCDATA …), CODE, PROF, TYPUS, SONDER, (CLASS …),
      // (BOUND …), XPOBJ, (ATTRIBS …)), and only for a selected entry that has an element and an
      // XEntity with a feature.
      if (this.Element != ObjectId.Null && this.XpObject.HasValue && this.XpObject.HasValue &&
          this.XpObject.Value.HasFeature && Selected)
      {
        coll.AddListBegin();
        // The handle's numeric value is written as a double and is the first element of the entry
        // list.
        coll.Add(Convert.ToDouble(this.Element.Handle.Value));
        coll.AddDottedPair("GUID", this.XpObject.Value.Id);
        coll.AddDottedPair("OBJ", this.Element);

        coll.AddListBegin();
        coll.Add("SCDATA");
        // The SCDATA list is always opened and closed, so without an ScObj it holds only its tag.
        if (this.ScObject != null)
        {
          coll.AddDottedPair("PROF", this.ScObject.ScData.Prof);
          coll.AddDottedPair("CODE", this.ScObject.ScData.Code);
          coll.AddDottedPair("VALID", 1);
          coll.AddDottedPair("FLAECHE", this.ScObject.Topology.ToInt());
          coll.AddDottedPair("MITSYMB", this.ScObject.HasSymbol ? 1 : 0);
        }

        coll.AddListEnd();

        // The null-conditional access writes null values for these four pairs when there is no
        // ScObj.
        coll.AddDottedPair("CODE", this.ScObject?.ScData.Code);
        coll.AddDottedPair("PROF", this.ScObject?.ScData.ProfName);
        coll.AddDottedPair("TYPUS", this.ScObject?.Name);
        coll.AddDottedPair("SONDER", this.ScObject?.SpecialName);

        coll.AddListBegin();
        coll.Add("CLASS");
        coll.AddListBegin();
        coll.Add(this.XpObject.Value.FeatureClass.Id);
        coll.Add(this.XpObject.Value.FeatureClass.Name);
        coll.AddDottedPair();
        coll.AddListEnd();

        coll.AddListBegin();
        coll.Add("BOUND");
        // BOUND holds only its tag when the element is not geometry or the entity reports no
        // bounds.
        if (this.IsGeometry)
        {
          Entity oEnt = oTrans.GetObject(this.Element, OpenMode.ForRead) as Entity;
          var oExtend = oEnt.Bounds;
          if (oExtend.HasValue && oExtend.HasValue)
          {
            coll.Add(oExtend.Value.MinPoint);
            coll.Add(oExtend.Value.MaxPoint);
          }
        }
        coll.AddListEnd();

        coll.AddDottedPair("XPOBJ", this.XpObject.Value.FeatureClass.Name);
        coll.AddListBegin();
        coll.Add("ATTRIBS");
        XFeature oXObj = this.XpObject.Value.FeatureClass;
        if (oXObj != null)
        {
          IEnumerable<XFeatureAttributeValue> oAttributes = null;
          oAttributes = this.XpObject.Value.GetAttributeValues(oTrans);
          foreach (var vAttitem in oAttributes)
          {
            // An attribute without values still yields one entry, written with pos -1; one with
            // three values yields three entries, at positions 0, 1 and 2.
            if (vAttitem.Values.Count() == 0)
                AddAttribute(ref coll, vAttitem);
            else
            {
              for (int nX = 0; nX < vAttitem.Values.Count(); nX++)
              {
                AddAttribute(ref coll, vAttitem, nX);
              }
            }
          }
        }
        coll.AddListEnd();
        
        coll.AddListEnd();
      }
    }

    /// <summary>
    /// Writes one list with the attribute's metadata, followed by REFOBJ_ID, REFOBJ_NAME and
    /// ATT_VALUE, taken from whichever case applies below.
    /// </summary>
    private void AddAttribute(ref TypedValueCollection coll, XFeatureAttributeValue attitem, int pos = -1)
    {
      coll.AddListBegin();
      coll.AddDottedPair("ID", attitem.Attribut.Id);
      coll.AddDottedPair("ATT_OBJ", attitem.Attribut.FeatureClass.Id);
      coll.AddDottedPair("ATT_NAME", attitem.Attribut.Name);
      coll.AddDottedPair("ATT_DESC", attitem.Attribut.Description);
      coll.AddDottedPair("ATT_ISREL", (attitem.Attribut.IsRelation) ? 1 : 0);
      coll.AddDottedPair("ATT_SBN", attitem.Attribut.SbnName);
      coll.AddDottedPair("ATT_ISIDENT", (attitem.Attribut.IsIdent) ? 1 : 0);
      coll.AddDottedPair("ATT_ISSONDER", (attitem.Attribut.IsSpecialName) ? 1 : 0);
      coll.AddDottedPair("ATT_TYPE", (int)attitem.Attribut.Type);
      coll.AddDottedPair("ATT_LIST", attitem.Attribut.DomainId);
      coll.AddDottedPair("ATT_POS", attitem.Attribut.Orderid);
      coll.AddDottedPair("ATT_CARD", (int)attitem.Attribut.Cardinality);
      coll.AddDottedPair("OBJ_NAME", attitem.Attribut.FeatureClass.Name);
      object oValue = null;
      // Short-circuiting means ElementAt is never evaluated for pos -1, and the assignment keeps
      // the value for the else branch.
      if (pos == -1 || (oValue = attitem.Values.ElementAt<object>(pos)) == null)
      {
        coll.AddDottedPair("REFOBJ_ID", attitem.Attribut.RefObjectId);
        coll.AddDottedPair("REFOBJ_NAME", attitem.Attribut.RefObjectName);
        coll.AddDottedPair("ATT_VALUE", null);
      }
      else
      {
        // A nested feature value takes its reference from its own class, and ATT_VALUE becomes a
        // sub-list with one name/value pair for every value of every nested attribute. Nested
        // attributes without values add nothing.
        XFeatureAttributeValues oVals = oValue as XFeatureAttributeValues;
        if (oVals != null)
        {
          coll.AddDottedPair("REFOBJ_ID", oVals.FeatureClass.Id);
          coll.AddDottedPair("REFOBJ_NAME", oVals.FeatureClass.Name);
          coll.AddListBegin();
          coll.Add("ATT_VALUE");
          foreach (var val in oVals)
          {
            if (val.Values.Count() > 0)
            {
              foreach (var item in val.Values)
                coll.AddDottedPair(val.Attribut.Name, item);
            }
          }
          coll.AddListEnd();
        }
        else
        {
          coll.AddDottedPair("REFOBJ_ID", attitem.Attribut.RefObjectId);
          coll.AddDottedPair("REFOBJ_NAME", attitem.Attribut.RefObjectName);
          coll.AddDottedPair("ATT_VALUE", oValue);
        }
      }
      
      coll.AddListEnd();
    }
    
    /// <summary>
    /// Falls back to the class name when the description is null or empty, and returns an empty
    /// string when there is no entity or no class.
    /// </summary>
    private string GetDescription(XEntity? ent)
    {
      if (ent.HasValue && ent.HasValue && ent.Value.FeatureClass != null)
        return (string.IsNullOrEmpty(ent.Value.FeatureClass.Description)) ? ent.Value.FeatureClass.Name :
          ent.Value.FeatureClass.Description;
      return string.Empty;
    }
  }
}
