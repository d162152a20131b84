// Stand-in for OpenOffice Calc's automation server (scalc.exe, ProgID com.sun.star.ServiceManager):
// the service manager, desktop, spreadsheet documents, sheets, cells, columns and controller that
// the product uses through late binding. Each sheet is written to a CSV file (";"-separated) in the
// temporary folder's "OOCalc" folder whenever a cell changes, so that a run can read what it was
// given. "scalc /regserver" enters it in the registry as OpenOffice 6.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

[assembly: AssemblyTitle("OpenOffice")]

namespace OpenOffice
{
    [ProgId("com.sun.star.ServiceManager")]
    public class ServiceManager
    {
        /// <summary>The folder the sheets are written to.</summary>
        public static string DefaultFilePath => Path.Combine(Path.GetTempPath(), "OOCalc");

        public object Bridge_GetStruct(string name) => name == "com.sun.star.beans.PropertyValue" ? new PropertyValue() : null;
        public object createInstance(string name) => name == "com.sun.star.frame.Desktop" ? new Desktop() : null;

        public static int Main(string[] args)
        {
            if (args.Any(a => a.Equals("/regserver", StringComparison.OrdinalIgnoreCase))) Register();
            return 0;
        }

        /// <summary>Registers the Calc document class with this file as its server.</summary>
        public static void Register()
        {
            Set(@"soffice.StarCalcDocument\CurVer", "soffice.StarCalcDocument.6");
            Set(@"soffice.StarCalcDocument.6\CLSID", "{7B342DC4-139A-4A46-8A93-DB0827CCEE9C}");
            Set(@"soffice.StarCalcDocument.6\protocol\StdFileEditing\server", "\"" + typeof(ServiceManager).Assembly.Location + "\"");
        }

        static void Set(string key, string value)
        {
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(key)) k.SetValue("", value);
        }
    }

    public class PropertyValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Desktop
    {
        static int _Docs;
        /// <summary>A new spreadsheet for "private:factory/scalc"; other files cannot be opened here.</summary>
        public object LoadComponentFromURL(string url, string target, int flags, object[] args) =>
            url == "private:factory/scalc" ? new SpreadsheetDocument("Unbenannt" + ++_Docs) : null;
    }

    public class SpreadsheetDocument
    {
        internal readonly string Name;
        internal SpreadsheetDocument(string name) { Name = name; Sheets = new Spreadsheets(); Sheets.InsertByIndex(0, new Spreadsheet(this) { Name = "Tabelle1" }); }
        public Spreadsheets Sheets { get; }
        public Controller CurrentController { get; } = new Controller();
        public object CreateInstance(string name) => name == "com.sun.star.sheet.Spreadsheet" ? new Spreadsheet(this) : null;
    }

    public class Spreadsheets
    {
        readonly List<Spreadsheet> _Sheets = new List<Spreadsheet>();
        public int Count => _Sheets.Count;
        public Spreadsheet GetByIndex(int index) => _Sheets[index];
        /// <summary>
        /// A name not in the list throws InvalidOperationException here, while Calc's getByName
        /// throws NoSuchElementException.
        /// </summary>
        public Spreadsheet GetByName(string name) => _Sheets.First(s => s.Name == name);
        public bool HasByName(string name) => _Sheets.Any(s => s.Name == name);
        public void InsertByIndex(int index, Spreadsheet sheet) { _Sheets.Insert(index, sheet); sheet.Save(); }
        public void InsertByName(string name, Spreadsheet sheet) { sheet.Name = name; InsertByIndex(_Sheets.Count, sheet); }
        public void RemoveByName(string name) { Spreadsheet s = GetByName(name); _Sheets.Remove(s); File.Delete(s.FileName); }
    }

    public class Spreadsheet
    {
        readonly SpreadsheetDocument _Doc;
        string _Name = "";
        internal readonly SortedDictionary<(int Col, int Row), object> Values = new SortedDictionary<(int, int), object>();
        internal Spreadsheet(SpreadsheetDocument doc) { _Doc = doc; }
        public string Name
        {
            get => _Name;
            set { if (_Name != "") File.Delete(FileName); _Name = value; Save(); }
        }
        /// <summary>The cell at a 0-based column and row.</summary>
        public Cell GetCellByPosition(int col, int row) => new Cell(this, col, row);
        public Columns Columns => new Columns();
        /// <summary>
        /// The range ignores its bounds, and neither its columns nor the sheet's are tied to the
        /// sheet, so setting OptimalWidth on them changes no column, unlike Calc.
        /// </summary>
        public CellRange GetCellRangeByPosition(int left, int top, int right, int bottom) => new CellRange();
        internal string FileName => Path.Combine(ServiceManager.DefaultFilePath, _Doc.Name + " - " + _Name + ".csv");

        /// <summary>Writes the used rows and columns, empty cells as empty fields.</summary>
        internal void Save()
        {
            if (_Name == "") return;
            Directory.CreateDirectory(ServiceManager.DefaultFilePath);
            int rows = Values.Count == 0 ? 0 : Values.Keys.Max(k => k.Row) + 1, cols = Values.Count == 0 ? 0 : Values.Keys.Max(k => k.Col) + 1;
            var lines = Enumerable.Range(0, rows).Select(r => string.Join(";", Enumerable.Range(0, cols).Select(c => Field(Values.TryGetValue((c, r), out object v) ? v : null))));
            File.WriteAllLines(FileName, lines);
        }

        static string Field(object v)
        {
            string s = Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
            return s.IndexOfAny(new[] { ';', '"', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

    public class Cell
    {
        readonly Spreadsheet _Sheet;
        readonly int _Col, _Row;
        readonly Dictionary<string, object> _Props = new Dictionary<string, object>();
        internal Cell(Spreadsheet sheet, int col, int row) { _Sheet = sheet; _Col = col; _Row = row; }
        public string String { get => Convert.ToString(Value, CultureInfo.InvariantCulture); set => Value = value; }
        public object Value
        {
            // An empty cell gives null here, while Calc's cell value is 0 for an empty cell.
            get => _Sheet.Values.TryGetValue((_Col, _Row), out object v) ? v : null;
            set { _Sheet.Values[(_Col, _Row)] = value; _Sheet.Save(); }
        }
        /// <summary>
        /// The number format is kept only on this Cell object and never reaches the stored value or
        /// the CSV file, while Calc applies it to the cell.
        /// </summary>
        public object NumberFormat { get; set; }
        /// <summary>Character and cell properties such as CharHeight and CharWeight.</summary>
        public void SetPropertyValue(string name, object value) { _Props[name] = value; }
    }

    public class CellRange
    {
        public Columns Columns => new Columns();
    }

    public class Columns
    {
        public bool OptimalWidth { get; set; }
        public Column GetByIndex(int index) => new Column();
    }

    public class Column
    {
        public bool OptimalWidth { get; set; }
    }

    public class Controller
    {
        /// <summary>
        /// Both methods do nothing here, while Calc's controller splits the view at that cell and
        /// switches the shown sheet.
        /// </summary>
        public void SplitAtPosition(int col, int row) { }
        public void SetActiveSheet(object sheet) { }
    }
}
