/*
 * Detects an installed Excel once, through the registry, and then drives it by late binding over
 * COM. The static constructor follows the ProgID, version, CLSID and server executable keys, and
 * it fills the read-only properties only when the executable exists. Do, Get and Set route every
 * call through Invoke, which turns any failure into a boxed false, so callers test the result's
 * type before they use it. The helpers build workbooks, sheets, cell values and formats from those
 * calls and free each intermediate COM object with Release.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;

namespace braraVia.Office
{
	/// <summary>
	/// Basisklasse für Excel Integration
	/// </summary>
	public static class Excel
	{
		static Excel()
		{
			// Counts how far the registry walk got, so that the log written on an exception shows
			// the stage where it stopped.
			int step = 0;
			try
			{
				RegistryKey hk = Registry.ClassesRoot;
				object o;
				string strMain = "Excel.Application", 
					strVersion = null, strCurVer = null, strCLSID = null, strExec = null;
				// If any key or value along the chain is missing, the nesting just ends and every
				// property keeps its default, so IsInstalled stays false.
				RegistryKey reg = hk.OpenSubKey(strMain);
				if (reg != null)
				{
					step++;
					RegistryKey regCurVer = reg.OpenSubKey("CurVer");
					reg.Close();
					if (regCurVer != null)
					{
						step++;
						o = regCurVer.GetValue("");
						regCurVer.Close();
						if (o != null)
						{
							step++;
							strCurVer = o.ToString();
							// Cuts the "Excel.Application." prefix off the versioned ProgID:
							// "Excel.Application.16" has 18 leading characters, which leaves "16".
							strVersion = strCurVer.Substring(strMain.Length + 1);
							reg = hk.OpenSubKey(strCurVer);
							if (reg != null)
							{
								step++;
								RegistryKey regCLSID = reg.OpenSubKey("CLSID");
								reg.Close();
								if (regCLSID != null)
								{
									step++;
									o = regCLSID.GetValue("");
									regCLSID.Close();
									{
										if (o != null)
										{
											step++;
											strCLSID = o.ToString();
											// The 32-bit registration of the CLSID is tried when
											// the native view has no LocalServer32 key.
											reg = hk.OpenSubKey("CLSID\\" + strCLSID + "\\LocalServer32");
											if (reg == null)
												reg = hk.OpenSubKey("WOW6432Node\\CLSID\\" + strCLSID + "\\LocalServer32");
											if (reg != null)
											{
												step++;
												o = reg.GetValue("");
												reg.Close();
												if (o != null)
												{
													step++;
													// Keeps only the program path from the server
													// command line, so `"path\EXCEL.EXE" /automation`
													// becomes `path\EXCEL.EXE`.
													strExec = o.ToString().Split(new[] { " /" }, 0)[0].Trim().Trim('"');
												}
												else 
												{
													reg = hk.OpenSubKey("ExcelWorksheet\\Protocol\\StdFileEditing\\Server");
													if (reg != null)
													{
														// Marks the fallback path in the log; the later
														// step++ makes it 11 if the executable is found.
														step = 10;
														o = reg.GetValue("");
														if (o != null)
															strExec = o.ToString();
													}
												}
												if (!string.IsNullOrEmpty (strExec) && File.Exists(strExec))
												{
													step++;
													Executable = strExec;
													ProgID = strCurVer;
													ProgGUID = strCLSID;
													IsInstalled = true;
													// The version text becomes the number that picks the
													// product name, so "16" gives 16.0, which is below
													// 17 and yields "Excel 2016".
													ProductRelease = Common.Convert.ToDouble(Common.Convert.ToNumber(strVersion));
													ProductName = "Excel ";
													if (ProductRelease < 8.0) ProductName += "95";
													else if (ProductRelease < 9.0) ProductName += "97";
													else if (ProductRelease < 10.0) ProductName += "2000";
													else if (ProductRelease < 11.0) ProductName += "XP";
													else if (ProductRelease < 12.0) ProductName += "2003";
													else if (ProductRelease < 13.0) ProductName += "2007";
													else if (ProductRelease < 15.0) ProductName += "2010";
													else if (ProductRelease < 16.0) ProductName += "2013";
													else if (ProductRelease < 17.0) ProductName += "2016";
													else ProductName += strVersion;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failure during detection is only written to a fixed file in the temp folder,
				// so the class still loads, with IsInstalled false.
				string strLogfile = Path.Combine(Path.GetTempPath(), "scexcelinstall.log");
				var lstText = new System.Collections.Generic.List<string>();
				lstText.Add("Stopp an der Stelle: " + step.ToString());
				lstText.Add(ex.Message);
				lstText.Add(ex.StackTrace);
				File.WriteAllLines(strLogfile, lstText.ToArray());
			}
		}

		/// <summary>
		/// Methoden und Eigenschaftszugriff auf OLE Objekte
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strMember"></param>
		/// <param name="nFlags"></param>
		/// <param name="oBinder"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		private static object Invoke (object oObj, string strMember, BindingFlags nFlags, Binder oBinder, params object[] arrParams)
		{
			try
			{
				// Late-bound IDispatch call; nFlags chooses between method call, property get and
				// property set.
				return oObj.GetType().InvokeMember(strMember, nFlags, oBinder, oObj, arrParams);
			}
			catch (System.Reflection.TargetInvocationException ti)
			{
				var msg = ti.InnerException.Message;
				// Failures come back as a boxed false rather than null, so results must be
				// type-checked before use.
				return (false);
			}
			catch (Exception ex)
			{
				string strMessage = ex.Message;
				return (false);
			}
		}
		
		#region Properties
		/// <summary>
		/// Ist Excel installiert?
		/// </summary>
		public static bool IsInstalled { get; private set; }
		/// <summary>
		/// Produktname, zb. Excel 2003
		/// </summary>
		public static string ProductName { get; private set; }
		/// <summary>
		/// Versionsnummer
		/// </summary>
		public static double ProductRelease { get; private set; }
		/// <summary>
		/// ProgID der Anwendung
		/// </summary>
		public static string ProgID {get; private set; }
		/// <summary>
		/// GUID des Programms
		/// </summary>
		public static string ProgGUID { get; private set; }
		/// <summary>
		/// Pfad zum Ausführbaren Programm
		/// </summary>
		public static string Executable { get; private set; }
		/// <summary>
		/// OLE Typ
		/// </summary>
		public static Type Type { get; private set; }
		#endregion
		
		#region Functions
		public static object AddWorkbook (object oExcel)
		{
			object oBooks = Get (oExcel, "Workbooks");
			// The argument 1 is passed to Workbooks.Add as its template parameter.
			object oBook = Do (oBooks, "Add", 1);
			Release (oBooks);
			return (oBook);
		}

		public static void AutoFitColumns (object oRange, int nStart, int nEnd)
		{
			object oCol = Get (oRange, "Columns");
			// Column indices are 1-based; with nStart 0 or below, or nEnd below nStart, no column
			// is autofitted.
			if (nStart > 0 && nEnd >= nStart)
			{
				for (int nCol = nStart; nCol <= nEnd; nCol++)
				{
					object oColumn = Get (oCol, "Item", nCol);
					Do (oColumn, "Autofit");
					Release (oColumn);
				}
			}
			Release (oCol);
		}

		public static void AutoFitRange(object oRange)
		{
			object oCol = Excel.Get(oRange, "Columns");
			object oCount = Excel.Get(oCol, "Count");

			// A failed Count call returns bool false, not an int, and then the loop is skipped.
			if (oCount != null && oCount.GetType() == typeof(int))
			{
				int iCount = (int)Convert.ToInt32(oCount);
				for (int c = 1; c <= iCount; c++)
				{
					object oColumn = Excel.Get(oCol, "Item", c);
					Excel.Do(oColumn, "AutoFit");
					Excel.Release(oColumn);
				}
			}
			Excel.Release(oCol);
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
		/// Einige Formatierungseinstellungen für Zellen
		/// </summary>
		/// <param name="nSize"></param>
		/// <param name="isBold"></param>
		/// <returns></returns>
		public static Hashtable FormatOptions(double nSize = 10.0, bool isBold = false)
		{
			Hashtable agProps = new Hashtable() { { "Size", nSize}, { "Bold", isBold }};
			return (agProps);
		}
		
		public static object GetOrCreateInstance()
		{
			// ProgID is only valid when the static constructor found Excel, so nothing is
			// attempted otherwise.
			if (IsInstalled)
			{
				object oExcel = null;
				try
				{
					// Throws when no Excel instance is running; the exception is ignored and a new
					// instance is created below.
					oExcel = Marshal.GetActiveObject(ProgID);
				}
				catch (Exception ex)
				{
					string strMesage = ex.Message;
				}
				if (oExcel == null)
					oExcel = Microsoft.VisualBasic.Interaction.CreateObject(ProgID);
				if (oExcel != null)
					Set (oExcel, "Visible", true);
				return (oExcel);
			}
			return (null);
		}

		public static object GetOrCreateSingleWorksheet (object oExcel, string strName = null)
		{
			// Always starts from a new workbook, never from the active one.
			object oBook = AddWorkbook (oExcel);
			object oSheets = Get (oBook, "Worksheets");
			object o = Get (oSheets, "Count");
			if (o != null && o.GetType() == typeof(int))
			{
				int iSheets = (int)Convert.ToInt32 (o);
				object oSheet = null;
				if (iSheets > 0)
				{
					// Deletes the first sheet Count-1 times, so one sheet remains as Item 1; for
					// example 3 sheets lead to two deletions.
					for (int iSheet = 1; iSheet < iSheets; iSheet++)
					{
						object oDel = Get (oSheets, "Item", 1);
						Do (oDel, "Delete");
						Release (oDel);
					}
				}
				if (iSheets == 0)
					oSheet = Do (oSheets, "Add");
				else
					oSheet = Get (oSheets, "Item", 1);
				if (strName != null)
					Set (oSheet, "Name", strName);
				Release (oSheets);
				Release (oBook);
				return (oSheet);
			}
			Release (oSheets);
			Release (oBook);
			// Reached when Count did not return an int, for example after a failed call.
			return (null);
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
		/// Gibt ein OLE Objekt frei
		/// </summary>
		/// <param name="o">Zu entsorgendes Objekt</param>
		public static void Release(object oObj)
		{
			// Non-COM values, such as the false returned by a failed Invoke, are ignored.
			if (oObj != null && Marshal.IsComObject(oObj))
			{
				try
				{
					try
					{
						// Decrements the runtime callable wrapper's reference count; any error it
						// raises is swallowed.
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
		/// Methoden und Eigenschaftszugriff auf OLE Objekte
		/// </summary>
		/// <param name="oObj"></param>
		/// <param name="strProp"></param>
		/// <param name="arrParams"></param>
		/// <returns></returns>
		public static object Set(object oObj, string strProp, params object[] arrParams)
		{
			return Invoke(oObj, strProp, BindingFlags.SetProperty, null, arrParams);
		}

		public static void SetCellBorder(object oCells, int nRow, int nCol, int nBorder, int nLine, int nWdt, int nColorIndex)
		{
			// Looks up the cell by 1-based row and column; nBorder selects the entry in its
			// Borders collection.
			object oCell = Get(oCells, "Item", nRow, nCol);
			object oBorders = Get(oCell, "Borders");
			object oBorder = Get(oBorders, "Item", nBorder);
			Set(oBorder, "LineStyle", nLine);
			Set(oBorder, "Weight", nWdt);
			Set(oBorder, "ColorIndex", nColorIndex);
			oBorder = null;
			oBorders = null;
			oCell = null;
		}

		/// <summary>
		/// Set the value of a call in an excel sheet
		/// </summary>
		/// <param name="oCells">Cell collection</param>
		/// <param name="nRow">Row nbr</param>
		/// <param name="nCol">Col nbr</param>
		/// <param name="uValue">New value</param>
		/// <param name="nFlags">Cell flags</param>
		/// <param name="lstProps">Dictionary of object properties to set for formatting</param>
		/// <returns>Returns true, if it is used to set a single cell</returns>
		public static object SetCellContent(object oCells, int nRow, int nCol, object uValue, int nFlags = 1, Hashtable lstProps = null)
		{
			object cell = Get(oCells, "Item", nRow, nCol);

			// uValue must not be null, because its runtime type chooses the format and the write
			// path.
			Type oValType = uValue.GetType();
			// Flag 2 sets a format by value type; flag 4 applies the euro currency format only
			// when flag 2 is absent.
			if ((nFlags & 2) == 2)
			{
				if (
					oValType == typeof(int) 
					|| oValType == typeof(short)
					|| oValType == typeof(byte)
					|| oValType == typeof(long)
				)
				{
					Set(cell, "NumberFormat", "0");
				}
				else
				if (
					oValType == typeof(double)
					|| oValType == typeof(decimal)
					|| oValType == typeof(float)
				)
				{
					// NumberFormat expects en-US syntax whatever the locale, so the format strings
					// use a point as the decimal separator.
					Set(cell, "NumberFormat", "0.00");
				}
				else Set(cell, "NumberFormat", "@");
			}
			else
			if ((nFlags & 4) == 4)
			{
				Set(cell, "NumberFormat", "#,##0.00 €");
			}

			// A string longer than one character that starts with "=" is written to Value2, so
			// Excel takes it as a formula.
			if (
				oValType == typeof(string)
				&& uValue.ToString().Length > 1
				&& uValue.ToString().Substring (0, 1) == "="
			)
				Set (cell, "Value2", uValue);
			else
			if (
				oValType == typeof (string)
				|| oValType == typeof(int)
				|| oValType == typeof(double)
			)
				Set (cell, "Value", uValue);
			else
				Set (cell, "Value", uValue.ToString());

			if (lstProps != null && lstProps.Count > 0)
			{
				// The entries are applied as Font properties, so the keys must be Font member
				// names, such as the Size and Bold keys from FormatOptions.
				object oFont = Get(cell, "Font");
				foreach (DictionaryEntry lstEntry in lstProps)
				{
					Set(oFont, lstEntry.Key.ToString(), lstEntry.Value);
				}
				oFont = null;
			}
			// Flag 1 returns true instead of the cell, so callers who need the cell must clear
			// that bit; for example nFlags 2 returns the cell with a type-based format.
			if ((nFlags & 1) == 1)
			{
				cell = null;
				return (true);
			}
			else
				return (cell);
		}

		public static void SetCellNumberFormat (object oCells, int nRow, int nCol, string strFormat)
		{
			object oCell = Get (oCells, "Item", nRow, nCol);
			// strFormat uses Excel's NumberFormat syntax.
			Set (oCell, "NumberFormat", strFormat);
			oCell = null;
		}

		public static void SetColNumberFormat (object oCols, int nCol, string strFormat)
		{
			// nCol is 1-based, as in Excel's Columns collection.
			object oCol = Get (oCols, "Item", nCol);
			Set(oCol, "NumberFormat", strFormat);
			oCol = null;
		}

		public static void SetHorizontalAlignment (object oCells, HorizontalAlignment halign)
		{
			// The enum value is passed to Excel as its integer constant.
			Set (oCells, "HorizontalAlignment", (int)halign);
		}

		public static void SetVerticalAlignment (object oCells, VerticalAlignment valign)
		{
			Set (oCells, "VerticalAlignment", (int)valign);
		}
		#endregion

		#region Enums
		/// <summary>
		/// Possible values for HorizontalAlignment
		/// </summary>
		public enum HorizontalAlignment
		{
			/// <summary>
			/// Values are Excel's own alignment constants and must not be renumbered, because the
			/// setters pass them through unchanged.
			/// </summary>
			Center = -4108,
			CenterAcrossSelection = 7,
			Distributed = -4117,
			Fill = 5,
			General = 1,
			Justify = -4130,
			Left = -4131,
			Right = -4152
		}
		/// <summary>
		/// Possible values for VerticalAlignment
		/// </summary>
		public enum VerticalAlignment
		{
			/// <summary>
			/// Center, Distributed and Justify share their values with the horizontal enum, because
			/// Excel uses the same constants for both axes.
			/// </summary>
			Bottom = -4107,
			Center = -4108,
			Distributed = -4117,
			Justify = -4130,
			Top = -4160
		}
		#endregion
	}
}
