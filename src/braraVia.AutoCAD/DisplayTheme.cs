/*
 * Loads display theme colors from an XML file into a named collection, looks them up by name,
 * renders them as an HTML table, and recolors WinForms controls with fixed dark shades. FromFile
 * creates a DisplayTheme whose theme comes from the file name. It parses each Color element
 * through the hex or rgba constructor of DisplayThemeColor and adds the result. Lookups then go
 * through Keys, Get, the indexer or Values. WebDocument joins one WebEntry row per color,
 * CreateWebDocument writes that text to a temp file, and the ApplyTheme extensions walk a form's
 * control tree, swapping default system colors for the fixed shades.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace braraVia.AutoCAD
{
    public class DisplayTheme
    {
        /// <summary>
        /// These are exact file names without a folder. FromFile maps them to DarkTheme and
        /// LightTheme, and any other name yields BadTheme.
        /// </summary>
        public const string DarkThemeFile = "DarkTheme.xbel";
        public const string LightThemeFile = "LightTheme.xbel";

        /// <summary>
        /// Colors are kept in the order added and duplicate names are kept too. Get returns the
        /// first match for a name, while Values keeps the last.
        /// </summary>
        private List<DisplayThemeColor> _Colors;
        private Dictionary<string, Color> _Values;
        /// <summary>
        /// Keys and Values are filled on their first read from the colors present at that moment,
        /// then returned as they are on later reads.
        /// </summary>
        private string[] _Keys;

        public ColorThemeEnum Theme { get; private set; }

        /// <summary>
        /// An unknown name gives Color.Empty, whose components are all zero (alpha 0 included),
        /// instead of throwing.
        /// </summary>
        public Color this[string key] {
            get {
                return Has(key) ? Get(key).Color : Color.Empty;
            }
        }

        public string CreateWebDocument()
        {
            // The file is named after the theme, e.g. DarkTheme gives "DarkTheme.html" in the temp
            // folder. FileMode.Create replaces an earlier file of that name, and the full path is
            // returned.
            string strResult = Path.Combine(Path.GetTempPath(), Theme.ToString() + ".html");
            using (FileStream oFS = new FileStream(strResult, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
                using (StreamWriter oWriter = new StreamWriter(oFS, Encoding.Default)) {
                    oWriter.Write(WebDocument);
                    oWriter.Close();
                }
                oFS.Close();
            }
            return strResult;
        }

        public DisplayTheme (ColorThemeEnum nTheme)
        {
            Theme = nTheme;
            _Colors = new List<DisplayThemeColor>();
        }

        public void Add (DisplayThemeColor color)
        {
            _Colors.Add(color);
        }

        /// <summary>
        /// Matches the exact, case-sensitive name. An absent name returns a new placeholder with
        /// BadTheme and Color.Empty, so callers get a value rather than null or an exception.
        /// </summary>
        public DisplayThemeColor Get (string key)
        {
            if (Has(key))
                return _Colors.FirstOrDefault(oItem => oItem.Name == key);
            else
                return new DisplayThemeColor(ColorThemeEnum.BadTheme, key);
        }

        public bool Has (string key)
        {
            // Each call scans the cached Keys array linearly.
            return Keys.Contains(key);
        }

        /// <summary>
        /// Names come in insertion order, and duplicates are included.
        /// </summary>
        public string[] Keys {
            get {
                if (_Keys == null)
                    _Keys = _Colors.Select(oItem => oItem.Name).ToArray();
                return _Keys;
            }
        }

        public Dictionary<string, Color> Values {
            get {
                if (_Values == null) {
                    _Values = new Dictionary<string, Color>();
                    foreach (DisplayThemeColor oItem in _Colors) {
                        // A later color with the same name overwrites the earlier one, so the last
                        // one wins.
                        if (_Values.ContainsKey(oItem.Name))
                            _Values[oItem.Name] = oItem.Color;
                        else
                            _Values.Add(oItem.Name, oItem.Color);
                    }
                }
                return _Values;
            }
        }

        /// <summary>
        /// Only the file name decides the theme kind. A missing file returns an empty theme. A read
        /// or XML error is swallowed, and the colors added before it are returned.
        /// </summary>
        public static DisplayTheme FromFile (string strFile)
        {
            ColorThemeEnum nTheme = ColorThemeEnum.BadTheme;
            if (Path.GetFileName(strFile) == DarkThemeFile)
                nTheme = ColorThemeEnum.DarkTheme;
            else if (Path.GetFileName(strFile) == LightThemeFile)
                nTheme = ColorThemeEnum.LightTheme;
            DisplayTheme oResult = new DisplayTheme(nTheme);
            if (File.Exists(strFile))
            {
                try {
                    using (FileStream oFS = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        XmlReaderSettings oSettings = new XmlReaderSettings();
                        // A DOCTYPE is skipped instead of stopping the load, which is what the
                        // default Prohibit setting would do.
                        oSettings.DtdProcessing = DtdProcessing.Ignore;
                        oSettings.IgnoreComments = true;
                        using (XmlReader oReader = XmlReader.Create(oFS, oSettings)) {
                            XmlDocument oDoc = new XmlDocument();
                            oDoc.Load(oReader);
                            // This collects Color elements at any depth, in document order.
                            XmlNodeList oNodes = oDoc.GetElementsByTagName("Color");
                            if (oNodes.Count > 0) {
                                foreach (XmlNode oNode in oNodes) {
                                    // A Color element without a name attribute throws here,
                                    // outside the inner try, so the outer catch ends the whole
                                    // load.
                                    string strName = oNode.Attributes["name"].InnerText;
                                    // Only the last child decides the format, e.g. <Color
                                    // name="Grid"><hex value="#FF8000"/></Color> is read as hex.
                                    XmlNode oChild = oNode.ChildNodes[oNode.ChildNodes.Count - 1];
                                    // A bad value, such as a missing attribute or a non-numeric or
                                    // out-of-range number, skips only that color. A last child
                                    // with any other name adds nothing.
                                    try {
                                        if (oChild.LocalName == "rgba")
                                            oResult.Add(new DisplayThemeColor(nTheme, strName, oChild.Attributes["r"].InnerText, oChild.Attributes["g"].InnerText, oChild.Attributes["b"].InnerText, oChild.Attributes["a"].InnerText));
                                        else if (oChild.LocalName == "hex")
                                            oResult.Add(new DisplayThemeColor(nTheme, strName, oChild.Attributes["value"].InnerText));
                                    }
                                    catch (Exception Ex)
                                    {
                                        string strMsg = Ex.Message;
                                    }
                                }
                            }
                            oReader.Close();
                        }
                        oFS.Close();
                    }
                }
                catch
                {
                }
            }
            return oResult;
        }

        public string WebDocument
        {
            get {
                // Builds an HTML 4.01 page with a title row, a header row and one WebEntry row per
                // color.
                String strResult = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\"\r\n\"http://www.w3.org/TR/html4/loose.dtd\"><html><head><title>Themenfarben " + Theme.ToString() + "</title>\r\n";
                strResult += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
                strResult += "<style type=\"text/css\">";
                strResult += "td {";
                strResult += "\tfont-family: Verdana, Arial, Helvetica, sans-serif;";
                strResult += "\tfont-size: small;";
                strResult += "}";
                strResult += "th {";
                strResult += "\tfont-family: Verdana, Arial, Helvetica, sans-serif;";
                strResult += "\tfont-weight: bold;";
                strResult += "\tfont-size: small;";
                strResult += "\tbackground-color: #EFEFEF;";
                strResult += "}";
                strResult += "</style>";
                strResult += "</head><body><table width=\"600px\"  border=\"0\" cellpadding=\"5\">\r\n";
                strResult += "<tr><th colspan=\"6\">Themenfarben &quot;" + Theme.ToString() + "&quot; </th></tr>\r\n";
                strResult += "<tr><th>Name</th><th>Transparenz</th><th>OLE-Farbe</th><th>RGB</th><th>Web</th><th width=\"100px\">Farbe</th></tr>\r\n";
                // Sorting a copy leaves _Colors in insertion order.
                List<DisplayThemeColor> oList = _Colors.ToList();
                oList.Sort((o1, o2) => {
                    // String.CompareTo compares by the current culture, not ordinally.
                    return o1.Name.CompareTo(o2.Name);
                });
                foreach (DisplayThemeColor oColor in oList)
                    strResult += oColor.WebEntry + "\r\n";
                strResult += "</table></body></html>";
                return strResult;
            }
        }
    }

    /// <summary>
    /// A named color of one theme, plus its derived OLE, Win32, RGB and HTML forms, which WebEntry
    /// puts in one table row.
    /// </summary>
    public struct DisplayThemeColor
    {
        public ColorThemeEnum Theme { get; private set; }
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public int OLEColor { 
            get {
                return ColorTranslator.ToOle(Color);
            }
        }
        public string RGBColor {
            get {
                return Color.R.ToString() + "," + Color.G.ToString() + "," + Color.B.ToString();
            }
        }
        public string WebColor {
            get {
                return ColorTranslator.ToHtml(Color);
            }
        }
        public int WinColor {
            get {
                return ColorTranslator.ToWin32(Color);
            }
        }
        public string WebEntry {
            get {
                // The transparency cell shows alpha and its percentage, e.g. A=128 gives "128
                // (50.2%)" because 128/255*100 ≈ 50.196, shown with at most one decimal. The last
                // cell uses WebColor as its background.
                return "<tr><td>" + Name + "</td><td>" + Color.A.ToString() + " (" + string.Format("{0:0.#}", Color.A / 255.0 * 100.0) + "%)</td><td>" + OLEColor.ToString() + "</td><td>" + RGBColor + "</td><td>" + WebColor + "</td><td bgcolor=\"" + WebColor + "\">&nbsp;</td></tr>";
            }
        }

        /// <summary>
        /// Formats two uppercase hex digits, e.g. 10 gives "0A".
        /// </summary>
        private static string ToString(int nValue)
        {
            return nValue.ToString("X2");
        }

        private static int Parse(string color, int start)
        {
            // Reads the two hex characters at start. It throws if fewer than two remain or they
            // are not hex digits.
            return int.Parse(color.Substring(start, 2), NumberStyles.HexNumber);
        }

        public DisplayThemeColor (ColorThemeEnum theme, string name)
        {
            // A struct constructor must assign every field before it may set auto-properties, and
            // resetting this to its default does that.
            this = new DisplayThemeColor();
            Theme = theme;
            Name = name;
            Color = Color.Empty;
        }

        public DisplayThemeColor (ColorThemeEnum theme, string name, string color) : this(theme, name)
        {
            Color = Color.Empty;
            // Accepts forms like "#ff8000", which becomes "FF8000" and gives R=255, G=128, B=0
            // with alpha 255, or "0x80FF0000", which becomes "80FF0000" and gives A=128, R=255,
            // G=0, B=0.
            color = color.ToUpper();
            if (color.Contains('X'))
                color = color.Substring(color.IndexOf('X') + 1);
            else
                color = color.Replace("#", string.Empty);
            // Eight digits are read as AARRGGBB. Any other length uses the first six as RRGGBB
            // with full opacity, and fewer than six digits throws.
            if (color.Length == 8)
                Color = Color.FromArgb(Parse(color, 0), Parse(color, 2), Parse(color, 4), Parse(color, 6));
            else
                Color = Color.FromArgb(Parse(color, 0), Parse(color, 2), Parse(color, 4));
        }
        
        public DisplayThemeColor (ColorThemeEnum theme, string name, string red, string green, string blue, string alpha = "255") : this(theme, name)
        {
            // Takes decimal strings, with alpha passed first to FromArgb. Non-numeric text throws
            // FormatException, and a value outside 0–255 throws ArgumentException.
            Color = Color.FromArgb(int.Parse(alpha), int.Parse(red), int.Parse(green), int.Parse(blue));
        }

        public override string ToString()
        {
            return Name + " " + WebColor;
        }
    }

    public static class DisplayThemeExtension
    {
        private const bool isAvailable = false;
        /// <summary>
        /// The fixed shades are a dark gray background, a slightly lighter gray for editable areas
        /// and grid lines, and white text.
        /// </summary>
        private static Color bgcolor = Color.FromArgb(92, 92, 92);
        private static Color edcolor = Color.FromArgb(102, 102, 102);
        private static Color txcolor = Color.FromArgb(255, 255, 255);

        public static bool ThemeAvailable {
            get {
                return (AcadApp.AcadRel >= 20 ? false : false) && isAvailable;
            }
        }

        /// <summary>
        /// Sets the form background, then recolors its child controls. Nothing changes unless
        /// ThemeAvailable is true.
        /// </summary>
        public static void ApplyTheme(this ContainerControl oForm)
        {
            if (ThemeAvailable)
            {
                DisplayTheme oTheme = AcadApp.GetActiveTheme();
                oForm.BackColor = bgcolor;
                oForm.Controls.ApplyTheme();
            }
        }

        /// <summary>
        /// Buttons and other plain controls are recolored only while they still carry the default
        /// system colors, so colors set explicitly are kept. Only the final branch recurses into
        /// child controls, so children of buttons, grids and text boxes are not visited.
        /// </summary>
        public static void ApplyTheme(this Control.ControlCollection oColl)
        {
            if (ThemeAvailable)
            {
                foreach (Control oCnt in oColl)
                {
                    if (oCnt is Button)
                    {
                        Button oButton = (Button) oCnt;
                        // With visual styles on, a button paints its styled background instead of
                        // BackColor.
                        oButton.UseVisualStyleBackColor = false;
                        if (oCnt.BackColor == Color.FromKnownColor(KnownColor.Control))
                            oCnt.BackColor = bgcolor;
                        if (oCnt.ForeColor == Color.FromKnownColor(KnownColor.ControlText))
                            oCnt.ForeColor = txcolor;
                        oButton.UseVisualStyleBackColor = false;
                    }
                    else if (oCnt is DataGridView)
                    {
                        DataGridView oView = (DataGridView) oCnt;
                        // Grids and text boxes get the theme colors whatever they had before.
                        oView.BackgroundColor = bgcolor;
                        oView.GridColor = edcolor;
                        oView.ForeColor = txcolor;
                    }
                    else if (oCnt is TextBox)
                    {
                        TextBox oText = (TextBox) oCnt;
                        oText.BackColor = edcolor;
                        oText.ForeColor = txcolor;
                    }
                    else
                    {
                        // Control is the usual surface color and Window the usual editable-area
                        // color, so they map to the background and edit shades.
                        if (oCnt.BackColor == Color.FromKnownColor(KnownColor.Control))
                            oCnt.BackColor = bgcolor;
                        else if (oCnt.BackColor == Color.FromKnownColor(KnownColor.Window))
                            oCnt.BackColor = edcolor;
                        if (oCnt.ForeColor == Color.FromKnownColor(KnownColor.ControlText))
                            oCnt.ForeColor = txcolor;
                        if (oCnt.Controls != null && oCnt.Controls.Count > 0)
                            ApplyTheme(oCnt.Controls);
                    }
                }
            }
        }
    }
}
