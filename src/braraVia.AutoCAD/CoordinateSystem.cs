/*
 * Reads a drawing's coordinate system name and EPSG code. The first source is the
 * coordinate-system XML of the geolocation object. Only if no name was found there, the first
 * ASCII string of the ADE_PROJECTION xdata on the named objects dictionary is used as the name.
 * The out values are set, and true returned, only when at least one of the two values is
 * non-empty.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Linq;
using System.Xml;

namespace braraVia.AutoCAD
{
   public static class CoordinateSystem
   {
      /// <summary>
      /// Ermittelt Name und EPSG-Code des Koordinatensystems einer Zeichnung
      /// </summary>
      /// <param name="strName">bevorzugt aus DATA-OBJECT</param>
      public static bool GetCrs(Database oDb, out string strName, out string strEpsg)
      {
         strName = null;
         strEpsg = null;

         string strTempName = null;
         string strTempEpsg = null;

         // A null database means the current drawing.
         if (oDb == null) oDb = Docs.CurrentDb;

         TransactionHelper.RunIn(oDb, (oTrans) =>
         {
            try
            {
               // Errors while reading or parsing the geolocation data are swallowed so the xdata
               // fallback below can still run.
               var idGDATA = oDb.GeoDataObject;

               if (idGDATA != ObjectId.Null)
               {
                  var oGDATA = oTrans.GetObject(idGDATA, OpenMode.ForRead) as GeoLocationData;

                  string strCRS = oGDATA.CoordinateSystem;

                  if (!string.IsNullOrEmpty(strCRS))
                  {
                     XmlDocument xmlDoc = new XmlDocument();
                     xmlDoc.LoadXml(strCRS);

                     // Takes the first ProjectedCoordinateSystem element and its first direct
                     // child named Name; given <ProjectedCoordinateSystem><Name>X</Name>…, the
                     // name is "X".
                     var xmlNodes = xmlDoc.GetElementsByTagName("ProjectedCoordinateSystem");
                     if (xmlNodes.Count > 0)
                     {
                        var xmlRoot = xmlNodes[0];
                        var xmlNames = xmlRoot.ChildNodes.OfType<XmlNode>().Where(oItem => oItem.Name == "Name");

                        if (xmlNames.Count() > 0)
                           strTempName = xmlNames.ElementAt(0).InnerText;
                     }

                     // Alias elements are searched in the whole document; the first with
                     // type="CoordinateSystem" supplies its id attribute as the EPSG value.
                     xmlNodes = xmlDoc.GetElementsByTagName("Alias");

                     if (xmlNodes.Count > 0)
                     {
                        var xmlAliases = xmlNodes.OfType<XmlNode>()
                           .Where(oItem => oItem.Attributes["type"] != null && oItem.Attributes["type"].InnerText == "CoordinateSystem");

                        if (xmlAliases.Count() > 0)
                        {
                           XmlAttribute attrId = xmlAliases.ElementAt(0).Attributes["id"];
                           if (attrId != null) strTempEpsg = attrId.InnerText;
                        }
                     }
                  }
               }
            }
            catch { }

            // The fallback only fills the name; an EPSG value already read from the XML is kept.
            if (string.IsNullOrEmpty(strTempName))
            {
               try
               {
                  // CRS

                  var oDict = oTrans.GetObject(oDb.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;

                  if (oDict != null)
                  {
                     var oXData = oDict.GetXDataForApplication("ADE_PROJECTION");

                     if (oXData != null)
                     {
                        var arrBuffer = oXData.AsArray();

                        if (arrBuffer.Length > 0)
                        {
                           // Among the xdata items only ASCII strings are considered, and the
                           // first one becomes the name.
                           var lstItems = arrBuffer.Where(oItem => oItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString);

                           if (lstItems.Count() > 0)
                              strTempName = lstItems.ElementAt(0).Value.ToString();
                        }
                     }
                  }
               }
               catch { }
            }
         });

         // If only the XML yielded an EPSG value and no name was found anywhere, the result is
         // true with strName null; if both are empty, the outputs stay null and false is returned.
         if (!string.IsNullOrEmpty(strTempName) || !string.IsNullOrEmpty(strTempEpsg))
         {
            strName = strTempName;
            strEpsg = strTempEpsg;

            return true;
         }
         else
            return false;
      }
    }
}
