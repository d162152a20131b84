// Stand-in for Microsoft Excel's automation server (EXCEL.EXE, ProgID Excel.Application): the
// workbooks, sheets, cells, fonts, columns and window that the product sets through late binding.
// Each sheet is written to a CSV file (";"-separated) in the temporary folder's "Excel" folder
// whenever a cell changes, so that a run can read what it was given. "EXCEL /regserver" enters
// it in the registry as Excel 2016, as the real program does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MSExcel
{
    [ProgId("Excel.Application")]
    public class Application
    {
        const string Clsid = "{00024500-0000-0000-C000-000000000046}";
        static int _Books;

        /// <summary>The folder the sheets are written to.</summary>
        public static string DefaultFilePath => Path.Combine(Path.GetTempPath(), "Excel");
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public Window ActiveWindow { get; } = new Window();

        internal static string NextBookName() => "Mappe" + ++_Books;

        public static int Main(string[] args)
        {
            if (args.Any(a => a.Equals("/regserver", StringComparison.OrdinalIgnoreCase))) Register();
            return 0;
        }

        /// <summary>Registers the program under its ProgID, with this file as its local server.</summary>
        public static void Register()
        {
            Set(@"Excel.Application\CurVer", "Excel.Application.16");
            Set(@"Excel.Application.16\CLSID", Clsid);
            Set(@"CLSID\" + Clsid + @"\LocalServer32", "\"" + typeof(Application).Assembly.Location + "\" /automation");
        }

        static void Set(string key, string value)
        {
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(key)) k.SetValue("", value);
        }
    }

    /// <summary>The same program under its versioned ProgID, as the registry's CurVer names it.</summary>
    [ProgId("Excel.Application.16")]
    public class Application16 : Application { }

    public class Workbooks
    {
        readonly List<Workbook> _Books = new List<Workbook>();
        public int Count => _Books.Count;
        /// <summary>A new workbook with one sheet (the template argument is not used).</summary>
        public Workbook Add(object template = null)
        {
            var book = new Workbook(Application.NextBookName());
            _Books.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        public Workbook(string name) { Name = name; Worksheets = new Sheets(this); Worksheets.Add(); }
        public string Name { get; }
        public Sheets Worksheets { get; }
    }

    public class Sheets
    {
        readonly Workbook _Book;
        readonly List<Worksheet> _Sheets = new List<Worksheet>();
        internal Sheets(Workbook book) { _Book = book; }
        public int Count => _Sheets.Count;
        /// <summary>A sheet by its 1-based number or its name.</summary>
        public Worksheet this[object index] => index is string name ? _Sheets.First(s => s.Name == name) : _Sheets[Convert.ToInt32(index) - 1];
        public Worksheet Add()
        {
            var sheet = new Worksheet(_Book, "Tabelle" + (_Sheets.Count + 1));
            _Sheets.Insert(0, sheet);
            return sheet;
        }
        internal void Remove(Worksheet sheet) => _Sheets.Remove(sheet);
    }

    public class Worksheet
    {
        readonly Workbook _Book;
        string _Name;
        internal readonly SortedDictionary<(int Row, int Col), object> Values = new SortedDictionary<(int, int), object>();
        internal Worksheet(Workbook book, string name) { _Book = book; _Name = name; Cells = new Range(this, 1, 1, int.MaxValue, int.MaxValue); }
        public string Name
        {
            get => _Name;
            set { File.Delete(FileName); _Name = value; Save(); }
        }
        public Range Cells { get; }
        public void Delete()
        {
            _Book.Worksheets.Remove(this);
            File.Delete(FileName);
        }
        internal string FileName => Path.Combine(Application.DefaultFilePath, _Book.Name + " - " + _Name + ".csv");

        /// <summary>Writes the used rows and columns, empty cells as empty fields.</summary>
        internal void Save()
        {
            Directory.CreateDirectory(Application.DefaultFilePath);
            int rows = Values.Count == 0 ? 0 : Values.Keys.Max(k => k.Row), cols = Values.Count == 0 ? 0 : Values.Keys.Max(k => k.Col);
            var lines = Enumerable.Range(1, rows).Select(r => string.Join(";", Enumerable.Range(1, cols).Select(c => Field(Values.TryGetValue((r, c), out object v) ? v : null))));
            File.WriteAllLines(FileName, lines);
        }

        static string Field(object v)
        {
            string s = Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
            return s.IndexOfAny(new[] { ';', '"', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>The "Range" property of a range: the cells between two addresses such as "A1" and "E10".</summary>
    public class RangeByAddress
    {
        [IndexerName("Range")]
        public Range this[string from, string to]
        {
            get
            {
                var me = (Range)this;
                (int r1, int c1) = Parse(from); (int r2, int c2) = Parse(to);
                return new Range(me.Sheet, me.Row + r1 - 1, me.Column + c1 - 1, r2 - r1 + 1, c2 - c1 + 1);
            }
        }

        static (int Row, int Col) Parse(string address)
        {
            int col = 0, i = 0;
            for (; i < address.Length && char.IsLetter(address[i]); i++) col = col * 26 + char.ToUpperInvariant(address[i]) - 'A' + 1;
            return (int.Parse(address.Substring(i)), col);
        }
    }

    /// <summary>A block of cells: one cell, a column or the whole sheet.</summary>
    public class Range : RangeByAddress
    {
        internal readonly Worksheet Sheet;
        internal readonly int Row, Column, RowCount, ColumnCount;
        internal Range(Worksheet sheet, int row, int col, int rows, int cols) { Sheet = sheet; Row = row; Column = col; RowCount = rows; ColumnCount = cols; }

        /// <summary>The cell at a 1-based row and column of the range.</summary>
        public Range this[int row, int col] => new Range(Sheet, Row + row - 1, Column + col - 1, 1, 1);
        public Columns Columns => new Columns(this);
        public Font Font { get; } = new Font();
        public object NumberFormat { get; set; }
        public object Value
        {
            get => Sheet.Values.TryGetValue((Row, Column), out object v) ? v : null;
            set { Sheet.Values[(Row, Column)] = value; Sheet.Save(); }
        }
        /// <summary>The value as given (a text beginning with "=" is a formula).</summary>
        public object Value2 { get => Value; set => Value = value; }
        public void AutoFit() { }
        public void Autofit() { }
    }

    public class Columns
    {
        readonly Range _Range;
        internal Columns(Range range) { _Range = range; }
        public int Count => _Range.ColumnCount;
        public Range this[int col] => new Range(_Range.Sheet, _Range.Row, _Range.Column + col - 1, _Range.RowCount, 1);
    }

    public class Font
    {
        public object Size { get; set; }
        public object Bold { get; set; }
    }

    public class Window
    {
        public int SplitRow { get; set; }
    }
}
