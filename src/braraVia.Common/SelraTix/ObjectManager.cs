using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.Controls;

namespace braraVia.SelraTix
{
	/// <summary>
	/// The object catalogue: the table OBJEKTE of SCObjects.db, one row for each code of a profile
	/// (UNIQUEID is the profile id, CODE_NR the code, PARENT_ID the code of the category above).
	/// </summary>
	/// <remarks>
	/// A missing or empty profile id means the active profile. Field names are compared without
	/// case and returned in upper case; names that are no column of OBJEKTE are left out.
	/// </remarks>
	public static class ObjectManager
	{
		/// <summary>
		/// Full path of SCObjects.db.
		/// </summary>
		public static string Database { get { return Path.Combine(ScProduct.ScProductDb, "SCObjects.db"); } }

		/// <summary>
		/// Parent ids that stand for the top of the tree; the first is written for new top entries.
		/// </summary>
		public static List<string> RootList { get; } = new List<string> { "0", "" };

		private static List<string> _Columns = new List<string>();

		public static bool IsRoot(string strParent) { return strParent == null || RootList.Contains(strParent.Trim()); }

		#region Lesen

		public static bool Exists(string strProf, string strCode)
		{
			return Read("select CODE_NR from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1", Prof(strProf), strCode).Count > 0;
		}

		/// <summary>
		/// All fields of an object; null when it does not exist.
		/// </summary>
		public static DataRecord FieldsGet(string strProf, string strCode)
		{
			return Read("select * from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1", Prof(strProf), strCode).FirstOrDefault();
		}

		/// <summary>
		/// The named fields of an object. A missing object gives null with bNullIfMissing, else an
		/// empty record.
		/// </summary>
		public static DataRecord FieldsGet(string strProf, string strCode, string[] arrFields, bool bNullIfMissing)
		{
			string[] fields = ValidFields(arrFields);
			DataRecord rec = Read("select CODE_NR" + string.Concat(fields.Select(f => "," + f)) + " from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1", Prof(strProf), strCode).FirstOrDefault();
			if (rec == null) return bNullIfMissing ? null : new DataRecord();
			DataRecord result = new DataRecord();
			foreach (string f in fields) result[f] = rec[f];
			return result;
		}

		/// <summary>
		/// One field of an object; null when the object or the field does not exist.
		/// </summary>
		public static object FieldGet(string strProf, string strCode, string strField)
		{
			DataRecord rec = FieldsGet(strProf, strCode, new[] { strField }, true);
			return rec == null || !rec.ContainsKey(strField.ToUpper()) ? null : rec[strField.ToUpper()];
		}

		/// <summary>
		/// Name, type and maximum length (0 if none is declared) of every field of OBJEKTE.
		/// </summary>
		public static DataRecords FieldInfo()
		{
			DataRecords records = new DataRecords();
			foreach (DataRecord col in Read("pragma table_info(OBJEKTE)"))
			{
				Match m = Regex.Match(col.GetString("TYPE"), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*\))?");
				records.Add(new DataRecord { { "NAME", col.GetString("NAME").ToUpper() }, { "TYPE", m.Groups[1].Value.ToUpper() }, { "MAXLEN", m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0 } });
			}
			return records;
		}

		/// <summary>
		/// Record for a new object: every field with its default value; "" where the default is
		/// none or worked out by the database (e.g. the time of creation).
		/// </summary>
		public static DataRecord GetTemplate()
		{
			DataRecord rec = new DataRecord();
			foreach (DataRecord col in Read("pragma table_info(OBJEKTE)"))
			{
				string value = col.GetString("DFLT_VALUE");
				rec[col.GetString("NAME").ToUpper()] = value.StartsWith("'") || double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double _) ? value.Trim('\'') : "";
			}
			return rec;
		}

		/// <summary>
		/// Codes of the profile, sorted.
		/// </summary>
		public static List<string> List(string strProf)
		{
			return Read("select CODE_NR from OBJEKTE where UNIQUEID=@p0 order by CODE_NR", Prof(strProf)).Select(r => r.GetString("CODE_NR")).ToList();
		}

		/// <summary>
		/// Catalogue entries of the profile, sorted by code.
		/// </summary>
		public static ScDbObjs Query(ObjectProfile oProf)
		{
			ScDbObjs list = new ScDbObjs();
			Query(list, oProf);
			return list;
		}

		public static void Query(ScDbObjs lstObjects, ObjectProfile oProf)
		{
			lstObjects.Clear();
			if (oProf != null)
				foreach (DataRecord rec in Read("select CODE_NR, TYPUS, PARENT_ID, FLAECHE from OBJEKTE where UNIQUEID=@p0 order by CODE_NR", oProf.ID))
					lstObjects.Add(new ScDbObj(oProf.ID, rec.GetString("CODE_NR"), rec.GetString("TYPUS"), rec.GetString("PARENT_ID"), rec["FLAECHE"]));
		}

		/// <summary>
		/// The named fields of every object of the profile, sorted by code.
		/// </summary>
		public static DataRecords Query(string strProf, string[] arrFields)
		{
			return Read("select " + FieldList(arrFields) + " from OBJEKTE where UNIQUEID=@p0 order by CODE_NR", Prof(strProf));
		}

		/// <summary>
		/// The named fields of the objects whose field strField holds oValue.
		/// </summary>
		public static DataRecords Query(string strProf, string strField, object oValue, string[] arrFields)
		{
			string[] where = ValidFields(new[] { strField });
			if (where.Length == 0) return new DataRecords();
			return Read("select " + FieldList(arrFields) + " from OBJEKTE where UNIQUEID=@p0 and " + where[0] + "=@p1 order by CODE_NR", Prof(strProf), oValue);
		}

		/// <summary>
		/// Values of the field strTarget of the objects whose field strField holds oValue.
		/// </summary>
		public static object[] Query(string strProf, string strField, object oValue, string strTarget)
		{
			string[] target = ValidFields(new[] { strTarget });
			if (target.Length == 0) return new object[0];
			return Query(strProf, strField, oValue, target).Select(r => r[target[0]]).ToArray();
		}

		/// <summary>
		/// UNIQUEID, CODE_NR and the named fields (all when none is named) of the listed codes, in
		/// their order; codes that do not exist are left out.
		/// </summary>
		public static DataRecords Query(ScCodes lstCodes, List<string> lstFields)
		{
			string[] fields = ValidFields(lstFields.ToArray()).Where(f => f != "UNIQUEID" && f != "CODE_NR").ToArray();
			string sql = "select UNIQUEID, CODE_NR" + (lstFields.Count == 0 ? ", *" : string.Concat(fields.Select(f => "," + f))) + " from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1";
			DataRecords records = new DataRecords();
			foreach (ScCode code in lstCodes) records.AddRange(Read(sql, code.Prof, code.Code));
			return records;
		}

		/// <summary>
		/// The catalogue of a profile as a tree: each category is followed by its entries, and the
		/// counter of every entry holds its depth (0 at the top). Entries whose parent is unknown
		/// stand at the top.
		/// </summary>
		public static ScDbObjs QueryTree(string strProf)
		{
			ScDbObjs all = Query(ObjectProfiles.Installed[strProf]);
			ILookup<string, ScDbObj> children = all.ToLookup(o => o.Parent);
			ScDbObjs tree = new ScDbObjs();
			HashSet<string> codes = new HashSet<string>(all.Select(o => o.Code));
			Action<ScDbObj, int> add = null;
			add = (o, level) =>
			{
				tree.Add(new ScDbObj(o.Prof, o.Code, o.Name, o.Parent, o.Type.ToInt(), level));
				foreach (ScDbObj child in children[o.Code]) if (child != o) add(child, level + 1);
			};
			foreach (ScDbObj o in all.Where(o => o.AtRoot || !codes.Contains(o.Parent))) add(o, 0);
			return tree;
		}

		/// <summary>
		/// Code of the top category that the object belongs to; null for an unknown code.
		/// </summary>
		public static string RootOf(string strProf, string strCode)
		{
			Dictionary<string, string> parents = Read("select CODE_NR, PARENT_ID from OBJEKTE where UNIQUEID=@p0", Prof(strProf)).ToDictionary(r => r.GetString("CODE_NR"), r => r.GetString("PARENT_ID"));
			if (strCode == null || !parents.ContainsKey(strCode)) return null;
			HashSet<string> seen = new HashSet<string> { strCode };
			while (!IsRoot(parents[strCode]) && parents.ContainsKey(parents[strCode]) && seen.Add(parents[strCode]))
				strCode = parents[strCode];
			return strCode;
		}

		/// <summary>
		/// Next free code beside strPartOfCode (see <see cref="ScDbObjs.GetNext"/>); the part
		/// itself in an empty profile.
		/// </summary>
		public static string GetNewCode(string strProf, string strPartOfCode)
		{
			ScDbObjs objs = new ScDbObjs();
			objs.Fill(Prof(strProf));
			return objs.Empty ? strPartOfCode : objs.GetNext(strPartOfCode);
		}

		#endregion

		#region Schreiben

		/// <summary>
		/// Stores the record as object of the profile: updates it when its CODE_NR exists, else
		/// inserts it. Fields that are no column of OBJEKTE are ignored.
		/// </summary>
		public static bool AppendOrUpdate(string strProf, DataRecord dr)
		{
			string code = dr == null ? null : dr.Where(p => p.Key.ToUpper() == "CODE_NR").Select(p => braraVia.Common.Convert.ToString(p.Value)).FirstOrDefault();
			if (string.IsNullOrEmpty(code)) return false;
			strProf = Prof(strProf);
			List<string> columns = ObjectProfiles.FieldNames;
			List<KeyValuePair<string, object>> values = dr.Where(p => columns.Contains(p.Key.ToUpper()) && p.Key.ToUpper() != "UNIQUEID" && p.Key.ToUpper() != "CODE_NR").ToList();
			List<object> args = new List<object> { strProf, code };
			args.AddRange(values.Select(p => p.Value));
			string[] names = values.Select(p => p.Key.ToUpper()).ToArray();
			string sql = Exists(strProf, code)
				? "update OBJEKTE set DATE_MODIFIED=datetime('now')" + string.Concat(names.Select((n, i) => "," + n + "=@p" + (i + 2))) + " where UNIQUEID=@p0 and CODE_NR=@p1"
				: "insert into OBJEKTE (UNIQUEID,CODE_NR" + string.Concat(names.Select(n => "," + n)) + ") values (@p0,@p1" + string.Concat(names.Select((n, i) => ",@p" + (i + 2))) + ")";
			return Execute(sql, args.ToArray()) == 1;
		}

		public static bool FieldPut(string strProf, string strCode, string strField, object oValue)
		{
			string[] field = ValidFields(new[] { strField });
			return field.Length == 1 && field[0] != "UNIQUEID" && field[0] != "CODE_NR"
				&& Execute("update OBJEKTE set " + field[0] + "=@p2, DATE_MODIFIED=datetime('now') where UNIQUEID=@p0 and CODE_NR=@p1", Prof(strProf), strCode, oValue) == 1;
		}

		public static bool Delete(string strProf, string strCode)
		{
			return Execute("delete from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1", Prof(strProf), strCode) > 0;
		}

		/// <summary>
		/// Deletes a category with everything below it.
		/// </summary>
		public static bool DeleteCategory(string strProf, string strCategory)
		{
			strProf = Prof(strProf);
			ILookup<string, string> children = Read("select CODE_NR, PARENT_ID from OBJEKTE where UNIQUEID=@p0", strProf).ToLookup(r => r.GetString("PARENT_ID"), r => r.GetString("CODE_NR"));
			HashSet<string> codes = new HashSet<string>();
			Queue<string> next = new Queue<string>(new[] { strCategory });
			while (next.Count > 0)
			{
				string code = next.Dequeue();
				if (codes.Add(code)) foreach (string child in children[code]) next.Enqueue(child);
			}
			return codes.Sum(code => Execute("delete from OBJEKTE where UNIQUEID=@p0 and CODE_NR=@p1", strProf, code)) > 0;
		}

		#endregion

		#region Dialoge

		/// <summary>
		/// Lets the user pick an object of the catalogue, starting at the given one. Folders and,
		/// unless the filter is ALL or Unknown, objects of another geometry cannot be picked.
		/// </summary>
		/// <returns>profile id and code, or an empty array when cancelled</returns>
		public static string[] SelectObject(string strProf, string strCode, GeometryType nFilter = GeometryType.ALL)
		{
			using (Form dlg = new Form { Text = "Objekt wählen", Size = new Size(320, 480), StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false })
			{
				ScObjSelector sel = new ScObjSelector { Dock = DockStyle.Fill };
				Button pbOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Enabled = false };
				Button pbCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
				ScDbObj chosen = null;
				// The selector loads a profile only while someone listens to SelectedProfileChanged.
				sel.SelectedProfileChanged += (s, e) => pbOk.Enabled = false;
				sel.SelectedObjectChanged += (s, e) =>
				{
					chosen = e.SelectedObject;
					pbOk.Enabled = chosen != null && chosen.Type != GeometryType.UndefinedOrFolder
						&& (nFilter == GeometryType.ALL || nFilter == GeometryType.Unknown || chosen.Type == nFilter);
				};
				sel.ObjectDblClicked += (s, e) => { if (pbOk.Enabled) dlg.DialogResult = DialogResult.OK; };
				dlg.Controls.AddRange(new Control[] { sel, pbOk, pbCancel });
				dlg.CancelButton = pbCancel;
				dlg.Load += (s, e) => sel.Initialize(Prof(strProf), strCode);
				return dlg.ShowDialog() == DialogResult.OK && chosen != null ? new[] { chosen.Prof, chosen.Code } : new string[0];
			}
		}

		/// <summary>
		/// Lets the user pick an object and gives a free code for a new object beside it (bUpper)
		/// or below it.
		/// </summary>
		/// <returns>profile id, new code and parent code, or null when cancelled</returns>
		public static string[] SelectNewCode(string strProf, string strExisting, bool bUpper)
		{
			string[] picked = SelectObject(strProf, strExisting);
			if (picked.Length != 2) return null;
			ScDbObj obj = QueryTree(picked[0]).FirstOrDefault(o => o.Code == picked[1]);
			string parent = bUpper && obj != null ? obj.Parent : picked[1];
			return new[] { picked[0], GetNewCode(picked[0], IsRoot(parent) ? picked[1] : parent), parent };
		}

		/// <summary>
		/// Writes all objects of the profile into a new Excel workbook, one row each, the field
		/// names in the first row.
		/// </summary>
		public static void ExportToExcel(ObjectProfile oProf)
		{
			List<string> fields = ObjectProfiles.FieldNames;
			DataRecords records = Query(oProf.ID, fields.ToArray());
			object excel = Microsoft.VisualBasic.Interaction.CreateObject("Excel.Application");
			Invoke(excel, "Visible", BindingFlags.SetProperty, true);
			object book = Invoke(Invoke(excel, "Workbooks", BindingFlags.GetProperty), "Add", BindingFlags.InvokeMethod, 1);
			object sheet = Invoke(Invoke(book, "Worksheets", BindingFlags.GetProperty), "Item", BindingFlags.GetProperty, 1);
			object cells = Invoke(sheet, "Cells", BindingFlags.GetProperty);
			for (int c = 0; c < fields.Count; c++)
			{
				Invoke(Invoke(cells, "Item", BindingFlags.GetProperty, 1, c + 1), "Value2", BindingFlags.SetProperty, fields[c]);
				for (int r = 0; r < records.Count; r++)
					Invoke(Invoke(cells, "Item", BindingFlags.GetProperty, r + 2, c + 1), "Value2", BindingFlags.SetProperty, records[r][fields[c]]);
			}
		}

		/// <summary>
		/// Lets the user choose preview files named after codes of the active profile, copies them
		/// into the profile's preview folder and enters them in the field PREVIEW.
		/// </summary>
		public static void ImportThumbnails()
		{
			ObjectProfile oProf = ObjectProfiles.ActiveProfile;
			if (oProf == null) return;
			using (OpenFileDialog dlg = new OpenFileDialog { Multiselect = true, Title = "Vorschaugrafiken importieren", Filter = "Vorschaugrafiken (*.dwg;*.png;*.jpg;*.bmp)|*.dwg;*.png;*.jpg;*.bmp|Alle Dateien (*.*)|*.*" })
			{
				if (dlg.ShowDialog() != DialogResult.OK) return;
				Directory.CreateDirectory(oProf.PreviewFolder);
				int count = 0;
				foreach (string file in dlg.FileNames)
				{
					string code = Path.GetFileNameWithoutExtension(file);
					if (!Exists(oProf.ID, code)) continue;
					File.Copy(file, Path.Combine(oProf.PreviewFolder, code + Path.GetExtension(file).ToUpper()), true);
					if (FieldPut(oProf.ID, code, "PREVIEW", code)) count++;
				}
				MessageBox.Show("Ich habe " + count + " von " + dlg.FileNames.Length + " Vorschaugrafiken in das Objektprofil \"" + oProf.Name + "\" übernommen, " + ScProduct.ScUserName + "!", "Vorschaugrafiken importieren");
			}
		}

		#endregion

		#region Datenbankzugriff

		internal static DataRecords Read(string strSql, params object[] args) { return ReadFrom(Database, strSql, args); }

		/// <summary>
		/// Rows of a query, the field names in upper case; NULL is read as "". The values are the
		/// parameters @p0, @p1, ...
		/// </summary>
		internal static DataRecords ReadFrom(string strFile, string strSql, params object[] args)
		{
			DataRecords records = new DataRecords();
			using (SQLiteConnection cnn = Open(strFile))
			using (SQLiteCommand cmd = Command(cnn, strSql, args))
			using (SQLiteDataReader reader = cmd.ExecuteReader())
				while (reader.Read())
				{
					DataRecord rec = new DataRecord();
					for (int i = 0; i < reader.FieldCount; i++) rec[reader.GetName(i).ToUpper()] = reader.IsDBNull(i) ? "" : reader.GetValue(i);
					records.Add(rec);
				}
			return records;
		}

		private static int Execute(string strSql, params object[] args)
		{
			using (SQLiteConnection cnn = Open(Database))
			using (SQLiteCommand cmd = Command(cnn, strSql, args))
				return cmd.ExecuteNonQuery();
		}

		private static SQLiteConnection Open(string strFile)
		{
			SQLiteConnection cnn = new SQLiteConnection("Data Source=" + strFile + ";FailIfMissing=True");
			cnn.Open();
			return cnn;
		}

		private static SQLiteCommand Command(SQLiteConnection cnn, string strSql, object[] args)
		{
			SQLiteCommand cmd = new SQLiteCommand(strSql, cnn);
			for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
			return cmd;
		}

		private static string Prof(string strProf) { return string.IsNullOrEmpty(strProf) ? ObjectProfiles.ActiveProfileID : strProf; }

		// Only names of real columns go into SQL text, so a field name can never inject SQL. The
		// columns are read again whenever a name is not among those known, since fields can be
		// added to OBJEKTE at run time.
		private static string[] ValidFields(string[] arrFields)
		{
			string[] fields = (arrFields ?? new string[0]).Where(f => f != null).Select(f => f.Trim().ToUpper()).Distinct().ToArray();
			if (fields.Any(f => !_Columns.Contains(f))) _Columns = ObjectProfiles.FieldNames;
			return fields.Where(_Columns.Contains).ToArray();
		}

		private static string FieldList(string[] arrFields)
		{
			string[] fields = ValidFields(arrFields);
			return fields.Length > 0 ? string.Join(",", fields) : "CODE_NR";
		}

		private static object Invoke(object oObj, string strName, BindingFlags flags, params object[] args)
		{
			return oObj.GetType().InvokeMember(strName, flags, null, oObj, args);
		}

		#endregion
	}
}
