/*
 * Exposes object-manager lookups and edits to AutoLISP as registered LISP functions. Each function
 * first logs the call with WriteLog and resets the protocol with ProtocolInit. It then works out a
 * profile ID, an object code and, where needed, field names from the count and type codes of the
 * ResultBuffer arguments, calls ObjectManager, and on most successful paths prints the protocol
 * with ProtocolPrint. The result is turned back into a LISP atom, a plain list or an association
 * list of dotted pairs. When no profile is passed, ObjectProfiles.ActiveProfileID is used in most
 * shapes, and an argument shape that is not recognised gives null, which LISP sees as nil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using braraVia;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;

namespace braraVia
{
    public partial class ScFunctions : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        #region Commands / LISP-Functions

        /// <summary>
        /// Accepts three argument shapes: a code, or a profile and a code, followed by T, returns
        /// the whole record; the same followed by a list of keys returns an association list of
        /// those keys; two or three plain strings (code key, or profile code key) return one raw
        /// field value.
        /// </summary>
        [LispFunction("selratix_objmanager_getfields")]
        public static Object LispScObjManagerGetFields(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_getfields", rb);
            ProtocolInit();

            if (rb == null) return null;

            int iCount = rb.Count();
            TypedValue[] tValues = rb.AsArray();
            TypedValue tLast = tValues[tValues.Length - 1];

            // A trailing T with two or three arguments selects whole-record mode, e.g. ("2#4601"
            // T) gives a count of 2 and uses the active profile.
            if (iCount > 1 && iCount <= 3 && tLast.TypeCode == (int)LispDataType.T_atom)
            {
                string strProf = null, strCode = null;
                Object oVal;

                if (iCount == 2)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    // iCount is reused from here on as the index of the code argument: 0 when the
                    // profile is left out, 1 when it comes first.
                    iCount = 0;
                }
                else
                {
                    oVal = tValues.GetItemValue(0, LispDataType.Text);
                    if (oVal != null) strProf = oVal.ToString();
                    iCount = 1;
                }

                // If no value is returned for the code slot, strCode stays null and the function
                // returns nil below.
                oVal = tValues.GetItemValue(iCount, LispDataType.Text);
                if (oVal != null) strCode = oVal.ToString();

                if (strProf != null && strCode != null)
                {
                    // The whole record from FieldsGet is converted directly, so its field order
                    // and value types pass through unchanged.
                    ResultBuffer rbFieldsGet = ObjectManager.FieldsGet(strProf, strCode).CreateResultBuffer();
                    ProtocolPrint(rb);
                    return rbFieldsGet;
                }
                return null;
            }
            else if (iCount >= 2)
            {
                if (tValues.ContainsList())
                {
                    int iPos = tValues.IndexOfListBegin();
                    string strProf, strCode;
                    // tCode holds the first argument and tProf the second. When a profile is given
                    // (list at position 2), the first argument is the profile and the second the
                    // code, which is why the assignments below swap their roles.
                    TypedValue tCode = tValues[0], tProf = tValues[1];

                    if (iPos == 1 && tCode.TypeCode == (int)LispDataType.Text)
                    {
                        strCode = tCode.Value.ToString();
                        strProf = ObjectProfiles.ActiveProfileID;
                    }
                    else if (iPos == 2 && tCode.TypeCode == (int)LispDataType.Text && tProf.TypeCode == (int)LispDataType.Text)
                    {
                        strProf = tCode.Value.ToString();
                        strCode = tProf.Value.ToString();
                    }
                    else
                    {
                        return null;
                    }

                    if (strProf != null && strCode != null && iPos > 0)
                    {
                        // The requested key names are read as strings from the list that starts at
                        // iPos.
                        string[] sKeys = tValues.GetStrings(iPos);

                        if (sKeys != null && sKeys.Length > 0)
                        {
                            #region cleanup empty strings
                            // Empty key strings are dropped before the lookup, so they produce
                            // neither a lookup nor an output pair.
                            sKeys = sKeys.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                            #endregion

                            DataRecord drRet = ObjectManager.FieldsGet(strProf, strCode, sKeys, false);
                            ProtocolPrint(rb);

                            // An empty or null record yields nil even though keys were asked for;
                            // no list of null pairs is built in that case.
                            if (drRet != null && drRet.Count > 0)
                            {
                                TypedValueCollection tvc = new TypedValueCollection();
                                tvc.AddListBegin();

                                // Output pairs follow the order of the requested keys, not the
                                // record. Each key is uppercased both for the lookup and for the
                                // output name, and a key that is absent gets a pair with a null
                                // value. E.g. keys ("point" "band") with only POINT found give
                                // ("POINT" . value) then ("BAND" . null).
                                foreach (string sKey in sKeys)
                                {
                                    string sKeyUp = sKey.ToUpper();
                                    if (drRet.ContainsKey(sKeyUp)) tvc.AddDottedPair(sKeyUp, drRet[sKeyUp]);
                                    else tvc.AddDottedPair(sKeyUp, null);
                                }

                                tvc.AddListEnd();

                                return tvc.ToResultBuffer();
                            }
                        }
                    }
                    return null;
                }
                else
                {
                    // No T and no list: all arguments are read as strings. Two strings mean code
                    // and key, and here a null profile is passed to FieldGet rather than the
                    // active profile ID; three strings mean profile, code and key. Any other count
                    // leaves oVal null and returns nil.
                    string[] sIDs = tValues.GetStrings(0);
                    Object oVal = null;

                    #region Parameter prüfen
                    if (sIDs.Length == 2)
                    {
                        oVal = ObjectManager.FieldGet(null, sIDs[0], sIDs[1]);
                    }
                    else if (sIDs.Length == 3)
                    {
                        oVal = ObjectManager.FieldGet(sIDs[0], sIDs[1], sIDs[2]);
                    }
                    #endregion

                    ProtocolPrint(rb);
                    // The field value is returned as stored, without converting it to text.
                    return oVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Text-returning counterpart of getfields with three shapes: a code, or a profile and
        /// code, with T (or a single code alone) returns every field as text; two or three plain
        /// strings return one field as text; a code or profile and code followed by a key list
        /// returns text pairs for those keys.
        /// </summary>
        [LispFunction("selratix_objmanager_getfieldsasstring")]
        public static Object LispScObjManagerGetFieldsAsString(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_getfieldsasstring", rb);
            ProtocolInit();

            if (rb == null) return null;

            TypedValue[] tValues = rb.AsArray();

            string strProf = null, strCode = null;
            Object oVal;

            #region (getfieldsasstring "2#4601") ;oder mit Code und Profil-List

            // This branch is entered when a T appears anywhere in the arguments or when the only
            // argument is a string. Shapes that match neither inner condition leave the profile
            // and code null and return nil.
            if (tValues.ContainsType(LispDataType.T_atom) || (tValues.Length == 1 && tValues[0].TypeCode == (int)LispDataType.Text))
            {
                if (tValues.Length == 1 || (tValues.Length == 2 && tValues[0].TypeCode == (int)LispDataType.Text && tValues[1].TypeCode == (int)LispDataType.T_atom))
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    strCode = tValues[0].Value.ToString();
                }
                else if (tValues.Length == 3 && tValues[0].TypeCode == (int)LispDataType.Text && tValues[1].TypeCode == (int)LispDataType.Text && tValues[2].TypeCode == (int)LispDataType.T_atom)
                {
                    strProf = tValues[0].Value.ToString();
                    strCode = tValues[1].Value.ToString();
                }

                if (strProf != null && strCode != null)
                {
                    TypedValueCollection tvc = new TypedValueCollection();
                    tvc.AddListBegin();
                    // The list always starts with a UNIQUEID pair holding the profile ID, before
                    // any field pairs.
                    tvc.AddDottedPair("UNIQUEID", strProf);
                    DataRecord dr = ObjectManager.FieldsGet(strProf, strCode);
                    ProtocolPrint(rb);

                    if (dr != null && dr.Count > 0)
                    {
                        // Every value is converted to text here, unlike in
                        // selratix_objmanager_getfields.
                        foreach (KeyValuePair<string, object> pair in dr) tvc.AddDottedPair(pair.Key, pair.Value.ToString());
                    }
                    else
                    {
                        // When no fields are found, the list still carries UNIQUEID and CODE_NR,
                        // so the caller gets the identifiers back rather than nil.
                        tvc.AddDottedPair("CODE_NR", strCode);
                    }
                    tvc.AddListEnd();

                    return tvc.ToResultBuffer();
                }
                return null;
            }
            #endregion

            #region  (getfieldsasstring (list "S1042_TR101" "T_HVB4534" "STECKER")) oder (getfieldsasstring "S1042_TR101" "T_HVB4534" "BAND")

            // The count is checked before empty strings are removed. E.g. ("S1042_TR101" ""
            // "BAND") passes with three strings, shrinks to two after cleanup and is then read as
            // code S1042_TR101 and key BAND under the active profile. If only one string remains,
            // strKey stays null and nil is returned.
            string[] sIDs = rb.GetStrings();
            if (sIDs != null && (sIDs.Length == 2 || sIDs.Length == 3))
            {
                #region cleanup empty strings
                sIDs = sIDs.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                #endregion

                string strKey = null;
                if (sIDs.Length == 2)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    strCode = sIDs[0];
                    strKey = sIDs[1];
                }
                else if (sIDs.Length == 3)
                {
                    strProf = sIDs[0];
                    strCode = sIDs[1];
                    strKey = sIDs[2];
                }

                if (strProf != null && strCode != null & strKey != null)
                {
                    oVal = ObjectManager.FieldGet(strProf, strCode, strKey);
                    ProtocolPrint(rb);

                    // Found values are converted to text; a missing value gives nil.
                    return oVal == null ? null : oVal.ToString();
                }
                return null;
            }
            #endregion

            #region  (getfieldsasstring (list (list "S1042_TR101" "T_HVB4534") '("POINT" "STATYP_ID" "BAND"))  ) oder mit 2 Parametern (getfieldsasstring (list "S1042_TR101" "T_HVB4534") '("POINT" "STATYP_ID" "BAND")  )

            // This branch is reached only when GetStrings did not yield exactly two or three
            // strings, since that branch always returns.
            if (rb.ContainsList())
            {
                TypedValue[] tvValues = rb.AsArray();
                int iPos = tvValues.IndexOfListBegin();

                // A list at position 1 means only a code precedes it and the active profile is
                // used; otherwise the first two arguments are read as profile and code.
                if (iPos == 1)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    oVal = rb.GetItemValue(0, LispDataType.Text);
                    if (oVal != null) strCode = oVal.ToString();
                }
                else
                {
                    oVal = rb.GetItemValue(0, LispDataType.Text);
                    if (oVal != null) strProf = oVal.ToString();
                    oVal = rb.GetItemValue(1, LispDataType.Text);
                    if (oVal != null) strCode = oVal.ToString();
                }

                // The field names are the strings of the list that starts at iPos.
                sIDs = tvValues.GetStrings(iPos);

                if (strProf != null && strCode != null && sIDs != null && sIDs.Length > 0)
                {
                    #region cleanup empty strings
                    sIDs = sIDs.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                    #endregion
                    DataRecord drRet = ObjectManager.FieldsGet(strProf, strCode, sIDs, false);
                    ProtocolPrint(rb);

                    if (drRet != null && drRet.Count > 0)
                    {
                        TypedValueCollection tvc = new TypedValueCollection();
                        tvc.AddListBegin();

                        // Unlike getfields, each key is looked up as given and only the output
                        // name is uppercased. A missing key gives an empty string instead of nil,
                        // and found values are converted with ToString.
                        foreach (string sID in sIDs)
                        {
                            if (drRet.ContainsKey(sID))
                                tvc.AddDottedPair(sID.ToUpper(), drRet[sID].ToString());
                            else
                                tvc.AddDottedPair(sID.ToUpper(), "");
                        }

                        tvc.AddListEnd();

                        return tvc.ToResultBuffer();
                    }
                }
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Returns the keys that ObjectManager.List gives for a profile as a plain LISP list of
        /// strings. With no argument the active profile is used; a first argument that is not text,
        /// or an empty key list, gives nil.
        /// </summary>
        [LispFunction("selratix_objmanager_list")]
        public static ResultBuffer LispScObjManagerList(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_list", rb);
            ProtocolInit();

            string strProf = null;
            Object oVal = null;

            if (rb == null)
            {
                strProf = ObjectProfiles.ActiveProfileID;
            }
            else if ((oVal = rb.GetItemValue(0, LispDataType.Text)) != null)
            {
                strProf = oVal.ToString();
            }

            if (strProf != null)
            {
                List<string> lsKeys = ObjectManager.List(strProf);
                ProtocolPrint(rb);

                if (lsKeys.Count > 0)
                {
                    TypedValueCollection tvc = new TypedValueCollection();

#pragma warning disable CS0618 // Typ oder Element ist veraltet
                    tvc.AddListBegin();
                    foreach (string strKey in lsKeys)
                        tvc.Add(new TypedValue((int)LispDataType.Text, strKey));
                    tvc.AddListEnd();
#pragma warning restore CS0618 // Typ oder Element ist veraltet

                    return tvc.ToResultBuffer();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the TYPUS field of an object as its display name. The object is identified by a
        /// profile and code, by a code alone (active profile), or by an entity ObjectId whose
        /// extended data holds the profile and code. A missing TYPUS value gives the fixed fallback
        /// text below, while an unusable argument gives nil.
        /// </summary>
        [LispFunction("selratix_objmanager_name")]
        public static string LispScObjManagerName(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_name", rb);
            ProtocolInit();

            int iCount = 0;
            // Param1 is true only for one or two arguments; iCount is set as a side effect of the
            // condition and used by the branches below.
            bool Param1 = rb != null && (iCount = rb.Count()) > 0 && iCount <= 2;
            if (Param1)
            {
                Object oVal = null;
                string strCode = null;
                string strProf = null;

                string strNone = "Unbekanntes Objekt";

                string[] sIDs;
                if (iCount == 2)
                {
                    // With two arguments both are read as strings, the first as profile and the
                    // second as code. If they are not strings, nothing is returned here and the
                    // call ends with nil.
                    if ((sIDs = rb.GetStrings(0)) != null)
                    {
                        strProf = sIDs[0];
                        strCode = sIDs[1];

                        oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
                        ProtocolPrint(rb);

                        if (oVal != null)
                            return oVal.ToString();
                        else
                            return strNone;

                    }
                }
                else if (iCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.Text)) != null)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    strCode = oVal.ToString();

                    oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
                    ProtocolPrint(rb);

                    if (oVal != null)
                        return oVal.ToString();
                    else
                        return strNone;
                }
                else if (iCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.ObjectId)) != null)
                {
                    // Profile and code are read inside a transaction from the entity's extended
                    // data under the SelraTix_OP and SelraTix_NT application names, and are
                    // assigned to the outer variables used after the transaction.
                    TransactionHelper.Run(tr =>
                    {
                        ObjectId id = (ObjectId)oVal;
                        using (DBObject dbObj = tr.GetObject(id, OpenMode.ForRead))
                        {
                            strProf = EED.GetEEDString(dbObj, "SelraTix_OP");
                            strCode = EED.GetEEDString(dbObj, "SelraTix_NT");
                        }
                    });

                    // An entity without a stored code gives nil; a missing profile falls back to
                    // the active profile.
                    if (String.IsNullOrEmpty(strCode)) return null;

                    if (String.IsNullOrEmpty(strProf))
                        strProf = ObjectProfiles.ActiveProfileID;

                    // If the active profile ID is also empty, nothing is looked up and nil is
                    // returned.
                    if (!String.IsNullOrEmpty(strProf))
                    {
                        oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
                        ProtocolPrint(rb);

                        if (oVal != null)
                            return oVal.ToString();
                        else
                            return strNone;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Asks ObjectManager.SelectNewCode for a new code and returns it as an association list of
        /// PROFILE, CODE_NR and PARENT_ID. Accepted shapes are (existing), (existing T|nil),
        /// (profile existing) and (profile existing T|nil); with no arguments the active profile,
        /// an empty existing code and true are used.
        /// </summary>
        [LispFunction("selratix_objmanager_new")]
        public static ResultBuffer LispScObjManagerNew(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_new", rb);
            ProtocolInit();

            string[] sNewCode = null;

            if (rb != null)
            {
                string strProfile = null;
                string strExisting = "";
                // boUpper defaults to true and becomes false only when nil is passed in its slot
                // instead of T.
                bool boUpper = true;
                bool boParams = false;

                TypedValue[] tvalues = rb.AsArray();
                int iParam = tvalues.Length;

                if (iParam == 1 && tvalues[0].TypeCode == (int)LispDataType.Text) // Param-1:diagramm
                {
                    strExisting = tvalues[0].Value.ToString();
                    boParams = true;
                }
                else if (iParam == 2 && tvalues[0].TypeCode == (int)LispDataType.Text && (tvalues[1].TypeCode == (int)LispDataType.T_atom || tvalues[1].TypeCode == (int)LispDataType.Nil))
                {
                    strExisting = tvalues[0].Value.ToString();
                    boUpper = tvalues[1].TypeCode == (int)LispDataType.T_atom;
                    boParams = true;
                }
                else if (iParam == 2 && tvalues[0].TypeCode == (int)LispDataType.Text && tvalues[1].TypeCode == (int)LispDataType.Text)
                {
                    strProfile = tvalues[0].Value.ToString();
                    strExisting = tvalues[1].Value.ToString();
                    boParams = true;
                }
                else if (iParam == 3 && tvalues[0].TypeCode == (int)LispDataType.Text && tvalues[1].TypeCode == (int)LispDataType.Text && (tvalues[2].TypeCode == (int)LispDataType.T_atom || tvalues[2].TypeCode == (int)LispDataType.Nil))
                {
                    strProfile = tvalues[0].Value.ToString();
                    strExisting = tvalues[1].Value.ToString();
                    boUpper = tvalues[2].TypeCode == (int)LispDataType.T_atom;
                    boParams = true;
                }

                // boParams stays false for any unrecognised shape, so sNewCode remains null and
                // the function returns nil.
                if (boParams)
                {
                    // An empty or missing profile falls back to the active profile.
                    if (strProfile == null || strProfile == "") strProfile = ObjectProfiles.ActiveProfileID;
                    sNewCode = ObjectManager.SelectNewCode(strProfile, strExisting, boUpper);
                }
            }
            else
            {
                sNewCode = ObjectManager.SelectNewCode(ObjectProfiles.ActiveProfileID, string.Empty, true);
            }

            // Only a result of exactly three elements is accepted, mapped in order to profile,
            // code and parent ID.
            if (sNewCode != null && sNewCode.Length == 3)
            {
                TypedValueCollection tvcCodes = new TypedValueCollection();
                tvcCodes.AddListBegin();
                tvcCodes.AddDottedPair("PROFILE", sNewCode[0]);
                tvcCodes.AddDottedPair("CODE_NR", sNewCode[1]);
                tvcCodes.AddDottedPair("PARENT_ID", sNewCode[2]);
                tvcCodes.AddListEnd();
                return tvcCodes.ToResultBuffer();
            }
            return null;
        }

        /// <summary>
        /// Returns the code string from ObjectManager.GetNewCode for (existing) under the active
        /// profile or for (profile existing). Other shapes still print the protocol and return nil.
        /// </summary>
        [LispFunction("selratix_objmanager_next")]
        public static string LispScObjManagerNext(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_next", rb);
            ProtocolInit();

            if (rb != null)
            {
                TypedValue[] tvalues = rb.AsArray();
                int iParam = tvalues.Length;
                string strCode = null;

                if (iParam == 1 && tvalues[0].TypeCode == (int)LispDataType.Text) // Param-1:diagramm
                {
                    strCode = ObjectManager.GetNewCode(ObjectProfiles.ActiveProfileID, tvalues[0].Value.ToString());
                }
                else if (iParam == 2 && tvalues[0].TypeCode == (int)LispDataType.Text && tvalues[1].TypeCode == (int)LispDataType.Text)
                {
                    strCode = ObjectManager.GetNewCode(tvalues[0].Value.ToString(), tvalues[1].Value.ToString());
                }
                ProtocolPrint(rb);
                return strCode;
            }
            return null;
        }

        /// <summary>
        /// Runs ObjectManager.Query in four shapes: no argument or one profile returns default
        /// fields for every object; three or four flat arguments look up one target field by a
        /// search field and value; a profile or a search field and value followed by a column list
        /// returns records; a nested list of profile/code pairs followed by a column list returns
        /// one sublist per record.
        /// </summary>
        [LispFunction("selratix_objmanager_query")]
        public static ResultBuffer LispScObjManagerQuery(ResultBuffer rb)
        {
            
            WriteLog("selratix_objmanager_query", rb);
            ProtocolInit();

            Object oVal = null;
            TypedValue[] tvals = rb == null ? null : rb.AsArray();
            bool boListBegin = rb.ContainsList();

            string[] sCols = null;
            string strProf = null;
            string strCol = null;
            string strTyp = null;
            string strIndex = null;

            int iCount = rb.Count();

            #region oder (selratix_objmanager_query)
            // With no arguments, or one text argument as the profile, a fixed set of six fields is
            // queried.
            if (rb == null || (iCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.Text)) != null))
            {
                if (oVal != null) strProf = oVal.ToString();
                else strProf = ObjectProfiles.ActiveProfileID;

                string[] sFields = new string[] { "CODE_NR", "TYPUS", "SYMB", "PARENT_ID", "FLAECHE", "PREVIEW" };
                DataRecords drQuery = ObjectManager.Query(strProf, sFields);
                ProtocolPrint(rb);
                if (drQuery != null && drQuery.Count > 0) return drQuery.CreateResultBuffer();
                return null;
            }
            #endregion

            // iCount is reused as the offset of the search field: 0 for (searchField value
            // targetField) under the active profile, 1 when a profile comes first. E.g. ("TYPUS"
            // 3999 "CODE_NR") gives strCol TYPUS, search value 3999 from index 1 and target field
            // CODE_NR from index 2.
            if ((iCount == 3 || iCount == 4) && !boListBegin)   // oder (query [profilID strSuchFeldName oSuchWert strZielFeld]) oder objmanager_query (strSuchFeldName oSuchWert strZielFeld)
            {
                if (iCount == 3)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    iCount = 0;
                }
                else
                {
                    if ((oVal = tvals.GetItemValue(0, LispDataType.Text)) != null) strProf = oVal.ToString();
                    iCount = 1;
                }

                if ((oVal = tvals.GetItemValue(iCount, LispDataType.Text)) != null) strCol = oVal.ToString();
                if ((oVal = tvals.GetItemValue(iCount + 2, LispDataType.Text)) != null) strIndex = oVal.ToString();

                TypedValue tvIndex = tvals[iCount + 1];
                object inputIndex = null;
                // The search value must be text, a 16-bit integer or a double; any other type
                // leaves it null and the call returns nil.
                if (tvIndex.TypeCode == (int)LispDataType.Text || tvIndex.TypeCode == (int)LispDataType.Int16 || tvIndex.TypeCode == (int)LispDataType.Double)
                    inputIndex = tvIndex.Value;

                if (strProf != null && strCol != null && inputIndex != null && strIndex != null)
                {
                    ResultBuffer rbQuery = ObjectManager.Query(strProf, strCol, inputIndex, strIndex).CreateResultBuffer();
                    ProtocolPrint(rb);
                    return rbQuery;
                }
                return null;
            }
            else if (boListBegin && tvals[0].TypeCode != (int)LispDataType.ListBegin && iCount > 4)   // oder (query profileID "2041" '("CODE_NR" "TYPUS" "OBERFLAECHE"))
            {
                int iList = tvals.IndexOfListBegin();

                // Profile followed directly by a closing column list: the profile must exist in
                // ObjectProfiles, otherwise nil is returned.
                if (boListBegin && iCount >= 4 && tvals[0].TypeCode == (int)LispDataType.Text && iList == 1 && tvals[tvals.Length - 1].TypeCode == (int)LispDataType.ListEnd) // oder (query "profileID" '("CODE_NR" "TYPUS" "OBERFLAECHE"))
                {
                    strProf = tvals[0].Value.ToString();
                    string[] sFields = tvals.GetStrings(1);

                    if (ObjectProfiles.Exists(strProf))
                    {
                        #region Bereinigen
                        sFields = sFields.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                        #endregion

                        DataRecords drQuery = ObjectManager.Query(strProf, sFields);
                        if (drQuery != null && drQuery.Count > 0) return drQuery.CreateResultBuffer();
                    }
                    return null;
                }
                else if (iList == 2)    // oder (query "TYPUS" "3999" '("CODE_NR" "TYPUS"))
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    if ((oVal = tvals.GetItemValue(0, LispDataType.Text)) != null) strTyp = oVal.ToString();
                }
                else if (iList == 3)    // oder (query "ProfileID" "TYPUS" "3999" '("CODE_NR" "TYPUS"))
                {
                    if ((oVal = tvals.GetItemValue(0, LispDataType.Text)) != null) strProf = oVal.ToString();
                    if ((oVal = tvals.GetItemValue(1, LispDataType.Text)) != null) strTyp = oVal.ToString();
                }
                else
                {
                    return null;
                }

                object inputTyp = null;
                // The search value is always the item directly before the column list, e.g. "3999"
                // in ("TYPUS" "3999" ("CODE_NR" "TYPUS")), and only text, 16-bit integer or double
                // values are accepted.
                TypedValue tvTyp = tvals[iList - 1];
                switch (tvTyp.TypeCode)
                {
                    case (int)LispDataType.Text:
                    case (int)LispDataType.Int16:
                    case (int)LispDataType.Double:
                        inputTyp = tvTyp.Value;
                        break;
                }

                sCols = tvals.GetStrings(iList);

                if (strProf != null && strTyp != null && inputTyp != null && sCols != null)
                {
                    #region Bereinigen
                    sCols = sCols.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                    #endregion

                    DataRecords dr = ObjectManager.Query(strProf, strTyp, inputTyp, sCols);
                    ProtocolPrint(rb);
                    if (dr != null && dr.Count > 0) return dr.CreateResultBuffer();
                }
            }

            else if (iCount > 5 && tvals[0].TypeCode == (int)LispDataType.ListBegin && tvals[1].TypeCode == (int)LispDataType.ListBegin && tvals[iCount - 1].TypeCode == (int)LispDataType.ListEnd)   // oder (query '(("S1042_TR101" "2041") (nil "2042")) '("CODE_NR" "TYPUS" "OBERFLAECHE"))
            {
                // The nested form is read token by token. Codes are collected from the inner pairs
                // of the first list, with duplicates and blank codes skipped, and the column names
                // are taken from the second list.
                ScCodes lsCodes = new ScCodes();

                List<string> colCaptions = new List<string>();

                // iflag tracks the parse state: 1 inside the outer list, 2 inside a pair awaiting
                // its profile, 3 awaiting its code, 4 after the code list closed with codes, 5
                // inside the column list, 6 after it. E.g. ((nil "2042")) ("CODE_NR") runs 1, 2, 3
                // (active profile), 2, pair closed and added, 1, 0, then 4, 5, 4 and 6.
                int iflag = 0;
                string strActiveProf = ObjectProfiles.ActiveProfileID;

                for (int x = 0; x < iCount; x++)
                {
                    short iType = tvals[x].TypeCode;
                    switch (iType)
                    {
                        case (int)LispDataType.ListBegin:
                            iflag += 1;
                            strIndex = null;
                            strProf = null;
                            break;
                        case (int)LispDataType.ListEnd:
                        // A dotted-pair end closes an inner pair the same way as a list end, so
                        // ("S1042_TR101" . "2041") is accepted like a two-item list.
                        case (int)LispDataType.DottedPair:
                            if (iflag == 2 && strProf != null && strIndex != null && strIndex.Trim() != "" && !lsCodes.Contains(strProf, strIndex))
                                lsCodes.Add(new ScCode(strProf, strIndex));
                            iflag -= 1;
                            if (iflag == 0 && iType == (int)LispDataType.ListEnd && lsCodes.Count > 0) iflag = 4;
                            else if (iflag == 4) iflag = 6;
                            break;
                        case (int)LispDataType.Nil:
                            // nil is allowed only as the profile slot of a pair; anywhere else the
                            // whole call returns nil.
                            if (iflag != 2) return null;
                            strProf = strActiveProf;
                            iflag += 1;
                            break;
                        case (int)LispDataType.Text:
                            if (iflag == 2)
                            { strProf = tvals[x].Value.ToString().Trim(); iflag += 1; }
                            else if (iflag == 3)
                            {
                                strIndex = tvals[x].Value.ToString().Trim(); iflag -= 1;
                            }
                            else if (iflag == 5)
                            {
                                string sHelp = tvals[x].Value.ToString().Trim();
                                if (sHelp != "") colCaptions.Add(sHelp);
                            }
                            break;
                        // Any token other than list markers, nil or text, such as a number, aborts
                        // the query with nil.
                        default:
                            return null;
                    }
                }

                if (lsCodes.Count > 0)
                {
                    // The collected codes are sorted before the query, and the column names are
                    // passed as collected.
                    lsCodes.Sort();
                    DataRecords drQuery = ObjectManager.Query(lsCodes, colCaptions);
                    ProtocolPrint(rb);

                    if (drQuery != null && drQuery.Count > 0)
                    {
                        #region ResultBuffer-Daten erstellen
                        TypedValueCollection tvc = new TypedValueCollection();
                        tvc.AddListBegin();

                        // Each record becomes its own sublist that starts with the combined ID
                        // built from its UNIQUEID and CODE_NR fields, followed by every field of
                        // the record as a text pair.
                        foreach (DataRecord dr in drQuery)
                        {
                            tvc.AddListBegin();
                            tvc.Add(ScCode.GetComb(dr["UNIQUEID"].ToString(),dr["CODE_NR"].ToString()).ToTypedValue());
                            foreach (KeyValuePair<string, object> pair in dr)
                            {
                                tvc.AddDottedPair(pair.Key, braraVia.Common.Convert.ToString(pair.Value, false));
                            }
                            tvc.AddListEnd  ();
                        }

                        tvc.AddListEnd();
                        return tvc.ToResultBuffer();
                        #endregion
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets an object's TYPUS field: (code name) passes a null profile, (profile code name)
        /// passes the given profile. Returns the result of FieldPut, or false for any other shape.
        /// </summary>
        [LispFunction("selratix_objmanager_rename")]
        public static Boolean LispScObjManagerRename(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_rename", rb);
            ProtocolInit();

            string[] sIDs = rb.GetStrings();

            if (sIDs != null && (sIDs.Length == 2 || sIDs.Length == 3))
            {
                #region cleanup empty strings
                // Empty strings are removed after the count check, so ("" "2041" "New") becomes
                // (code name) with a null profile, and a result of a single string matches neither
                // branch and returns false.
                sIDs = sIDs.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                #endregion

                bool b = false;
                if (sIDs.Length == 2)
                    b = ObjectManager.FieldPut(null, sIDs[0], "TYPUS", sIDs[1]);
                else if (sIDs.Length == 3)
                    b = ObjectManager.FieldPut(sIDs[0], sIDs[1], "TYPUS", sIDs[2]);
                ProtocolPrint(rb);
                return b;
            }
            return false;
        }

        //(selratix_objmanager_rootitem [profileid] strCode)
        [LispFunction("selratix_objmanager_rootitem")]
        public static string LispScObjManagerRootItem(ResultBuffer rb)
        {
            WriteLog("selratix_objmanager_rootitem", rb);
            ProtocolInit();

            // Accepts (code) under the active profile or (profile code) and returns the code
            // string that ObjectManager.RootOf yields for it.
            string[] sIDs = rb.GetStrings();

            if (sIDs != null && (sIDs.Length == 1 || sIDs.Length == 2))
            {
                #region cleanup empty strings
                sIDs = sIDs.Where(sItem => !String.IsNullOrEmpty(sItem)).ToArray();
                #endregion

                string strProf, strCode;
                // If every argument was an empty string, nothing is left after cleanup and nil is
                // returned.
                if (sIDs.Length == 0)
                    return null;
                if (sIDs.Length == 1)
                {
                    strProf = ObjectProfiles.ActiveProfileID;
                    strCode = sIDs[0];
                }
                else
                {
                    strProf = sIDs[0];
                    strCode = sIDs[1];
                }
                string strCodeRes = ObjectManager.RootOf(strProf, strCode);
                ProtocolPrint(rb);
                return strCodeRes;
            }
            return null;
        }
        #endregion
    }
}
