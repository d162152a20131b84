/*
 * Static helpers on the SCStd partial class cover four jobs: comparing and synchronising rows of
 * the OBJEKTE table, reading and writing profile data, exchanging licence data with a licence
 * server over HTTP, and applying pending SQL update scripts. Every database path is built from
 * GetDBKDir(), and every SQL text value passes through EscapeSQLText before being placed in a
 * quoted literal. GetDifferences and CreateUpdateStatement work as a pair: the first produces
 * "old|new" pairs per field, and the second turns the new halves into one UPDATE statement. The
 * three network methods share the same proxy set-up from the ONLINE user settings and log errors
 * instead of throwing. ChkSQLUpdate only starts the update routine when update_*.sql files exist
 * in the database directory.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using HPC = JalviNia;

namespace SCStandard
{
public partial class SCStd
{

#region Programsetup
    /// <summary>
    /// Managed mirror of the Win32 SHFILEINFO structure; sequential layout keeps the field order
    /// the native shell API expects when the struct is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// ByValTStr with SizeConst embeds the string as a fixed-size character buffer inside the
        /// struct instead of a pointer, so the struct size matches the native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    };

    // Konstanten
    private const int SHGFI_ICON = 0x100;
#endregion Programsetup

    /// <summary>
    /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's becomes
    /// it''s; null is passed back unchanged rather than throwing.
    /// </summary>
    private static string EscapeSQLText(string Value)
    {
        return Value == null ? Value : Value.Replace("'", "''");
    }

   #region Produktupdate
    /// <summary>
    /// Compares two OBJEKTE rows with the same CODE_NR field by field and returns one entry per
    /// differing field, keyed by field name, with the value "value1|value2"; it returns an empty
    /// list when either row is missing.
    /// </summary>
    public static List<KeyValuePair<string, string>> GetDifferences(string UniqueID1, string UniqueID2, string CodeNr)
    {
        List<KeyValuePair<string, string>> DiffFields = new List<KeyValuePair<string, string>>();

        // The field list comes from the table structure, and the key and timestamp columns are
        // then cut out; Replace only removes a name that is directly followed by a comma.
        string Fieldlist = SelveDor.SQLiteTable.GetFieldList(SCStd.GetDBKDir() + @"SCObjects.db", "OBJEKTE", true);
        Fieldlist = Fieldlist.Replace("UNIQUEID,", "");
        Fieldlist = Fieldlist.Replace("CODE_NR,", "");
        Fieldlist = Fieldlist.Replace("DATECREATED,", "");
        Fieldlist = Fieldlist.Replace("DATEMODIFIED,", "");
        // FieldArray has the same order as Fieldlist, so index i names the column read at position
        // i below.
        string[] FieldArray = Fieldlist.Split(',');

        using (SelveDor.SQLiteTable db = new SelveDor.SQLiteTable(SCStd.GetDBKDir() + @"SCObjects.db", "OBJEKTE"))
        {
            // Both queries select the same column list, so column i in each result refers to the
            // same field.
            DataSet ds1 = db.GetData(Fieldlist, "UNIQUEID='" + EscapeSQLText(UniqueID1) + "' and CODE_NR='" + EscapeSQLText(CodeNr) + "'");
            DataSet ds2 = db.GetData(Fieldlist, "UNIQUEID='" + EscapeSQLText(UniqueID2) + "' and CODE_NR='" + EscapeSQLText(CodeNr) + "'");

            // Only the first row of each result is compared; if either lookup finds nothing, the
            // loop is skipped and the empty list is returned.
            if (ds1.Tables.Count > 0 && ds2.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0 && ds2.Tables[0].Rows.Count > 0)
            for (int i = 0; i < FieldArray.Length; i++)
            {
                string Value1 = ds1.Tables[0].Rows[0][i].ToString();
                string Value2 = ds2.Tables[0].Rows[0][i].ToString();
                // The comparison ignores case, so "abc" versus "ABC" is not reported as a
                // difference.
                if (Value1.ToUpper() != Value2.ToUpper())
                {
                    // Value1 and Value2 are joined with a pipe; CreateUpdateStatement splits on
                    // that pipe and takes the second part, so a pipe inside a value would shift
                    // the split.
                    DiffFields.Add(new KeyValuePair<string, string>(FieldArray[i],Value1 + "|" + Value2));
                }
            }
        }
        return DiffFields;
    }
    /// <summary>
    /// Builds "update objekte set F1=v1,F2=v2 where uniqueid='..' and CODE_NR='..';" from the
    /// "old|new" pairs of GetDifferences, writing the new value. It returns an empty string when no
    /// change names a known, non-skipped column.
    /// </summary>
    public static string CreateUpdateStatement(string UniqueID, string CodeNR, List<KeyValuePair<string, string>> Changes)
    {
        string SQLStatement = "update objekte set ";
        bool HasUpdates = false;
        // Each structure row holds the column name at index 0 and its declared type at index 1;
        // both are used below.
        List<string[]> Structure = SelveDor.SQLiteTable.GetStructure(SCStd.GetDBKDir() + @"SCObjects.db", "OBJEKTE", true);
        //Auszulassende Felder
        List<string> SkipFields = new List<string>();
        SkipFields.Add("CODE_NR");
        SkipFields.Add("UNIQUEID");
        SkipFields.Add("CODE_NR");
        SkipFields.Add("DATE_CREATED");
        SkipFields.Add("DATE_MODIFIED");

        // Key and timestamp columns are removed from the structure, so changes naming them are
        // silently ignored by the loop below; SingleOrDefault throws if a name occurs twice in the
        // structure.
        foreach (string SkipField in SkipFields)
        {
            string[] FoundRow = Structure.SingleOrDefault(s => s[0] == SkipField);
            if (FoundRow != null)
            {
                Structure.Remove(FoundRow);
            }
        }

        // nur die Felder aus dem KeyValuePair verarbeiten, die in der Filedstruktur vorhanden sind.
        foreach (KeyValuePair<string, string> Row in Changes)
        {
            string Field = Row.Key;
            // Values[1] is the second half of "old|new"; a value without a pipe has no index 1 and
            // makes the indexer throw.
            string[] Values = Row.Value.Split('|');

            // A change is written only if its key matches a remaining column name exactly; the
            // match is case-sensitive.
            string[] FoundRow = Structure.SingleOrDefault(s => s[0] == Field);
            if (FoundRow != null)
            {
                HasUpdates = true;
                string MaskChar = String.Empty;
                // Only TEXT and STRING columns get quotes; every other type is written unquoted as
                // a literal.
                if (FoundRow[1].ToUpper() == "TEXT" || FoundRow[1].ToUpper() == "STRING")
                {
                    MaskChar = @"'";
                }
                // An empty new value becomes NULL for unquoted types and '' for text types; e.g.
                // HEIGHT (INTEGER) with "5|" gives HEIGHT=NULL, and NAME (TEXT) with "A|B" gives
                // NAME='B'.
                SQLStatement += FoundRow[0] + "=" + (MaskChar.Length == 0 && Values[1].Length == 0 ? "NULL" : MaskChar + EscapeSQLText(Values[1].ToString()) + MaskChar) + ",";
            }
        }
        // Drops the trailing comma after the last assignment; when nothing was added, this cuts
        // the space after "set", but that text is discarded below anyway.
        SQLStatement = SQLStatement.Substring(0, SQLStatement.Length - 1); // letzten Beistrich löschen
        SQLStatement += " where uniqueid='" + EscapeSQLText(UniqueID) + "' and CODE_NR='" + EscapeSQLText(CodeNR) + "';";
        // An UPDATE without assignments would be invalid SQL, so callers receive an empty string
        // and must check for it before executing.
        if (!HasUpdates)
        {
            SQLStatement = String.Empty;
        }
        return SQLStatement;
    }
    #endregion Produktupdate

    #region Objektmanagement
    /// <summary>
    /// Convenience overload that returns the column names without a table alias.
    /// </summary>
    public static string GetObjectFieldListForInsert()
    {
        return GetObjectFieldListForInsert("");
    }
    /// <summary>
    /// Returns the OBJEKTE column names as a comma-separated list, optionally prefixed with an
    /// alias; for example, alias "o" gives "o.COL1,o.COL2". Columns named in the user setting
    /// INSERTOBJECT_IGNORECOLUMNS are left out.
    /// </summary>
    public static string GetObjectFieldListForInsert(string Alias)
    {
        List<string[]> Structure = SelveDor.SQLiteTable.GetStructure(SCStd.GetDBKDir() + @"SCObjects", "OBJEKTE", true);
        string Result = String.Empty;

        //Einstellungen laden
        string SetNotInsertColumns = GetUserSettingAsString("OBJEKTVERWALTUNG", "INSERTOBJECT_IGNORECOLUMNS").ToUpper();
        // The dot is appended once here so each column below can simply be prefixed with Alias; an
        // empty alias adds nothing.
        if (Alias.Length > 0) { Alias += "."; }
        foreach (string[] row in Structure)
        {
            // The check is a substring test on the whole setting string, so a setting containing
            // "NAME2" also excludes a column named "NAME".
            if (SetNotInsertColumns.Contains(row[0].ToUpper()))
            {
                continue;
            }

            if (Result.Length > 0)
            {
                Result += ",";
            }
            Result += Alias + row[0];
        }
        return Result;
    }
    #endregion Objektmanagement

    #region Profilmanagement
    /// <summary>
    /// Returns the INFO text of a profile from SCObjects.db and falls back to the DESCRIPTION in
    /// the SCSys.db profile library when INFO is empty.
    /// </summary>
    public static string GetProfileDescription(string UniqueID)
    {
        string Result = String.Empty;
        using (SelveDor.SQLiteTable ProfilInfo = new SelveDor.SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "PROFILE"))
        {
            Result = ProfilInfo.GetString("INFO", "UNIQUEID='" + EscapeSQLText(UniqueID) + "'");
            // The fallback opens the second database while the first table object is still open;
            // it is used only when the first lookup returned an empty string.
            if (Result.Length == 0)
            {
                using (SelveDor.SQLiteTable ProfilBib = new SelveDor.SQLiteTable(Path.Combine(GetDBKDir(), "SCSys.db"), "PROFILES"))
                {
                    Result = ProfilBib.GetString("DESCRIPTION", "UNIQUEID='" + EscapeSQLText(UniqueID) + "'");
                }
            }
        }
        return Result;
    }
    /// <summary>
    /// Returns the two display names of a profile's visualisations, with fixed defaults for each
    /// slot whose stored value is empty.
    /// </summary>
    public static string[] GetVisualizationNames(string UniqueID)
    {
        string[] Result = new string[2];
        using (SelveDor.SQLiteTable ProfilInfo = new SelveDor.SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "PROFILE"))
        {
            string CommaText = ProfilInfo.GetString("VISUALISIERUNG1", "UNIQUEID='" + EscapeSQLText(UniqueID) + "'");
            if (CommaText.Length > 0)
            {
                Result[0] = CommaText;
            }
            else
            {
                // Default label for slot 0; slot 1 gets its own default below, so the array never
                // holds an empty entry.
                Result[0] = "Schwarz-/Weiß-Fassung";
            }
            CommaText = ProfilInfo.GetString("VISUALISIERUNG2", "UNIQUEID='" + EscapeSQLText(UniqueID) + "'");
            if (CommaText.Length > 0)
            {
                Result[1] = CommaText;
            }
            else
            {
                Result[1] = "Farbfassung";
            }
        }
        return Result;
    }
    /// <summary>
    /// Writes both visualisation names of one profile in a single UPDATE and returns the result of
    /// Execute unchanged.
    /// </summary>
    public static int SetVisualizationNames(string UniqueID,string Name1,string Name2)
    {
        int Result = 0;
        using (SelveDor.SQLiteTable ProfilInfo = new SelveDor.SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects.db"), "PROFILE"))
        {
            Result = ProfilInfo.Execute("update PROFILE set VISUALISIERUNG1='" + EscapeSQLText(Name1) + "',VISUALISIERUNG2='" + EscapeSQLText(Name2) + "' where uniqueid='" + EscapeSQLText(UniqueID) + "';");
        }
        return Result;
    }
    #endregion Profilmanagement

    #region Lizenzmanagement
    /// <summary>
    /// Fetches a remote text resource over HTTP and returns its body, or an empty string when the
    /// status is not OK or any exception is caught and logged.
    /// </summary>
    public static string DownloadFileContent(string RemoteFileName)
    {
        string Result = String.Empty;
        HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(RemoteFileName);
        // Bypasses local caches so each call receives the current server content.
        Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
        // Proxy handling applies only when PROXYVERWENDEN is "1". DEFAULTPROXYVERWENDEN "1"
        // selects the system default proxy; otherwise a custom proxy is built from name, port and
        // credentials.
        if (GetUserSettingAsString("ONLINE", "PROXYVERWENDEN") == "1")
        {
            string ProxyAddress = String.Empty;
            string ProxyPort = String.Empty;
            string ProxyUser = String.Empty;
            string ProxyPassword = String.Empty;

            //DefaultProxy?
            if (GetUserSettingAsString("ONLINE", "DEFAULTPROXYVERWENDEN") == "1")
            {
                // Uses the proxy configured for the process; no host settings are read in this
                // branch.
                IWebProxy DefaultProxy = WebRequest.DefaultWebProxy;
                Request.Proxy = DefaultProxy;
                WriteSCLog("DownloadFileContent: " + RemoteFileName + " Proxy: Default");
            }
            else
            {
                ProxyAddress = GetUserSettingAsString("ONLINE", "PROXYNAME");
                ProxyPort = GetUserSettingAsString("ONLINE", "PROXYPORT");
                ProxyUser = GetUserSettingAsString("ONLINE", "PROXYUSER");
                // The stored proxy password is decrypted before use, and only its length reaches
                // the log.
                ProxyPassword = HPC.HP_Crypt.Decrypt(GetUserSettingAsString("ONLINE", "PROXYPASSWORD"), "<PROXY_PASSPHRASE>", "<PROXY_SALT>", "MD5", 1, "<PROXY_INIT_VECTOR>", 256);
                if (ProxyAddress.Length > 0)
                {
                    WebProxy proxy;
                    int ProxyPortNr;
                    // A port that does not parse as an integer falls back to the WebProxy
                    // constructor without a port; an empty PROXYNAME skips the custom proxy
                    // entirely.
                    if (Int32.TryParse(ProxyPort, out ProxyPortNr))
                    {
                        proxy = new WebProxy(ProxyAddress, ProxyPortNr);
                    }
                    else
                    {
                        proxy = new WebProxy(ProxyAddress);
                    }
                    // Credentials are attached only when a user name is set; the decrypted
                    // password alone is never sent.
                    if (ProxyUser.Length > 0)
                    {
                        ICredentials ProxyCredentials = new NetworkCredential(ProxyUser, ProxyPassword);
                        proxy.Credentials = ProxyCredentials;
                    }
                    Request.Proxy = proxy;
                    WriteSCLog("DownloadFileContent: " + RemoteFileName + " Proxy: Benutzerdefiniert " + ProxyAddress + ":" + ProxyPort + " User: " + ProxyUser + " Passwortlänge: " + ProxyPassword.Length.ToString());
                }
            }
        }

        try
        {
            bool Success = false;
            HttpWebResponse response = (HttpWebResponse)Request.GetResponse();
            // Comparing the enum name with "OK" accepts only HTTP 200; other success codes leave
            // Result empty.
            Success = response.StatusCode.ToString() == "OK";
            if (Success)
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    Result = reader.ReadToEnd();
                }
            }
        }
        catch (ProtocolViolationException Exp)
        {
            WriteSCErrorLog(Exp, "ProtocolViolationException beim Lesen von " + RemoteFileName);
        }
        catch (WebException WebExp)
        {
            WriteSCErrorLog(WebExp, "WebException beim Lesen von  " + RemoteFileName);
        }
        catch (Exception Exp)
        {
            WriteSCErrorLog(Exp, "Fehler beim Lesen von  " + RemoteFileName);
        }

        // Callers cannot tell a failed download from an empty file, because both return
        // String.Empty.
        return Result;
    }
    /// <summary>
    /// Convenience overload that sends a licence request without the realserial parameter.
    /// </summary>
    public static bool UploadLicenceRequest(string HostID, string Serial, string Version)
    {
        return UploadLicenceRequest(HostID, Serial, Version, null);
    }
    /// <summary>
    /// Sends hostid, serial and version, plus realserial when given, as the query string of a GET
    /// request to the licence request URL, and returns true only on HTTP 200.
    /// </summary>
    public static bool UploadLicenceRequest(string HostID, string Serial, string Version, string RealSerial)
    {
        // Values are appended as they are, without URL encoding, so they must already be valid in
        // a query string.
        string RequestContent = "hostid=" + HostID + "&serial=" + Serial + "&version=" + Version;
        if (RealSerial != null)
        {
            RequestContent += "&realserial=" + RealSerial;
        }
        bool Uploaded = false;
        // The base URL comes from the LICENCE/URL_REQUEST setting; the default ends in "?" so
        // RequestContent can be appended directly.
        string RemoteFileName = GetDefaultUserSettingAsString("LICENCE", "URL_REQUEST", "http://www.licensing.example/de/Lizenzen/licence_request?");
        bool TryHTTP = false;

        // TryHTTP is forced to true at the end of the body, so the loop runs exactly once whatever
        // the outcome.
        while (!TryHTTP)
        {
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(RemoteFileName + RequestContent);
            Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            if (GetUserSettingAsString("ONLINE", "PROXYVERWENDEN") == "1")
            {
                string ProxyAddress = String.Empty;
                string ProxyPort = String.Empty;
                string ProxyUser = String.Empty;
                string ProxyPassword = String.Empty;

                //DefaultProxy?
                if (GetUserSettingAsString("ONLINE", "DEFAULTPROXYVERWENDEN") == "1")
                {
                    IWebProxy DefaultProxy = WebRequest.DefaultWebProxy;
                    Request.Proxy = DefaultProxy;
                    WriteSCLog("UploadLicenceRequest: " + RequestContent + " Proxy: Default");
                }
                else
                {
                    ProxyAddress = GetUserSettingAsString("ONLINE", "PROXYNAME");
                    ProxyPort = GetUserSettingAsString("ONLINE", "PROXYPORT");
                    ProxyUser = GetUserSettingAsString("ONLINE", "PROXYUSER");
                    ProxyPassword = HPC.HP_Crypt.Decrypt(GetUserSettingAsString("ONLINE", "PROXYPASSWORD"), "<PROXY_PASSPHRASE>", "<PROXY_SALT>", "MD5", 1, "<PROXY_INIT_VECTOR>", 256);
                    if (ProxyAddress.Length > 0)
                    {
                        WebProxy proxy;
                        int ProxyPortNr;
                        if (Int32.TryParse(ProxyPort, out ProxyPortNr))
                        {
                            proxy = new WebProxy(ProxyAddress, ProxyPortNr);
                        }
                        else
                        {
                            proxy = new WebProxy(ProxyAddress);
                        }
                        if (ProxyUser.Length > 0)
                        {
                            ICredentials ProxyCredentials = new NetworkCredential(ProxyUser, ProxyPassword);
                            proxy.Credentials = ProxyCredentials;
                        }
                        Request.Proxy = proxy;
                        WriteSCLog("UploadLicenceRequest: " + RequestContent + " Proxy: Benutzerdefiniert " + ProxyAddress + ":" + ProxyPort + " User: " + ProxyUser + " Passwortlänge: " + ProxyPassword.Length.ToString());
                    }
                }
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse)Request.GetResponse();
                Uploaded = response.StatusCode.ToString() == "OK";
                TryHTTP = Uploaded;
            }
            catch (ProtocolViolationException Exp)
            {
                WriteSCErrorLog(Exp, "ProtocolViolationException beim Senden der Lizenzanforderung " + RequestContent);
            }
            catch (WebException Exp)
            {
                // Only connection-level WebExceptions show this modal warning about firewall and
                // proxy settings before logging; the other exception types are only logged.
                MessageBox.Show("Ich konnte keine Verbindung zum Lizenzserver herstellen!" + Environment.NewLine + Environment.NewLine +
  "Hinweis: Für die ausführbaren Programme ACAD.EXE bzw. BRICSCAD.EXE sowie SELRATIX.EXE müssen die Links http://www.licensing.example/de/Lizenzen/licence_request und http://www.licensing.example/de/Lizenzen/licence_rewrite freigegeben sein." + Environment.NewLine + "Bite überprüfen Sie gegebenenfalls die Einstellungen in der Firewall." + Environment.NewLine + Environment.NewLine + "Sofern der Zugriff über einen Proxyserver erfolgt, überprüfen Sie bitte die Einstellungen für den Proxyzugang." + Environment.NewLine + "Sie finden diese im SelraTix-Manager in der Menügruppe Extras unter Voreinstellungen auf der Karteikarte Online.", "Arbeitsplatzregistierung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                WriteSCErrorLog(Exp, "WebException beim Senden der Lizenzanforderung " + RequestContent);
            }
            catch (Exception Exp)
            {
                WriteSCErrorLog(Exp, "Fehler beim Senden der Lizenzanforderung " + RequestContent);
            }
            TryHTTP = true;
        }
        return Uploaded;
    }
    /// <summary>
    /// Extracts this host's block from a licence file, encodes it for a query string and sends it
    /// to the rewrite URL; it returns false if the file does not exist or the server does not
    /// answer 200.
    /// </summary>
    public static bool UploadLicFile(string LicFileName, string HostID)
    {
        bool SuccessFullSend = false;
        if (File.Exists(LicFileName))
        {
            // Datei Lesen
            string Licence;
            using (StreamReader reader = new StreamReader(LicFileName))
            {
                Licence = reader.ReadToEnd();
            }

            //Suchen nach der Zeile PC und der Hostid
            string Content = Licence.Substring(Licence.ToUpper().IndexOf("(\"PC"));
            // Jumps to the block that begins with an opening parenthesis followed by a quote and
            // the HostID; if either search fails, IndexOf returns -1 and Substring throws outside
            // any try block.
            Content = Content.Substring(Content.IndexOf("(\"" + HostID));
            string SelectedBlock = String.Empty;

            //Schachteln-Blöcke suchen
            int StartOpenBracket = Content.IndexOf("(");
            int StartCloseBracket = Content.IndexOf(")");
            // Content starts at "(", so StartOpenBracket is 0 and the depth starts at 1.
            int BraceLevel = StartOpenBracket + 1;

            // Walks forward bracket by bracket until depth returns to 0. For ("H1" ("A" 1) ("B"
            // 2)) the depth goes 1,2,1,2,1,0, and the loop stops with StartCloseBracket on the
            // final ")".
            while (BraceLevel > 0)
            {
                // The search resumes just after whichever bracket was handled last; once no "("
                // remains, it resumes after the last ")".
                int SearchIndex = (StartOpenBracket > -1 ? (Math.Min(StartOpenBracket, StartCloseBracket)) : StartCloseBracket) + 1;
                StartOpenBracket = Content.IndexOf("(", SearchIndex);
                StartCloseBracket = Content.IndexOf(")", SearchIndex);

                // An opening bracket counts only if it comes before the next closing one;
                // otherwise, including when no "(" is left, the depth drops.
                if (StartOpenBracket > 0 && StartOpenBracket < StartCloseBracket)
                {
                    BraceLevel++;
                }
                else
                {
                    BraceLevel--;
                }
            }
            // The selected block runs from the host's opening bracket through its matching closing
            // bracket.
            SelectedBlock = Content.Substring(0, StartCloseBracket + 1);

            Licence = SelectedBlock;
            // Characters that would break a URL query (parentheses, "#", line breaks) are replaced
            // by word tokens before sending.
            Licence = Licence.Replace("(", "obrckt");
            Licence = Licence.Replace(")", "clbrckt");
            Licence = Licence.Replace("#", "raute");
            // "\r\n" is replaced before a lone "\r", so a Windows line break becomes a single crlf
            // token rather than two.
            Licence = Licence.Replace("\r\n", "crlf");
            Licence = Licence.Replace("\r", "crlf");

            string Serial = Path.GetFileName(LicFileName);
            // The serial is the file name up to its first dot, e.g. "12345.lic" gives "12345"; a
            // name without a dot makes Substring throw.
            string RequestContent = "serial=" + Serial.Substring(0, Serial.IndexOf(".")) + "&liccontent=" + Licence + "&hostid=" + HostID;

            // The rewrite URL comes from LICENCE/URL_REWRITE and, like the request URL, ends in
            // "?" by default.
            string RemoteFileName = GetDefaultUserSettingAsString("LICENCE", "URL_REWRITE", "http://www.licensing.example/de/Lizenzen/licence_rewrite?");
            bool TryHTTP = false;

            while (!TryHTTP)
            {
                // Unlike the other two requests, no cache policy is set here. As in
                // UploadLicenceRequest, the loop body runs once.
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(RemoteFileName + RequestContent);
                if (GetUserSettingAsString("ONLINE", "PROXYVERWENDEN") == "1")
                {
                    string ProxyAddress = String.Empty;
                    string ProxyPort = String.Empty;
                    string ProxyUser = String.Empty;
                    string ProxyPassword = String.Empty;

                    //DefaultProxy?
                    if (GetUserSettingAsString("ONLINE", "DEFAULTPROXYVERWENDEN") == "1")
                    {
                        IWebProxy DefaultProxy = WebRequest.DefaultWebProxy;
                        Request.Proxy = DefaultProxy;
                        WriteSCLog("UploadLicFile: Lizenzdatei " + LicFileName + " Proxy: Default");
                    }
                    else
                    {
                        ProxyAddress = GetUserSettingAsString("ONLINE", "PROXYNAME");
                        ProxyPort = GetUserSettingAsString("ONLINE", "PROXYPORT");
                        ProxyUser = GetUserSettingAsString("ONLINE", "PROXYUSER");
                        ProxyPassword = HPC.HP_Crypt.Decrypt(GetUserSettingAsString("ONLINE", "PROXYPASSWORD"), "<PROXY_PASSPHRASE>", "<PROXY_SALT>", "MD5", 1, "<PROXY_INIT_VECTOR>", 256);
                        if (ProxyAddress.Length > 0)
                        {
                            WebProxy proxy;
                            int ProxyPortNr;
                            if (Int32.TryParse(ProxyPort, out ProxyPortNr))
                            {
                                proxy = new WebProxy(ProxyAddress, ProxyPortNr);
                            }
                            else
                            {
                                proxy = new WebProxy(ProxyAddress);
                            }
                            if (ProxyUser.Length > 0)
                            {
                                ICredentials ProxyCredentials = new NetworkCredential(ProxyUser, ProxyPassword);
                                proxy.Credentials = ProxyCredentials;
                            }
                            Request.Proxy = proxy;
                            WriteSCLog("UploadLicFile: Lizenzdatei " + LicFileName + " Proxy: Benutzerdefiniert " + ProxyAddress + ":" + ProxyPort + " User: " + ProxyUser + " Passwortlänge: " + ProxyPassword.Length.ToString());
                        }
                    }
                }

                try
                {
                    HttpWebResponse response = (HttpWebResponse)Request.GetResponse();
                    // Only HTTP 200 counts as a successful upload; exceptions are logged and leave
                    // the result false.
                    SuccessFullSend = response.StatusCode.ToString() == "OK";
                    TryHTTP = SuccessFullSend;
                }
                catch (ProtocolViolationException Exp)
                {
                    WriteSCErrorLog(Exp, "ProtocolViolationException beim Upload der Lizenzdatei " + LicFileName);
                }
                catch (WebException Exp)
                {
                    WriteSCErrorLog(Exp, "WebException beim Upload der Lizenzdatei " + LicFileName);
                }
                catch (Exception Exp)
                {
                    WriteSCErrorLog(Exp, "Fehler beim Upload der Lizenzdatei " + LicFileName);
                }
                TryHTTP = true;
            }
        }
        return SuccessFullSend;
    }
    #endregion Lizenzmanagement

    #region Datenbankversion
    /// <summary>
    /// Looks for update_*.sql scripts in the top level of the database directory and starts the
    /// update routine only if at least one exists.
    /// </summary>
    public static void ChkSQLUpdate()
    {
        // nach Datenbankupdate prüfen
        try
        {
            // Directory errors, such as a missing database directory, are caught below and logged.
            int FileCount = Directory.GetFiles(GetDBKDir(), "update_*.sql", SearchOption.TopDirectoryOnly).Count();
            if (FileCount > 0)
            {
                // The returned task is not awaited, so this method returns while the update dialog
                // may still be open.
                StdChkSQLUpdates();
            }
        }
        catch (Exception Exp)
        {
            WriteSCErrorLog(Exp, "Fehler beim Update der SQL-Datenbanken");
        }
    }

    #region Wertetabellen
    /// <summary>
    /// Shows a topmost progress dialog, runs UpdateSQLDb on a thread-pool thread with the previous
    /// program version, then reports the updated files; it returns false only when the update
    /// throws.
    /// </summary>
    public static async Task<bool> StdChkSQLUpdates()
    {
        dlgSQLUpdateMessage dlg = new dlgSQLUpdateMessage();
        dlg.StartPosition = FormStartPosition.CenterScreen;
        dlg.TopMost = true;
        dlg.Show();
        string UpdatedFiles;
        try
        {
            // Task.Run keeps the UI thread free so the dialog stays responsive; the await resumes
            // on the calling context, so the dialog and message box are used from the thread that
            // created them.
            UpdatedFiles = await Task.Run(() => SelveDor.SQLiteTable.UpdateSQLDb(GetDBKDir(), GetPreviousVersion()));
        }
        catch (Exception Exp)
        {
            WriteSCErrorLog(Exp, "Fehler beim Update der SQL-Datenbanken");
            return false;
        }
        finally
        {
            // The dialog closes in finally, so it disappears on success and on failure alike.
            dlg.Close();
        }
        if (UpdatedFiles.Length > 0)
        {
            // UpdatedFiles is read as a semicolon-separated list; each ";" becomes a line break,
            // and the plural ending is added when splitting yields more than two parts, e.g.
            // ";A.db;B.db" gives three parts.
            MessageBox.Show("Ich habe die Datenbank" + (UpdatedFiles.Split(';').Length > 2 ? "en" : "") + UpdatedFiles.Replace(";", Environment.NewLine) + Environment.NewLine + "erfolgreich aktualisiert.", "Datenbankprüfung", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        return true;
    }
    #endregion Wertetabelle
    #endregion Datenbankversion
}
}
