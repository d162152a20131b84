using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.Common;
using Convert = System.Convert;

namespace braraVia.AutoCAD {


    #region TypedValueCollection

    /// <summary>
    /// A <see cref="TypedValue[]"/> collection for easy inline creation of Lisp based DXF code
    /// </summary>
    public class TypedValueCollection : List<TypedValue> {


        /// <summary>
        /// Empty constructor
        /// </summary>
        public TypedValueCollection() {
        }


        /// <summary>
        /// Constructor from given collection content.
        /// </summary>
        /// <param name="coll">Any typed value collection.</param>
        public TypedValueCollection(IEnumerable<TypedValue> coll): base(coll) {
        }


        /// <summary>
        /// Constructor from given <see cref="ResultBuffer"/>
        /// </summary>
        /// <param name="rb">AutoCAD <see cref="ResultBuffer"/></param>
        public TypedValueCollection(ResultBuffer rb) {
            if (rb != null) {
                AddRange(rb.AsArray());
            }
        }


        /// <summary>
        /// Constructor from a given IDictionary
        /// </summary>
        /// <param name="items">Collection of dictionary items</param>
        public TypedValueCollection(IDictionary items) {
            if (items != null) {
                AddListBegin();
                // Keys and values are read by the same index, relying on both collections
                // enumerating in matching order; ElementAt makes this quadratic in the item count.
                var keys = items.Keys.Cast<object>();
                var values = items.Values.Cast<object>();
                for (int I = 0; I < items.Count; I++) {
                    AddDottedPair(keys.ElementAt(I), values.ElementAt(I));
                }
                AddListEnd();
            }
        }


        /// <summary>
        /// Add a string value without RXCode
        /// </summary>
        /// <param name="value">String value</param>
        public void Add(string value) {
            // A null string becomes a Lisp nil rather than an empty text entry.
            if (value != null) base.Add(new TypedValue((int)LispDataType.Text, value)); else AddNil();
        }


        /// <summary>
        /// Add an int value without RXCode
        /// </summary>
        /// <param name="value">Int value</param>
        public void Add(int value) {
            base.Add(new TypedValue((int)LispDataType.Int32, value));
        }

        /// <summary>
        /// Add an int16 value without RXCode
        /// </summary>
        /// <param name="value">Int16 value</param>
        public void Add(short value) {
            base.Add(new TypedValue((int)LispDataType.Int16, value));
        }


        /// <summary>
        /// Add a double value without RXCode
        /// </summary>
        /// <param name="value">Double value</param>
        public void Add(double value) {
            base.Add(new TypedValue((int)LispDataType.Double, value));
        }


        /// <summary>
        /// Add an <see cref="ObjectId"/> without RXCode
        /// </summary>
        /// <param name="value">Object identification</param>
        public void Add(ObjectId value) {
            // A null object id is written as nil so Lisp receives nil rather than an invalid
            // entity name.
            if (value == ObjectId.Null)
                AddNil();
            else
                base.Add(new TypedValue((int)LispDataType.ObjectId, value));
        }


        /// <summary>
        /// Add a 3DPoint
        /// </summary>
        /// <param name="value">3D Point</param>
        public void Add(Point3d value) {
            base.Add(new TypedValue((int)LispDataType.Point3d, value));
        }


        /// <summary>
        /// Add the start of an encapsulated list
        /// </summary>
        public void AddListBegin() {
            base.Add(new TypedValue((int)LispDataType.ListBegin));
        }


        /// <summary>
        /// End an encapsulated list of items
        /// </summary>
        public void AddListEnd() {
            base.Add(new TypedValue((int)LispDataType.ListEnd));
        }


        public void AddDottedPair() {
            // Add the dot of a dotted pair
            base.Add(new TypedValue((int)LispDataType.DottedPair));
        }


        public void AddNil() {
            base.Add(new TypedValue((int)LispDataType.Nil));
        }


        /// <summary>
        /// Add a collection item as a key/value pair
        /// </summary>
        /// <param name="oItem">Key Value pair</param>
        public void AddDottedPair(DictionaryEntry oItem) {
            AddDottedPair(oItem.Key, oItem.Value);
        }


        /// <summary>
        /// Add a collection item as a key/value pair
        /// </summary>
        /// <param name="oItem">Key Value pair</param>
        public void AddDottedPair(KeyValuePair<string, object> oItem) {
            AddDottedPair(oItem.Key, oItem.Value);
        }


        /// <summary>
        /// Add a key/value based typed value
        /// </summary>
        /// <param name="oKey">Key</param>
        /// <param name="oValue">Value, cal be a <see cref="List"/> of values</param>
        public void AddDottedPair(object oKey, object oValue) {
            AddListBegin();
            // The key is converted even when the value is null, so a null value yields a
            // one-element list holding just the key.
            base.Add(oKey.ToTypedValue());
            if (oValue != null) {
                // Add a collection of typed values
                if (oValue is IEnumerable<TypedValue>) {
                    AddRange(oValue as IEnumerable<TypedValue>);
                // Add recods collection
                } else if (oValue is braraVia.Common.DataRecords oRecords) AddRecords(oRecords, true);
                // Add all collection objects
                else if (oValue is IEnumerable<object>) {
                    IEnumerable<object> oColl = (IEnumerable<object>)oValue;
                    // Each element becomes its own typed value after the key, giving a list such
                    // as (key a b c).
                    if (oColl.Count() > 0) oColl.ToList().ForEach(nObj => Add(nObj.ToTypedValue()));
                } else {
                    // Add a simple dotted pair
                    base.Add(oValue.ToTypedValue());
                    AddDottedPair();
                    return;
                }
            }
            AddListEnd();
        }


        /// <summary>
        /// Add a collection to the number of typed values
        /// </summary>
        /// <param name="lstItems">A collection of items</param>
        public void AddList(IDictionary lstItems) {
            AddListBegin();
            // Enumerate all keys and add them as dotted pairs
            foreach (DictionaryEntry oElem in lstItems) AddDottedPair(oElem);
            AddListEnd();
        }


        public void AddList<T>(IEnumerable<T> values) {
            AddListBegin();
            // Each element is converted on its own, so nested sequences are not flattened here.
            foreach (var value in values) Add(value.ToTypedValue());
            AddListEnd();
        }


        /// <summary>
        /// Add a collection of AutoCAD point 3D coordinates
        /// </summary>
        /// <param name="coll">3D Points collection</param>
        public void AddList(Point3dCollection coll) {
            AddListBegin();
            foreach (Point3d item in coll) Add(item.ToTypedValue());
            AddListEnd();
        }


        /// <summary>
        /// Add a semantic data record
        /// </summary>
        /// <param name="oRec">Al 1-dimensional dataset with semantic column information</param>
        public void AddRecord(braraVia.Common.DataRecord oRec) {
            AddListBegin();
            // A record becomes a list of dotted pairs keyed by column.
            foreach (var oElem in oRec) AddDottedPair(oElem);
            AddListEnd();
        }


        /// <summary>
        /// Add a datatable with semantic content
        /// </summary>
        /// <param name="lstRecords">A data records collection</param>
        public void AddRecords(braraVia.Common.DataRecords lstRecords, bool suppressEncapsulation = false) {
            // With suppressEncapsulation the records join the caller's current list, as
            // AddDottedPair needs.
            if (!suppressEncapsulation) AddListBegin();
            lstRecords.ForEach(AddRecord);
            if (!suppressEncapsulation) AddListEnd();
        }


        /// <summary>
        /// Add a datatable with semantic content
        /// </summary>
        /// <param name="lstRecords">A data records collection</param>
        public void AddRecords(System.Data.DataTable lstRecords, bool suppressEncapsulation = false) {
            // An empty or null table adds nothing at all, not even an empty list.
            if (lstRecords != null && lstRecords.Rows.Count > 0) {
                if (!suppressEncapsulation) AddListBegin();
                int iCols = lstRecords.Columns.Count;
                string[] columns = new string[iCols];
                // Column names are read once and reused as the pair keys for every row.
                for (int X = 0; X < iCols; X++) columns[X] = lstRecords.Columns[X].ColumnName;
                foreach (DataRow oRec in lstRecords.Rows) {
                    AddListBegin();
                    // Values are read by column name, so each row yields pairs in column order.
                    foreach (var oElem in columns) AddDottedPair(oElem, oRec[oElem]);
                    AddListEnd();
                }
                if (!suppressEncapsulation) AddListEnd();
            }
        }


        /// <summary>
        /// Add a semantic data record
        /// </summary>
        /// <param name="oRec">A 1-dimensional dataset with semantic column information</param>
        public void AddRecordStringValues(braraVia.Common.DataRecord oRec) {
            AddListBegin();
            // Every value is turned into text through ToString, so a null value in the record is
            // not handled here.
            foreach (var oElem in oRec) AddDottedPair(oElem.Key, oElem.Value.ToString());
            AddListEnd();
        }


        /// <summary>
        /// Get int value for given position, if empty returns null.
        /// </summary>
        /// <param name="pos">List position</param>
        /// <returns></returns>
        public int? GetInt(int pos) {
            // Both integer widths are accepted and widened to int; any other type or a position
            // past the end gives null.
            if (Count > pos && (base[pos].IsTypeOf(LispDataType.Int16) || base[pos].IsTypeOf(LispDataType.Int32)))
                return Convert.ToInt32(base[pos].Value);
            return null;
        }


        /// <summary>
        /// Test if given position is nil.
        /// </summary>
        /// <param name="pos">List position</param>
        /// <returns></returns>
        public bool IsNil(int pos) {
            // A position past the end counts as not nil.
            return Count > pos ? base[pos].IsTypeOf(LispDataType.Nil) : false;
        }


        /// <summary>
        /// Test if given position is not nil.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsNotNil(int pos) {
            // A position past the end counts as neither nil nor not nil, so both tests return
            // false there.
            return Count > pos ? !base[pos].IsTypeOf(LispDataType.Nil) : false;
        }


        /// <summary>
        /// Test if given position is numeric
        /// </summary>
        /// <param name="pos">List position</param>
        /// <returns></returns>
        public bool IsNumber(int pos) {
            // Positions past the end are reported as not numeric instead of throwing.
            if (Count <= pos) return false;
            return (base[pos].IsTypeOf(LispDataType.Double) || base[pos].IsTypeOf(LispDataType.Int16) || base[pos].IsTypeOf(LispDataType.Int32));
        }


        /// <summary>
        /// Helper for conversion into an AdWs <see cref="ResultBuffer"/> object.
        /// </summary>
        /// <returns></returns>
        public ResultBuffer ToResultBuffer() {
            // The buffer receives a snapshot array, so later changes to this list are not
            // reflected in it.
            return new ResultBuffer(this.ToArray());
        }

        /// <summary>
        /// The conversions carry null through instead of throwing, so a null collection turns into
        /// a null filter or buffer.
        /// </summary>
        public static implicit operator SelectionFilter(TypedValueCollection src) => src != null ? new SelectionFilter(src.ToArray()) : null;
        public static implicit operator ResultBuffer(TypedValueCollection src) => src != null ? new ResultBuffer(src.ToArray()) : null;
        public static implicit operator TypedValue[] (TypedValueCollection src) => src != null ? src.ToArray() : null;
        /// <summary>
        /// The cast to IEnumerable selects the copying constructor instead of the implicit
        /// conversion from an array, avoiding recursion.
        /// </summary>
        public static implicit operator TypedValueCollection(TypedValue[] src) => src != null ? new TypedValueCollection((IEnumerable<TypedValue>)src) : null;
        public static implicit operator TypedValueCollection(SelectionFilter src) => src != null ? new TypedValueCollection((IEnumerable<TypedValue>)src.GetFilter()) : null;
        /// <summary>
        /// The ResultBuffer is read through AsArray, so the new collection starts as a copy of its
        /// values.
        /// </summary>
        public static implicit operator TypedValueCollection(ResultBuffer src) => src != null ? new TypedValueCollection((IEnumerable<TypedValue>)src.AsArray()) : null;

    }

    #endregion

}
