/*
 * Reads, writes and removes extended entity data (XData) on database objects, keyed by application
 * name. RegApp adds that name to the drawing's RegAppTable, which AutoCAD requires before XData
 * under the name can be stored. The setters and removers open the object for write themselves.
 * Each write replaces one application's XData with a new ResultBuffer led by a 1001
 * application-name entry.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace braraVia.AutoCAD
{
    public static class EED
    {
        /// <summary>
        /// Returns the text of the first 1000 (string) entry, or null when the buffer is null or
        /// holds no such entry.
        /// </summary>
        public static string GetEEDString(this ResultBuffer rb)
        {
            if (rb != null)
            {
                TypedValue oValue = rb.AsArray().Cast<TypedValue>().Where(oVal => oVal.TypeCode == 1000).FirstOrDefault();
                // FirstOrDefault yields a default TypedValue with TypeCode 0 when nothing matches,
                // so this check tells "found" from "none".
                if (oValue.TypeCode == 1000)
                    return oValue.Value.ToString();
                else
                    return null;
            }
            else
                return null;
        }

        public static string GetEEDString(this DBObject oEnt, string strAppId)
        {
            // Gives null when the object has no XData for that application.
            return oEnt.GetXDataForApplication(strAppId).GetEEDString();
        }

        public static bool HasEED(this DBObject oEnt, string strAppId)
        {
            return (oEnt.GetXDataForApplication(strAppId) != null);
        }

        public static void RegApp(string strAppId)
        {
            RegApp(Docs.CurrentDoc, strAppId);
        }

        /// <summary>
        /// A record is added only when the name is absent, so repeated calls add nothing. The table
        /// is upgraded to write only for that case.
        /// </summary>
        public static void RegApp(this Document oDoc, string strAppId)
        {
            TransactionHelper.Run(delegate(Transaction _tr)
            {
                using (RegAppTable oRATable = _tr.GetObject(oDoc.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable)
                {
                    if (!oRATable.Has(strAppId))
                    {
                        oRATable.UpgradeOpen();
                        using (RegAppTableRecord oRATR = new RegAppTableRecord())
                        {
                            oRATR.Name = strAppId;
                            oRATable.Add(oRATR);
                            // Registering the new record with the transaction makes it commit or
                            // roll back together with the transaction.
                            _tr.AddNewlyCreatedDBObject(oRATR, true);
                        }
                        oRATable.DowngradeOpen();
                    }
                }
            });
        }

        public static bool RemoveEED(this DBObject oEnt, string strApp)
        {
            bool bResult = false;
            // True when the object was read-only. Only then is it upgraded here and downgraded
            // again at the end.
            bool bWritable = !oEnt.IsWriteEnabled;
            if (bWritable) oEnt.UpgradeOpen();
            try
            {
                // Writing a buffer holding just the 1001 application name clears that
                // application's XData and leaves other applications untouched. The result is true
                // even when there was nothing to remove, and false only on an exception.
                if (oEnt.GetXDataForApplication(strApp) != null)
                    oEnt.XData = new ResultBuffer(new TypedValue[]
                    {
                        new TypedValue(1001, strApp),
                    });
                bResult = true;
            }
            catch
            { }
            if (bWritable && oEnt.IsWriteEnabled)
                oEnt.DowngradeOpen();
            return bResult;
        }

        public static bool RemoveEED(this DBObject oEnt)
        {
            bool bResult = false;
            bool bWritable = !oEnt.IsWriteEnabled;
            if (bWritable) oEnt.UpgradeOpen();
            try
            {
                // Each name in this fixed list is cleared in turn.
                string[] oApps = new string[] {
                    "SelraTix_NT",
                    "SelraTix_OP",
                    "SelraTix_GF",
                    "SelraTix_OV",
                    "SelraTix_TB",
                    "UEBERL",
                    "SC_FASSUNG",
                    "SC_NUMMER"
                };
                foreach (string strApp in oApps)
                    if (oEnt.GetXDataForApplication(strApp) != null)
                        oEnt.XData = new ResultBuffer(new TypedValue[]
                        {
                            new TypedValue(1001, strApp),
                        });
                bResult = true;
            }
            catch
            { }
            if (bWritable && oEnt.IsWriteEnabled)
                oEnt.DowngradeOpen();
            return bResult;
        }

        public static bool SetEEDString(this DBObject oEnt, string strAppId, string value = null)
        {
            // A null or empty value removes the application's XData. Otherwise the XData is
            // replaced by a single 1000 string, and the object stays open for write.
            if (string.IsNullOrEmpty(value))
                return oEnt.RemoveEED(strAppId);
            else
            {
                if (!oEnt.IsWriteEnabled)
                    oEnt.UpgradeOpen();

                TypedValue[] oVals = new TypedValue[] { new TypedValue(1001, strAppId), new TypedValue(1000, value) } ;
                try
                {
                    oEnt.XData = new ResultBuffer(oVals);
                    return true;
                }
                catch
                {
                    return false;
                }
            }    
        }

        /// <summary>
        /// With a value, replaces the application's XData with one entry of codeType. Without a
        /// value, reads the XData back, drops every entry of codeType and writes the rest. It
        /// returns false when the application has no XData.
        /// </summary>
        public static bool SetEEDValue(this DBObject oEnt, string strAppId, int codeType, object codeValue = null)
        {
            if (!oEnt.IsWriteEnabled)
                oEnt.UpgradeOpen();

            TypedValue[] oVals;

            if (codeValue == null)
            {
                ResultBuffer oRB = oEnt.GetXDataForApplication(strAppId);
                if (oRB == null)
                    return false;
                // The returned buffer starts with the 1001 application name, which is kept unless
                // codeType is 1001.
                oVals = oRB.AsArray().Where(v => v.TypeCode != codeType).ToArray();
            }
            else
                oVals = new TypedValue[] { new TypedValue(1001, strAppId), new TypedValue(codeType, codeValue) } ;

            try
            {
                oEnt.XData = new ResultBuffer(oVals);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
