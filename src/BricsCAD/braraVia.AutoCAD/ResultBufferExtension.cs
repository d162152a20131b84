using Bricscad.Runtime;
using braraVia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using DataRecord = braraVia.Common.DataRecord;

namespace braraVia.AutoCAD
{
    /// <summary>Extension befor Teigha.DatabaseServices.ResultBuffer</summary>
    public static class ResultBufferExtension
    {
        /// <summary>Konvertiert die Liste eine List<> in einem ResultBuffer</summary>
        /// <param name="lstVals">Liste mit Werten</param>
        /// <returns>ResultBuffer mit den ási° Werten</returns>
        public static ResultBuffer CreateResultBuffer<T>(this IEnumerable<T> lstVals)
        {
            // Dictionaries are handed to TypedValueCollection as a whole and are not wrapped in
            // list markers. A null or empty dictionary is not caught here.
            if (lstVals is IDictionary)
            {
                var rb = new TypedValueCollection((IDictionary)lstVals);
                return rb;
            }
            else if (lstVals != null && lstVals.Count() > 0)
            {
                var rb = new TypedValueCollection();
                rb.AddListBegin();

                foreach (T o in lstVals)
                    rb.Add(o.ToTypedValue());

                rb.AddListEnd();

                return rb;
            }
            else
                return null;
        }

        /// <summary>Konvertiert die ObjectId's in einem ResultBuffer</summary>
        /// <param name="lstObjects">Liste der ObjectId's</param>
        /// <returns>ResultBuffer mit den Id's</returns>
        public static ResultBuffer CreateResultBuffer(this ObjectIdCollection lstObjects)
        {
            // Null or empty collections give null. Each id is converted through ToTypedValue
            // inside one list.
            if (lstObjects != null && lstObjects.Count > 0)
            {
                var rb = new TypedValueCollection();
                rb.AddListBegin();

                foreach (object o in lstObjects)
                    rb.Add(o.ToTypedValue());

                rb.AddListEnd();

                return rb;
            }
            else
                return null;
        }

        /// <summary>Konvertiert die Liste mit ResultBuffer in einem schö¶nen ResultBuffer</summary>
        /// <param name="lstRecords">IList mit IDictionaries/Hashtables</param>
        /// <returns>verschachtelten ResultBuffer</returns>
        public static ResultBuffer CreateResultBuffer(this IEnumerable<IDictionary> lstRecords)
        {
            // Gives a nested list. Each dictionary becomes its own sub-list inside an outer list.
            // Null or empty input gives null.
            if (lstRecords != null && lstRecords.Count() > 0)
            {
                var rb = new TypedValueCollection();
                rb.AddListBegin();

                foreach (var oRec in lstRecords)
                    rb.AddList(oRec);

                rb.AddListEnd();
                return rb;
            }
            else
                return null;
        }

        /// <summary>Konvertiert die DataReader in einem schö¶nen ResultBuffer</summary>
        /// <param name="lstRecords">DataTable</param>
        /// <returns>verschachtelten ResultBuffer</returns>
        public static ResultBuffer CreateResultBuffer(this DataTable lstRecords)
        {
            // Unlike the other overloads, this always returns a buffer, even for an empty table.
            // The false flag is passed on to AddRecords unchanged.
            var rb = new TypedValueCollection();
            rb.AddRecords(lstRecords, false);
            return rb;
        }

        /// <summary>Konvertiert die DataReader in einem schö¶nen ResultBuffer</summary>
        /// <param name="lstRecords">DataReader</param>
        /// <returns>verschachtelten ResultBuffer</returns>
        public static ResultBuffer CreateResultBuffer(this DataRecords lstRecords)
        {
            // Null or empty records give null instead of an empty buffer.
            if (lstRecords != null && lstRecords.Count > 0)
            {
                var rb = new TypedValueCollection();
                rb.AddRecords(lstRecords, false);
                return rb;
            }
            else
                return null;
        }

        /// <summary>Konvertiert einen Datensatz in einen ResultBuffer</summary>
        /// <param name="lstRecord">DataRecords</param>
        /// <returns>ResultBuffer</returns>
        public static ResultBuffer CreateResultBuffer(this DataRecord lstRecord)
        {
            // Gives a single record without an outer list. Null or empty gives null.
            if (lstRecord != null && lstRecord.Count > 0)
            {
                var rb = new TypedValueCollection();
                rb.AddRecord(lstRecord);
                return rb;
            }
            else
                return null;
        }

        /// <summary>Konvertiert den ResultBuffer in einen String</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <returns>String mit den Werten der einzelnen TypedValues</returns>
        public static string AsString(this ResultBuffer rb)
        {
            // A null buffer gives an empty string. Values are joined with no separator, so
            // adjacent values cannot be told apart in the result.
            if (rb == null) //if rb is null, assume an empty buffer was intended
                return string.Empty;

            string strResb = string.Empty;

            using (var enm = rb.GetEnumerator())
                while (enm.MoveNext())
                {
                    var typedValue = enm.Current;
                    strResb += typedValue.ToString();
                }

            return strResb;
        }

        /// <summary>Prü¼ft ob im ResultBuffer eine Liste beinhaltet</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <returns>wahr wenn in ResultBuffer eine Liste beinhaltet</returns>
        public static bool ContainsList(this ResultBuffer rb)
        {
            // Any ListBegin anywhere in the buffer counts, including one inside a nested list.
            return rb == null ? false : rb.AsArray().ContainsType(LispDataType.ListBegin);
        }

        /// <summary>Prü¼ft ob im ResultBuffer ein bestimmter Datentype beinhaltet ist</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <returns>DataType des zu suchenden Datentyps</returns>
        public static bool ContainsType(this ResultBuffer rb, LispDataType nType)
        {
            return rb == null ? false : rb.AsArray().ContainsType(nType);
        }

        /// <summary>Gibt die Anzahl der Elemente im ResultBuffer zurö¼ck</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <returns>Anzahl der Elemente sofern vorhanden sonst 0</returns>
        public static int Count(this ResultBuffer rb)
        {
            // A null buffer counts as 0. Otherwise every TypedValue is counted, list markers
            // included.
            if (rb == null)
                return 0;
            else
            {
                TypedValue[] tv = rb.AsArray();
                return tv.GetLength(0);
            }
        }

        /// <summary>Konvertiert den ResultBuffer in einer Hashtable/AssociatedArray</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nPos">(optional) Startposition, standard 0</param>
        /// <returns>Hashtable mit Hashtables</returns>
        public static Hashtable GetAssociatedList(this ResultBuffer rb, int nPos = 0)
        {
            // These readers return null for a null buffer and otherwise pass the start position on
            // to the TypedValue array helpers.
            return rb == null ? null : rb.AsArray().GetAssociatedList(nPos);
        }

        /// <summary>Konvertiert den ResultBuffer in eine List<Hashtable>/AssociatedArray</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nPos">(optional) Startposition, standard 0</param>
        /// <returns>Hashtable mit Hashtables</returns>
        public static List<Hashtable> GetAssociatedLists(this ResultBuffer rb, int nPos = 0)
        {
            return rb == null ? null : rb.AsArray().GetAssociatedLists(nPos);
        }

        /// <summary>Konvertiert die TypedValues eines ResultBuffers in Double</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nStart">(optional) Startposition, standard 0</param>
        /// <returns>ein String[] mit den Daten</returns>
        public static double[] GetDoubles(this ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : rb.AsArray().GetDoubles(nStart);
        }

        /// <summary>Konvertiert die TypedValues eines ResultBuffers in ObjectIDs</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nPos">(optional) Position im Array, standard 0</param>
        /// <returns>Hashtable mit den Object-IDs</returns>
        public static ObjectId[] GetObjectIds(this ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : rb.AsArray().GetObjectIds(nStart);
        }

        /// <summary>Konvertiert die TypedValues eines ResultBuffers in 2d-Punkte</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nStart">(optional) Startposition, standard 0</param>
        /// <returns>ein Point2[] mit den Punkten</returns>
        public static Point3d[] GetPoints(this ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : rb.AsArray().GetPoints(nStart);
        }

        /// <summary>
        /// Null gives null. The position is passed on to the array helper.
        /// </summary>
        public static DataRecords GetRecords(this ResultBuffer rb, int nPos = 0)
        {
            if (rb != null)
                return rb.AsArray().GetRecords(nPos);
            else
                return null;
        }

        /// <summary>Konvertiert die TypedValues eines ResultBuffers in Strings</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nStart">(optional) Startposition, standard 0</param>
        /// <returns>ein String[] mit den Daten</returns>
        public static string[] GetStrings(this ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : rb.AsArray().GetStrings(nStart);
        }

        /// <summary>Holt den Wert an der Position aus dem ResultBuffer</summary>
        /// <param name="rb">ein ResultBuffer</param>
        /// <param name="nPos">(optional) Position im Array, standard 0</param>
        /// <param name="typ">der ResultTypen der geholt werden soll</param>
        /// <returns>object mit dem Wert</returns>
        public static object GetItemValue(this ResultBuffer rb, int nPos, LispDataType uType)
        {
            // Takes the position first and then the type, in the same order as the array helper.
            return rb == null ? null : rb.AsArray().GetItemValue(nPos, uType);
        }

        /// <summary>Holt die Values eines bestimmten Typs</summary>
        /// <typeparam name="T">castet Werte auf bestimmten Typ</typeparam>
        public static T[] GetValues<T>(this ResultBuffer rb, LispDataType nType, int nStart = 0)
        {
            // This one has no null check.
            return rb.AsArray().GetValues<T>(nType, nStart);
        }
    }
}
