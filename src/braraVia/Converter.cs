using braraVia.Analyse;

namespace braraVia.Forms
{
    /// <summary>Settings values as text: "1"/"True" and "0"/"False".</summary>
    public static class Converter
    {
        public static bool CSVToBool(object oValue) { return Std.CSVToBool(System.Convert.ToString(oValue)); }

        public static string BoolToCSV(bool bValue) { return bValue ? "1" : "0"; }
    }
}

namespace braraVia.Forms
{
    public static class ColumnHeaderCollectionExtension
    {
        /// <summary>Adds a column by key, text, width and alignment.</summary>
        public static System.Windows.Forms.ColumnHeader Add(this System.Windows.Forms.ListView.ColumnHeaderCollection oCols, string strKey, string strText, int nWidth, System.Windows.Forms.HorizontalAlignment nAlign)
        {
            return oCols.Add(strKey, strText, nWidth, nAlign, -1);
        }
    }
}
