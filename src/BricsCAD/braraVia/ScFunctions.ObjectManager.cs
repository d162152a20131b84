/*
 * Exposes a set of LISP functions that look up, list, create, query and rename catalogue entries
 * through ObjectManager, each addressed by a profile and a code. Every function reads the
 * ResultBuffer arguments and picks a call form from their count and type codes. Where the profile
 * is left out, ObjectProfiles.ActiveProfileID is used. All functions but the select function call
 * WriteLog and then ProtocolInit first, and most call ProtocolPrint once ObjectManager has
 * answered. Results go back as strings, booleans or lists built in a TypedValueCollection between
 * AddListBegin and AddListEnd, and an argument shape that matches no form gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using LispDataType = Bricscad.Runtime.LispDataType;
using Bricscad.Internal;
using braraVia.Common;
using braraVia.AutoCAD;
using braraVia.SelraTix;
using IO = braraVia.Common.IO;
using ResultBuffer = Teigha.DatabaseServices.ResultBuffer;

namespace braraVia {
	public partial class ScFunctions : IExtensionApplication {


		#region ! LISP Funktionen !

		/// <summary>
		/// Accepts three call shapes. Two or three arguments ending in T, (code T) or (profile code
		/// T), return the whole record. A text or two followed by a list of field names return only
		/// those fields. Two or three plain strings return a single field value from FieldGet.
		/// </summary>
		[LispFunction("selratix_objmanager_getfields")]
		public static Object LispScObjManagerGetFields(ResultBuffer rb) {

			WriteLog("selratix_objmanager_getfields", rb);
			ProtocolInit();

			if (rb == null) { return null; }

			// Counts and indexes include the list delimiter items, so a nested list adds its
			// ListBegin and ListEnd entries to nCount.
			int nCount = rb.Count();
			TypedValue[] tvarr = rb.AsArray();
			// A T atom in the last slot selects the whole-record form, for example ("R1" T) or
			// ("P1" "R1" T).
			TypedValue tvLastItem = tvarr[tvarr.Length - 1];

			// Formal erster Parameter stellt Profil oder Code/Nutzungstyp dar
			if (nCount > 1 && nCount <= 3 && tvLastItem.TypeCode == (short)LispDataType.T_atom) {

				string strProf = null;
				string strCode = null;

				if (nCount == 2) {
					// Aktives Profil verwenden
					strProf = ObjectProfiles.ActiveProfileID;
					// nCount is reused as the index of the code argument. For ("R1" T) it becomes
					// 0, so the code is read from item 0; with a profile in front it becomes 1.
					nCount = 0;
				} else {
					// Profil aus Parameter lesen
					Object oProf = tvarr.GetItemValue(0, LispDataType.Text);
					if (oProf != null) { strProf = oProf.ToString(); }
					nCount = 1;
				}

				// Objektbeschreibung aus Parameter lesen
				Object oCode = tvarr.GetItemValue(nCount, LispDataType.Text);
				if (oCode != null) { strCode = oCode.ToString(); }

				// If the profile or the code could not be read as text, the call ends with null
				// and no lookup is made.
				if (strProf != null && strCode != null) {

					ResultBuffer rbResult = ObjectManager.FieldsGet(strProf, strCode).CreateResultBuffer();

					ProtocolPrint(rb);

					return rbResult;

				}

				return null;

			}


			// Formal erster Parameter stellt eine Ergebnisliste aus (selratix_objmanager_list) dar
			if (nCount >= 2) {
				// A list among the arguments means a field list was passed; without one, the
				// arguments are read as plain strings.
				if (tvarr.ContainsList()) {

					// The list's position decides the form: position 1 leaves one text before it
					// and uses the active profile, position 2 leaves profile and code before it.
					// Any other position, or a non-text item in front, returns null.
					int nIndex = tvarr.IndexOfListBegin();
					TypedValue tvFirst = tvarr[0];
					TypedValue tvSecond = tvarr[1];

					string strFields = null;
					string strProf = null;

					// Feldliste erkannt (2 Parameter)
					if (nIndex == 1 && tvFirst.TypeCode == (short)LispDataType.Text) {
						strFields = tvFirst.Value.ToString();

						// Aktives Profil verwenden
						strProf = ObjectProfiles.ActiveProfileID;

					} else if (nIndex == 2 && tvFirst.TypeCode == (short)LispDataType.Text && tvSecond.TypeCode == (short)LispDataType.Text) {
						strProf = tvFirst.Value.ToString();
						strFields = tvSecond.Value.ToString();
					} else {
						return null;
					}

					if (strFields != null && strProf != null && nIndex > 0) {

						// The strings read from the list starting at nIndex are the requested
						// field names.
						string[] strArray = tvarr.GetStrings(nIndex);

						if (strArray != null && strArray.Length > 0) {

							// Null/Leerstrings entfernen
							strArray = strArray.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

							DataRecord rec = ObjectManager.FieldsGet(strProf, strFields, strArray, false);

							ProtocolPrint(rb);

							if (rec != null && rec.Count > 0) {

								TypedValueCollection tvc = new TypedValueCollection();
								tvc.AddListBegin();


								// The output follows the order of the requested names, not the
								// record's order. Each name is upper-cased before the lookup, so
								// ("r1" ("typus")) is looked up and returned under TYPUS. A name
								// the record lacks is emitted as a pair built from the name alone.
								foreach (string sField in strArray) {

									string sFieldUpper = sField.ToUpper();

									if (rec.ContainsKey(sFieldUpper)) {
										tvc.AddDottedPair(sFieldUpper, rec[sFieldUpper]);
									} else {
										tvc.AddDottedPair(sFieldUpper);
									}
								}

								tvc.AddListEnd();

								return tvc.ToResultBuffer();

							} else {
								return null;
							}

						} else {
							return null;
						}

					} else {
						return null;
					}

				} else {


					// With two strings, a null profile is passed to FieldGet, not the active
					// profile. Any other count leaves oRes null but still prints the protocol.
					string[] sParams = tvarr.GetStrings();
					Object oRes = null;

					if (sParams.Length == 2) {
						oRes = ObjectManager.FieldGet(null, sParams[0], sParams[1]);
					} else if (sParams.Length == 3) {
						oRes = ObjectManager.FieldGet(sParams[0], sParams[1], sParams[2]);
					}

					ProtocolPrint(rb);

					return oRes;

				}

			} else {
				return null;
			}

		}


		/// <summary>
		/// Same lookups as selratix_objmanager_getfields, but every value comes back as a string. A
		/// dotted pair among the arguments, or a single text argument, requests the whole record.
		/// </summary>
		[LispFunction("selratix_objmanager_getfieldsasstring")]
		public static Object LispScObjManagerGetFieldsAsString(ResultBuffer rb) {

			WriteLog("selratix_objmanager_getfieldsasstring", rb);
			ProtocolInit();

			if (rb == null) { return null; }


			TypedValue[] tvarr = rb.AsArray();
			string strCode = null;
			string strProf = null;

			// The record form is taken when a dotted-pair marker appears anywhere, or when one
			// text is the only argument.
			if (tvarr.ContainsType(LispDataType.DottedPair) || (tvarr.Length == 1 && tvarr[0].TypeCode == (short)LispDataType.Text)) {

				// Only three shapes fill profile and code: a lone code, code plus dotted-pair
				// marker, or profile, code and marker. Any other shape with a marker falls through
				// to the null return below.
				if (tvarr.Length == 1 || (tvarr.Length == 2 && tvarr[0].TypeCode == (short)LispDataType.Text && tvarr[1].TypeCode == (short)LispDataType.DottedPair)) {
					strProf = ObjectProfiles.ActiveProfileID;
					strCode = tvarr[0].Value.ToString();
				} else if (tvarr.Length == 3 && tvarr[0].TypeCode == (short)LispDataType.Text && tvarr[1].TypeCode == (short)LispDataType.Text && tvarr[2].TypeCode == (short)LispDataType.DottedPair) {
					strProf = tvarr[0].Value.ToString();
					strCode = tvarr[1].Value.ToString();
				}

				if (strProf != null && strCode != null) {

					TypedValueCollection tvc = new TypedValueCollection();
					tvc.AddListBegin();
					// The profile is emitted under UNIQUEID before the record's own pairs, whether
					// or not a record is found.
					tvc.AddDottedPair("UNIQUEID", strProf);

					// Alle Attribute abrufen
					DataRecord rec = ObjectManager.FieldsGet(strProf, strCode);
					ProtocolPrint(rb);

					if (rec != null && rec.Count > 0) {
						// The record is cast to SortedList, so its pairs come out in key order. A
						// null value is emitted as an empty string.
						foreach (KeyValuePair<string, object> kvp in (SortedList<string, object>)rec) {
							tvc.AddDottedPair(kvp.Key, kvp.Value == null ? "" : kvp.Value.ToString());
						}
					} else {
						// A missing or empty record still yields a list, ((UNIQUEID . profile)
						// (CODE_NR . code)), rather than null.
						tvc.AddDottedPair("CODE_NR", strCode);
					}
					tvc.AddListEnd();

					return tvc.ToResultBuffer();

				}

				return null;

			}


			// Es wird lediglich der Wert eines Attributs erwartet:
			// 2 Parameter = Aktives Profil + Code + Feld, 3 Parameter = Profil + Code + Feld
			string[] asParams = rb.GetStrings();

			if (asParams != null && (asParams.Length == 2 || asParams.Length == 3)) {

				asParams = asParams.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

				string strField = null;

				if (asParams.Length == 2) {
					strProf = ObjectProfiles.ActiveProfileID;
					strCode = asParams[0];
					strField = asParams[1];
				} else if (asParams.Length == 3) {
					strProf = asParams[0];
					strCode = asParams[1];
					strField = asParams[2];
				}

				if (strProf != null && strCode != null && strField != null) {

					object o = ObjectManager.FieldGet(strProf, strCode, strField);

					ProtocolPrint(rb);

					// A found value is returned through ToString; a null value stays null.
					return o == null ? null : o.ToString();
				}
				return null;

			} else if (rb.ContainsList()) {

				// The list position works as in selratix_objmanager_getfields. Position 1 means
				// the active profile applies with only the code before the list. Any other
				// position reads profile and code from items 0 and 1.
				int nIndex = tvarr.IndexOfListBegin();

				if (nIndex == 1) {

					strProf = ObjectProfiles.ActiveProfileID;
					object o = rb.GetItemValue(0, LispDataType.Text);
					if (o != null) { strCode = o.ToString(); }

				} else {
					object o = rb.GetItemValue(0, LispDataType.Text);
					if (o != null) { strProf = o.ToString(); }
					o = rb.GetItemValue(1, LispDataType.Text);
					if (o != null) { strCode = o.ToString(); }
				}


				// Field names are the strings from the list onward; an empty set returns null
				// before any lookup.
				string[] strFields = tvarr.GetStrings(nIndex);

				if (strProf != null && strCode != null && strFields != null && strFields.Length > 0) {

					// Null/Leerstrings entfernen
					strFields = strFields.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

					DataRecord rec = ObjectManager.FieldsGet(strProf, strCode, strFields, false);

					ProtocolPrint(rb);

					if (rec != null && rec.Count > 0) {

						TypedValueCollection tvc = new TypedValueCollection();
						tvc.AddListBegin();

						foreach (string sField in strFields) {

							// Unlike selratix_objmanager_getfields, the key is looked up with the
							// caller's casing, and a missing field yields an empty string rather
							// than a bare key.
							if (rec.ContainsKey(sField)) {
								tvc.AddDottedPair(sField.ToUpper(), rec[sField].ToString());
							} else {
								tvc.AddDottedPair(sField.ToUpper(), "");
							}
						}

						tvc.AddListEnd();

						return tvc.ToResultBuffer();

					} else {
						return null;
					}

				} else {
					return null;
				}
			} else {
				return null;
			}
		}


		/// <summary>
		/// With no arguments, lists the active profile; otherwise the first item must be text
		/// naming the profile. The codes from ObjectManager.List come back as a flat list of
		/// strings, or null when none are found or the first item is not text.
		/// </summary>
		[LispFunction("selratix_objmanager_list")]
		public static ResultBuffer LispScObjManagerList(ResultBuffer rb) {


			WriteLog("selratix_objmanager_list", rb);
			ProtocolInit();

			string strProf = null;
			Object oProf = null;

			if (rb == null) {
				strProf = ObjectProfiles.ActiveProfileID;
			} else if ((oProf = rb.GetItemValue(0, LispDataType.Text)) != null) {
				strProf = oProf.ToString();
			}

			if (strProf != null) {

				List<string> l_NT = ObjectManager.List(strProf);

				ProtocolPrint(rb);

				// Array an Ergebnisliste übergeben
				if (l_NT.Count > 0) {

					TypedValueCollection tvc = new TypedValueCollection();
					tvc.AddListBegin();

					foreach (string sItem in l_NT) {
						tvc.Add(new TypedValue((short)LispDataType.Text, sItem));
					}

					tvc.AddListEnd();

					return tvc.ToResultBuffer();
				}
			}

			return null;
		}


		/// <summary>
		/// Returns the TYPUS field of an entry, which serves as its display name. The entry is
		/// given as profile and code, as a code alone, or as an entity ObjectId.
		/// </summary>
		[LispFunction("selratix_objmanager_name")]
		public static string LispScObjManagerName(ResultBuffer rb) {


			WriteLog("selratix_objmanager_name", rb);
			ProtocolInit();
			int nCount;

			// Only one or two arguments are accepted; anything else returns null.
			if (rb != null && (nCount = rb.Count()) is > 0 and <= 2) {

				object oVal = null;
				string strCode = null;
				string strProf = null;
				// Returned when the entry is addressed correctly but FieldGet gives no TYPUS
				// value.
				const string NO_DATA = "Unbekanntes Objekt";

				// 2 Parameter: Profil + Code
				string[] sParams;
				// This form reads two strings and indexes both, so it expects both arguments to be
				// text.
				if (nCount == 2 && (sParams = rb.GetStrings(0)) is not null) {
					strProf = sParams[0];
					strCode = sParams[1];

					oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
					ProtocolPrint(rb);
					return oVal != null ? oVal.ToString() : NO_DATA;
				}

				// 1 Parameter - Profil aktiv + Code als Zeichenkette
				if (nCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.Text)) != null) {
					strProf = ObjectProfiles.ActiveProfileID;
					strCode = oVal.ToString();

					oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
					ProtocolPrint(rb);
					return oVal != null ? oVal.ToString() : NO_DATA;

				}

				// 1 Parameter - Profil aktiv + Code als ObjectID
				if (nCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.ObjectId)) != null) {
					string strCadCode = null;
					// The profile and code are read from the entity's extended data under the
					// SelraTix_OP and SelraTix_NT application names. An entity without a code
					// yields null, not NO_DATA.
					TransactionHelper.Run(_tr => {
						// oVal was set to the ObjectId by the condition above and is captured by
						// the lambda. The object is only opened for reading.
						ObjectId oId = (ObjectId) oVal;
						using (DBObject dbObj = _tr.GetObject(oId, OpenMode.ForRead)) {
							strProf = dbObj.GetEEDString("SelraTix_OP");
							strCadCode = dbObj.GetEEDString("SelraTix_NT");
						}
					});

					if (string.IsNullOrEmpty(strCadCode)) {
						return null;
					}
					strCode = strCadCode;

					// An entity that carries a code but no profile falls back to the active
					// profile; if that is also empty, the result is null.
					if (string.IsNullOrEmpty(strProf)) {
						strProf = ObjectProfiles.ActiveProfileID;
					}

					if (!string.IsNullOrEmpty(strProf)) {

						oVal = ObjectManager.FieldGet(strProf, strCode, "TYPUS");
						ProtocolPrint(rb);
						return oVal != null ? oVal.ToString() : NO_DATA;

					} else {
						return null;
					}
				}

				return null;

			}

			return null;
		}


		/// <summary>
		/// Accepted forms are (), (code), (code T|nil), (profile code) and (profile code T|nil).
		/// The flag defaults to true and only nil turns it off. A three-string answer from
		/// SelectNewCode is returned as ((PROFILE . p) (CODE_NR . c) (PARENT_ID . id)); anything
		/// else gives null.
		/// </summary>
		[LispFunction("selratix_objmanager_new")]
		public static ResultBuffer LispScObjManagerNew(ResultBuffer rb) {

			WriteLog("selratix_objmanager_new", rb);
			ProtocolInit();

			string[] grp = null;

			if (rb != null) {

				string strProf = null;
				// The code starts as an empty string, so the no-argument branch and an empty code
				// argument reach SelectNewCode the same way.
				string strCode = "";
				bool bChange = true;
				bool bInputOK = false;

				TypedValue[] tv = rb.AsArray();
				int n = tv.Length;

				// 1 Parameter: Nutzungsart
				if (n == 1 && tv[0].TypeCode == (short)LispDataType.Text) {
					strCode = tv[0].Value.ToString();
					bInputOK = true;
				// 2 Parameter: Nutzungsart + Flag
				} else if (n == 2 && tv[0].TypeCode == (short)LispDataType.Text && (tv[1].TypeCode == (short)LispDataType.T_atom || tv[1].TypeCode == (short)LispDataType.Nil)) {
					strCode = tv[0].Value.ToString();
					bChange = tv[1].TypeCode == (short)LispDataType.T_atom;
					bInputOK = true;
				// 2 Parameter: Profil + Nutzungsart
				} else if (n == 2 && tv[0].TypeCode == (short)LispDataType.Text && tv[1].TypeCode == (short)LispDataType.Text) {
					strProf = tv[0].Value.ToString();
					strCode = tv[1].Value.ToString();
					bInputOK = true;
				// 3 Parameter: Profil + Nutzungsart + Flag
				} else if (n == 3 && tv[0].TypeCode == (short)LispDataType.Text && tv[1].TypeCode == (short)LispDataType.Text && (tv[2].TypeCode == (short)LispDataType.T_atom || tv[2].TypeCode == (short)LispDataType.Nil)) {
					strProf = tv[0].Value.ToString();
					strCode = tv[1].Value.ToString();
					bChange = tv[2].TypeCode == (short)LispDataType.T_atom;
					bInputOK = true;
				}

				if (bInputOK) {

					// An empty profile argument is treated like a missing one and replaced by the
					// active profile.
					if (strProf == null || strProf == "") {
						strProf = ObjectProfiles.ActiveProfileID;
					}

					grp = ObjectManager.SelectNewCode(strProf, strCode, bChange);

				}
			// keine Parameter |> Neuanlage mit aktuellem Profil, leerem Code und true
			} else {
				grp = ObjectManager.SelectNewCode(ObjectProfiles.ActiveProfileID, "", true);
			}


			// An argument shape matching none of the forms leaves grp null, so SelectNewCode is
			// never called and null is returned.
			if (grp != null && grp.Length == 3) {
				TypedValueCollection tvc = new TypedValueCollection();
				tvc.AddListBegin();
				tvc.AddDottedPair("PROFILE", grp[0]);
				tvc.AddDottedPair("CODE_NR", grp[1]);
				tvc.AddDottedPair("PARENT_ID", grp[2]);
				tvc.AddListEnd();
				return tvc.ToResultBuffer();
			} else {
				return null;
			}

		}


		/// <summary>
		/// Takes a code in the active profile, or a profile and code, and returns the string
		/// produced by ObjectManager.GetNewCode. Other shapes return null after printing the
		/// protocol.
		/// </summary>
		[LispFunction("selratix_objmanager_next")]
		public static string LispScObjManagerNext(ResultBuffer rb) {


			WriteLog("selratix_objmanager_next", rb);
			ProtocolInit();

			if (rb != null) {
				TypedValue[] tv = rb.AsArray();
				int n = tv.Length;
				string str = null;

				// 1 Parameter: Nutzungsart im aktuellen Profil
				if (n == 1 && tv[0].TypeCode == (short)LispDataType.Text) {
					str = ObjectManager.GetNewCode(ObjectProfiles.ActiveProfileID, tv[0].Value.ToString());
				}

				// 2 Parameter: Profil+Nutzungsart
				else if (n == 2 && tv[0].TypeCode == (short)LispDataType.Text && tv[1].TypeCode == (short)LispDataType.Text) {
					str = ObjectManager.GetNewCode(tv[0].Value.ToString(), tv[1].Value.ToString());
				}
				ProtocolPrint(rb);
				return str;
			} else {
				return null;
			}

		}


		/// <summary>
		/// Supports four query shapes. No argument or one profile text returns fixed fields for all
		/// records. (field value op), optionally with a profile in front, returns the raw Query
		/// result. A trailing field list combined with a profile or a field and value selects what
		/// is returned. A nested list of profile/code pairs followed by a field list returns one
		/// list per found record.
		/// </summary>
		[LispFunction("selratix_objmanager_query")]
		public static ResultBuffer LispScObjManagerQuery(ResultBuffer rb) {

			WriteLog("selratix_objmanager_query", rb);
			ProtocolInit();

			Object oVal = null;

			TypedValue[] tvarr = rb == null ? null : rb.AsArray();

			bool bIsList = rb.ContainsList();

			string[] strs = null;
			string strProf = null;
			string strCode = null;
			string strField = null;
			string strOp = null;
			int nCount = rb.Count();

			// 1 Parameter: Profilname
			if (rb == null || (nCount == 1 && (oVal = rb.GetItemValue(0, LispDataType.Text)) != null)) {

				if (oVal != null) {
					strProf = oVal.ToString();
				} else {
					strProf = ObjectProfiles.ActiveProfileID;
				}

				// These six fields make up the fixed column set for the profile-wide query.
				string[] fields = new string[] { "CODE_NR", "TYPUS", "SYMB", "PARENT_ID", "FLAECHE", "PREVIEW" };
				DataRecords lRecords = ObjectManager.Query(strProf, fields);
				ProtocolPrint(rb);
				if (lRecords != null && lRecords.Count > 0) {
					return lRecords.CreateResultBuffer();
				}
				return null;
			}

			// 3-4 Parameter: (opt)Profil+Feld+Wert+Operator
			if ((nCount == 3 || nCount == 4) && !bIsList) {

				if (nCount == 3) {
					// 3 Parameter: vorn nix
					strProf = ObjectProfiles.ActiveProfileID;
					// nCount becomes the offset of the field argument: the value sits at offset+1
					// and the operator at offset+2. For ("FLAECHE" 20 ">") the offset is 0, the
					// field is FLAECHE, the value is 20 and the operator is ">".
					nCount = 0;

				} else {
					// 4 Parameter: vorn Profil
					oVal = tvarr.GetItemValue(0, LispDataType.Text);
					if (oVal != null) { strProf = oVal.ToString(); }
					nCount = 1;

				}

				oVal = tvarr.GetItemValue(nCount, LispDataType.Text);
				if (oVal != null) { strField = oVal.ToString(); }

				oVal = tvarr.GetItemValue(nCount + 2, LispDataType.Text);
				if (oVal != null) { strOp = oVal.ToString(); }


				TypedValue tvValue = tvarr[nCount + 1];
				object oValue = null;

				// Only text, Int16 and Double values are accepted; any other type leaves oValue
				// null and the call returns null.
				switch (tvValue.TypeCode) {
					case (short)LispDataType.Text:
					case (short)LispDataType.Int16:
					case (short)LispDataType.Double:
						oValue = tvValue.Value;
						break;
					default:
						break;
				}



				if (strProf != null && strField != null && oValue != null && strOp != null) {

					ResultBuffer rbRes = ((object[]) ObjectManager.Query(strProf, strField, oValue, strOp)).CreateResultBuffer<object>();

					ProtocolPrint(rb);

					return rbRes;

				}

				return null;

				// mindestens 5 Parameter: (opt)Profil+Feld+Wert+Liste
			} else if (bIsList) {

				// Lists whose first item is a plain argument are handled here; input that opens
				// with a list goes to the nested pair form below.
				if (nCount > 4 && tvarr[0].TypeCode != (short)LispDataType.ListBegin) {

					int nIndex = tvarr.IndexOfListBegin();


					// 4 Parameter: Liste von Codes + Feldnamen oder 5 Parameter: Profil + Liste von Codes + Feldnamen
					// letzter Parameter ist die Liste der abzufragenden Felder

					if (bIsList && nCount >= 4 && tvarr[0].TypeCode == (short)LispDataType.Text && nIndex == 1 && tvarr[tvarr.Length - 1].TypeCode == (short)LispDataType.ListEnd) {

						strProf = tvarr[0].Value.ToString();

						string[] strsFields = tvarr.GetStrings(1);

						if (ObjectProfiles.Exists(strProf)) {

							if (strsFields != null) {

								// Null/Leerstrings entfernen
								strsFields = strsFields.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

								DataRecords lRecords = ObjectManager.Query(strProf, strsFields);

								if (lRecords != null && lRecords.Count > 0) {
									return lRecords.CreateResultBuffer();
								}
							}
						}

					}

					// Liste an dritter Stelle: Feld + Wert im aktiven Profil
					if (nIndex == 2) {

						strProf = ObjectProfiles.ActiveProfileID;

						oVal = tvarr.GetItemValue(0, LispDataType.Text);
						if (oVal != null) { strField = oVal.ToString(); }

					} else if (nIndex == 3) {      // Liste an vierter Stelle: Profil + Feld + Wert

						oVal = tvarr.GetItemValue(0, LispDataType.Text);
						if (oVal != null) { strProf = oVal.ToString(); }

						oVal = tvarr.GetItemValue(1, LispDataType.Text);
						if (oVal != null) { strField = oVal.ToString(); }

					} else {

						return null;
					}


					object oWert = null;

					// The comparison value always sits directly before the list. For ("FLAECHE" 20
					// ("CODE_NR")) that is item 1, the Int16 20.
					TypedValue tvValue = tvarr[nIndex - 1];

					switch (tvValue.TypeCode) {
						case (short)LispDataType.Text:
						case (short)LispDataType.Int16:
						case (short)LispDataType.Double:
							oWert = tvValue.Value;
							break;
						default:
							break;
					}

					strs = tvarr.GetStrings(nIndex);

					if (strProf != null && strField != null && oWert != null && strs != null) {

						// Null/Leerstrings entfernen
						strs = strs.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

						DataRecords lRecords = ObjectManager.Query(strProf, strField, oWert, strs);

						ProtocolPrint(rb);

						if (lRecords != null && lRecords.Count > 0) {
							return lRecords.CreateResultBuffer();
						} else {
							return null;
						}

					} else {
						return null;
					}

				} else if (nCount > 5 && tvarr[0].TypeCode == (short)LispDataType.ListBegin && tvarr[1].TypeCode == (short)LispDataType.ListBegin && tvarr[nCount - 1].TypeCode == (short)LispDataType.ListEnd) {

					// Prüfung ob Parameterkette in korrekter Struktur vorhanden
					ScCodes lCodes = new ScCodes();
					List<string> fields = new();
					// level tracks the parse state: 1 inside the code list, 2 inside a pair before
					// the profile, 3 after the profile while waiting for the code, 4 between the
					// two lists, 5 inside the field list, 6 after it.
					int level = 0;
					short ListBegin = (short)LispDataType.ListBegin;
					short ListEnd = (short)LispDataType.ListEnd;
					short DottedPair = (short)LispDataType.DottedPair;
					short Text = (short)LispDataType.Text;
					short Nil = (short)LispDataType.Nil;
					string strCurrentProf = ObjectProfiles.ActiveProfileID;

					// tvarr wird durchlaufen
					for (int i = 0; i < nCount; i++) {

						short type = tvarr[i].TypeCode;

						if (type == ListBegin) {

							// Neue (Teil-)Liste wird erkannt
							// Klammerebenen werden inkrementiert
							level++;

							// Reset Teilergebnisse
							strProf = null;
							strCode = null;

						} else if (type == DottedPair || type == ListEnd) {

							// (Teil-)Liste ist beendet oder Punktliste ist beendet
							// Wenn auf zweiter Ebene und Teilergebnisse gefüllt, dann Teilergebnisse der Sammelliste hinzufügen
							if (level == 2 && strProf != null && strCode != null && strCode.Trim() != "" && !lCodes.Contains(strProf, strCode)) {
								// A pair is collected only on its closing marker at level 2 with
								// both parts set. Blank codes and pairs already collected are
								// skipped, so duplicates appear once.
								lCodes.Add(new ScCode(strProf, strCode));
							}

							// Klammerebenen werden dekrementiert
							level--;
							if (level == 0 && type == ListEnd && lCodes.Count > 0) {
								// Jumping to 4 only once codes exist makes the next ListBegin open
								// level 5, where texts are taken as field names.
								level = 4;
							} else if (level == 4) {
								level = 6;
							}

						} else if (level == 2 && type == Nil) {

							// A nil profile in a pair, as in (nil . "R2"), stands for the active
							// profile.
							strProf = strCurrentProf;
							level++;

						} else if (type == Text) {

							// Zweite Listenebene
							// Erster Parameter -> Profilname
							if (level == 2) {
								strProf = tvarr[i].Value.ToString().Trim();
								level++;
							} else if (level == 3) {    // Code NV
								strCode = tvarr[i].Value.ToString().Trim();
								level--;
							} else if (level == 5) {      // Attribute
								string strAttr = tvarr[i].Value.ToString().Trim();
								if (strAttr != "") {
									fields.Add(strAttr);
								}
							}
						} else {
							// Fehler bei Parameterkette |> Ende!
							return null;
						}
					}


					if (lCodes.Count > 0) {

						// The collected codes are sorted before they are handed to Query together
						// with the field names.
						lCodes.Sort();

						DataRecords lRecords = ObjectManager.Query(lCodes, fields);

						ProtocolPrint(rb);

						if (lRecords != null && lRecords.Count > 0) {

							TypedValueCollection tvc = new TypedValueCollection();

							// erste Listenebene
							tvc.AddListBegin();

							foreach (DataRecord instance in lRecords) {

								// zweite Listenebene: Codesatz + Feldwerte
								tvc.AddListBegin();


								// Codesatz
								tvc.Add(ScCode.GetComb(instance["UNIQUEID"].ToString(), instance["CODE_NR"].ToString()).ToTypedValue());

								// Daten
								foreach (KeyValuePair<string, object> kvp in instance) {
									tvc.AddDottedPair(kvp.Key, Common.Convert.ToString(kvp.Value, false));
								}
								tvc.AddListEnd();

							}

							// erste Listenebene wird beschlossen
							tvc.AddListEnd();

							return tvc.ToResultBuffer();

						} else {

							return null;
						}

					} else {
						return null;
					}

				}

				return null;
			}

			return null;

		}


		/// <summary>
		/// Writes a new TYPUS value: two strings give code and new value with a null profile, three
		/// add the profile first. Blank strings are removed after the count check, so ("R1" ""
		/// "Neu") is handled as the two-string form. Returns FieldPut's result, or false for other
		/// shapes.
		/// </summary>
		[LispFunction("selratix_objmanager_rename")]
		public static bool LispScObjManagerRename(ResultBuffer rb) {

			WriteLog("selratix_objmanager_rename", rb);
			ProtocolInit();

			string[] strs = rb.GetStrings();

			if (strs != null && (strs.Length == 2 || strs.Length == 3)) {

				// Null/Leerstrings entfernen
				strs = strs.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

				bool b = false;
				if (strs.Length == 2) {
					b = ObjectManager.FieldPut(null, strs[0], "TYPUS", strs[1]);
				} else if (strs.Length == 3) {
					b = ObjectManager.FieldPut(strs[0], strs[1], "TYPUS", strs[2]);
				}

				ProtocolPrint(rb);

				return b;

			}

			return false;
		}


		/// <summary>
		/// Returns the code from ObjectManager.RootOf for (code) in the active profile or for
		/// (profile code). Input that is blank after filtering returns null.
		/// </summary>
		[LispFunction("selratix_objmanager_rootitem")]
		public static string LispScObjManagerRootItem(ResultBuffer rb) {

			WriteLog("selratix_objmanager_rootitem", rb);
			ProtocolInit();

			string[] strs = rb.GetStrings();

			if (strs != null && (strs.Length == 1 || strs.Length == 2)) {

				// Null/Leerstrings entfernen
				strs = strs.Where(sItem => !string.IsNullOrEmpty(sItem)).ToArray();

				string strProfile;
				string strCode;

				if (strs.Length == 0) {
					return null;
				}

				if (strs.Length == 1) {
					strProfile = ObjectProfiles.ActiveProfileID;
					strCode = strs[0];
				} else {
					strProfile = strs[0];
					strCode = strs[1];
				}

				string strRootCode = ObjectManager.RootOf(strProfile, strCode);

				ProtocolPrint(rb);

				return strRootCode;

			}

			return null;

		}


		/// <summary>
		/// No strings select within the active profile with a null code; one string is a code and
		/// two are profile and code. More strings leave the profile null, so the call returns null.
		/// </summary>
		[LispFunction("selratix_objmanager_select")]
		public static ResultBuffer LispScObjManagerSelect(ResultBuffer rb) {

			WriteLog("selratix_objmanager_select", rb);
			string strProf = null;
			string strCode = null;
			string[] strs = rb.GetStrings();
			if (strs == null) {
				strProf = ObjectProfiles.ActiveProfileID;
			} else if (strs.Length == 1) {
				strProf = ObjectProfiles.ActiveProfileID;
				strCode = strs[0];
			} else if (strs.Length == 2) {
				strProf = strs[0];
				strCode = strs[1];
			}

			if (strProf != null) {
				string[] codes = ObjectManager.SelectObject(strProf, strCode);
				// The answer comes back as one bare dotted pair, with no surrounding list markers,
				// and only when SelectObject returns exactly two strings.
				if (codes.Length == 2) {
					TypedValueCollection tvc = new TypedValueCollection();
					tvc.AddDottedPair(codes[0], codes[1]);
					return tvc.ToResultBuffer();
				}
			}
			return null;
		}
		#endregion

	}

}
