using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;

namespace braraVia.Office
{
	/// <summary>
	/// Basisklasse für OpenOffice Calc Integration
	/// </summary>
	public static class OOCalc
	{
		/// <summary>
		/// Init runs lazily on the first property read. ReInit can run it again. Until then the
		/// default strings read "Nicht installiert".
		/// </summary>
		private static bool _IsInitialized = false;
		private static bool _IsInstalled = false;
		private static string _Name = "Nicht installiert";
		private static double _Release = 0.0;
		private static string _Exec = "Nicht installiert";
		private static string _Class = "";
		private static string _ProgID = "";
		private static Type _ServiceManager = null;
		/// <summary>
		/// Init OpenOffice Calc object model
		/// </summary>
		private static bool Init()
		{
			// Walks the registry from soffice.StarCalcDocument through CurVer and CLSID to
			// StdFileEditing\server. scalc.exe is then looked for in the same folder as the found
			// server exe. Unlike the Excel class, exceptions are not caught here.
			RegistryKey hk = Registry.ClassesRoot;
			object o;
			string strMain = "soffice.StarCalcDocument",
				strVersion = null, strCurVer = null, strExec = null, strStdHandle = null, strCLSID = null;
			RegistryKey reg = hk.OpenSubKey(strMain);
			if (reg != null)
			{
				RegistryKey regCurVer = reg.OpenSubKey("CurVer");
				reg.Close();
				if (regCurVer != null)
				{
					o = regCurVer.GetValue("");
					regCurVer.Close();
					if (o != null)
					{
						strCurVer = o.ToString();
						// CurVer looks like "soffice.StarCalcDocument.6". Cutting the prefix and
						// the dot leaves the version string.
						strVersion = strCurVer.Substring (strMain.Length + 1);
						reg = hk.OpenSubKey (strCurVer + "\\CLSID");
						if (reg != null)
						{
							o = reg.GetValue("");
							reg.Close();
							if (o != null)
							{
								strCLSID = o.ToString();
								reg = hk.OpenSubKey(strCurVer + "\\protocol\\StdFileEditing\\server");
								if (reg != null)
								{
									o = reg.GetValue("");
									reg.Close();
									if (o != null)
									{
										// Strips switches and quotes from the server command line
										// so that File.Exists receives a bare path.
										strStdHandle = o.ToString().Split(new[] { " /" }, 0)[0].Trim().Trim('"');
										if (File.Exists (strStdHandle))
										{
											// This assumes DirectoryOf returns the folder with a
											// trailing separator, because "scalc.exe" is appended
											// directly.
											strExec = Path.Combine(Path.GetDirectoryName(strStdHandle), "scalc.exe");
											_IsInstalled = strExec != "" && File.Exists(strExec);
										}
										else
											_IsInstalled = false;
										if (_IsInstalled)
										{
											_Class = strCLSID;
											_Exec = strExec;
											_ProgID = strCurVer;
											// Automation goes through the UNO ServiceManager
											// ProgID, not the document ProgID that was found
											// above.
											_Release = Common.Convert.ToDouble(strVersion);
											// The product name comes from the file description of
											// the server exe. "StarCalc" is appended, with a
											// default used when no description is present.
											_Name = Common.FileSystem.FileDescription(strStdHandle);
											if (_Name == "") _Name = "OpenOffice StarCalc";
											else _Name += " StarCalc";
										}
									}
								}
							}
						}
					}
				}
			}
			// Set even when detection fails, so a failed lookup is not repeated until ReInit is
			// called.
			_IsInitialized = true;
			return (_IsInstalled);
		}

		/// <summary>
		/// Call OLE Objects
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strMember"></param>
		/// <param name="nFlags"></param>
		/// <param name="oBinder"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		private static object Invoke(object oObj, string strMember, BindingFlags nFlags, Binder oBinder, params object[] arrParams)
		{
			try
			{
				return oObj.GetType().InvokeMember(strMember, nFlags, oBinder, oObj, arrParams);
			}
			catch (System.Reflection.TargetInvocationException ti)
			{
				var msg = ti.InnerException.Message;
				return (false);
			}
			catch (Exception ex)
			{
				string strMessage = ex.Message;
				return (false);
			}
		}
		
		/// <summary>
		/// Opens a file or the default "private:factory/scalc" through
		/// Desktop.loadComponentFromURL. Returns null when Calc is not installed or the desktop
		/// cannot be created.
		/// </summary>
		private static object OpenDocument (string strFile = "private:factory/scalc", Hashtable lstProps = null)
		{
			if (IsInstalled)
			{
				object oDoc = null;
				if (lstProps == null)
					lstProps = new Hashtable();
				// Adds Hidden=false unless the caller supplied it. A Hashtable passed in by the
				// caller gains this entry.
				if (lstProps.Count == 0 || !lstProps.ContainsKey ("Hidden"))
					lstProps.Add ("Hidden", false);
				if (strFile.Substring(1, 1) == ":" || strFile.Substring(1, 1) == "\\")
					strFile = "file:///" + strFile.Replace ("\\", "/");
				object oServMan = null;
				try
				{
					oServMan = Marshal.GetActiveObject ("com.sun.star.ServiceManager");
				}
				catch (Exception ex)
				{
					string strMesage = ex.Message;
				}
				if (oServMan == null)
					oServMan = Microsoft.VisualBasic.Interaction.CreateObject ("com.sun.star.ServiceManager");
				if (oServMan != null)
				{
					object[] lstArgs = new object[lstProps.Count];
					int nArg = 0;
					foreach (DictionaryEntry o in lstProps)
					{
						// Bridge_GetStruct builds the UNO PropertyValue struct. When it fails,
						// Invoke returns false, and that slot in lstArgs stays null.
						object oArg = Do (oServMan, "Bridge_GetStruct", "com.sun.star.beans.PropertyValue");
						if (oArg != null && oArg.GetType() != typeof (bool))
						{
							Set (oArg, "Name", o.Key.ToString());
							Set (oArg, "Value", o.Value);
							lstArgs[nArg] = oArg;
						}
						nArg++;
					}
					object oDesktop = Do (oServMan, "createInstance", "com.sun.star.frame.Desktop");
					if (oDesktop != null && oDesktop.GetType() != typeof (bool))
					{
						// FrameSearchFlag = 0 , Modus = _blank für neues Dokument
						oDoc = Do (oDesktop, "LoadComponentFromURL", strFile, "_blank", 0, lstArgs);
						if (oDoc != null && oDoc.GetType() == typeof (bool))
							oDoc = null;
						Release (oDesktop);
					}
					// Releases every PropertyValue struct after loading. Null entries are skipped
					// inside Release.
					Array.ForEach (lstArgs, new System.Action <object>(Release));
					lstArgs = null;
					Release (oServMan);
				}
				return (oDoc);
			}
			return (null);
		}
		
		#region Properties
		/// <summary>
		/// Is OpenOffice Calc Product installed
		/// </summary>
		public static bool IsInstalled
		{
			get
			{
				if (!_IsInitialized)
					Init();
				return (_IsInstalled);
			}
		}
		/// <summary>
		/// Produktname OpenOffice, zb. OpenOffice 1.1
		/// </summary>
		public static string ProductName {
			get 
			{
				if (!_IsInitialized)
					Init();
				return (_Name); 
			} 
		}
		/// <summary>
		/// Versionsnummer
		/// </summary>
		public static double ProductRelease
		{
			get
			{
				if (!_IsInitialized)
					Init();
				return (_Release);
			}
		}
		/// <summary>
		/// ProgID der Anwendung
		/// </summary>
		public static string ProgID
		{
			get
			{
				if (!_IsInitialized)
					Init();
				return (_ProgID);
			}
		}
		/// <summary>
		/// GUID des Programms
		/// </summary>
		public static string ProgGUID
		{
			get
			{
				if (!_IsInitialized)
					Init();
				return (_Class);
			}
		}
		/// <summary>
		/// Pfad zum Ausführbaren Programm
		/// </summary>
		public static string Executable
		{
			get
			{
				if (!_IsInitialized)
					Init();
				return (_Exec);
			}
		}
		#endregion
		
		/// <summary>
		/// Reuses an existing sheet of that name, otherwise creates a new one. An unnamed sheet
		/// goes in at index 0. The Sheets collection is released only when this method fetched it
		/// itself.
		/// </summary>
		public static object AddSheet(object oDoc, object oSheets = null, string strName = null, bool doActivate = false)
		{
			bool doOwnSheets = false;
			object oSheet = null;
			if (oSheets == null)
			{
				oSheets = Get(oDoc, "Sheets");
				doOwnSheets = true;
			}
			if (strName != null)
			{
				object o = Do (oSheets, "HasByName", strName);
				// The cast assumes HasByName succeeded. If the call fails, Invoke returns false,
				// which casts to false, so a new sheet is inserted.
				if ((bool)o)
					oSheet = Do(oSheets, "GetByName", strName);
				else
				{
					oSheet = Do(oDoc, "CreateInstance", "com.sun.star.sheet.Spreadsheet");
					Do(oSheets, "InsertByName", strName, oSheet);
				}
			}
			else
			{
				oSheet = Do(oDoc, "CreateInstance", "com.sun.star.sheet.Spreadsheet");
				Do(oSheets, "InsertByIndex", 0, oSheet);
			}
			if (doActivate)
			{
				object oCtrl = Get(oDoc, "CurrentController");
				Do(oCtrl, "SetActiveSheet", oSheet);
				Release(oCtrl);
			}
			if (doOwnSheets)
				Release(oSheets);
			return (oSheet);
		}

		/// <summary>
		/// Spaltenbreite optimieren
		/// </summary>
		/// <param name="oSheet">Arbeitsblatt</param>
		/// <param name="nStart">Startspalte</param>
		/// <param name="nEnd">Endspalte</param>
		public static void AutoFitColumns(object oSheet, int nStart = -1, int nEnd = -1)
		{
			object oCols = Get(oSheet, "Columns");
			if (nStart >= 0 && nEnd == -1)
				nEnd = nStart;
			if (nStart >= 0 && nEnd >= nStart)
			{
				for (int nCol = nStart; nCol <= nEnd; nCol++)
				{
					object oColumn = Do(oCols, "GetByIndex", nCol);
					Set(oColumn, "OptimalWidth", true);
					Release(oColumn);
				}
			}
			else
			{
				Set(oCols, "OptimalWidth", true);
			}
			Release(oCols);
		}

		/// <summary>
		/// Benutzerdefiniertes Zahlenformat anlegen
		/// </summary>
		/// <param name="oController">Controller (ThisComponent.getCurrentController)</param>
		/// <param name="strFormat">Formatstring, zb. "#.##0,00 €"</param>
		/// <returns>Die interne Gültigkeitsnummer des Formats</returns>
		public static int CreateNumberFormat (object oController, string strFormat)
		{
			/*
			 * Formatstring that is used 
			 *		"#.##0,00 €;[RED]-#,##0.00 €"  for the Euro currency
			 *		"#.##0,00;[RED]-#.##0,00"          for the Euro without currency
			 *		"#.##0,00 $;[RED]-#,##0.00 $"   for the dolar
			 *		"0.00E+000"   for scientifical numbers
			 */
			object oDocument = Get(oController, "Model");
			object oFormats = Get(oDocument, "NumberFormats");
			// Key 0 is the standard format. Its Locale is borrowed so the new format is registered
			// in the document's locale. The returned key can be used as a cell NumberFormat.
			object oStdFormat = Do(oFormats, "GetByKey", 0);
			object oLocSet = Get(oStdFormat, "Locale");
			object oKey = Do(oFormats, "QueryKey", strFormat, oLocSet, false);
			int nFormat = (oKey is bool) ? -1 : braraVia.Common.Convert.ToInt (oKey);
			if (nFormat < 0)
				nFormat = braraVia.Common.Convert.ToInt (Do(oFormats, "AddNew", strFormat, oLocSet));
			Release(oLocSet);
			Release(oStdFormat);
			Release(oFormats);
			Release(oDocument);
			return (nFormat);
		}

		public static void DeleteSheet(object oSheets, int nSheet)
		{
			Do (oSheets, "RemoveByIndex", nSheet);
		}

		public static void DeleteSheet(object oSheets, string strName)
		{
			// The cast relies on Invoke returning a bool, which it also does on failure, giving
			// false.
			if ((bool)Do(oSheets, "HasByName", strName))
				Do (oSheets, "RemoveByName", strName);
		}
		
		/// <summary>
		/// Führt Methoden aus. Nur das Objekt und der Methodenname sind erforderlich. Argumente können folgen.
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strProp"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		public static object Do(object oObj, string strMethod, params object[] arrParams)
		{
			return Invoke(oObj, strMethod, BindingFlags.InvokeMethod, null, arrParams);
		}

		/// <summary>
		/// Sichtbarkeit des Dokuments blind schalten
		/// </summary>
		/// <param name="oController">Controller</param>
		/// <param name="isVisible">TRUE=sichtbar oder FALSE=unsichtbar</param>
		public static void DocVisisbility (object oController, bool isVisible)
		{
			// SetVisible is passed 1 or 0 rather than a bool.
			int nVisible = isVisible ? 1 : 0;
			object oFrame = Do (oController, "GetFrame");
			object oWindow = Do (oFrame, "GetContainerWindow");
			Do (oWindow, "SetVisible", nVisible);
			Release (oWindow);
			Release (oFrame);
		}

		/// <summary>
		/// Einige Formatierungseinstellungen für Zellen
		/// </summary>
		/// <param name="nSize"></param>
		/// <param name="nWeight"></param>
		/// <returns></returns>
		public static Hashtable FormatOptions(double nSize = 10.0, double nWeight = 100.0)
		{
			Hashtable agProps = new Hashtable();
            // Keys are UNO cell property names, which SetCellContent applies through
            // SetPropertyValue. Weight 100 is not the UNO bold value.
            agProps.Add("CharHeight", nSize);
            agProps.Add("CharWeight", nWeight);
			return (agProps);
		}

		/// <summary>
		/// Führt Eigenschaften von OLE-Objekten aus. Nur Objekt + Eigenschaftsnamen sind erforderlich. Argumente können folgen.
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strProp"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		public static object Get(object oObj, string strProp, params object[] arrParams)
		{
			return Invoke(oObj, strProp, BindingFlags.GetProperty, null, arrParams);
		}
		
		/// <summary>
		/// Gibt das erste Arbeitsblatt eines Kalkulationsdokuments frei.
		/// Falls das Dokument mehr als eine Tabelle enthält, werden die anderen verworfen
		/// Falls das Dokument kein Arbeitsblatt enthält, wird ein neues erzeugt
		/// </summary>
		/// <param name="oDoc">Kalkulationsdokument (Doc oder XSpreadSheet)</param>
		/// <param name="strName">Name des Arbeitsblattes</param>
		/// <returns></returns>
		public static object GetOrCreateSingleWorksheet (object oDoc, string strName = null)
		{
			object oSheets = Get (oDoc, "Sheets");
			object oSheet = null;
			int nSheets = braraVia.Common.Convert.ToInt(Get(oSheets, "Count"));
			if (nSheets == 0)
			{
				oSheet = Do(oDoc, "CreateInstance", "com.sun.star.sheet.Spreadsheet");
				if (strName != null)
					Do(oSheets, "InsertByName", strName, oSheet);
				else
					Do(oSheets, "InsertByIndex", 0, oSheet);
			}
			else
			{
				// Removes the sheets from the back so the remaining indices stay valid, until only
				// index 0 is left.
				for (int i = nSheets; i > 1; i--)
				{
					oSheet = Do(oSheets, "GetByIndex", i - 1);
					Do(oSheets, "RemoveByName", Get(oSheet, "Name"));
					Release(oSheet);
				}
				oSheet = Do(oSheets, "GetByIndex", 0);
				if (strName != null)
					Set(oSheet, "Name", strName);
			}
			Release(oSheets);
			return (oSheet);
		}

		/// <summary>
		/// Neues Calc Dokument anlegen
		/// </summary>
		/// <returns></returns>
		public static object New()
		{
			return (OpenDocument("private:factory/scalc"));
		}

		/// <summary>
		/// Dokument öffnen
		/// </summary>
		/// <param name="strFile">Vollständiger Pfad zur Datei</param>
		/// <param name="lstProps">Eigenschaften für das Laden</param>
		/// <returns></returns>
		public static object Open(string strFile, Hashtable lstProps = null)
		{
			if (strFile != null && File.Exists(strFile))
				return (OpenDocument(strFile, lstProps));
			return (null);
		}

		/// <summary>
		/// OpenOffice Calc Objektmodel neu initialisieren.
		/// </summary>
		/// <returns>Rückgabe, ob OpenOffice installiert ist.</returns>
		public static bool ReInit()
		{
			return (Init());
		}

		/// <summary>
		/// Gibt ein OLE Objekt frei
		/// </summary>
		/// <param name="o">Zu entsorgendes Objekt</param>
		public static void Release(object oObj)
		{
			if (oObj != null && Marshal.IsComObject (oObj))
			{
				try
				{
					try
					{
						Marshal.ReleaseComObject(oObj);
					}
					catch { }
				}
				finally
				{
					oObj = null;
				}
			}
		}

		/// <summary>
		/// Setzt Werte und Eigenschaften von OLE-Objekten. Objekt, Eigenschaftsname und Wert sind die Minimalanforderungen. 
		/// Weitere Argumente sind bei Bedarf möglich.
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strProp"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		public static object Set(object oObj, string strProp, params object[] arrParams)
		{
			return Invoke(oObj, strProp, BindingFlags.SetProperty, null, arrParams);
		}

		/// <summary>
		/// Kalkulationszellenrand festlegen
		/// </summary>
		/// <param name="oSheet">Arbeitsblatt</param>
		/// <param name="nRow">Zeile</param>
		/// <param name="nCol">Spalte</param>
		/// <param name="nBorder">Gibt den Rand an 0=Bottom, 1=Left, 2=Right und 3=Top</param>
		/// <param name="nInnerWdt">Breite der Linie innen</param>
		/// <param name="nOuterWdt">Breite der Linie außen</param>
		/// <param name="nLineDist">Abstand der beiden Linien</param>
		/// <param name="nColorIndex">Farbe des Rahmens, _normalerweise_ 0x000000 für schwarz.</param>
		public static void SetCellBorder (object oSheet, int nRow, int nCol, int nBorder, int nInnerWdt, int nOuterWdt, int nLineDist, int nColorIndex)
		{
			// UNO takes the column before the row, and both are 0-based, unlike Excel's 1-based
			// row-then-column Item.
			object oCell = Do (oSheet, "GetCellByPosition", nCol, nRow);
			object oBorder;
			switch (nBorder)
			{
				case 1:
					oBorder = Get(oCell, "LeftBorder");
					break;
				case 2:
					oBorder = Get(oCell, "RightBorder");
					break;
				case 3:
					oBorder = Get(oCell, "TopBorder");
					break;
				default:
					oBorder = Get(oCell, "BottomBorder");
					break;
			}
			Set(oBorder, "Color", nColorIndex);
			Set(oBorder, "InnerLineWidth", nInnerWdt);
			Set(oBorder, "OuterLineWidth", nOuterWdt);
			Set(oBorder, "LineDistance", nLineDist);
			// Border values come back from UNO as struct copies, so the changed struct must be
			// written back to the cell or the change has no effect.
			switch (nBorder)
			{
				case 1:
					Set (oCell, "LeftBorder", oBorder);
					break;
				case 2:
					Set (oCell, "RightBorder", oBorder);
					break;
				case 3:
					Set (oCell, "TopBorder", oBorder);
					break;
				default:
					Set (oCell, "BottomBorder", oBorder);
					break;
			}
			Release (oCell);
		}

		/// <summary>
		/// Wert einer OpenOffice-Kalkulationstabellenzelle setzen
		/// </summary>
		/// <param name="oSheet">Aktuelles Arbeitsblatt</param>
		/// <param name="nRow">Zeilenindex von 0 an</param>
		/// <param name="nCol">Spaltenindex von 0 an</param>
		/// <param name="uValue">Wert, automatische Typerkennung</param>
		/// <param name="doRelease">Zelle freigeben</param>
		/// <param name="lstProps">Dictionary von Objekteigenschaften, die bezogen auf die ausgewählte Zelle gesetzt werden sollen</param>
		/// <returns>Rückgabe der gesetzten Zelle (wenn nicht freigegeben), ansonsten NOTHING (null)</returns>
		public static object SetCellContent(object oSheet, int nRow, int nCol, object uValue, bool doRelease, Hashtable lstProps = null)
		{
			object cell = Do (oSheet, "GetCellByPosition", nCol, nRow);

			// Type of value determine the cell type
			Type oValType = uValue.GetType ();
			// Strings go in through String, so text that starts with "=" is not treated as a
			// formula. uValue must not be null.
			if (oValType == typeof (string))
				Set (cell, "String", uValue);
			else
			if (
				oValType == typeof(int) 
				|| oValType == typeof(short)
				|| oValType == typeof(byte)
				|| oValType == typeof(long)
			)
			{
				// Integers get format key 3 and floating-point values get key 4. Both are built-in
				// format keys.
				Set(cell, "NumberFormat", 3);
				Set(cell, "Value", uValue);
			}
			else
			if (
				oValType == typeof(double)
				|| oValType == typeof(decimal)
				|| oValType == typeof(float)
			)
			{
				Set(cell, "NumberFormat", 4);
				Set(cell, "Value", uValue);
			}
			else
				Set (cell, "String", uValue.ToString());

			if (lstProps != null && lstProps.Count > 0)
			{
				foreach (DictionaryEntry lstEntry in lstProps)
					Do(cell, "SetPropertyValue", lstEntry.Key.ToString(), lstEntry.Value);
			}
			if (doRelease)
			{
				Release (cell);
				return (null);
			}
			else
				return (cell);
		}

		/// <summary>
		/// Spaltenbreite setzen
		/// </summary>
		/// <param name="oCols">CellColumns</param>
		/// <param name="nCol">Spaltenummer</param>
		/// <param name="nWidth">Breite, oder 0 für unsichtbar</param>
		public static void SetColumnWidth (object oCols, int nCol, double nWidth)
		{
			object oColumn = Do (oCols, "GetByIndex", nCol);
			if (nWidth == 0.0)
				Set (oColumn, "Visible", false);
			else
			{
				Set (oColumn, "Visible", true);
				// Width is in 1/100 mm, so each unit is 2.95 mm. For example, 10 gives 2950, which
				// is 29.5 mm. Width 0 hides the column instead.
				Set (oColumn, "Width", 295.0 * nWidth);
			}
			Release (oColumn);
		}

		/// <summary>
		/// Kalkulationstabelle an aktueller Stelle teilen
		/// </summary>
		/// <param name="oDoc">Dokument</param>
		/// <param name="nCol">Abstand vom linken Rand in Pixeln</param>
		/// <param name="nRow">Abstand vom oberen Rand in Pixeln</param>
		public static void Split (object oDoc, int nCol = 0, int nRow = 0)
		{
			object oCtrl = Get (oDoc, "CurrentController");
			// Splits the view at the given pixel offsets from the top left corner. The default 0,0
			// passes no split position.
			Do (oCtrl, "SplitAtPosition", nCol, nRow);
			Release (oCtrl);
		}
	}
}
