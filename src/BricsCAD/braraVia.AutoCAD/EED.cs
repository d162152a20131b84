/*
 * Extension methods read, write and clear the XData of database objects, keyed by a registered
 * application name. Writers upgrade a read-open object themselves and catch a failing XData
 * assignment so it comes back as false. Writing needs the name in the RegApp table, which RegApp
 * adds inside its own transaction. Setting XData to a buffer holding only the 1001 application
 * entry clears that application's data, which both remove methods rely on.
 */
using System;
using System.Linq;
using ads = Bricscad.ApplicationServices;
using B = Bricscad;
using Oda = Teigha;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Erweiterung um Eephandling als XData.
    /// </summary>
    public static class EED
    {
        /// <summary>
        /// Abfrage von EED-Text.
        /// </summary>
        /// <param name="oEnt"></param>
        /// <returns></returns>
        public static string GetEEDString(this Oda.DatabaseServices.ResultBuffer rb)
        {
            if (rb != null)
            {
                // FirstOrDefault on the TypedValue struct yields a default value with type code 0
                // when no code 1000 entry exists, so the check below separates a real hit from no
                // match; for example [1001 APP, 1040 1.5] returns null.
                var value = rb.AsArray()
                    .Cast<Oda.DatabaseServices.TypedValue>()
                    .Where(oVal => oVal.TypeCode == (short)Oda.DatabaseServices.DxfCode.ExtendedDataAsciiString).FirstOrDefault();
                if(value.TypeCode== (short)Oda.DatabaseServices.DxfCode.ExtendedDataAsciiString)
                    return value.Value.ToString();
            }
            return null;
        }

        /// <summary>
        /// Abfrage von EED-Text.
        /// </summary>
        /// <param name="oEnt"></param>
        /// <returns></returns>
        public static string GetEEDString(this Oda.DatabaseServices.DBObject oEnt, string strAppId)
        {
            // An object with no XData for strAppId gives a null buffer, which the overload above
            // turns into null.
            return GetEEDString(oEnt.GetXDataForApplication(strAppId));
        }

        /// <summary>
        /// Abfrage, ob EED vorhanden sind.
        /// </summary>
        /// <param name="oEnt"></param>
        /// <returns></returns>
        public static bool HasEED(this Oda.DatabaseServices.DBObject oEnt, string strAppId)
        {
            return oEnt.GetXDataForApplication(strAppId) != null;
        }

        /// <summary>
        /// Registrierung der Applikation.
        /// </summary>
        /// <param name="strAppId"></param>
        public static void RegApp(string strAppId)
        {
            // Registers in the active document's database; use the Document overload for any other
            // drawing.
            RegApp(Docs.CurrentDoc, strAppId);
        }

        /// <summary>
        /// Registrierung der Applikation.
        /// </summary>
        /// <param name="strAppId"></param>
        public static void RegApp(this B.ApplicationServices.Document oDoc,string strAppId)
        {
            TransactionHelper.Run((_tr) => {
                using (var oTable = _tr.GetObject(oDoc.Database.RegAppTableId, Oda.DatabaseServices.OpenMode.ForRead) as Oda.DatabaseServices.RegAppTable)
                {
                    // The table is opened for read and upgraded only when the name is missing, so
                    // an existing registration causes no write open and no change.
                    if (!oTable.Has(strAppId))
                    {
                        oTable.UpgradeOpen();
                        using (var oReg = new Oda.DatabaseServices.RegAppTableRecord(){ Name = strAppId })
                        {
                            oTable.Add(oReg);
                            // The new record must also be handed to the transaction after Add so
                            // it is committed with it.
                            _tr.AddNewlyCreatedDBObject(oReg, true);
                        }
                        oTable.DowngradeOpen();
                    }
                }
            });
        }

        /// <summary>
        /// Löschen EED.
        /// </summary>
        /// <param name="strApp"></param>
        /// <returns></returns>
        public static bool RemoveEED(this Oda.DatabaseServices.DBObject oEnt, string strApp)
        {
            bool boOk = false;
            // boDa remembers whether this call did the upgrade, so the finally block downgrades
            // only then and the caller's open mode is restored.
            bool boDa = !oEnt.IsWriteEnabled;
            if (boDa)
                oEnt.UpgradeOpen();
            try
            {
                if (oEnt.GetXDataForApplication(strApp) != null)
                    oEnt.XData = new Oda.DatabaseServices.ResultBuffer(new Oda.DatabaseServices.TypedValue(1001, strApp));
                // Success also when no XData existed for strApp; false only when reading or
                // writing threw.
                boOk = true;
            }
            catch
            {
            }
            finally
            {
                if (boDa && oEnt.IsWriteEnabled)
                    oEnt.DowngradeOpen();
            }
            return boOk;
        }

        /// <summary>
        /// Löschen EED von allen möglichen Anwendungen.
        /// </summary>
        /// <param name="strApp"></param>
        /// <returns></returns>
        public static bool RemoveEED(this Oda.DatabaseServices.DBObject oEnt)
        {
            bool boOk = false;
            bool boDa = !oEnt.IsWriteEnabled;
            if (boDa)
                oEnt.UpgradeOpen();
            try
            {
                string[] astrApps = new[] { "SelraTix_NT", "SelraTix_OP", "SelraTix_GF", "SelraTix_OV", "SelraTix_TB", "UEBERL", "SC_FASSUNG", "SC_NUMMER" }; // alle Anwendungen löschen  

                // Each listed application is cleared separately, so XData of applications not in
                // the list survives.
                foreach (var strApp in astrApps)
                    if (oEnt.GetXDataForApplication(strApp) != null)
                        oEnt.XData = new Oda.DatabaseServices.ResultBuffer(new Oda.DatabaseServices.TypedValue(1001, strApp));
                boOk = true;
            }
            catch
            {
            }
            finally
            {
                if (boDa && oEnt.IsWriteEnabled)
                    oEnt.DowngradeOpen();
            }
            return boOk;
        }

        /// <summary>
        /// Schreiben EED.
        /// </summary>
        /// <param name="strApp"></param>
        /// <param name="strTxt"></param>
        /// <returns></returns>
        public static bool SetEEDString(this Oda.DatabaseServices.DBObject oEnt, string strAppId, string value = null)
        {
            // A null or empty value clears the application's XData instead of storing an empty
            // string.
            if (string.IsNullOrEmpty(value))
                return RemoveEED(oEnt, strAppId);

            if (!oEnt.IsWriteEnabled)
                oEnt.UpgradeOpen();

            // The application entry (1001) must lead, followed by one 1000 string; e.g. ("X",
            // "abc") stores [1001 X, 1000 abc] and replaces any earlier data of X.
            Oda.DatabaseServices.TypedValue[] oValues = new[] { new Oda.DatabaseServices.TypedValue(1001, strAppId), new Oda.DatabaseServices.TypedValue(1000, value) };

            try
            {
                oEnt.XData = new Oda.DatabaseServices.ResultBuffer(oValues);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Setzt einen XData-Wert für eine Applikation; falls der Eintrag leer ist, wird der Eintrag entfernt
        /// </summary>
        /// <param name="oEnt"></param>
        /// <param name="strAppId"></param>
        /// <param name="codeType"></param>
        /// <param name="codeValue"></param>
        /// <returns></returns>
        public static bool SetEEDValue(this Oda.DatabaseServices.DBObject oEnt, string strAppId, int codeType, object codeValue = null)
        {
            if (!oEnt.IsWriteEnabled)
                oEnt.UpgradeOpen();
            Oda.DatabaseServices.TypedValue[] rgvalue;
            // With no value, the existing entries of that type code are dropped and the rest
            // written back; [1001 A, 1000 s, 1070 5] with codeType 1070 becomes [1001 A, 1000 s].
            // If the application has no XData, the method returns false.
            if (codeValue == null)
            {
                var rb = oEnt.GetXDataForApplication(strAppId);// falls kein Wert mit übergeben wird, den Code entfernen
                if (rb == null)
                    return false;
                rgvalue = rb.AsArray().Where(v => v.TypeCode != codeType).ToArray();
            }
            else
            {
                // A value replaces the application's whole XData with the header and this single
                // entry, so other codes stored for it are lost.
                rgvalue = new Oda.DatabaseServices.TypedValue[] { new Oda.DatabaseServices.TypedValue(1001, strAppId), new Oda.DatabaseServices.TypedValue(codeType, codeValue) };
            }

            try
            {
                oEnt.XData = new Oda.DatabaseServices.ResultBuffer(rgvalue);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
