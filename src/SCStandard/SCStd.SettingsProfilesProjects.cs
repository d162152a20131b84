/*
 * Static helpers of SCStd that keep per-user settings, profiles, objects and projects in SQLite
 * databases below GetDBKDir and GetProjectDBDir, and supply log writing, colour matching, icon
 * lookup and ID creation. Settings live in the settings table of SCUsers.db, keyed by category,
 * name and upper-cased Windows user name. Each setting method opens its own connection per call,
 * after SQLiteChkUNCFileName has adjusted network paths. Profile, object and project methods go
 * through SQLiteTable over SCObjects, SCSys and SCProjekte, and string arguments placed in SQL
 * text pass through SqlEscape. Several lookups route errors to WriteSCErrorLog, which writes to
 * SCError.DB when present and then to SCError.LOG.
 */
using SelveDor;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

using Microsoft.Win32;


namespace SCStandard
{
    public partial class SCStd
    {
        //---------------------------------------------------------------------------
        // API Calls and strucurtes for icons extraction from SHGetFileInfo
        //---------------------------------------------------------------------------

        // The signature of SHGetFileInfo (located in Shell32.dll)
        [DllImport("Shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, uint uFlags);

        /// <summary>
        /// Releases a native icon handle. GetStdIcon calls it after cloning each icon from
        /// SHGetFileInfo, so the handle the shell created is not kept.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        //---------------------------------------------------------------------------

        //--------------------------------------------------------
        // Routinen für die Datensicherung und Einstellungen
        //--------------------------------------------------------

        // Verdoppelt Hochkommas, damit Werte sicher in SQL-Texte eingesetzt werden können
        private static string SqlEscape(string value)
        {
            // A single quote becomes two, so it's becomes it''s. A null value stays null, and C#
            // string concatenation turns null into nothing, so callers then write an empty quoted
            // text ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes one setting for the given user. The user name is upper-cased, then an existing
        /// row for category, name and user is updated, or else a row is inserted. Returns true only
        /// when exactly one row changed. If SCUsers.db does not exist, nothing is written and the
        /// result is false. If duplicate rows already exist, the update changes each of them and
        /// the result is also false.
        /// </summary>
        public static bool SetUserSetting(string Categorie, string Name, string NewValue, string UserName)
        {
            int AffectedRows = 0;
            string SqlFilename = Path.Combine(GetDBKDir(), "SCUsers.db");
            UserName = UserName.ToUpper();
            if (File.Exists(SqlFilename))
            {
                // Network paths are adjusted before they go into the connection string; see
                // SQLiteChkUNCFileName.
                SqlFilename = SQLiteChkUNCFileName(SqlFilename);

                SQLiteConnection myDBConn = new SQLiteConnection("Data Source=" + SqlFilename);
                myDBConn.Open();

                    SQLiteCommand mySQLCmd;
                    SQLiteDataReader myReader;

                    //Überprüfen ob der Datensatz bereits in der Datenbank vorhanden ist
                    mySQLCmd = new SQLiteCommand(myDBConn);
                    // Category and name are matched as passed; only the user name was normalised
                    // to upper case above.
                    mySQLCmd.CommandText = "select value from settings where categorie='" + SqlEscape(Categorie) + "' and name='" + SqlEscape(Name) + "' and username='" + SqlEscape(UserName) + "'";
                    myReader = mySQLCmd.ExecuteReader();
                    // Only whether any row matches is used; the value read is ignored. The reader
                    // must be closed before the same command is reused for the write, which is why
                    // each branch closes it first.
                    if (myReader.HasRows)
                    {
                        //Existierender Eintrag muss geändert werden
                        myReader.Close();
                        mySQLCmd.CommandText = "update settings set VALUE='" + SqlEscape(NewValue) + "' where USERNAME='" + SqlEscape(UserName) + "' and categorie='" + SqlEscape(Categorie) + "' and name='" + SqlEscape(Name) + "'";
                        AffectedRows = mySQLCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        //Datensatz muss neu erstellt werden
                        myReader.Close();
                        mySQLCmd.CommandText = "insert into settings (CATEGORIE,NAME,VALUE,USERNAME) values ('" + SqlEscape(Categorie) + "','" + SqlEscape(Name) + "','" + SqlEscape(NewValue) + "','" + SqlEscape(UserName) + "')";
                        AffectedRows = mySQLCmd.ExecuteNonQuery();
                    }

                    myDBConn.Close();
                myReader = null;
                myDBConn = null;
            }
            return AffectedRows == 1;
        }



        /// <summary>
        /// Removes one setting of the current Windows user. If SCUsers.db is missing, it touches
        /// nothing and returns false.
        /// </summary>
        public static bool DeleteUserSetting(string Categorie, string Name)
        {
            int AffectedRows = 0;
            string SqlFilename = Path.Combine(GetDBKDir(), "SCUsers.db");
            if (File.Exists(SqlFilename))
            {
                string UserName = SCStd.ShortUserName();
                SqlFilename = SQLiteChkUNCFileName(SqlFilename);

                SQLiteConnection myDBConn = new SQLiteConnection("Data Source=" + SqlFilename);
                myDBConn.Open();

                    SQLiteCommand mySQLCmd = new SQLiteCommand(myDBConn);
                    // This delete is limited to the current user, matched in upper case as the
                    // settings are stored. Success means exactly one row was deleted.
                    mySQLCmd.CommandText = "delete from settings where categorie='" + SqlEscape(Categorie) + "' and name='" + SqlEscape(Name) + "' and username='" + SqlEscape(UserName.ToUpper()) + "'";
                    AffectedRows = mySQLCmd.ExecuteNonQuery();

                    myDBConn.Close();

                myDBConn = null;
            }

            return AffectedRows == 1;
        }



        /// <summary>
        /// Maintains a most-recent-first list of values in one category for the current user, named
        /// cName plus a three-digit counter. Category matching ignores case, while the new row
        /// stores cCategorie as passed. Example: rows NAME001=A and NAME002=B with new value b. A
        /// becomes NAME002, B is deleted because the value comparison ignores case, and b is added
        /// as NAME001.
        /// </summary>
        public static bool SetUserSettingInList(string cCategorie, string cName, string cNewValue)
        {
            int returnValue = 0;
            string SqlFilename = Path.Combine(GetDBKDir(), "SCUsers.db");
            if (File.Exists(SqlFilename))
            {
                // Upper-cased to match the USERNAME values the other setting methods store.
                string cUserName = SCStd.ShortUserName().ToUpper();

                SqlFilename = SQLiteChkUNCFileName(SqlFilename);

                SQLiteConnection myDBConn = new SQLiteConnection("Data Source=" + SqlFilename);
                myDBConn.Open();

                    // The adapter work only runs on an open connection; otherwise returnValue
                    // stays 0 and the method returns false.
                    if (myDBConn.State == System.Data.ConnectionState.Open)
                    {
                        System.Data.DataSet myDS = new System.Data.DataSet();
                        // upper(categorie) makes the category match case-insensitive. Ordering by
                        // name makes the renumbering follow the old order, so the remaining values
                        // keep their relative position behind the new one.
                        SQLiteDataAdapter myDA = new SQLiteDataAdapter("select * from settings where upper(categorie)='" + SqlEscape(cCategorie.ToUpper()) + "' and username='" + SqlEscape(cUserName) + "' order by name", myDBConn);
                        // The command builder derives insert, update and delete commands from the
                        // select, so that myDA.Update can write back the row changes made below.
                        SQLiteCommandBuilder myCB = new SQLiteCommandBuilder(myDA);
                        myDA.Fill(myDS, "Settings");
                        // The counter starts at 2 because 001 is reserved for the new value
                        // appended after the loop.
                        int nCount = 2;
                        foreach ( System.Data.DataRow myDR in myDS.Tables[0].Rows)
                        {
                            // Delete only marks a row as deleted in the DataSet and leaves it in
                            // the Rows collection, so the foreach can go on. A deleted row
                            // consumes no counter value. Every other row of the category is
                            // renamed with cName as prefix, whatever its old name was, and no
                            // maximum list length is applied.
                            if (((string)myDR["VALUE"]).ToUpper() == cNewValue.ToUpper())
                            {
                                    myDR.Delete();
                            }
                            else
                            {
                                // PadLeft(3, '0') turns 2 into 002 and 12 into 012; past 999 the
                                // number simply gets longer.
                                myDR["NAME"] = cName.ToUpper() + (nCount++).ToString().PadLeft(3, '0');
                            }
                        }
                        //Am Ende wird ein DatenSatz mit dem neuen Wert hinzugefügt
                        System.Data.DataRow myNewDR = myDS.Tables[0].Rows.Add();
                        // The new value always takes slot 001, the head of the list.
                        myNewDR["NAME"] = cName.ToUpper() + "001";
                        myNewDR["VALUE"] = cNewValue;
                        myNewDR["CATEGORIE"] = cCategorie;
                        myNewDR["USERNAME"] = cUserName;
                        // Update sends the deletes, the renames and the insert in one call and
                        // returns the number of rows affected.
                        returnValue = myDA.Update(myDS, "Settings");
                        myNewDR = null;
                        myDS.Clear();
                        myDS = null;
                        myDA.Dispose();
                        myDA = null;
                    }
                    myDBConn.Close();
                myDBConn = null;
            }
            // returnValue holds the number of rows written by the update, so this method returns
            // true when the update changed at least one row.
            return returnValue > 0;
        }

        /// <summary>
        /// Deletes settings in bulk. The keyword ALL, in any case, removes every setting of the
        /// current user. ALLUSERS empties the whole table for all users. Any other value removes
        /// one category of the current user, so a category literally named all cannot be targeted
        /// alone. Nothing happens if SCUsers.db is missing.
        /// </summary>
        public static void DeleteUserSettings(string Categorie)
        {
            string SqlFilename = Path.Combine(GetDBKDir(), "SCUsers.db");
            if (File.Exists(SqlFilename))
            {
                string UserName = SCStd.ShortUserName();
                SqlFilename = SQLiteChkUNCFileName(SqlFilename);

                SQLiteConnection myDBConn = new SQLiteConnection("Data Source=" + SqlFilename);
                myDBConn.Open();

                    UserName = UserName.ToUpper();
                    SQLiteCommand mySQLCmd = new SQLiteCommand(myDBConn);
                    if (Categorie.ToUpper() == "ALL")
                    {
                        mySQLCmd.CommandText = "delete from settings where username='" + SqlEscape(UserName) + "'";
                    }
                    else if (Categorie.ToUpper() == "ALLUSERS")
                    {
                        mySQLCmd.CommandText = "delete from settings";
                    }
                    else
                    {
                        mySQLCmd.CommandText = "delete from settings where categorie='" + SqlEscape(Categorie) + "' and username='" + SqlEscape(UserName) + "'";

                    }
                    mySQLCmd.ExecuteNonQuery();

                    myDBConn.Close();
                myDBConn = null;
            }
        }

        public static string[] UserInfo
        {
            get
            {
                return WindowsIdentity.GetCurrent().Name.Split('\\');
            }
        }

        public static string ShortUserName()
        {
            string name = WindowsIdentity.GetCurrent().Name;
            if (name.IndexOf("\\") > 0)
            {
                name = name.Substring(name.IndexOf("\\") + 1);
            }
            return name;
        }
        /// <summary>
        /// Same as ShortUserName, upper-cased on request, which is the form the settings table
        /// stores.
        /// </summary>
        public static string ShortUserName(bool UpperCase)
        {
            string name = ShortUserName();
            if (UpperCase == true)
            {
                name = name.ToUpper();
            }
            return name;
        }

        public static string MakeCompletePath(string cPath)
        {
            string cOut = cPath;
            // Ensures a trailing directory separator so that the value can be directly followed by a
            // relative part; "C:\Data" becomes "C:\Data\".
            if (!cOut.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                cOut += Path.DirectorySeparatorChar;
            }
            return cOut;
        }

        //---------------------------------------------------------------------------
        public static string GetSupportPath()
        {
            // Reads the CAD support path from the current user's registry. Every key and value
            // name comes from the CAD settings category. PLATFORMNAME selects the BricsCAD names
            // without regard to case, and any other platform name falls back to the AutoCAD names.
            string returnValue = "";

            string Platform = GetUserSettingAsString("CAD", "PLATFORMNAME");

            string RegKey4Support;
            string RegVal4Support;
            if (Platform.ToUpper() == "BRICSCAD")
            {
                RegKey4Support = "BRICSCADREGISTRYKEY4SUPPORT";
                RegVal4Support = "BRICSCADREGISTRYVALUENAME4SUPPORT";
            }
            else
            {
                RegKey4Support = "ACADREGISTRYKEY4SUPPORT";
                RegVal4Support = "ACADREGISTRYVALUENAME4SUPPORT";
            }

            // The key path is PROFILE_REGISTRYKEY\CADUSERPROFILE\support subkey, and it is opened
            // read-only below HKEY_CURRENT_USER.
            string SystemKeyName = GetUserSettingAsString("CAD", "PROFILE_REGISTRYKEY") + "\\" + GetUserSettingAsString("CAD", "CADUSERPROFILE") + "\\" + GetUserSettingAsString("CAD", RegKey4Support); // Our system key will be the main key with
            //'Current-User

            RegistryKey myKey1;
            myKey1 = Registry.CurrentUser.OpenSubKey(SystemKeyName);
            // A missing key leaves the result empty, and a missing value yields the "" default
            // passed to GetValue.
            if (myKey1 != null)
            {
                returnValue = (string)(myKey1.GetValue(GetUserSettingAsString("CAD", RegVal4Support), ""));
            }
            // One trailing semicolon is removed: C:\a;C:\b; becomes C:\a;C:\b.
            if (returnValue.EndsWith(";"))
            {
                returnValue = returnValue.Substring(0, returnValue.Length - 1);
            }

            return returnValue;
        }

        /// <summary>
        /// Builds a support path from the SUPPORTPFAD settings list. Each entry is upper-cased and
        /// followed by a semicolon, the last one included, and then placeholders are replaced.
        /// Because upper-casing happens first, &lt;datadir&gt; written in any case still matches.
        /// Example: entry &lt;DataDir&gt;Blocks becomes &lt;DATADIR&gt;BLOCKS; and then the data
        /// directory with its trailing separator plus BLOCKS;. The inserted directories themselves
        /// are not upper-cased.
        /// </summary>
        public static string GetSelraTixSupportPath()
        {
            string[] temppfad = GetUserSettingsAsList("SUPPORTPFAD");
            string cDataDir = MakeCompletePath(GetDataDir());
            string cProgDir = MakeCompletePath(GetProgramDir());
            string cReturn = string.Empty;
            foreach (string item in temppfad)
            {
                cReturn += item.ToUpper() + ";";
            }
            cReturn = cReturn.Replace("<DATADIR>", cDataDir);
            cReturn = cReturn.Replace("<PROGRAMDIR>", cProgDir);
            return cReturn;
        }

        /// <summary>
        /// Prepares a database path for the SQLite connection string. A path starting with two
        /// backslashes gets two more unless it already starts with four. So
        /// \\server\share\SCUsers.db becomes \\\\server\share\SCUsers.db, and a second call leaves
        /// it unchanged. Local paths pass through as they are.
        /// </summary>
        public static string SQLiteChkUNCFileName(string DBFileName)
        {
            if (DBFileName.StartsWith(@"\\"))
            {
                if (DBFileName.Substring(0, 4) != @"\\\\")
                {
                    DBFileName = @"\\" + DBFileName;
                }
            }
            return DBFileName;
        }


        /// <summary>
        /// Loads the ACI colour table from the SCSys database into a list of index, RGB components
        /// and name; an empty table gives an empty list. GetColorIndexFromRGB calls this on every
        /// lookup, so each lookup reads the table again.
        /// </summary>
        public static List<SCCADColor> CreateCADColors()
        {
            List<SCCADColor> C = new List<SCCADColor>();
            System.Data.DataSet DS = new System.Data.DataSet();
            SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCSys"), "ACI_COLORS");

            DS = oTable.GetAllData("ACI");
            // The DataSet is read forward-only through a DataTableReader over its tables in order.
            var mySR = DS.CreateDataReader();
            if (mySR.HasRows)
            {
                while (mySR.Read())
                {
                    SCCADColor myColor = new SCCADColor
                    {
                        ACIIndex = Convert.ToInt16(mySR["ACI"]),
                        Red = Convert.ToInt16(mySR["RED"]),
                        Green = Convert.ToInt16(mySR["GREEN"]),
                        Blue = Convert.ToInt16(mySR["BLUE"]),
                        Name = (string)mySR["NAME"]
                    };
                    C.Add(myColor);
                }
            }
            mySR = null;
            DS = null;
            oTable = null;
            return C;
        }

        /// <summary>
        ///  Methode mit der der Best passende ColorIndex zu einen RGB Wert ermittelt wird.
        ///  Dabei wird die Tabelle ACI_COLORS der SCSys Datenbank benötigt
        /// </summary>
        /// <param name="RGBString">Der RGB String hat das Format 'RR,GG,BB'</param>
        /// <returns>ColorIndex</returns>
        public static int GetColorIndexFromRGB(string RGBString)
        {
            int nIndex = 0;

            // Umrechnung des übergebenen String in ein Double Array
            string[] sRGBArray = RGBString.Split(new char[] { ',' });
            double[] RGBValues = new double[sRGBArray.Length];
            RGBValues[0] = Convert.ToDouble(sRGBArray[0]);
            RGBValues[1] = Convert.ToDouble(sRGBArray[1]);
            RGBValues[2] = Convert.ToDouble(sRGBArray[2]);

            double result;
            List<SCCADColor> myColorList = SCStd.CreateCADColors();
            // Starting threshold for the squared distance. The largest squared distance between
            // two 0–255 colours is 3 × 255² = 195075, so an input farther than 100000 from every
            // table colour returns index 0.
            double lastResult = 100000;
            foreach (SCCADColor item in myColorList)
            {
                // Ermittle den mathematischen Abstand der beiden Farben aus der DB und der 
                // übergebenen Farbe
                result = (Math.Pow((RGBValues[0] - item.Red), 2)) +
                    (Math.Pow((RGBValues[1] - item.Green), 2)) +
                    (Math.Pow((RGBValues[2] - item.Blue), 2));

                // Der Index der Farbe mit dem geringsten Wert wird übergeben
                // wenn die Farben identisch sind ist auch Result = 0
                if (result < lastResult)
                {
                    // Strict less-than keeps the first of several equally close entries in list
                    // order. Example: 250,5,5 against a table entry 255,0,0 gives 25+25+25 = 75.
                    lastResult = result;
                    nIndex = item.ACIIndex;
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Erzeugt eine Liste der Winkel im 1 Grad - schritten
        /// </summary>
        /// <returns>List(of String)</returns>
        public static List<string> GetAngles()
        {
            // One-degree steps give the 361 values 0 to 360.
            return GetAngles(1);
        }
        /// <summary>
        /// Erzeugt eine Liste der Winkel im steps Grad 
        /// </summary>
        /// <param name="Step"></param>
        /// <returns>List(Of String)</returns>
        public static List<string> GetAngles(int step)
        {
            // Values run from 0 up to 360 inclusive in step increments, as text. Step 15 gives 0,
            // 15, …, 360 (25 entries). Step 7 ends at 357 because 364 would pass 360.
            List<string> returnValue = new List<string>();
            int i = 0;
            while (i < 361)
            {
                returnValue.Add(Convert.ToString(i));
                i += step;
            }
            return returnValue;
        }

        /// <summary>
        /// Erzeugt eine Liste der Transparenzwerte
        /// </summary>
        /// <returns>List(of Strings)</returns>
        public static List<string> GetTransparencyValues(bool AllowMetaValues)
        {
            // The default step 10 gives 0, 10, …, 90; with meta values the list has 12 entries.
            return GetTransparencyValues(10, AllowMetaValues);
        }
        /// <summary>
        /// Erzeugt eine Liste der Transparenzwerte
        /// </summary>
        /// <param name="step"></param>
        /// <returns>List(of Strings)</returns>
        public static List<string> GetTransparencyValues(int step, bool AllowMetaValues)
        {
            List<string> returnValue = new List<string>();
            int i = 0;
            // The two meta entries come first, ahead of the numbers.
            if (AllowMetaValues)
            {
                returnValue.Add("vonBlock");
                returnValue.Add("vonLayer");
            }
            // Numbers stop at 90: step 10 gives ten values, and step 25 gives 0, 25, 50, 75.
            while (i < 91)
            {
                returnValue.Add(Convert.ToString(i));
                i += step;
            }
            return returnValue;
        }

        //-------------------------------------
        // Routinen für die Prpofiledatenbank
        //-------------------------------------

        /// <summary>
        /// Prüft ob ein Profil mit der UniqueID bereits existiert
        /// </summary>
        /// <param name="ProfileID"></param>
        /// <returns></returns>
        public static bool ProfileExists(string ProfileID)
        {
            // True when the PROFILE table of SCObjects has at least one row with this UNIQUEID; a
            // missing or empty result set gives false.
            bool lReturn = false;
            SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE");
            if (!(oTable == null))
            {
                System.Data.DataSet myDS = oTable.GetData("*", "UNIQUEID='" + SqlEscape(ProfileID) + "'");
                if ((myDS != null) && (myDS.Tables.Count > 0))
                {
                    lReturn = (myDS.Tables[0].Rows.Count > 0);
                    myDS.Dispose();
                    myDS = null;
                }
                oTable = null;
            }
            return lReturn;
        }

        //Returns the name of given profile ID
        public static string GetProfileName(string ProfileID)
        {
            // Looks up PNAME in the SCObjects PROFILE table. An unknown ID gives an empty string,
            // and so does any exception, which is logged through WriteSCErrorLog.
            string returnValue = string.Empty;
            try
            {
                SQLiteTable myDB = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE");
                if (!(myDB == null))
                {
                    System.Data.DataSet myDS = myDB.GetData("*", "UNIQUEID='" + SqlEscape(ProfileID) + "'");

                    if ((myDS != null) && (myDS.Tables.Count > 0))
                    {
                        if (myDS.Tables[0].Rows.Count > 0)
                        {
                            returnValue = (string)myDS.Tables[0].Rows[0]["PNAME"];
                            myDS.Dispose();
                            myDS = null;
                        }
                    }
                    myDB = null;
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln des Profilnamens aus SCObjects " + ProfileID);
            }
            return returnValue;
        }

        //Returns the name of a given profile from sys database
        public static string GetProfileNameFromSysDB(string ProfileID)
        {
            // Same lookup as GetProfileName, but in the PROFILES table of the SCSys database,
            // returning its NAME column.
            string returnValue = string.Empty;
            try
            {
                SQLiteTable myDB = new SQLiteTable(Path.Combine(GetDBKDir(), "SCSys"), "PROFILES");
                if (!(myDB == null))
                {
                    System.Data.DataSet myDS = myDB.GetData("*", "UNIQUEID='" + SqlEscape(ProfileID) + "'");

                    if ((myDS != null) && (myDS.Tables.Count > 0))
                    {
                        if (myDS.Tables[0].Rows.Count > 0)
                        {
                            returnValue = (string)myDS.Tables[0].Rows[0]["NAME"];
                            myDS.Dispose();
                            myDS = null;
                        }
                    }
                    myDB = null;
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln des Profilnamens aus SCObjects " + ProfileID);
            }
            return returnValue;
        }

        /// <summary>
        /// Prüft ob ein Profilname bereits verwendet wird
        /// </summary>
        /// <param name="ProfileName"></param>
        /// <returns>true wenn der Name bereits existiert</returns>
        public static bool ProfileNameExists(string ProfileName)
        {
            // PNAME is compared as given, without the upper-casing that ProjectExists applies to
            // both sides.
            bool lReturn = false;
            SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE");
            if (!(oTable == null))
            {
                var DS = oTable.GetData("*", "PNAME='" + SqlEscape(ProfileName) + "'");
                if ((DS != null) && (DS.Tables.Count > 0))
                {
                    lReturn = (DS.Tables[0].Rows.Count > 0);
                    DS.Dispose();
                    DS = null;
                }
                oTable = null;
            }
            return lReturn;
        }

        public static bool ProfileCreate(string ProfileID, string ProfileName, string ProfileInfo, string ProfileLeg1, string ProfileLeg2, string ProfileWert1, string ProfileWert2, string ProfileWert3)
        {
            // Shorter overload. It passes empty visualisation texts, so ProfileCreate leaves the
            // two visualisation columns untouched.
            return ProfileCreate(ProfileID, ProfileName, ProfileInfo, ProfileLeg1, ProfileLeg2, ProfileWert1, ProfileWert2, ProfileWert3, "", "");
        }

        public static bool ProfileCreate(string ProfileID, string ProfileName, string ProfileInfo, string ProfileLeg1, string ProfileLeg2, string ProfileWert1, string ProfileWert2, string ProfileWert3, string Visualisierung1, string Visualisierung2)
        {
            // The SQLiteTable is disposed when the using block ends, before ProfileExists opens
            // its own table.
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE"))
            {
                if (!(oTable == null))
                {
                    oTable.Execute("insert into profile (UNIQUEID,PNAME,INFO,LEG1,LEG2,WERT1,WERT2,WERT3) values ('" + SqlEscape(ProfileID) + "','" + SqlEscape(ProfileName) + "','" + SqlEscape(ProfileInfo) + "','" + SqlEscape(ProfileLeg1) + "','" + SqlEscape(ProfileLeg2) + "','" + SqlEscape(ProfileWert1) + "','" + SqlEscape(ProfileWert2) + "','" + SqlEscape(ProfileWert3) + "')");

                    // The row is inserted first. The visualisation columns are then set by
                    // separate updates on the same UNIQUEID, and only for non-empty texts.
                    if (Visualisierung1.Length > 0)
                    {
                        oTable.Execute("update profile set VISUALISIERUNG1='" + SqlEscape(Visualisierung1) + "' where UNIQUEID='" + SqlEscape(ProfileID) + "';");
                    }
                    if (Visualisierung2.Length > 0)
                    {
                        oTable.Execute("update profile set VISUALISIERUNG2='" + SqlEscape(Visualisierung2) + "' where UNIQUEID='" + SqlEscape(ProfileID) + "';");
                    }
                }
            }
            // The result comes from a fresh ProfileExists lookup, not from the insert, so it is
            // also true when a row with this ID was already there.
            return ProfileExists(ProfileID);
        }

        /// <summary>
        /// Deletes the profile row only; objects in OBJEKTE that carry the same UNIQUEID are not
        /// removed here.
        /// </summary>
        public static void ProfileDelete(string ProfileID)
        {
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE"))
            {
                if (!(oTable == null))
                {
                    string mySQL = "delete from PROFILE where UNIQUEID='" + SqlEscape(ProfileID) + "'";
                    oTable.Execute(mySQL);
                }
            }
        }
        /// <summary>
        /// Objects are keyed by the profile's UNIQUEID plus CODE_NR, and only rows with that pair
        /// are deleted.
        /// </summary>
        public static void ObjectDelete(string ProfileID, string CodeNr)
        {
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE"))
            {
                if (!(oTable == null))
                {
                    string mySQL = "delete from objekte where UNIQUEID='" + SqlEscape(ProfileID) + "' and CODE_NR='" + SqlEscape(CodeNr) + "'";
                    oTable.Execute(mySQL);
                }
            }
        }

        /// <summary>
        /// Checks each stored profile for objects and deletes every profile that has none, logging
        /// the counts to SC.LOG. Returns true only when no profile was empty and no exception
        /// occurred. If GetSCObjectProfiles returned null after its own error, reading Length
        /// throws here, the exception is logged and the result is false.
        /// </summary>
        public static bool ProfilesHaveObjects()
        {
            bool ReturnValue = true;
            try
            {
                SCObjectProfile[] Profiles = SCStd.GetSCObjectProfiles();
                SCStd.WriteSCLog("Objektprüfung von " + Profiles.Length.ToString() + " Profil(en)");
                foreach (SCObjectProfile ProfileItem in Profiles)
                {
                    SCStd.WriteSCLog("Prüfe " + ProfileItem.Name + ": " + ProfileItem.Count.ToString() + " Objekte");
                    if (ProfileItem.Count == 0)
                    {
                        ProfileDelete(ProfileItem.UniqueID);
                        ReturnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Prüfung der Anzahl von Objekten im Profil");
                ReturnValue = false;
            }
            return ReturnValue;
        }

        /// <summary>
        /// True when OBJEKTE holds at least one row for this profile ID and code number.
        /// </summary>
        public static bool ObjectExists(string ProfileID, string CodeNr)
        {
            bool lReturn = false;
            SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE");
            if (!(oTable == null))
            {
                var DS = oTable.GetData("*", "UNIQUEID='" + SqlEscape(ProfileID) + "' AND CODE_NR='" + SqlEscape(CodeNr) + "'");
                if ((DS != null) && (DS.Tables.Count > 0))
                {
                    lReturn = (DS.Tables[0].Rows.Count > 0);
                    DS.Dispose();
                    DS = null;
                }
                oTable = null;
            }
            return lReturn;
        }

        /// <summary>
        /// Returns the TYPUS of the first matching object as text, or an empty string when no row
        /// matches. ToString turns a database null into an empty string as well.
        /// </summary>
        public static string GetObjectTypus(string ProfileID, string CodeNr)
        {
            string cReturn = string.Empty;
            SQLiteTable oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE");
            if (!(oTable == null))
            {
                var DS = oTable.GetData("TYPUS", "UNIQUEID='" + SqlEscape(ProfileID) + "' AND CODE_NR='" + SqlEscape(CodeNr) + "'");
                if (!(DS == null) && DS.Tables.Count > 0)
                {
                    if (DS.Tables[0].Rows.Count > 0)
                    {
                        cReturn = (string)DS.Tables[0].Rows[0]["TYPUS"].ToString();
                        DS.Dispose();
                        DS = null;
                    }
                }
                oTable = null;
            }
            return cReturn;
        }

        /// <summary>
        /// Builds a name from the current local time: four-digit year, then two-digit month, day,
        /// hour, minute and second, then milliseconds padded to four digits (7 gives 0007),
        /// followed by CodeNr. The time part is always 18 characters. hh is the 12-hour clock, so
        /// the hour runs from 01 to 12.
        /// </summary>
        public static string CreatePreviewFileName(string CodeNr)
        {
            string PreviewID = string.Empty;
            DateTime myTime = DateTime.Now;
            PreviewID += myTime.ToString("yyyy") + myTime.ToString("MM") + myTime.ToString("dd") + myTime.ToString("hh") + myTime.ToString("mm") + myTime.ToString("ss") + myTime.Millisecond.ToString("0000") + CodeNr;
            return PreviewID;
        }

        /// <summary>
        /// Case-insensitive match: both the stored NAME and the argument are upper-cased, so Proj
        /// and PROJ count as the same project.
        /// </summary>
        public static bool ProjectExists(string ProjectName)
        {
            bool lReturn = false;
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetProjectDBDir(), "SCProjekte"), "PROJEKTE"))
            {
                if (!(oTable == null))
                {
                    using (var DS = oTable.GetData("*", "UPPER(NAME)='" + SqlEscape(ProjectName.ToUpper()) + "'"))
                    {
                        if ((DS != null) && (DS.Tables.Count > 0))
                        {
                            lReturn = (DS.Tables[0].Rows.Count > 0);
                        }
                    }
                }
            }
            return lReturn;
        }

        /// <summary>
        /// Same case-insensitive check as ProjectExists, against the GRUPPEN table.
        /// </summary>
        public static bool ProjectGroupExists(string ProjectGroupName)
        {
            bool lReturn = false;
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetProjectDBDir(), "SCProjekte"), "GRUPPEN"))
            {
                if (!(oTable == null))
                {
                    using (var DS = oTable.GetData("*", "UPPER(NAME)='" + SqlEscape(ProjectGroupName.ToUpper()) + "'"))
                    {
                        if ((DS != null) && (DS.Tables.Count > 0))
                        {
                            lReturn = DS.Tables[0].Rows.Count > 0;
                        }
                    }
                }
            }
            return lReturn;
        }

        //Return a Project ID from ProjectGroup
        public static int GetProjectGroupID(string ProjectGroupName)
        {
            // Returns the ID of the first group whose NAME matches, or 0 when none does. Unlike
            // ProjectGroupExists, the name is not upper-cased here.
            int lReturn = 0;
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetProjectDBDir(), "SCProjekte"), "GRUPPEN"))
            {
                if (!(oTable == null))
                {
                    using (var DS = oTable.GetData("*", "NAME='" + SqlEscape(ProjectGroupName) + "'"))
                    {
                        if (!(DS == null) && DS.Tables.Count > 0)
                        {
                            if (DS.Tables[0].Rows.Count > 0)
                            {
                                // The ID is read through its text form, so any stored numeric type
                                // converts.
                                lReturn = Convert.ToInt32(DS.Tables[0].Rows[0]["ID"].ToString());
                            }
                        }
                    }
                }
            }
            return lReturn;
        }

        //Return the Project ID
        public static int GetProjectID(string ProjectName)
        {
            // Returns the ID of the first project whose NAME matches, or 0 when none does. As in
            // GetProjectGroupID, the name is not upper-cased.
            int lReturn = 0;
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetProjectDBDir(), "SCProjekte"), "PROJEKTE"))
            {
                if (!(oTable == null))
                {
                    using (var DS = oTable.GetData("*", "NAME='" + SqlEscape(ProjectName) + "'"))
                    {
                        if (!(DS == null) && DS.Tables.Count > 0)
                        {
                            if (DS.Tables[0].Rows.Count > 0)
                            {
                                lReturn = Convert.ToInt32(DS.Tables[0].Rows[0]["ID"].ToString());
                            }
                        }
                    }
                }
            }
            return lReturn;
        }

        /// <summary>
        /// Returns the Project name of the given directory from DB
        /// </summary>
        /// <param name="ProjectDir"></param>
        /// <returns></returns>
        public static string GetProjectFromDirectory(string ProjectDir)
        {
            // Finds the project whose Z_PFAD equals the directory as given, with no case or
            // separator normalisation. ProjectCreate stores the drawing directory there, so
            // passing the same string finds that project. Returns an empty string when nothing
            // matches.
            string ProjectName = string.Empty;
            using (SQLiteTable oTable = new SQLiteTable(Path.Combine(GetProjectDBDir(), "SCProjekte"), "PROJEKTE"))
            {
                if (!(oTable == null))
                {
                    using (var DS = oTable.GetData("*", "Z_PFAD='" + SqlEscape(ProjectDir) + "'"))
                    {
                        if ((DS != null) && (DS.Tables[0].Rows.Count > 0))
                        {
                            ProjectName = (string)DS.Tables[0].Rows[0]["NAME"];
                        }
                    }
                }
            }
            return ProjectName;
        }
        ///' <summary>
        ///' Erzeugt ein neues Projekt mit den in den Settings für die Projektmappen hinterlegten Namen
        ///' </summary>
        ///' <param name="ProjectName">Name des anzulegenden Proejtes</param>
        ///' <param name="DrawingDirectory">Verzeichnis der Zeichnungen</param>
        ///' <returns></returns>
        public static bool ProjectCreate(string ProjectName, string DrawingDirectory)
        {
            using (SQLiteTable oTable = new SQLiteTable(System.IO.Path.Combine(GetProjectDBDir(), "SCProjekte"), "PROJEKTE"))
            {
                if (!(oTable == null))
                {
                    // PROJEKTMAPPE_NAMEN lists the folder names of a project. The first name must
                    // occur in DrawingDirectory, and each further path is made by replacing it
                    // with entry i. Example: list Zeichnungen, Referenzen and drawing directory
                    // P:\Proj\Zeichnungen give P:\Proj\Referenzen. Entry 0 maps to the drawing
                    // directory itself. Replace acts on every occurrence of the first name in the
                    // path.
                    string[] ProjectDirs = GetUserSettingsAsList("PROJEKTMAPPE_NAMEN");
                    string[] ProjectDirNamen = new string[ProjectDirs.Length];
                    int i = 0;
                    //ProjektPfade werden aus dem Namen des Drawings abgeleitet
                    foreach (string item in ProjectDirs)
                    {
                        ProjectDirNamen[i] = DrawingDirectory.Replace(ProjectDirs[0], ProjectDirs[i]);
                        // Missing folders are created before the row is written.
                        if (!(System.IO.Directory.Exists(ProjectDirNamen[i])))
                        {
                            System.IO.Directory.CreateDirectory(ProjectDirNamen[i]);
                        }
                        i += 1;
                    }

                    // Six path columns, Z_PFAD to M_PFAD, follow NAME and are filled in list
                    // order. The value count matches the column list only when PROJEKTMAPPE_NAMEN
                    // has exactly six entries.
                    string mySQL = "insert into PROJEKTE (NAME,Z_PFAD,R_PFAD,S_PFAD,T_PFAD,K_PFAD,M_PFAD,ERZEUGER,ERZ_NAME,BEARBEITER,BEARB_NAME,INFO,PARENT_ID) values ('" + SqlEscape(ProjectName) + "',";
                    foreach (string item in ProjectDirNamen)
                    {
                        mySQL += "'" + SqlEscape(item) + "',";
                    }
                    // ERZEUGER and BEARBEITER both get the machine name, ERZ_NAME and BEARB_NAME
                    // get the short user name, and PARENT_ID is written as 0.
                    mySQL += "'" + SqlEscape(System.Environment.MachineName) + "','" + SqlEscape(SCStd.ShortUserName()) + "','" + SqlEscape(System.Environment.MachineName) + "','" + SqlEscape(SCStd.ShortUserName()) + "','";
                    mySQL += "Automatisch vom Zeichnungseditor generiertes Projekt',0)";
                    oTable.Execute(mySQL);
                }
                // Success is checked with ProjectExists, which matches the name without regard to
                // case.
                return ProjectExists(ProjectName);
            }
        }

        /// <summary>
        /// Copies with overwrite. When both files exist and OverWriteOnlyIfNewer is set, the copy
        /// happens only if the source's last write time is later than the target's. Equal times
        /// skip the copy and return false. In every other case the copy is attempted, and true is
        /// returned once File.Copy completes.
        /// </summary>
        public static bool CopyFile(string SourceFile, string TargetFile, bool OverWriteOnlyIfNewer)
        {
            //Copyfile kopiert ein File (auch auf Netzwerk)
            bool lReturn = false;
            bool DoCopy = true;
            if (System.IO.File.Exists(TargetFile) && System.IO.File.Exists(SourceFile))
            {
                System.IO.FileInfo SourceInfo = new System.IO.FileInfo(SourceFile);
                System.IO.FileInfo TargetInfo = new System.IO.FileInfo(TargetFile);
                if (OverWriteOnlyIfNewer)
                {
                    DoCopy = (System.DateTime.Compare(SourceInfo.LastWriteTime, TargetInfo.LastWriteTime) > 0);
                }
            }
            if (DoCopy)
            {
                System.IO.File.Copy(SourceFile, TargetFile, true);
                lReturn = true;
            }
            return lReturn;
        }

        //Determines the free space of requested existing drive, -1 if not an existing drive
        public static Int64 GetFreeSpace(string driveName)
        {
            // drive.Name has the form C:\ with the trailing backslash, and the comparison is
            // exact, so C: or c:\ give -1. Drives that are not ready are skipped and also lead to
            // -1.
            var Drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in Drives)
            {
                if (drive.IsReady)
                {
                    if (drive.Name == driveName)
                    {
                        // Returns the free space available to the current user, which can be less
                        // than the total free space when disk quotas apply.
                        return drive.AvailableFreeSpace;
                    }
                }
            }
            return -1;
        }

        //Routine zum Einrtragen eines Errors im SCError LOG File
        public static void WriteSCErrorLog(Exception ex, string InfoText)
        {
            //Log Error into Database
            string myErrorFileName = Path.Combine(GetDBKDir(), "SCError.DB");
            // The database entry is written only when SCError.DB exists. The text log is written
            // afterwards, and File.AppendText creates SCError.LOG if needed.
            if (System.IO.File.Exists(myErrorFileName))
            {
                try
                {
                    using (SQLiteTable oTable = new SQLiteTable(myErrorFileName, "ERRORLOG"))
                    {
                        // The database stamp is yyyy-MM-dd HH:mm:ss, while the text log uses
                        // yyyyMMdd HH:mm:ss plus the user name. Only the exception message is
                        // stored, not the stack trace.
                        string mySQL = "insert into ERRORLOG (ERRORDATE,MESSAGE,DESCRIPTION) values ('" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + SqlEscape(ex.Message) + "','" + SqlEscape(InfoText) + "')";
                        oTable.Execute(mySQL);
                    }
                }
                finally
                {
                }
            }

            //log Error using old structure into File --> can be cancelled after testing
            myErrorFileName = Path.Combine(GetDBKDir(), "SCError.LOG");
            using (StreamWriter w = File.AppendText(myErrorFileName))
            {
                string LogLine = System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + SCStd.ShortUserName() + " " + ex.Message + " " + InfoText;
                w.WriteLine(LogLine);
            }
        }

        /// <summary>
        /// Trägt eine Information in die SC.LOG Datei ein.
        /// </summary>
        /// <param name="InfoText"></param>
        public static void WriteSCLog(string InfoText)
        {
            // Appends one line of time stamp, short user name and text to SC.LOG; File.AppendText
            // creates the file when it does not exist.
            string mySCLogFile = Path.Combine(GetDBKDir(), "SC.LOG");
            using (StreamWriter w = File.AppendText(mySCLogFile))
            {
                string LogLine = System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + SCStd.ShortUserName() + " " + InfoText;
                w.WriteLine(LogLine);
            }
        }

        //Returns a standard icon for a File extension
        public static Icon GetStdIcon(string cFileType, bool lSmall = true)
        {
            // Gets the shell icon for a file type by creating an empty sample file sc_icon plus
            // the extension under the ico folder and asking SHGetFileInfo for its icon. Returns
            // null when the type cannot be used, and also on error, which is logged.
            SHFILEINFO myShFileInfo = new SHFILEINFO();

            // Normalises the type: *.dwg and dwg both become .dwg, while .* and empty text become
            // .empty.
            cFileType = cFileType.Replace("*.", ".");
            if ((cFileType == ".*") | (cFileType.Length == 0))
            {
                cFileType = ".empty";
            }
            if (cFileType.Substring(0, 1) != ".")
            {
                cFileType = "." + cFileType;
            }
            // The sample file path becomes the DBK directory, then ico, then e.g. sc_icon.dwg.
            cFileType = Path.Combine(SCStd.GetDBKDir(), "ico", "sc_icon" + cFileType);

            try
            {
                // A type that still ends in a dot or an asterisk after normalisation, such as
                // *.dw* giving .dw*, skips the lookup and returns null.
                if (!cFileType.EndsWith(".") & !cFileType.EndsWith("*"))
                {
                    if (!System.IO.File.Exists(cFileType))
                    {
                        //Erstellen des Verzeichnisses
                        string cPath;
                        cPath = Path.Combine(SCStd.GetDBKDir(), "ico");
                        if (!(Directory.Exists(cPath)))
                        {
                            Directory.CreateDirectory(cPath);
                        }
                        // An empty file is enough for the shell to pick the icon registered for
                        // its extension. The stream is disposed at once so the file is not held
                        // open, and the file stays in place for later calls.
                        System.IO.File.Create(cFileType).Dispose();
                    }
                    if ((System.IO.File.Exists(cFileType)))
                    {
                        // SHGFI_ICON | SHGFI_SMALLICON
                        IntPtr hSuccess = SHGetFileInfo(cFileType, 0, ref myShFileInfo, Marshal.SizeOf(myShFileInfo), 0x101);
                        // Icon.FromHandle does not own the native handle, so a managed clone is
                        // made before DestroyIcon frees the handle from SHGetFileInfo.
                        Icon myFileInfoSmall = (Icon)System.Drawing.Icon.FromHandle(myShFileInfo.hIcon).Clone();
                        DestroyIcon(myShFileInfo.hIcon);
                        // SHGFI_ICON | SHGFI_LARGEICON
                        hSuccess = SHGetFileInfo(cFileType, 0, ref myShFileInfo, Marshal.SizeOf(myShFileInfo), 0x100);
                        Icon myFileInfoLarge = (Icon)System.Drawing.Icon.FromHandle(myShFileInfo.hIcon).Clone();
                        DestroyIcon(myShFileInfo.hIcon);
                        // Both icons are always fetched, but only one is returned; the other icon
                        // is disposed here.
                        if (lSmall)
                        {
                            myFileInfoLarge.Dispose();
                            return myFileInfoSmall;
                        }
                        myFileInfoSmall.Dispose();
                        return myFileInfoLarge;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Ermitteln des Icons für " + cFileType);
            }
            return null;
        }

        /// <summary>
        /// Extrahiert eine Bitmap aus dem Standard Ressource Verzeichnis der Meltario Manager Dll
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static Object GetResource(string ResourceName)
        {
            object Ressource = null;
            // Resource names are looked up in lower case with hyphens turned into underscores,
            // e.g. Tool-Open becomes tool_open.
            ResourceName = ResourceName.ToLower();
            ResourceName = ResourceName.Replace("-", "_");
            try
            {
                // GetObject returns null for an unknown name, and any exception is swallowed, so a
                // null result covers both cases.
                Ressource = SCManagerResources.Properties.Resources.ResourceManager.GetObject(ResourceName);
            }
            catch
            {
            }
            return Ressource;
        }

        /// <summary>
        /// Erstellt eine UniqueID für ein Element, wird bei der Erstellung Profilen verwendet
        /// </summary>
        /// <returns>Returns a string built from the current time and free drive space in hex</returns>
        public static string CreateUniqueID()
        {
            string UniqueID = string.Empty;
            // Each time field is written in hex with a fixed width: the year takes 4 digits,
            // month, day, hour, minute and second 2 each, and the millisecond 3, giving 17
            // characters. For example, month 12 is 0C and millisecond 999 is 3E7.
            DateTime myTime = System.DateTime.Now;

            //Time Formated as string results into 17 chars
            UniqueID = myTime.Year.ToString("X4") + myTime.Month.ToString("X2") + myTime.Day.ToString("X2") + myTime.Hour.ToString("X2") + myTime.Minute.ToString("X2") + myTime.Second.ToString("X2") + myTime.Millisecond.ToString("X3");

            // -1 marks that no drive has been read yet. The loop takes the first drive that
            // reports free space above 0, and a drive that throws is logged and skipped. The
            // fallback constant replaces only -1, so a drive reporting 0 leaves 0.
            long nSpace = -1;
            DriveInfo[] DriveInformation = DriveInfo.GetDrives();
            for (int i = 0; i < DriveInformation.Length - 1; i++)
            {
                try
                {
                    nSpace = DriveInformation[i].AvailableFreeSpace;
                    if (nSpace > 0)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    WriteSCErrorLog(ex, "Fehler beim Ermitteln des Speicherkapazität");
                }
            }
            if (nSpace == -1) nSpace = 987654321;

            // Take last 9 digits from Formated LongValue
            string cDriveInfo = nSpace.ToString("X");
            // Only the last 9 hex digits are kept: 1,000,000,000,000 bytes is E8D4A51000 in hex
            // and contributes 8D4A51000. The whole ID is therefore 18 to 26 characters.
            if (cDriveInfo.Length > 9)
            {
                cDriveInfo = cDriveInfo.Substring(cDriveInfo.Length - 9);
            }
            // Add those chars to ID
            UniqueID += cDriveInfo;
            return UniqueID;
        }

        /// <summary>
        /// Liest die in der SCObjects Datenbank erzeugten Profile ein
        /// </summary>
        /// <returns></returns>
        public static SCObjectProfile[] GetSCObjectProfiles()
        {
            // Builds one SCObjectProfile per PROFILE row, ordered by upper-cased PNAME, with the
            // object count and latest date_modified taken from OBJEKTE by UNIQUEID. On error the
            // exception is logged and the array is returned as far as it was built. It is null if
            // the failure came before the rows were counted, and otherwise has its remaining slots
            // null.
            SCObjectProfile[] ReturnValue = null;

            try
            {
                using (var oTable = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "PROFILE"))
                {
                    using (var oTable2 = new SQLiteTable(Path.Combine(GetDBKDir(), "SCObjects"), "OBJEKTE"))
                    {
                        using (var myDT = oTable.GetDataTable("*", "", "UPPER(PNAME)"))
                        {
                            ReturnValue = new SCObjectProfile[myDT.Rows.Count];
                            int i = 0;
                            foreach (System.Data.DataRow row in myDT.Rows)
                            {
                                SCObjectProfile Profile = new SCObjectProfile();
                                Profile.Name = (string)row["PNAME"];
                                Profile.UniqueID = (string)row["UNIQUEID"];
                                Profile.Count = Convert.ToInt32(oTable2.GetValue("count(*)", "UNIQUEID='" + SqlEscape(Profile.UniqueID) + "'").ToString());
                                // A profile without objects gets DateTime.MinValue as LastChanged,
                                // since there is no maximum date to read.
                                if (Profile.Count > 0)
                                {
                                    Profile.LastChanged = Convert.ToDateTime(oTable2.GetValue("max(date_modified)", "UNIQUEID='" + SqlEscape(Profile.UniqueID) + "'").ToString());
                                }
                                else
                                {
                                    Profile.LastChanged = System.DateTime.MinValue;
                                }
                                Profile.Info = (string)row["INFO"];
                                // An empty INFO column is replaced by GetProfileDescription for
                                // the same ID.
                                if (Profile.Info.Length == 0)
                                {
                                    Profile.Info = GetProfileDescription(Profile.UniqueID);
                                }
                                Profile.Legendentext1 = (string)row["LEG1"];
                                Profile.Legendentext2 = (string)row["LEG2"];
                                string myVal = (string)row["WERT1"];
                                // Empty WERT texts count as 0; any other text must parse as an
                                // integer.
                                Profile.Wert1 = ((myVal == "") ? 0 : Convert.ToInt32(myVal));
                                myVal = (string)row["WERT2"];
                                Profile.Wert2 = ((myVal == "") ? 0 : Convert.ToInt32(myVal));
                                myVal = (string)row["WERT3"];
                                Profile.Wert3 = ((myVal == "") ? 0 : Convert.ToInt32(myVal));
                                // DATE_CREATED becomes ImportDate through its text form, which
                                // Convert.ToDateTime parses with the current culture.
                                Profile.ImportDate = Convert.ToDateTime(row["DATE_CREATED"].ToString());
                                ReturnValue[i++] = Profile;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SCStd.WriteSCErrorLog(ex, "Auslesen der Objektprofile (GetSCObjectProfiles)");
            }
            return ReturnValue;
        }


    }



}
