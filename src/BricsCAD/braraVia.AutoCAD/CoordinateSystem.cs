/*
 * Reads the coordinate system assigned to a drawing database and returns its name and EPSG text
 * through out parameters. Inside one transaction it first parses the XML held by the database's
 * geolocation object for a projected system name and an alias id. Only if that gives no name does
 * it fall back to a string in the named objects dictionary's XData. Errors in either step are
 * swallowed, so the other step and the final check still run.
 */
using System;
using System.Linq;
using Oda = Teigha;
using ads = Bricscad.ApplicationServices;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Kapselung des aktuellen Koordinatensystems
    /// </summary>
    public static class CoordinateSystem
    {
        /// <summary>
        /// Ermittlung des aktuellen Koordinatensystems
        /// </summary>
        /// <param name="oDb"></param>
        /// <param name="strName"></param>
        /// <param name="strEpsg"></param>
        /// <returns></returns>
        public static bool GetCrs(Oda.DatabaseServices.Database oDb, out string strName, out string strEpsg)
        {
            // Outputs start as null so every exit, including the false return, leaves them
            // defined; results go into temporaries because out parameters cannot be captured by
            // the lambda below.
            strName = null;
            strEpsg = null;
            string strTempName = null;
            string strTempEpsg = null;

            // A null database falls back to the working database, so callers may pass null for the
            // current drawing.
            if (oDb == null)
                oDb = Docs.CurrentDb;
            TransactionHelper.RunIn(oDb,(oTrans) => {
                    string strXml;
                    try
                    {
                        System.Xml.XmlDocument oXml;
                        System.Xml.XmlNodeList lstNodes;
                        var nGeoId = oDb.GeoDataObject;
                        if (nGeoId != Oda.DatabaseServices.ObjectId.Null)
                        {
                            var oMsObj = oTrans.GetObject(nGeoId, Oda.DatabaseServices.OpenMode.ForRead) as Oda.DatabaseServices.GeoLocationData;
                            strXml = oMsObj.CoordinateSystem;
                            if (!string.IsNullOrEmpty(strXml))
                            {
                                oXml = new System.Xml.XmlDocument();
                                oXml.LoadXml(strXml);
                                //< ProjectedCoordinateSystem >
                                //< Name > ETRS89 / UTM zone 32N < /Name >
                                lstNodes = oXml.GetElementsByTagName("ProjectedCoordinateSystem");
                                // Only the first ProjectedCoordinateSystem element anywhere in the
                                // document is used, and only its direct child named Name, not
                                // deeper descendants.
                                if (lstNodes.Count > 0)
                                {
                                    var oNode = lstNodes[0];
                                    var oNodeItems = oNode.ChildNodes.OfType<System.Xml.XmlNode>().Where(oItem => oItem.Name == "Name");
                                    if (oNodeItems.Count() > 0)
                                        strTempName = oNodeItems.ElementAt(0).InnerText;
                                }

                                //< Alias  Type="CoordinateSystem" Id="32332">EPSG:32632</Alias>
                                lstNodes = oXml.GetElementsByTagName("Alias");
                                if (lstNodes.Count > 0)
                                {
                                    // Aliases are kept only when the attribute looked up as type
                                    // reads CoordinateSystem; the id attribute of the first such
                                    // alias becomes the EPSG text, and a missing id leaves it
                                    // null.
                                    var oNodeItems = lstNodes.OfType<System.Xml.XmlNode>().Where(oItem => oItem.Attributes["type"] != null && oItem.Attributes["type"].InnerText == "CoordinateSystem");
                                    if (oNodeItems.Count() > 0)
                                    {
                                        var oAttr = oNodeItems.ElementAt(0).Attributes["id"];
                                        if (oAttr != null)
                                            strTempEpsg = oAttr.InnerText;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // The fallback runs only when the XML gave no name, so an EPSG value from the
                    // XML can be returned together with a name from the XData.
                    if (string.IsNullOrEmpty(strTempName))
                    {
                        try
                        {
                            var oNod = oTrans.GetObject(oDb.NamedObjectsDictionaryId, Oda.DatabaseServices.OpenMode.ForRead) as Oda.DatabaseServices.DBDictionary;
                            if (oNod != null)
                            {
                                var rbDict = oNod.GetXDataForApplication("ADE_PROJECTION");
                                if (rbDict != null)
                                {
                                    var args = rbDict.AsArray();
                                    if (args.Length > 0)
                                    {
                                        // The first code 1000 (ExtendedDataAsciiString) entry
                                        // under ADE_PROJECTION becomes the name; no EPSG text is
                                        // read from this source.
                                        var args2 = args.Where(oItem => oItem.TypeCode == (short)Oda.DatabaseServices.DxfCode.ExtendedDataAsciiString);
                                        if (args2.Count() > 0)
                                            strTempName = args2.ElementAt(0).Value.ToString();
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                });

                // Either value is enough: a name without EPSG returns true with strEpsg null, and
                // when both are empty the outputs stay null and false is returned.
                if (!string.IsNullOrEmpty(strTempName) || !string.IsNullOrEmpty(strTempEpsg))
                {
                    strName = strTempName;
                    strEpsg = strTempEpsg;
                    return true;
                }
            return false;
        }
    }
}
