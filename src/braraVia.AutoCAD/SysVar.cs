using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Data;

using Microsoft.Win32;

using braraVia.SelraTix;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Systemvariable: Zugriff auf die Variablen des Hosts und ihre Beschreibung in der
	/// Systemvariablen-Datenbank (Tabelle SYSVAR, je Release eine Spalte mit dem Kennzeichen,
	/// ob das Release die Variable kennt).
	/// </summary>
	public class SysVar
	{
		/// <summary>
		/// Namen von Systemvariablen, die über nameof angesprochen werden.
		/// </summary>
		public enum Values { CLAYER, DIASTAT, LAYERDLGMODE }

		// The fixed columns of SYSVAR; every other column is a release column.
		private static readonly string[] _Fields = { "ID", "PARENT_ID", "VARNAME", "DESCRIPT", "HTML", "READ_ONLY", "DTYPE", "VAL_TYPE", "VAL_INIT", "VAL_SAVE" };
		private readonly Dictionary<string, bool> _Releases = new Dictionary<string, bool>();

		#region Datenbank
		/// <summary>
		/// Die Systemvariablen-Datenbank im Datenbankverzeichnis des Produkts.
		/// </summary>
		public static string DatabaseFile => Path.Combine(ScProduct.ScProductDb, "SysVars.db");
		/// <summary>
		/// Eine neue, noch nicht geöffnete Verbindung zur Datenbank.
		/// </summary>
		public static SQLiteConnection Connection => ADO.SQLite.Open(DatabaseFile);
		/// <summary>
		/// Spaltenname des laufenden Releases, z.B. ACAD2024; die Namen sortieren nach dem Alter.
		/// </summary>
		public static string CurrentReleaseFieldName => "ACAD" + AcadProductKey.Version;
		/// <summary>
		/// Die Release-Spalten der Tabelle SYSVAR in ihrer Reihenfolge.
		/// </summary>
		public static IEnumerable<string> SupportedReleases
		{
			get
			{
				string strErr = null;
				string[] arrFields = ADO.SQLite.GetFieldNames(DatabaseFile, "SYSVAR", ref strErr) ?? new string[0];
				return arrFields.Where(strField => !_Fields.Contains(strField.ToUpper())).ToList();
			}
		}
		/// <summary>
		/// Die Datenbank hat noch keine Spalte für das laufende Release.
		/// </summary>
		public static bool UpdateStructureRequired => File.Exists(DatabaseFile) && !SupportedReleases.Any(strRel => string.Equals(strRel, CurrentReleaseFieldName, StringComparison.OrdinalIgnoreCase));
		/// <summary>
		/// Legt die Spalte des laufenden Releases an und kennzeichnet darin die Variablen, die der
		/// Host kennt.
		/// </summary>
		/// <returns>true, wenn die Spalte angelegt wurde.</returns>
		public static bool UpdateStructure()
		{
			if (!UpdateStructureRequired) return false;
			string strRel = CurrentReleaseFieldName;
			string strErr = null;
			ADO.SQLite.Execute(DatabaseFile, "alter table SYSVAR add column " + strRel + " BOOLEAN DEFAULT 0", ref strErr);
			if (!string.IsNullOrEmpty(strErr)) throw new InvalidOperationException(strErr);
			DataTable oVars = ADO.SQLite.Select(DatabaseFile, "select ID, VARNAME from SYSVAR", ref strErr);
			foreach (DataRow oRow in oVars.Rows)
			{
				string strName = oRow[1] as string;
				if (!string.IsNullOrEmpty(strName) && !strName.StartsWith("*") && Get(strName) != null)
					ADO.SQLite.Update(DatabaseFile, "SYSVAR", "ID", oRow[0], strRel, true, ref strErr);
			}
			return true;
		}
		#endregion

		#region Host
		/// <summary>
		/// Liest eine Systemvariable.
		/// </summary>
		/// <returns>Der Wert oder null, wenn der Host die Variable nicht kennt.</returns>
		public static object Get(string strName)
		{
			try { return AcApp.GetSystemVariable(strName); }
			catch { return null; }
		}
		/// <summary>
		/// Setzt eine Systemvariable.
		/// </summary>
		/// <returns>true, wenn der Host den Wert übernommen hat.</returns>
		public static bool Set(string strName, object oValue)
		{
			try
			{
				AcApp.SetSystemVariable(strName, oValue);
				return true;
			}
			catch { return false; }
		}
		/// <summary>
		/// Liest eine Umgebungsvariable des Hosts: aus dem Abschnitt General des aktuellen Profils,
		/// sonst aus der Umgebung des Prozesses; ACAD ist der Suchpfad (ACADPREFIX).
		/// </summary>
		public static string GetEnv(string strName)
		{
			object oVal = null;
			try { oVal = Registry.GetValue(Path.Combine("HKEY_CURRENT_USER", AcadApp.AcadProfileRegKey, "General"), strName, null); }
			catch { }
			if (oVal == null) oVal = Environment.GetEnvironmentVariable(strName);
			if (oVal == null && string.Equals(strName, "ACAD", StringComparison.OrdinalIgnoreCase)) oVal = Get("ACADPREFIX");
			return oVal == null ? string.Empty : oVal.ToString();
		}
		#endregion

		#region Eigenschaften
		public int Id { get; set; }
		public int Parent { get; set; }
		public string Name { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public string Html { get; set; } = string.Empty;
		public bool ReadOnly { get; set; }
		public int DataType { get; set; }
		public string ValueType { get; set; }
		public string ValueInit { get; set; }
		public string ValueSave { get; set; }
		/// <summary>
		/// Release-Spalte → Release kennt die Variable. Zugewiesene Einträge werden übernommen, die
		/// übrigen bleiben (so schreibt ReleaseSupportedConverter ein einzelnes Kennzeichen zurück).
		/// </summary>
		public Dictionary<string, bool> Releases
		{
			get { return _Releases; }
			set { if (value != null) foreach (var oKvp in value) _Releases[oKvp.Key] = oKvp.Value; }
		}
		#endregion

		/// <summary>
		/// Liest eine Zeile in der Spaltenfolge ID, PARENT_ID, VARNAME, DESCRIPT, HTML, READ_ONLY,
		/// DTYPE, VAL_TYPE, VAL_INIT, VAL_SAVE und danach je eine Spalte je Release.
		/// </summary>
		/// <returns>Die Variable oder null, wenn die Zeile nicht gelesen werden kann.</returns>
		public static SysVar CreateFromReader(IDataReader reader)
		{
			try
			{
				SysVar oVar = new SysVar
				{
					Id = reader.GetInt32(0),
					Parent = reader.IsDBNull(1) ? 0 : System.Convert.ToInt32(reader.GetValue(1)),
					Name = reader.IsDBNull(2) ? string.Empty : reader.GetValue(2).ToString(),
					Description = reader.IsDBNull(3) ? string.Empty : reader.GetValue(3).ToString(),
					Html = reader.IsDBNull(4) ? string.Empty : reader.GetValue(4).ToString(),
					ReadOnly = !reader.IsDBNull(5) && System.Convert.ToBoolean(reader.GetValue(5)),
					DataType = reader.IsDBNull(6) ? 0 : System.Convert.ToInt32(reader.GetValue(6)),
					ValueType = reader.IsDBNull(7) ? null : reader.GetValue(7).ToString(),
					ValueInit = reader.IsDBNull(8) ? null : reader.GetValue(8).ToString(),
					ValueSave = reader.IsDBNull(9) ? null : reader.GetValue(9).ToString(),
				};
				for (int nCol = _Fields.Length; nCol < reader.FieldCount; nCol++)
					oVar._Releases[reader.GetName(nCol)] = !reader.IsDBNull(nCol) && System.Convert.ToBoolean(reader.GetValue(nCol));
				return oVar;
			}
			catch { return null; }
		}
		/// <summary>
		/// Schreibt alle Felder der Variablen in ihre Zeile.
		/// </summary>
		public bool Save()
		{
			string strErr = null;
			List<string> lstFields = new List<string>(_Fields.Skip(1));
			List<object> lstValues = new List<object> { Parent, Name, Description, Html, ReadOnly, DataType, ValueType, ValueInit, ValueSave };
			lstFields.AddRange(_Releases.Keys);
			lstValues.AddRange(_Releases.Values.Cast<object>());
			return ADO.SQLite.Update(DatabaseFile, "SYSVAR", "ID", Id, lstFields.ToArray(), lstValues.ToArray(), ref strErr) > 0;
		}
		/// <summary>
		/// Die Zeile der Sicherungsdatei (*.svar) mit dem aktuellen Wert, z.B.
		/// &lt;SysVar name="OSMODE" type="Int16"&gt;4133&lt;/SysVar&gt;.
		/// </summary>
		/// <returns>null für schreibgeschützte oder dem Host unbekannte Variablen.</returns>
		public string GetExportLine()
		{
			object oVal = ReadOnly || string.IsNullOrEmpty(Name) ? null : Get(Name);
			if (oVal == null) return null;
			string strVal = oVal is Autodesk.AutoCAD.Geometry.Point3d pt3 ? string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", pt3.X, pt3.Y, pt3.Z)
				: oVal is Autodesk.AutoCAD.Geometry.Point2d pt2 ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", pt2.X, pt2.Y)
				: System.Convert.ToString(oVal, CultureInfo.InvariantCulture);
			return "  <SysVar name=\"" + WebUtility.HtmlEncode(Name) + "\" type=\"" + oVal.GetType().Name + "\">" + WebUtility.HtmlEncode(strVal) + "</SysVar>";
		}
		/// <summary>
		/// Die Hilfeseite der Variablen: Name, Beschreibung, Eigenschaften, aktueller Wert, der
		/// HTML-Text und die Releases, die sie kennen.
		/// </summary>
		public string GetWebDocument()
		{
			object oVal = string.IsNullOrEmpty(Name) ? null : Get(Name);
			StringBuilder oDoc = new StringBuilder();
			oDoc.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(Name)).Append("</title><style>");
			oDoc.Append("body{font-family:Segoe UI,Arial;font-size:10pt} .command{font-weight:bold;color:#00529b} .hint{background:#ffffe0;border:1px solid #e0e0a0;padding:2px}");
			oDoc.Append(" table.Ruled{border-collapse:collapse} table.Ruled td{border:1px solid #c0c0c0;padding:2px 4px} td.head{font-weight:bold;background:#e8e8e8}</style></head><body>");
			oDoc.Append("<h2>").Append(WebUtility.HtmlEncode(Name)).Append("</h2><p>").Append(WebUtility.HtmlEncode(Description)).Append("</p>");
			oDoc.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"Ruled\">");
			Row(oDoc, "Werttyp", ValueType);
			Row(oDoc, "Initialwert", ValueInit);
			Row(oDoc, "Gespeichert in", ValueSave);
			Row(oDoc, "Schreibgeschützt", ReadOnly ? "ja" : "nein");
			Row(oDoc, "Aktueller Wert", oVal == null ? "(unbekannt)" : System.Convert.ToString(oVal, CultureInfo.InvariantCulture));
			Row(oDoc, "Releases", string.Join(", ", _Releases.Where(oKvp => oKvp.Value).Select(oKvp => oKvp.Key)));
			oDoc.Append("</table>").Append(Html).Append("</body></html>");
			return oDoc.ToString();
		}
		private static void Row(StringBuilder oDoc, string strHead, string strValue)
		{
			oDoc.Append("<tr><td class=\"head\">").Append(strHead).Append("</td><td>").Append(WebUtility.HtmlEncode(strValue ?? string.Empty)).Append("</td></tr>");
		}
	}

	/// <summary>
	/// Gruppe (Tabelle SYSKAT), der Systemvariablen zugeordnet sind.
	/// </summary>
	public class SysVarGroup
	{
		public SysVarGroup(int nId, int nParent, string strName, string strDescription)
		{
			Id = nId;
			Parent = nParent;
			Name = strName;
			Description = strDescription;
		}
		/// <summary>
		/// Die Wurzel (Id 0) steht für alle Variablen.
		/// </summary>
		public static SysVarGroup Root { get; } = new SysVarGroup(0, 0, "<Alle>", "Alle Systemvariablen");
		public int Id { get; }
		public int Parent { get; }
		public string Name { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Liest eine Zeile mit den Spalten id, name, description.
		/// </summary>
		/// <returns>Die Gruppe oder null, wenn die Zeile nicht gelesen werden kann.</returns>
		public static SysVarGroup CreateFromReader(IDataReader reader)
		{
			try { return new SysVarGroup(reader.GetInt32(0), 0, reader.IsDBNull(1) ? string.Empty : reader.GetValue(1).ToString(), reader.IsDBNull(2) ? string.Empty : reader.GetValue(2).ToString()); }
			catch { return null; }
		}
		public override string ToString() => Name;
	}

	/// <summary>
	/// Datentyp einer Systemvariablen (Tabelle SYSTYP).
	/// </summary>
	public class SysVarDataType
	{
		public SysVarDataType(int nId, string strName)
		{
			Id = nId;
			Name = strName;
		}
		public int Id { get; }
		public string Name { get; }
		public override string ToString() => Name;
	}

	/// <summary>
	/// Bindet SysVar.Releases an ein Kontrollkästchen; der Parameter ist die Release-Spalte.
	/// </summary>
	public class ReleaseSupportedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Dictionary<string, bool> oReleases && parameter != null && oReleases.TryGetValue(parameter.ToString(), out bool isSupported) && isSupported;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only this release's flag goes back; the Releases setter merges it into the others.
			return new Dictionary<string, bool> { { parameter.ToString(), value is bool isSet && isSet } };
		}
	}
}
