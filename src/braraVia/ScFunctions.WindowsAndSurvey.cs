/*
 * Exposes .NET helpers to AutoLISP through LispFunction entry points for survey work
 * (coordinate-system lookup, point import and export, TIN creation) and for Windows tasks
 * (clipboard, URL/HTML coding, images, fonts, sounds, windows, files, waiting). Each entry point
 * takes the raw ResultBuffer, logs it with WriteLog (the text-file reader skips this), checks the
 * count and type codes of its arguments, and passes them to a helper class such as
 * CoordinateSystem, SQLite, ImageFile, Fonts or Windows. A call with wrong arguments generally
 * returns null or false to LISP rather than raising an error. The entry points share no state, so
 * they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using braraVia.ADO;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.ScMath;
using braraVia.SelraTix;

using ApplicationServices = Autodesk.AutoCAD.ApplicationServices.Application;
using Convert = System.Convert;
using Exception = System.Exception;
using Process = System.Diagnostics.Process;

namespace braraVia
{
public partial class ScFunctions : IExtensionApplication
{
  #region LISP-Functions

  #region AutoCAD - Functions

  [LispFunction("autocad_survey_getcrs")]
  public static object LispAcSurveyGetCrs(ResultBuffer rb)
  {
    WriteLog("autocad_survey_getcrs", rb);
    // Takes no arguments; any argument list makes the function return nil.
    if(rb == null)
    {
      var crs_uri = String.Empty;
      var crs_epsg = String.Empty;
      // On success the list holds the URI and then the EPSG code, each only if non-empty, so LISP
      // may get one, two or zero strings.
      if(CoordinateSystem.GetCrs(Docs.CurrentDb, out crs_uri, out crs_epsg))
      {
        rb = new ResultBuffer();
        if(!String.IsNullOrEmpty(crs_uri)) rb.Add(new TypedValue((int)LispDataType.Text, crs_uri));
        if(!String.IsNullOrEmpty(crs_epsg)) rb.Add(new TypedValue((int)LispDataType.Text, crs_epsg));
        return rb;
      }
    }
    return null;
  }

  [LispFunction("autocad_survey_getsrs")]
  public static object LispAcSurveyGetSrs(ResultBuffer rb)
  {
    WriteLog("autocad_survey_getsrs", rb);
    if(rb == null)
    {
      var crs_uri = String.Empty;
      var crs_epsg = String.Empty;
      // An EPSG code wins over the URI and is returned directly as a GML-style attribute, for
      // example srsName="EPSG:25832".
      if(!CoordinateSystem.GetCrs(Docs.CurrentDb, out crs_uri, out crs_epsg)) return null;
      if(!String.IsNullOrEmpty(crs_epsg)) return "srsName=\"EPSG:"+crs_epsg+"\"";
      if(!String.IsNullOrEmpty(crs_uri))
      {
        // Splits the URI on '.', '/', '-' and '_' and rejoins the parts with SQL wildcards, so
        // "a.b/c-d_e" becomes "%a%b%c%d%e%" and matches the parts in order with anything between
        // them.
        var s = "%"+String.Join("%", crs_uri.Split(new Char[] { '.', '/', '-', '_' }))+"%";
        // Doubles embedded quotes, because the pattern is placed inside a double-quoted SQL string
        // literal.
        s = s.Replace("\"", "\"\"");
        var em = "";
        var crs_tab = SQLite.Select(Path.Combine(ScProduct.ScProductDb, "CRS.db"), "select srs from qry_crs where desc like \""+s+"\" or code like \""+s+"\"", ref em);
        // Only the first column of the first matching row is used. If nothing matches, the
        // function falls through to nil.
        if(crs_tab != null) if(crs_tab.Rows.Count > 0) { var o = crs_tab.Rows[0][0]; if(o != null) return o.ToString(); }
      }
    }
    return null;
  }

  [LispFunction("selratix_survey_importpoints")]
  public static void LispScSurveyImportPoints(ResultBuffer rb)
  {
    WriteLog("selratix_survey_importpoints", rb);
    if(rb == null)
    {
      // Starts the point-import program from the product BIN directory and brings its window to
      // the front by title. If the program file does not exist, nothing happens.
      var p = Path.Combine(ScProduct.GetDir("BIN"), "EG_Imppoints.exe");
      if(File.Exists(p))
      {
        Process.Start(p);
        Windows.WindowToTop("Punktimport");
      }
    }
  }

  [LispFunction("selratix_survey_exportpointstosqlite")]
  public static bool LispSQLiteExportPoints(ResultBuffer rb)
  {
    WriteLog("selratix_survey_exportpointstosqlite", rb);
    // Parses a nested LISP list into DataRecords using the depth counter p. Depth 1 is the outer
    // list, depth 2 is one record, depth 3 is one (name . value) entry, and depth 4 is one
    // coordinate row of an entry.
    if(rb != null)
    {
      var i = 0;
      var e = default(string);
      var t = rb.AsArray();
      // An optional leading text value is taken as e, the first argument to SQLite.ExportPoints,
      // and parsing then starts at index 1.
      if(t[0].TypeCode == (int)LispDataType.Text)
      {
        e = t[0].Value.ToString();
        i = 1;
      }
      var r = new DataRecords();
      var a = default(DataRecord);
      var c = default(Dictionary<Int32, Double[]>);
      var count = t.Length;
      var p = 0;
      var n = default(String);
      var v = default(Object);
      for(var j = i; j < count; j++)
      {
        switch(t[j].TypeCode)
        {
          case (int)LispDataType.ListBegin:
            p++;
            // A new record starts at depth 2. Each entry at depth 3 clears the pending name and
            // value. The first row at depth 4 creates the coordinate dictionary, and later rows of
            // the same entry add to it.
            if(p == 2) a = new DataRecord(); else if(p == 3) { n = null; v = null; } else if(p == 4) { if(c == null) c = new Dictionary<Int32, Double[]>(); }
            continue;
          case (int)LispDataType.DottedPair:
            // A dotted pair closes on this marker and not on ListEnd, so scalar entries such as
            // ("NAME" . "P1") are stored here, when depth drops back to 2.
            p--;
            if(p == 2 && n != null)
            {
              a.Add(n, v);
              n = null;
              v = null;
            }
            continue;
        }
        if(t[j].TypeCode == (int)LispDataType.ListEnd)
        {
          p--;
          // Reaching depth 0 ends the outer list; any values after it are ignored.
          if(p == 0) break;
          // At depth 1 a record is complete. It is kept only if it received at least one entry.
          if(a != null && p == 1) { if(a.Count > 0) r.Add(a); a = null; continue; }
          // A list-valued entry closes at depth 2 and is stored under its name as the whole
          // coordinate dictionary. An empty dictionary is not stored and is kept for the next
          // entry.
          if(a != null && p == 2 && c != null) { if(c.Count > 0) { a.Add(n, c); n = null; v = null; c = null; }; continue; }
          // Closing one coordinate row returns to depth 3. v is set so that later values in the
          // entry are not taken as a name or scalar.
          if(a != null && p == 3 && c != null) { if(c.Count > 0) v = c; continue; }
        }
        // The first text value of an entry becomes its name; any later text becomes the value.
        if(n == null && v == null && t[j].TypeCode == (int)LispDataType.Text) { n = t[j].Value.ToString(); continue; }
        switch(p)
        {
          case 4:
            // Each coordinate row is read as four consecutive items, an integer key followed by x,
            // y and z. For example, (3 10.0 20.0 1.5) stores key 3 with {10.0, 20.0, 1.5}. A
            // duplicate key raises an exception from Dictionary.Add.
            c.Add(Common.Convert.ToInt(t[j].Value), new Double[] { Common.Convert.ToDouble(t[j + 1].Value), Common.Convert.ToDouble(t[j + 2].Value), Common.Convert.ToDouble(t[j + 3].Value) });
            j += 3;
            break;
          default:
            // Only the first value after the name is kept; any further values in the same entry
            // are ignored.
            if(n != null & v == null)
            {
              switch(t[j].TypeCode)
              {
                case (int)LispDataType.Text:
                case (int)LispDataType.Int16:
                case (int)LispDataType.Int32:
                case (int)LispDataType.Double:
                case (int)LispDataType.Nil:
                case (int)LispDataType.T_atom:
                  // Int16 is widened to Int32, nil becomes null and T becomes true; text and
                  // doubles are kept unchanged.
                  if(t[j].TypeCode == (int)LispDataType.Int16) v = Convert.ToInt32(t[j].Value);
                  else if(t[j].TypeCode == (int)LispDataType.Nil) v = null;
                  else if(t[j].TypeCode == (int)LispDataType.T_atom) v = true;
                  else v =t[j].Value;
                  break;
              }
            }
            break;
        }
      }
      // Returns false when no record was collected, without calling the exporter.
      if(r != null) if(r.Count > 0) return SQLite.ExportPoints(e, r);
    }
    return false;
  }

  [LispFunction("selratix_tin_create")]
  public static void LispScTinCreate(ResultBuffer rb)
  {
    WriteLog("selratix_tin_create", rb);
    if(rb != null)
    {
      // Gathers every point first and triangulates once, after the transaction has finished.
      var points = new Point3dCollection();
      var coll = new TypedValueCollection(rb);
      TransactionHelper.Run(trans =>
      {
        Entity e;
        foreach(var v in coll)
        {
          switch(v.TypeCode)
          {
            // A 2D point is lifted to z = 0.
            case (int) LispDataType.Point2d:
              var p2d = (Point2d) v.Value;
              points.Add(new Point3d(p2d.X, p2d.Y, 0));
              break;
            case (int) LispDataType.Point3d:
              points.Add((Point3d) v.Value);
              break;
            // Entities given by ObjectId or SelectionSet are opened for read, and their points
            // come from Objects.GetPoints and are appended with Points.AddRange. Ids that do not
            // resolve to an Entity are skipped.
            case (int) LispDataType.ObjectId:
              e = trans.GetObject((ObjectId) v.Value, OpenMode.ForRead) as Entity;
              if(e != null)
              {
                var p = Objects.GetPoints(e, trans);
                if(p != null && p.Count > 0)
                  Points.AddRange(points, p);
              }
              break;
            case (int) LispDataType.SelectionSet:
              var ss = (SelectionSet) v.Value;
              foreach(var oid in ss.GetObjectIds())
              {
                e = trans.GetObject(oid, OpenMode.ForRead) as Entity;
                if(e != null)
                {
                  var p = Objects.GetPoints(e, trans);
                  if(p != null && p.Count > 0)
                    Points.AddRange(points, p);
                }
              }
              break;
          }
        }
      });
      // At least three points are needed for a triangle, so two or fewer points produce nothing.
      if(points != null && points.Count > 2)
        Faces.CreateTriangles(points);
    }
  }

  #endregion AutoCAD - Functions

  #region Windows - Clipboard

  [LispFunction("clipboard_text_get")]
  public static string LispScClipboardTextGet(ResultBuffer rb)
  {
    WriteLog("clipboard_text_get", rb);
    if(rb == null)
    {
      // Takes no arguments and returns the clipboard text through the local Clipboard class.
      return Clipboard.GetText();
    }
    return null;
  }

  [LispFunction("clipboard_text_set")]
  public static string LispScClipboardTextSet(ResultBuffer rb)
  {
    WriteLog("clipboard_text_set", rb);
    object tmp      = null;
    string value    = null;
    // Expects exactly one text argument. The same string is returned, or null if nothing was set.
    if(rb.Count() == 1 && (tmp = rb.GetItemValue(0, LispDataType.Text)) != null)
    {
      value = tmp.ToString();
      Clipboard.SetText(value);
    }

    return value;
  }

  #endregion Windows - Clipboard

  #region Windows - Common

  [LispFunction("url_decode")]
  public static string LispScUrlDecode(ResultBuffer rb)
  {
    WriteLog("url_decode", rb);
    if(rb != null)
    {
      TypedValue[] vals = rb.AsArray();
      if(vals.Length > 0 && vals[0].IsTypeOf(LispDataType.Text))
      {
        String s = vals[0].Value.ToString();
        // An empty string is returned at once without decoding. A non-text or missing argument
        // returns nil.
        if (s.Length > 0) return HttpUtility.UrlDecode(s);
        else return String.Empty;
      }
    }
    return null;
  }

  [LispFunction("url_encode")]
  public static string LispScUrlEncode(ResultBuffer rb)
  {
    WriteLog("url_encode", rb);
    if(rb != null)
    {
      TypedValue[] vals = rb.AsArray();
      if(vals.Length > 0 && vals[0].IsTypeOf(LispDataType.Text))
      {
        String s = vals[0].Value.ToString();
        // Same argument rules as url_decode; HttpUtility.UrlEncode encodes spaces as '+'.
        if (s.Length > 0) return HttpUtility.UrlEncode(s);
        else return String.Empty;
      }
    }
    return null;
  }

  #endregion Windows - Common

  #region Windows - Image

  [LispFunction("image_maketransparent")]
  public static bool LispScImageMakeTransparent(ResultBuffer rb)
  {
    WriteLog("image_maketransparent", rb);
    if(rb != null)
    {
      TypedValueCollection coll = new TypedValueCollection(rb);
      // Expects source path, destination path and red, green and blue as Int16. Each component
      // must lie in 0 to 255 for Color.FromArgb.
      if(coll[0].IsTypeOf(LispDataType.Text) && coll[1].IsTypeOf(LispDataType.Text) && coll[2].IsTypeOf(LispDataType.Int16) && coll[3].IsTypeOf(LispDataType.Int16) && coll[4].IsTypeOf(LispDataType.Int16))
      {
        var src = coll[0].Value.ToString ();
        var dest = coll[1].Value.ToString ();
        var r = Convert.ToInt32 (coll[2].Value);
        var g = Convert.ToInt32 (coll[3].Value);
        var b = Convert.ToInt32 (coll[4].Value);
        // The result of ImageFile.CreateTransparentImage is returned to LISP as is.
        var res = ImageFile.CreateTransparentImage (src, dest, Color.FromArgb(r, g, b));
        return res;
      }
    }
    return false;
  }

  #endregion Windows - Image

  #region Windows - Internet

  [LispFunction("html_decode")]
  public static string LispScHtmlDecode(ResultBuffer rb)
  {
    WriteLog("html_decode", rb);
    if(rb != null)
    {
      TypedValue[] vals = rb.AsArray();
      if(vals.Length > 0 && vals[0].IsTypeOf(LispDataType.Text))
      {
        String s = vals[0].Value.ToString();
        // Same argument rules as url_decode, but converts HTML entities back to characters.
        if (s.Length > 0) return HttpUtility.HtmlDecode (s);
        else return String.Empty;
      }
    }
    return null;
  }

  [LispFunction("html_encode")]
  public static string LispScHtmlEncode(ResultBuffer rb)
  {
    WriteLog("html_encode", rb);
    if(rb != null)
    {
      TypedValue[] vals = rb.AsArray();
      if(vals.Length > 0 && vals[0].IsTypeOf(LispDataType.Text))
      {
        String s = vals[0].Value.ToString();
        // Same argument rules as url_decode, but escapes characters such as '<' and '&' as HTML
        // entities.
        if (s.Length > 0) return HttpUtility.HtmlEncode (s);
        else return String.Empty;
      }
    }
    return null;
  }

  #endregion Windows - Internet

  #region Windows - Fonts

  [LispFunction("windows_fontpath")]
  public static string LispScWindowsFontPath(ResultBuffer rb)
  {
    WriteLog("windows_fontpath", rb);
    // With no arguments returns the fonts directory; with one text argument returns the file name
    // that Fonts.GetFontFileName reports for that font.
    if(rb == null)
    {
      return Fonts.Path;
    }
    else
    {
      object obj = null;
      if(rb.Count() == 1 && (obj = rb.GetItemValue(0, LispDataType.Text)) != null)
      {
        return Fonts.GetFontFileName(obj.ToString());
      }
      return null;
    }
  }

  [LispFunction("windows_fontinstalled")]
  public static bool LispScWindowsFontInstalled(ResultBuffer rb)
  {
    WriteLog("windows_fontinstalled", rb);
    object obj = null;
    // Expects exactly one text argument, the name passed to Fonts.IsInstalled.
    if(rb.Count() == 1 && (obj = rb.GetItemValue(0, LispDataType.Text)) != null)
    {
      return Fonts.IsInstalled(obj.ToString());
    }
    return false;
  }

  #endregion Windows - Fonts

  #region Windows - General

  [LispFunction("windows_playsound")]
  public static void LispScWindowsPlaySound(ResultBuffer rb)
  {
    WriteLog("windows_playsound", rb);
    // Accepts either a sound name or an Int16 code. Any other argument, or an unknown name or
    // code, plays the default beep.
    if(rb.Count() == 1)
    {
      object obj = null;
      if((obj = rb.GetItemValue(0, LispDataType.Text)) != null)
      {
        switch(obj.ToString())
        {
          case "OK": System.Media.SystemSounds.Beep.Play(); break;
          case "INFO": System.Media.SystemSounds.Asterisk.Play(); break;
          case "WARNING": System.Media.SystemSounds.Exclamation.Play(); break;
          case "ERROR": System.Media.SystemSounds.Hand.Play(); break;
          case "QUESTION": System.Media.SystemSounds.Question.Play(); break;
          default: System.Media.SystemSounds.Beep.Play(); break;
        }
      }
      else if((obj = rb.GetItemValue(0, LispDataType.Int16)) != null)
      {
        // Integer codes 1 to 4 map to Exclamation, Asterisk, Question and Hand; every other value
        // beeps.
        switch(Convert.ToInt16(obj))
        {
          case 1: System.Media.SystemSounds.Exclamation.Play(); break;
          case 2: System.Media.SystemSounds.Asterisk.Play(); break;
          case 3: System.Media.SystemSounds.Question.Play(); break;
          case 4: System.Media.SystemSounds.Hand.Play(); break;
          default: System.Media.SystemSounds.Beep.Play(); break;
        }
      } else System.Media.SystemSounds.Beep.Play();
    } else System.Media.SystemSounds.Beep.Play();
  }

  [LispFunction("windows_navigatetourl")]
  public static bool LispScWindowsNavigateToUrl(ResultBuffer rb)
  {
    WriteLog("windows_navigatetourl", rb);
    if(rb == null) return false;
    else
    {
      var vals = rb.AsArray();
      // Exactly one text argument is required; its value is passed to Windows.OpenURL unchanged.
      if(vals.Length == 1 && vals[0].TypeCode == (int)LispDataType.Text)
        return Windows.OpenURL (vals[0].Value.ToString ());
      else return false;
    }
  }

  [LispFunction("windows_newguid")]
  public static string LispScWindowsNewGUID(ResultBuffer rb)
  {
    WriteLog("windows_newguid", rb);
    // Takes no arguments and returns a new GUID in the default hyphenated form.
    if(rb == null)
      return Guid.NewGuid().ToString();
    return null;
  }

  [LispFunction("windows_readtextfile")]
  public static ResultBuffer LispScWindowsReadTextFile(ResultBuffer rb)
  {
    if(rb == null) return null;
    else
    {
      var vals = rb.AsArray();
      var l = vals.Length;
      // Accepts a path, an optional Int16 count passed as skip, and an optional Int16 or nil
      // passed as maxch. Both default to 0 when omitted.
      if(
        (l == 1 && vals[0].TypeCode == (int)LispDataType.Text) ||
        (l == 2 && vals[0].TypeCode == (int)LispDataType.Text && vals[1].TypeCode == (int)LispDataType.Int16) ||
        (l == 3 && vals[0].TypeCode == (int)LispDataType.Text && vals[1].TypeCode == (int)LispDataType.Int16 && (vals[2].TypeCode == (int)LispDataType.Int16 || vals[2].TypeCode == (int)LispDataType.Nil))
      )
      {
        var skip = 0;
        if(l > 1) skip = Convert.ToInt32(vals[1].Value);
        var maxch = 0;
        if(l > 2) maxch = Convert.ToInt32(vals[2].Value);
        var lines = FileSystem.ReadTextFile(vals[0].Value.ToString(), skip, maxch);
        var tvc = new TypedValueCollection();
        // The lines are wrapped in explicit list markers, so LISP receives a single list of
        // strings.
        tvc.AddListBegin();
        foreach(var s in lines) tvc.Add(new TypedValue((int)LispDataType.Text, s));
        tvc.AddListEnd();
        return tvc.ToResultBuffer();
      }
      else return null;
    }
  }

  [LispFunction("windows_setforegroundwindow")]
  public static bool LispScWindowToTop(ResultBuffer rb)
  {
    WriteLog("windows_setforegroundwindow", rb);
    if(rb != null)
    {
      var vals = rb.AsArray();
      // Exactly one text argument, a window title passed to Windows.WindowToTop.
      if(vals.GetLength(0) == 1 && vals[0].TypeCode == (int)LispDataType.Text)
      {
        var res = Windows.WindowToTop(vals [0].Value.ToString ());
        return res;
      }
      return false;
    }
    else return false;
  }

  [LispFunction("windows_getparentwindow")]
  public static object LispScGetParentWindow(ResultBuffer rb)
  {
    WriteLog("windows_getparentwindow", rb);
    if(rb.Count() == 1)
    {
      var vals = rb.AsArray();
      IntPtr hWnd = IntPtr.Zero;
      try
      {
        // The window is identified by its title text or by an Int16 or Int32 handle value. Any
        // other type leaves the handle at zero, and the function returns nil.
        switch(vals[0].TypeCode)
        {
          case (int)LispDataType.Text: hWnd = Windows.FindWindow (vals[0].Value.ToString ()); break;
          case (int)LispDataType.Int16: hWnd = new IntPtr ((Int32)Convert.ToInt16 (vals[0].Value)); break;
          case (int)LispDataType.Int32: hWnd = new IntPtr ((Int32)Convert.ToInt32 (vals[0].Value)); break;
        }
      }
      catch(Exception e)
      {
        String s = e.Message;
        hWnd = IntPtr.Zero;
      }
      if(hWnd != IntPtr.Zero)
      {
        var pwnd = Windows.GetParentWindow (hWnd);
        // The parent handle is widened to 64 bits before being turned into a typed value.
        return pwnd.ToInt64 ().ToTypedValue ();
      }
      return null;
    }
    else return null;
  }

  [LispFunction("windows_getwindowposition")]
  public static ResultBuffer LispScGetWindowPosition(ResultBuffer rb)
  {
    WriteLog("windows_getwindowposition", rb);
    if(rb.Count() == 1)
    {
      var vals = rb.AsArray();
      IntPtr hWnd = IntPtr.Zero;
      try
      {
        // Resolves the window in the same way as windows_getparentwindow.
        switch(vals[0].TypeCode)
        {
          case (int)LispDataType.Text: hWnd = Windows.FindWindow (vals[0].Value.ToString ()); break;
          case (int)LispDataType.Int16: hWnd = new IntPtr ((Int32)Convert.ToInt16 (vals[0].Value)); break;
          case (int)LispDataType.Int32: hWnd = new IntPtr ((Int32)Convert.ToInt32 (vals[0].Value)); break;
        }
      }
      catch(Exception e)
      {
        String s = e.Message;
        hWnd = IntPtr.Zero;
      }
      if(hWnd != IntPtr.Zero)
      {
        var wndpos = Windows.GetWindowPosition (hWnd);
        // The window rectangle is returned as left, bottom, right and top.
        return wndpos.Size.CreateResultBuffer ();
      }
      return null;
    }
    else return null;
  }

  [LispFunction("windows_starteditor")]
  public static bool LispScWindowsStartEditor(ResultBuffer rb)
  {
    WriteLog("windows_starteditor", rb);
    if(rb != null)
    {
      var vals = rb.AsArray();
      // Returns false without starting anything unless the single text argument names an existing
      // file.
      if(vals.Length == 1 && vals[0].TypeCode == (int)LispDataType.Text && File.Exists(vals[0].Value.ToString ()))
        return Windows.OpenNotepad(vals[0].Value.ToString ());
      else return false;
    }
    else return false;
  }

  [LispFunction("windows_startfile")]
  public static bool LispScWindowsStartFile(ResultBuffer rb)
  {
    WriteLog("windows_startfile", rb);
    if(rb != null)
    {
      var vals = rb.AsArray();
      // Same argument rules as windows_starteditor, but the file is handed to Windows.OpenFile.
      if(vals.Length == 1 && vals[0].TypeCode == (int)LispDataType.Text && File.Exists(vals[0].Value.ToString ()))
        return Windows.OpenFile(vals[0].Value.ToString ());
      else return false;
    }
    else return false;
  }

  [LispFunction("windows_string_tolower")]
  public static string LispScWindowsStringToLower(ResultBuffer rb)
  {
    WriteLog("windows_string_tolower", rb);
    if(rb == null) return null;
    else
    {
      var vals = rb.AsArray();
      if(vals.Length == 1 && vals[0].TypeCode == (int)LispDataType.Text)
      {
        // Needs exactly one text argument; an empty string is returned unchanged.
        if(vals[0].Value.ToString() == "") return "";
        else return vals[0].Value.ToString().ToLower();
      }
      else return null;
    }
  }

  [LispFunction("windows_thumbnail")]
  public static string LispScWindowsThumbnail(ResultBuffer rb)
  {
    WriteLog("windows_thumbnail", rb);
    if(rb == null) return null;
    else
    {
      var vals = rb.AsArray();
      var l    = vals.Length;
      // One argument uses size 100, and two arguments take the size as an integer. With three
      // arguments the second text value is passed as the third parameter of CreateThumbnail and
      // the size comes last.
      if(l == 1 && vals[0].TypeCode == (int)LispDataType.Text)
        return ImageFile.CreateThumbnail (vals[0].Value.ToString (), 100);
      else if(l == 2 && vals[0].TypeCode == (int)LispDataType.Text && (vals[1].TypeCode == (int)LispDataType.Int32 || vals[1].TypeCode == (int)LispDataType.Int16))
        return ImageFile.CreateThumbnail (vals[0].Value.ToString (), Convert.ToInt32(vals[1].Value));
      else if(l == 3 && vals[0].TypeCode == (int)LispDataType.Text && vals[1].TypeCode == (int)LispDataType.Text && (vals[2].TypeCode == (int)LispDataType.Int32 || vals[2].TypeCode == (int)LispDataType.Int16))
        return ImageFile.CreateThumbnail (vals[0].Value.ToString (), Convert.ToInt32(vals[2].Value), vals[1].Value.ToString ());
      else return null;
    }
  }

  [LispFunction("windows_wait")]
  public static bool LispScWindowsWait(ResultBuffer rb)
  {
    WriteLog("windows_wait", rb);
    if(rb != null)
    {
      var vals = rb.AsArray();
      // The single Int16 argument is passed to Thread.Sleep as milliseconds, so the longest wait
      // is 32767 ms. It blocks the calling thread for that time.
      if(vals.Length == 1 && vals[0].TypeCode == (int)LispDataType.Int16)
      {
        Thread.Sleep(Convert.ToInt32(vals[0].Value));
        return true;
      }
    }
    return false;
  }

  #endregion Windows - General

  #endregion LISP-Functions
}
}
