/*
 * Writes SQL patch scripts from differences in SQLite data and resolves the folders, version and
 * help file the program uses. CreateOVUpdateScript compares two object profiles chosen in a
 * dialog. It writes inserts for objects found only in the new profile and updates for changed
 * fields, then opens the script. CreateXPlanUpdateScriptWithDoubleCheck attaches a new XPlan
 * database to the old one and scripts its extra conversion cases and their attributes.
 * CreateXPlanObjectsUpdateScript and CreateNewObjectInsert write scripts from the objects table.
 * Many folder methods build on GetDataDir, which caches the data folder in DataDir and asks the
 * user for it when it is not valid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Data.SQLite;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using SelveDor;
using HPControls;

namespace SCStandard
{
    public partial class SCStd
    {
        /// <summary>
        /// CreateOVUpdateScript erzeugt ein SQL-Update-Skript für die Objektverwaltung
        /// aus den Unterschieden zwischen zwei Objektprofilen
        /// </summary>
        public static void CreateOVUpdateScript()
        {
            // Any exception in the run is logged and ends the method; script lines already written
            // stay in the file.
            try
            {
                //Datenbank  holen und Struktur der Objekttabelle ermitteln.
                string OldProfile = string.Empty;
                string NewProfile = string.Empty;
                // The dialog hands back each profile as a string whose part before the first "|"
                // is the profile's unique id.
                dlgObjectProfileNews dlg = new dlgObjectProfileNews();
                dlg.ShowDialog();
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.Cancel) return;
                OldProfile = dlg.OldProfile;
                NewProfile = dlg.NewProfile;
                // For "ABC|Name" the id is "ABC"; a string without "|" makes IndexOf return -1, so
                // Substring throws and the catch logs it.
                string OldID = OldProfile.Substring(0, OldProfile.IndexOf("|"));
                string NewID = NewProfile.Substring(0, NewProfile.IndexOf("|"));
                // Each entry holds the column name in R[0] and its declared type in R[1], as the
                // loops below read them.
                List<string[]> ObjectTableStructure = SQLiteTable.GetStructure(GetDBKDir() + "SCObjects", "OBJEKTE", true);
                string SQLNewObjects = "select {0} from objekte where uniqueid='" + NewID +
                                       "' and code_nr not in (Select code_nr from objekte where uniqueid='" + OldID + "')";
                string AllObjectFields = string.Empty;
                string AllObjectFormat = string.Empty;
                // The ignore list is one string tested with Contains, so a column is skipped
                // whenever its name occurs anywhere in it; with "UNIQUEID" listed, a column "ID"
                // would be skipped as well.
                string ignorecolumns = GetUserSettingAsString("INTERNAL", "OVCHECK_IGNORECOLUMNS").ToUpper();
                int i = 0;

                // Builds the select list of all kept columns with the "o." alias; for columns
                // CODE_NR and X this gives "o.CODE_NR,o.X". The same order is reused for the
                // insert column list.
                foreach (string[] R in ObjectTableStructure)
                {
                    if (ignorecolumns.Contains(R[0].ToUpper())) continue;
                    if (AllObjectFields.Length > 0) AllObjectFields = AllObjectFields + ",";
                    if (AllObjectFormat.Length > 0) AllObjectFormat = AllObjectFormat + ",";
                    AllObjectFields = AllObjectFields + "o." + R[0];
                    AllObjectFormat = AllObjectFormat + (R[1].ToUpper() == "TEXT" ? "'" : "") +
                                      "{" + i.ToString() + "}" + (R[1].ToUpper() == "TEXT" ? "'" : "");
                    i++;
                }

                SQLiteConnection DBSQL;
                DBSQL = new SQLiteConnection("Data Source=" + GetDBKDir() + SQLiteTable.ChkDBFileName("SCObjects.db"));
                DBSQL.Open();
                if (DBSQL.State == ConnectionState.Open)
                {
                    // New objects are rows of the new profile whose code_nr does not occur in the
                    // old profile; both ids are bound as parameters.
                    string SQLNewObjectsAll = "select " + AllObjectFields + " from objekte o where o.code_nr not in (select code_nr from objekte where uniqueid=@OldID) and o.uniqueid=@NewID";
                    SQLiteCommand objSQLiteCommand = new SQLiteCommand(SQLNewObjectsAll, DBSQL);
                    objSQLiteCommand.Parameters.AddWithValue("@OldID", OldID);
                    objSQLiteCommand.Parameters.AddWithValue("@NewID", NewID);
                    SQLiteDataReader objSQLiteDataReader = objSQLiteCommand.ExecuteReader();
                    // The second-resolution timestamp gives each run its own script file name in
                    // the DBK folder.
                    string now = DateTime.Now.ToString("yyyyMMddHHmmss");
                    string OVUpdateScript = GetDBKDir() + "Update_SCObjects_" + now + ".sql";
                    // The insert section and its preview copying are only written when new objects
                    // exist; the update section below appends to the same file and creates it if
                    // needed.
                    if (objSQLiteDataReader.HasRows)
                    {
                        // Preview drawings of the new profile are looked for in GFK\PREVIEWS\<new
                        // id> under the data folder.
                        string PreviewPath = Path.Combine(GetDataDir(), "GFK\\PREVIEWS", NewID);
                        string newPreviews = "";
                        // Overwrites any file of that name and writes ISO-8859-1.
                        StreamWriter SR_Objekte1 = new StreamWriter(OVUpdateScript, false, System.Text.Encoding.GetEncoding("iso-8859-1"));
                        SR_Objekte1.WriteLine("-- neue Objekte einfügen");
                        SR_Objekte1.WriteLine("begin transaction;");

                        while (objSQLiteDataReader.Read())
                        {
                            // Starts with every kept column in the list. Columns whose value turns
                            // out empty are removed from it again, so they get the table default
                            // when the script runs.
                            string objectline = "insert into objekte (" + AllObjectFields.Replace("o.", "") + ") values (";
                            foreach (string[] R in ObjectTableStructure)
                            {
                                if (ignorecolumns.Contains(R[0].ToUpper())) continue;
                                string value = objSQLiteDataReader[R[0]].ToString();
                                if (value.Length == 0)
                                {
                                    // The lookbehind matches the name only as a whole list entry
                                    // after "(" or ",". With B empty, "(A,B,C)" becomes "(A,,C)";
                                    // the second regex handles the last entry, so "(A,B,C)" with C
                                    // empty becomes "(A,B,)". The first match is always in the
                                    // column list, which comes before the values.
                                    objectline = new Regex("(?<=[(,])" + Regex.Escape(R[0]) + ",").Replace(objectline, ",", 1);
                                    objectline = new Regex("(?<=[(,])" + Regex.Escape(R[0]) + "\\)").Replace(objectline, ")", 1);
                                    continue;
                                }
                                // Inserted rows are assigned to the old profile, so the script
                                // adds the new objects to the profile that is being updated.
                                if (R[0].ToUpper() == "UNIQUEID") value = OldID;
                                // Text values are quoted, with CR-LF turned into a space and
                                // single quotes doubled, e.g. O'Neil becomes 'O''Neil'.
                                if (R[1].ToUpper() == "TEXT") value = "'" + value.Replace("\r\n", " ").Replace("'", "''") + "'";
                                // A decimal comma from the culture-dependent ToString is turned
                                // into the dot SQL expects, e.g. 1,5 becomes 1.5.
                                if (R[1].ToUpper() == "REAL") value = value.Replace(",", ".");
                                objectline = objectline + value + ",";
                            }
                            // Removes the comma after the last value.
                            objectline = objectline.Substring(0, objectline.Length - 1);
                            // Doubled commas left by removed columns are collapsed, and the two
                            // replacements below fix a leading or trailing comma, so "(A,,C)"
                            // becomes "(A,C)" and "(,B,C)" becomes "(B,C)".
                            objectline = Regex.Replace(objectline, ",+", ",");
                            objectline = objectline + ");";
                            objectline = objectline.Replace("(,", "(");
                            objectline = objectline.Replace(",)", ")");
                            SR_Objekte1.WriteLine(objectline);
                            // Flushing after each row keeps the written lines on disk even if a
                            // later row fails.
                            SR_Objekte1.Flush();

                            // For every new object that has a preview drawing, the .dwg file is
                            // copied to NewPreviewFiles beside the script so it can ship along with it.
                            string previewFile = objSQLiteDataReader["PREVIEW"].ToString();
                            if (previewFile.Length > 0)
                            {
                                // The stored value is the file name without extension; ".dwg" is
                                // added.
                                previewFile = Path.Combine(PreviewPath, previewFile + ".dwg");
                                if (File.Exists(previewFile))
                                {
                                    // CreateDirectory returns the existing folder when it is
                                    // already there, and Copy overwrites an earlier copy of the
                                    // same name.
                                    File.Copy(previewFile, Path.Combine(Directory.CreateDirectory(Path.Combine(GetDBKDir(), "NewPreviewFiles")).FullName,
                                        Path.GetFileName(previewFile)), true);
                                    // The copied names are gathered so that a single message lists
                                    // them all after the loop.
                                    newPreviews = newPreviews + Path.GetFileName(previewFile) + "\r\n";
                                }
                            }
                        }

                        // Ends the insert transaction before the writer is closed; the update part
                        // opens its own.
                        SR_Objekte1.WriteLine("commit;");
                        SR_Objekte1.Close();
                        if (newPreviews.Length > 0) 
                            MessageBox.Show(newPreviews, "Neue Previews", 
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    objSQLiteDataReader.Close();

                    //InnerJoin erzeugen
                    string newfields = AllObjectFields.Replace("o.", "new.");
                    // Pairs each object of the old profile with the object of the same code_nr in
                    // the new profile. Every column appears twice, e.g. "o.CODE_NR as old_CODE_NR"
                    // and "new.CODE_NR as new_CODE_NR", so the loop can compare old_X with new_X.
                    SQLNewObjectsAll = "select " + Regex.Replace(AllObjectFields, @"o.(?<fn>\w+)", "o.${fn} as old_${fn}") + "," + 
                        Regex.Replace(newfields, @"new.(?<fn>\w+)", "new.${fn} as new_${fn}") + 
                        " from objekte o inner join (select " + AllObjectFields.Replace("o.", "") + 
                        " from objekte where uniqueid=@NewID) as new on new_code_nr=old_code_nr where old_uniqueid=@OldID";
                    SQLiteCommand objSQLiteProfileNews = new SQLiteCommand(SQLNewObjectsAll, DBSQL);
                    objSQLiteProfileNews.Parameters.AddWithValue("@OldID", OldID);
                    objSQLiteProfileNews.Parameters.AddWithValue("@NewID", NewID);
                    SQLiteDataReader objReader = objSQLiteProfileNews.ExecuteReader();

                    //objektverwaltung ändern Allgemeine Felder:
                    string SQLUpdateOVCommand = "update objekte set {0} where code_nr='{1}' and uniqueid='"+OldID+"' and (USERMOD=0 or lower(USERMOD)='false');";
                    // Opens the same script in append mode, after the insert section.
                    StreamWriter SR_Objekte = new StreamWriter(OVUpdateScript, true, System.Text.Encoding.GetEncoding("iso-8859-1"));
                    SR_Objekte.WriteLine("-- Änderungen in bestehenden Objekten übernehmen");
                    SR_Objekte.WriteLine("begin transaction;");
                    while (objReader.Read())
                    {
                        string OVUpdateFields = string.Empty;
                        string codenr = objReader["old_CODE_NR"].ToString();
                        // A separate ignore list applies to updates. Unlike the first list it is
                        // not upper-cased, while the column name is, so entries must be upper case
                        // to match.
                        ignorecolumns = GetUserSettingAsString("INTERNAL", "OVUPDATE_IGNORECOLUMNS");
                        foreach (string[] R in ObjectTableStructure)
                        {
                            if (ignorecolumns.Contains(R[0].ToUpper())) continue;
                            string oldvalue = objReader["old_" + R[0]].ToString();
                            string newvalue = objReader["new_" + R[0]].ToString();
                            // A field is only updated when the new value is not NULL and differs
                            // as text from the old one.
                            if (objReader["new_" + R[0]] == DBNull.Value || oldvalue == newvalue) continue;
                            if (R[1].ToUpper() == "TEXT") newvalue = "'" + newvalue.Replace("\r\n", " ").Replace("'", "''") + "'";
                            // For REAL columns the decimal comma becomes a dot, and an empty new
                            // value is written as 0.
                            if (R[1].ToUpper() == "REAL")
                            {
                                newvalue = newvalue.Replace(",", ".");
                                if (newvalue.Length == 0) newvalue = "0";
                            }
                            // Collects pairs such as "PNAME='Neu',X=1.5,"; the trailing comma is
                            // cut off before the line is written.
                            OVUpdateFields = OVUpdateFields + R[0] + "=" + newvalue + ",";
                        }
                        // Objects without any changed field produce no update line.
                        if (OVUpdateFields.Length > 0)
                        {
                            OVUpdateFields = OVUpdateFields.Substring(0, OVUpdateFields.Length - 1);
                            SR_Objekte.WriteLine(string.Format(SQLUpdateOVCommand, OVUpdateFields, codenr));
                            SR_Objekte.Flush();
                        }
                    }
                    SR_Objekte.WriteLine("commit;");
                    SR_Objekte.Close();
                    // Opens the finished script with the program the shell associates with .sql
                    // files.
                    if (File.Exists(OVUpdateScript))
                        Process.Start(OVUpdateScript);

                    objReader.Close();
                    DBSQL.Close();
                }

            }
            catch (Exception ex )
            {
                WriteSCErrorLog(ex, "Fehler beim Erzeugen des SQL-Skripts für Objektverwaltung");
            }
        }

        /// <summary>
        /// creates a Patch-Script to convert xplan-attributes
        /// </summary>
        /// <param name="XPlanVersion"></param>
        public static void CreateXPlanUpdateScriptWithDoubleCheck(string XPlanVersion)
        {
            // Errors are logged with the XPlan version; a partly written script stays on disk.
            try
            {
                // Old and new databases share the version suffix, e.g. version 5.2 gives
                // XPlanGML.v5.2.db and XPlanGMLNeu.v5.2.db.
                string OldXPlanDB = GetDBKDir() + "XPlanGML.v" + XPlanVersion + ".db";
                string NewXPlanDB = GetDBKDir() + "XPlanGMLNeu.v" + XPlanVersion + ".db";
                // Nothing is written unless both databases exist.
                if (File.Exists(OldXPlanDB) && File.Exists(NewXPlanDB))
                {
                    SQLiteConnection DBSQL;
                    DBSQL = new SQLiteConnection("Data Source=" +
                                SQLiteTable.ChkDBFileName(OldXPlanDB));
                    DBSQL.Open();
                    if (DBSQL.State == ConnectionState.Open)
                    {
                        // The new database is reachable as schema "neu" on this connection, so one
                        // query can compare both.
                        string SQLCommand = "attach database '" + NewXPlanDB + "' as neu";
                        SQLiteCommand objSQL = new SQLiteCommand(SQLCommand, DBSQL);
                        objSQL.ExecuteNonQuery();

                        // New cases are those whose id is missing from the old database, taken in
                        // id order so parents come before the cases that refer to them.
                        SQLCommand = "select * from neu.conv_cases where id not in (select id from conv_cases) order by id";
                        SQLiteCommand objCasesSQL = new SQLiteCommand(SQLCommand, DBSQL);
                        SQLiteDataReader objCases = objCasesSQL.ExecuteReader();
                        // Overwrites the script for this version, in ISO-8859-1.
                        StreamWriter SR = new StreamWriter(GetDBKDir() + "Update_XPlanGML.V" + XPlanVersion + ".sql",
                            false, System.Text.Encoding.GetEncoding("iso-8859-1"));
                        // The script does not carry ids. This subquery finds the id a case got in
                        // the target database: the newest case with the same description, parent
                        // and topology.
                        string newparentid = "(select ID from CONV_CASES WHERE OBJ_DESC='{0}' and PARENT_ID={1} and OBJ_TOPOL={2} order by id desc limit 1)";
                        while (objCases.Read())
                        {
                            string OBJ_ID_org = objCases["OBJ_ID"].ToString();
                            // NULL columns are written as the literal null so they can be placed
                            // into the SQL text.
                            string OBJ_ID = objCases["OBJ_ID"] == DBNull.Value ? "null" : objCases["OBJ_ID"].ToString();
                            string OBJ_PPOATTID = objCases["OBJ_PPOATTID"] == DBNull.Value ? "null" : objCases["OBJ_PPOATTID"].ToString();
                            string OBJ_PPOSTYLE = objCases["OBJ_PPOSTYLE"] == DBNull.Value ? "null" : objCases["OBJ_PPOSTYLE"].ToString();
                            string OBJ_TOPOL = objCases["OBJ_TOPOL"] == DBNull.Value ? "null" : objCases["OBJ_TOPOL"].ToString();
                            string OBJ_DESC = objCases["OBJ_DESC"] == DBNull.Value ? "null" : objCases["OBJ_DESC"].ToString().Replace("\r\n", "").Replace("'", "''");
                            string PARENT_ID = objCases["PARENT_ID"] == DBNull.Value ? "null" : objCases["PARENT_ID"].ToString();
                            // Uses "select ... from conv_cases ... limit 1" as a one-row source:
                            // the case is inserted once, and only if no equal case exists. If
                            // conv_cases is empty in the target, nothing is inserted.
                            string SQLInsertCase = "insert into conv_cases (OBJ_ID,OBJ_PPOATTID,OBJ_PPOSTYLE,OBJ_TOPOL,OBJ_DESC,PARENT_ID) select " +
                                OBJ_ID + "," + OBJ_PPOATTID + "," + OBJ_PPOSTYLE + "," + OBJ_TOPOL + ",'" + OBJ_DESC + "'," + PARENT_ID +
                                " from conv_cases where not exists (select 1 from conv_cases where obj_id=" + OBJ_ID + " and obj_ppoattid=" + OBJ_PPOATTID +
                                " and OBJ_PPOSTYLE=" + OBJ_PPOSTYLE + " and obj_topol=" + OBJ_TOPOL + " and obj_desc='" + OBJ_DESC + "' and parent_id=" + PARENT_ID + ") limit 1;";
                            // Turns comparisons with null into IS NULL, e.g. "obj_id=null" into
                            // "obj_id is null ", because "= null" never matches in SQL. The values
                            // in the select list are not preceded by "=" and stay unchanged.
                            SR.WriteLine(SQLInsertCase.Replace("=null", " is null "));
                            // A second connection attaches the new database again and reads the
                            // attributes of the current case while the case reader stays open on
                            // the first one.
                            SQLiteConnection DBSQLAttribs = new SQLiteConnection("Data Source=" +
                                SQLiteTable.ChkDBFileName(OldXPlanDB));
                            DBSQLAttribs.Open();
                            if (DBSQLAttribs.State == ConnectionState.Open)
                            {
                                SQLCommand = "attach database '" + NewXPlanDB + "' as neu";
                                SQLiteCommand objSQL2 = new SQLiteCommand(SQLCommand, DBSQLAttribs);
                                objSQL2.ExecuteNonQuery();
                                SQLCommand = "select * from neu.conv_attribs where case_id=@CaseID";
                                SQLiteCommand objAttribsSQL = new SQLiteCommand(SQLCommand, DBSQLAttribs);
                                // Attributes are found by the case id from the new database.
                                objAttribsSQL.Parameters.AddWithValue("@CaseID", objCases["ID"].ToString());
                                SQLiteDataReader objAttribs = objAttribsSQL.ExecuteReader();
                                // Fills the lookup subquery for the current case, so each
                                // attribute line finds the id its case got after its insert line
                                // has run.
                                string parentid = string.Format(newparentid, OBJ_DESC, PARENT_ID, OBJ_TOPOL);
                                // {0} is ATT_ID, {1} ATT_VALID and {2} ATT_VALUE. The select
                                // without FROM yields one row, and NOT EXISTS keeps an equal
                                // attribute from being added twice.
                                string SQLInsertAttrib = "insert into conv_attribs (ATT_ID,ATT_VALID,ATT_VALUE,CASE_ID) select {0},{1},'{2}'," + 
                                    parentid + " where not exists (select 1 from conv_attribs where ATT_ID={0} and ATT_VALID={1} and ATT_VALUE='{2}' and CASE_ID=" + parentid + ") limit 1;";
                                while (objAttribs.Read())
                                {
                                    string ATT_ID = objAttribs["ATT_ID"] == DBNull.Value ? "null" : objAttribs["ATT_ID"].ToString();
                                    string ATT_VALID = objAttribs["ATT_VALID"] == DBNull.Value ? "null" : objAttribs["ATT_VALID"].ToString();
                                    string ATT_VALUE = objAttribs["ATT_VALUE"] == DBNull.Value ? "null" : objAttribs["ATT_VALUE"].ToString().Replace("'", "''");
                                    // The attribute line is written after its case line, and nulls
                                    // in the WHERE part are turned into IS NULL as for cases.
                                    SR.WriteLine(string.Format(SQLInsertAttrib, ATT_ID, ATT_VALID, ATT_VALUE).Replace("=null", " is null "));
                                }
                            }
                            // The attribute connection is opened and closed once per case.
                            DBSQLAttribs.Close();
                        }
                        SR.Flush();
                        SR.Close();
                        objCases.Close();
                        DBSQL.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Erzeugen des Udpates-Skripts für XPlan " + XPlanVersion);
            }
        }

        /// <summary>
        /// Writes updates that copy XPlan id, description and name, for both the plain and the _FP
        /// fields, from one fixed profile into the objects of another fixed profile with the same
        /// code_nr.
        /// </summary>
        public static void CreateXPlanObjectsUpdateScript()
        {
            try
            {
                string SCObjectsDB = GetDBKDir() + "scobjects.db";
                if (File.Exists(SCObjectsDB))
                {
                    SQLiteConnection DBSQL;
                    DBSQL = new SQLiteConnection("Data Source=" +
                                SQLiteTable.ChkDBFileName(SCObjectsDB));
                    DBSQL.Open();
                    if (DBSQL.State == ConnectionState.Open)
                    {
                        // Joins the objects of two fixed profiles on code_nr; the "new" columns
                        // are given their own aliases so both sides can be read from one row.
                        string SQLCommand = "select old.code_nr,old.xpl52id,old.xpl52desc,old.xpl52name,old.xpl52id_fp,old.xpl52desc_fp,old.xpl52name_fp, " +
                            "new.code_nr as newcode, new.xpl52id as newxpl52id,new.xpl52desc as newxpl52desc,new.xpl52name as newxpl52name, " +
                            "new.xpl52id_fp as newxpl52id_fp,new.xpl52desc_fp as newxpl52desc_fp,new.xpl52name_fp as newxpl52name_fp, " +
                            "old.uniqueid,new.uniqueid from objekte old, objekte new where old.code_nr = new.code_nr " +
                            " and(old.uniqueid = '07E60C15073A013485E34B9000' and new.uniqueid = '07E60C1413312909E5ED092000')";
                        // Overwrites Update_SCObjects.sql in the DBK folder, the same file name
                        // CreateNewObjectInsert writes.
                        StreamWriter SR = new StreamWriter(GetDBKDir() + "Update_SCObjects.sql",
                            false, System.Text.Encoding.GetEncoding("iso-8859-1"));
                        SQLiteCommand objObjectsSQL = new SQLiteCommand(SQLCommand, DBSQL);
                        SQLiteDataReader objObjects = objObjectsSQL.ExecuteReader();
                        // Both templates only change rows whose id field is still 0 when the
                        // script runs, so values already set in the target profile are kept.
                        string SQLUpdateXPlanProfil = "update objekte set XPL52DESC='{0}', XPL52NAME='{1}', XPL52ID={2} where uniqueid='7DC071B071F1D32E000F' and code_nr='{3}' and XPL52ID=0;";
                        string SQLUpdateXPlanFP = "update objekte set XPL52DESC_FP='{0}', XPL52NAME_FP='{1}', XPL52ID_FP={2} where uniqueid='7DC071B071F1D32E000F' and code_nr='{3}' and XPL52ID_FP=0;";
                        while (objObjects.Read())
                        {
                            string XPlanID = objObjects["XPL52ID"].ToString();
                            string XFPID = objObjects["XPL52ID_FP"].ToString();
                            string XPlanIDNew = objObjects["NEWXPL52ID"].ToString();
                            string XFPIDNew = objObjects["NEWXPL52ID_FP"].ToString();
                            // Ids are compared as text, so an update line is only written when the
                            // old side is "0" and the new side is not.
                            if (XPlanID == "0" && XPlanIDNew != "0")
                            {
                                string SQLStatement = SQLUpdateXPlanProfil;
                                string codenr = (string)objObjects["CODE_NR"];
                                string newxplan52desc = objObjects["NEWXPL52DESC"].ToString().Replace("'", "''");
                                string newxplan52name = objObjects["NEWXPL52NAME"].ToString().Replace("'", "''");
                                // Quotes in description and name were doubled above; the id is
                                // written unquoted.
                                SR.WriteLine(string.Format(SQLStatement, newxplan52desc, newxplan52name, XPlanIDNew, codenr));
                            }
                            // The same rule applies to the _FP fields, independently of the plain
                            // fields.
                            if (XFPID == "0" && XFPIDNew != "0" )
                            {
                                string SQLStatement = SQLUpdateXPlanFP;
                                string codenr = (string)objObjects["CODE_NR"];
                                string newxplan52desc = objObjects["NEWXPL52DESC_FP"].ToString().Replace("'", "''");
                                string newxplan52name = objObjects["NEWXPL52NAME_FP"].ToString().Replace("'", "''");
                                SR.WriteLine(string.Format(SQLStatement, newxplan52desc, newxplan52name, XFPIDNew, codenr));                            
                            }
                        }
                        SR.Flush();
                        SR.Close();
                        objObjects.Close();
                        DBSQL.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Erzeugen des Udpates-Skripts für Profil Bauleitplanung");
            }
        }

        /// <summary>
        /// CreateNewObjectInsert erzeugt ein SQL-Export-Skript für die eingegebenen Objekte
        /// </summary>
        /// <param name="CodeNr">Komma-getrennte Code-Nummern</param>
        /// <param name="UniqueID">Unique-ID des Profils</param>
        public static void CreateNewObjectInsert(string CodeNr,string UniqueID)
        {
            string[] CodeNrArray = CodeNr.Split(new char[] { ';' });
            try
            {
                string SCObjectsDB = GetDBKDir() + "scobjects.db";
                if (File.Exists(SCObjectsDB))
                {
                    SQLiteConnection DBSQL;
                    DBSQL = new SQLiteConnection("Data Source=" +
                                SQLiteTable.ChkDBFileName(SCObjectsDB));
                    DBSQL.Open();
                    if (DBSQL.State == ConnectionState.Open)
                    {
                        //Datenbank  holen und Struktur der Objekttabelle ermitteln.
                        List<string[]> OTS = SQLiteTable.GetStructure(SCObjectsDB, "OBJEKTE", true);
                        string SQLInsertHead = string.Empty;
                        string SQLInsertFields = string.Empty;
                        int i = 0;
                        // Like the ignore lists above, this is a substring test, so any column
                        // whose name occurs in this string is left out.
                        string exclude = "DATE_CREATED,DATE_MODIFIED,USERMOD,POSITION";
                        // Builds the column list and a matching format string in one pass. For
                        // columns CODE_NR (TEXT) and X (REAL) this gives "CODE_NR,X," and
                        // "'{0}',{1},".
                        foreach (string[] R in OTS)
                        {
                            if (exclude.Contains(R[0].ToUpper())) continue;
                            SQLInsertHead = SQLInsertHead + R[0] + ",";
                            string T = "{" + i.ToString() + "}";
                            if (R[1].ToUpper() == "TEXT") SQLInsertFields = SQLInsertFields + "'" + T + "'";
                            else SQLInsertFields = SQLInsertFields + T;
                            SQLInsertFields = SQLInsertFields + ",";
                            i++;
                        }
                        // Removes the trailing commas; if every column were excluded, Substring
                        // would throw and the catch logs it.
                        SQLInsertHead = SQLInsertHead.Substring(0, SQLInsertHead.Length - 1);
                        SQLInsertFields = SQLInsertFields.Substring(0, SQLInsertFields.Length - 1);
                        // Code numbers are split on commas by text replacement: "A,B" becomes
                        // CODE_NR in ('A','B'), with any quote doubled first. The profile id is
                        // bound as a parameter.
                        string SQLStatement = "select " + SQLInsertHead + " from objekte where CODE_NR in ('" + CodeNr.Replace("'", "''").Replace(",", "','") + "') and UNIQUEID=@UniqueID";
                        //Insert-Anweisungen erzeugen
                        StreamWriter SR = new StreamWriter(GetDBKDir() + "Update_SCObjects.sql",
                            false, System.Text.Encoding.GetEncoding("iso-8859-1"));
                        SQLiteCommand objObjectsSQL = new SQLiteCommand(SQLStatement, DBSQL);
                        objObjectsSQL.Parameters.AddWithValue("@UniqueID", UniqueID);
                        SQLiteDataReader objObjects = objObjectsSQL.ExecuteReader();
                        while (objObjects.Read())
                        {
                            List<string> objValues = new List<string>();
                            // Values are collected in the same column order and with the same
                            // exclusions as the header, so value i fills placeholder {i}.
                            foreach (string[] R in OTS)
                            {
                                if (!exclude.Contains(R[0].ToUpper()))
                                {
                                    string va = objObjects[R[0]].ToString();
                                    // For non-text columns the decimal comma becomes a dot and an
                                    // empty value becomes null; text values get doubled quotes and
                                    // are quoted by the format string.
                                    if (R[1].ToUpper() != "TEXT") va = va.Replace(",", ".");
                                    if (R[1].ToUpper() != "TEXT" && va.Length == 0) va = "null";
                                    if (R[1].ToUpper() == "TEXT") va = va.Replace("'", "''");
                                    objValues.Add(va);
                                }
                            }
                            // Values are passed as format arguments, so braces inside them are
                            // written as they are.
                            SR.WriteLine("insert into objekte (" + SQLInsertHead + ") values (" + String.Format(SQLInsertFields, objValues.ToArray()) + ");");
                        }
                        SR.Flush();
                        SR.Close();   
                        objObjects.Close();                     
                        DBSQL.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteSCErrorLog(ex, "Fehler beim Erzeugen des Insert-Skripts für Profil Bauleitplanung");
            }
        }

        #region " Verzeichnisse abrufen "

        /// <summary>
        /// Datenverzeichnis, wird nach Ermittlung des Datenverzeichnisses
        /// zwischengespeichert.
        /// </summary>
        private static string DataDir { get; set; }
        /// <summary>
        /// GetDataDir liefert das aktuelle Datenverzeichnis.
        /// </summary>
        /// <returns>
        /// Verzeichnis in dem sich die SelraTix-Datenbank und die Vorlagendateien
        /// befinden.
        /// </returns>
        public static string GetDataDir()
        {
            // The cached folder is returned only while it still exists; otherwise it is read again
            // from selratix.xml.
            string sOut = DataDir;
            // The folder of the running assembly, with URI escapes such as %20 turned back into
            // characters.
            string tP = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);
            tP = Path.GetDirectoryName(tP);

            //Wenn bereits beim letzten Abruf ermittelt und das Verzeichnis noch vorhanen ist, Verzeichnis zurückgeben
            if (Directory.Exists(sOut)) return sOut;
            //im Programmverzeichnis soll die Datei selratix.xml existieren, 
            //die vom Installprogramm geschrieben wird
            string XMLPath = Path.Combine(tP, "selratix.xml");
            // The data folder is taken from the first DataDir element of the XML file beside the
            // assembly; if there is no such element, Item(0) is null and reading InnerText throws
            // to the caller.
            if (File.Exists(XMLPath))
            {
                XmlDocument xD = new XmlDocument();
                xD.Load(XMLPath);
                sOut = xD.GetElementsByTagName("DataDir").Item(0).InnerText;
                xD = null;

            }
            else
            {
                MessageBox.Show("Ich habe die Datei " + XMLPath + " nicht gefunden!" + Environment.NewLine +
                    "Diese wird vom Installationsprogramm erzeugt. Bitte führen Sie die Installation erneut durch.",
                    "SelraTix-Datenverzeichnis",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                // Callers receive an empty string here and build their paths from it.
                return "";
            }
            // Asks the user until the chosen folder exists and contains a DBK subfolder, or until
            // the dialog is cancelled, which returns an empty string.
            while (!Directory.Exists(sOut) ||
                !Directory.Exists(Path.Combine(sOut, "DBK")))
            {
                FolderBrowserDialog dlgFolder = new FolderBrowserDialog();
                dlgFolder.ShowNewFolderButton = false;
                dlgFolder.Description = "Das eingestellte Datenverzeichnis (" + sOut + ") ist nicht korrekt. Bitte wählen Sie das Datenverzeichnis von SelraTix aus.";

                if (dlgFolder.ShowDialog() == DialogResult.Cancel)
                {
                    return "";
                }
                sOut = dlgFolder.SelectedPath;
                // If the DBK folder itself was picked, the path is upper-cased and every "DBK" in
                // it removed, e.g. "C:\Data\DBK" becomes "C:\DATA\", so the loop check then
                // passes.
                if (sOut.ToUpper().EndsWith("DBK")) sOut = sOut.ToUpper().Replace("DBK", "");
            }
            // Caches the folder for later calls and stores it as a setting for all users.
            DataDir = sOut;
            SetUserSetting("VERZEICHNISSE", "DATADIR", DataDir, "ALLUSERS");
            return sOut;
        }

        /// <summary>
        /// Returns the first folder of the ';'-separated support path that holds the file, or an
        /// empty string if none does.
        /// </summary>
        public static string GetSupportPathForFile(string FileName)
        {
            string str = String.Empty;
            string[] spp = SCStd.GetSupportPath().Split(new char[] { ';' });
            foreach (string s in spp)
            {
                if (File.Exists(Path.Combine(s,FileName)))
                {
                    str = s;
                    return str;
                }
            }
            
            return str;
        }

        /// <summary>
        /// GetSCLicDataDir-Funktion liefert das Menü-Datenverzeichnis, sollte kein DataDir im
        /// Menü eingestellt sein, wird auf das normale Datenverzeichnis abgestellt.
        /// </summary>
        /// <returns>Menü-Datenverzeichnis oder Standard-Datenverzeichnis</returns>
        public static string GetSCLicDataDir()
        {
            string sOut = string.Empty;
            string SCVersion = GetUserSettingAsString("ALLGEMEIN", "VERSION");
            try
            {
                // The registry key name ends with the version from the settings, so each version
                // reads its own key.
                Microsoft.Win32.RegistryKey objReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\braraVia\SelraTix\SelraTix" + SCVersion);
                // GetValue returns null when the value is missing; ToString then throws, and the
                // catch falls back to the data folder and logs the error.
                if (objReg != null) sOut = objReg.GetValue("SCLic_DataDir").ToString();
                objReg = null;
                if (sOut == "") sOut = GetDataDir();
            }
            catch (Exception er)
            {
                sOut = GetDataDir();
                WriteSCErrorLog(er, "Fehler beim Ermitteln von SCLicDataDir in Software\\braraVia\\SelraTix\\SelraTix" + SCVersion);
            }
             return sOut;
        }

        /// <summary>
        /// Verzeichnis für Projektdateien holen, oder das DBWDIR verwenden, falls 
        /// Projektverzeichnis nicht definiert. 
        /// </summary>
        /// <returns></returns>
        public static string GetProjectDBDir()
        {
            // The project folder setting is used only if it is set and exists.
            string PRDIR = GetUserSettingAsString("PROJEKTE", "PROJEKTVERZEICHNIS");
            // Without a valid project folder, DBK is used. The returned path always ends with a
            // directory separator.
            if (PRDIR == "" || !Directory.Exists(PRDIR)) PRDIR = GetDBKDir();
            if (!PRDIR.EndsWith(Path.DirectorySeparatorChar.ToString())) PRDIR += Path.DirectorySeparatorChar;
            return PRDIR;
        }

        /// <summary>
        /// Programm-Verzeichnis holen. 
        /// </summary>
        /// <returns></returns>
        public static string GetProgramDir()
        {
            string PRGDIR = string.Empty;
            PRGDIR = GetUserSettingAsString("VERZEICHNISSE", "PROGRAMDIR");
            if (PRGDIR.Length == 0)
            {
                // With no setting, the folder of the assembly is used, upper-cased on Windows (a
                // case-sensitive file system keeps its case), with a trailing BIN (in any letter
                // case) removed. Replace also drops that BIN anywhere else in the path.
                PRGDIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Path.DirectorySeparatorChar == '\\') PRGDIR = PRGDIR.ToUpper();
                // For "C:\PROG\BIN" the last three characters "BIN" are removed, giving
                // "C:\PROG\". On a case-sensitive system "bin" is matched and removed in its own
                // case.
                if (PRGDIR.ToUpper().EndsWith("BIN")) PRGDIR = PRGDIR.Replace(PRGDIR.Substring(PRGDIR.Length - 3), "");
            }
            PRGDIR = MakeCompletePath(PRGDIR);
            return PRGDIR;
        }

        /// <summary>
        /// GetPRGDir liefert den PRG-Pfad im Programmverzeichnis
        /// </summary>
        /// <returns>PRG-Verzeichnis</returns>
        public static string GetPRGDir()
        {
            string PRGDIR = string.Empty;
            // The PRG subfolder of the program folder, with a trailing separator.
            PRGDIR = Path.Combine(GetProgramDir(), "PRG") + Path.DirectorySeparatorChar;
            return PRGDIR;
        }

        /// <summary>
        /// Path of a file in a subfolder of the program folder, which the program names in
        /// upper case (e.g. BIN). A case-sensitive file system finds folder and file only in their
        /// own case, so they are looked up in the program folder; on Windows the path stays.
        /// </summary>
        public static string FindInProgramDir(string path)
        {
            string programDir = GetProgramDir();
            // On Windows, or when the program folder does not exist, the path is returned
            // unchanged.
            if (Path.DirectorySeparatorChar == '\\' || !Directory.Exists(programDir)) return path;
            // Searches the files one level down in every subfolder and compares full paths
            // case-insensitively. "/opt/prog/BIN/TOOL" would give "/opt/prog/bin/tool" if that
            // file exists; otherwise the path is returned unchanged.
            return Directory.GetDirectories(programDir).SelectMany(Directory.GetFiles)
                .FirstOrDefault(f => f.ToUpper() == path.ToUpper()) ?? path;
        }

        /// <summary>GetUSRDir liefert den USR-Pfad</summary>
        /// <returns></returns>
        public static string GetUSRDir()
        {
            string PRGDIR = string.Empty;
            // The USR subfolder of the data folder, with a trailing backslash.
            PRGDIR = Path.Combine(GetDataDir(), "USR\\");
            return PRGDIR;
        }

        public static string GetCADManagerFileName()
        {
            string SCManagerMenue = GetUserSettingAsString("ALLGEMEIN", "CADMANAGER");
            string BINDIR = Path.Combine(GetProgramDir(), "BIN");
            // The file name comes from a setting and is looked for in the BIN subfolder of the
            // program folder.
            string SCManagerExe = Path.Combine(BINDIR, SCManagerMenue);
            // If the setting is empty, the combined path is the BIN folder itself, which
            // File.Exists rejects, so an empty string is returned.
            if (File.Exists(SCManagerExe)) return SCManagerExe;
            return "";
        }

        /// <summary>
        /// Holt den Namen des aktuellen Objektprofils
        /// </summary>
        public static string GetCurrentProfileName()
        {
            string PName = string.Empty;
            // The setting holds the unique id of the current profile, not its name; without it the
            // name stays empty.
            string OProfil = GetUserSettingAsString("OBJEKTVERWALTUNG", "AKTUELLESPROFIL");
            if (OProfil.Length > 0)
            {
                // Any failure, such as a missing database or a non-text PNAME, is swallowed by the
                // empty catch and leaves the name empty.
                try
                {       
                    string DBSDB = Path.Combine(GetDBKDir(), "SCObjects.db");
                    //UNC in Pfadnamen wandeln 
                    DBSDB = SQLiteChkUNCFileName(DBSDB);
                    SQLiteConnection objConnection =
                        new SQLiteConnection("Data Source=" + SQLiteTable.ChkDBFileName(DBSDB));
                    objConnection.Open();
                    if (objConnection.State == ConnectionState.Open)
                    {
                        SQLiteCommand objCommand = new SQLiteCommand(objConnection);
                        objCommand.CommandText = "select UNIQUEID,PNAME from PROFILE where UNIQUEID=@UniqueID";
                        objCommand.Parameters.AddWithValue("@UniqueID", OProfil);
                        SQLiteDataReader objReader = objCommand.ExecuteReader();

                        // Only the first matching profile row is read.
                        if (objReader.HasRows == true)
                        {
                            objReader.Read();
                            PName = (string)objReader["PNAME"];
                        }
                        objReader.Close();
                        objConnection.Close();
                        objCommand.Dispose();
                        objCommand = null;
                        objReader = null;
                        objConnection = null;
                    }
                }
                catch
                {
                }
            }
            return PName;
        }

        /// <summary>
        /// Holt das DBK-Verzeichnis </summary>
        /// <returns></returns>
        public static string GetDBKDir()
        {
            // Always ends with a separator. If GetDataDir returned an empty string, the result is
            // the relative path "DBK" plus the separator.
            return Path.Combine(GetDataDir(),"DBK") + Path.DirectorySeparatorChar;
        }


        /// <summary>
        /// CreateTmpDir erzeugt ein temporäres Verzeichnis. 
        /// </summary>
        /// <returns>Temporäres Verzeichnis.
        /// Falls der Verzeichnisse nicht erzeugt werden kann, wird ein 
        /// leerer String zurückgegeben.</returns>

        public static string CreateTmpDir()
        {
            // The name is made of "SC_" and a timestamp in invariant format, so two calls within
            // the same second get the same folder.
            string RetString = Path.Combine(Path.GetTempPath(),"SC_" +
                              DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            
            // CreateDirectory also succeeds when the folder already exists and returns it.
            if (Directory.CreateDirectory(RetString).Exists)
            {                
                return RetString;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True falls Datei auf einem Online-Server vorhanden, 
        /// False falls Datei nicht vorhanden.
        /// </summary>
        /// <param name="url">URL der Datei</param>
        /// <returns>True falls Datei vorhanden, False falls Datei
        /// nicht vorhanden.</returns>
        public static bool OnlineFileExists(string url)
        {
            HttpWebResponse Response = null;
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(url);
            // A HEAD request asks only for the headers, so the file itself is not downloaded.
            Request.Method = "HEAD";
            try
            {
                // GetResponse throws WebException for error statuses such as 404 and for network
                // failures, so these give false; other exception types reach the caller.
                Response = (HttpWebResponse)Request.GetResponse();
            }
            catch (WebException)
            {
                return false;
            }
            finally
            {
                if (Response != null)
                {
                    // Closing the response frees the connection whether the request succeeded or
                    // not.
                    Response.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Prüft den Dateinamen auf ungültige Zeichen. Sollten ungültige
        /// Zeichen im Dateinamen vorhanden sein werden diese durch einen
        /// Unterstrich ersetzt.
        /// </summary>
        /// <param name="FileName">Zu prüfender Dateiname.</param>
        /// <returns>Korrigierter Dateiname.</returns>
        public static string CheckFileName(string FileName)
        {
            try
            {
                // The class holds " ~ # % & * : < > ? / { and |; a backslash is not in it, because
                // \\ in the string becomes the escape in \{. "a:b?.txt" becomes "a_b_.txt".
                const string regexInvalidPattern = "[\"~#%&*:<>?/\\{|]";
                Regex objRegex = new Regex(regexInvalidPattern);
                FileName = objRegex.Replace(FileName, "_");
            }
            catch (Exception eR)
            {
                SCStd.WriteSCErrorLog(eR, "Fehler beim Überprüfen des Dateinamens " + FileName);
            }
            return FileName;
        }


        #endregion
        #region " Verermittelung "


        /// <summary> GetMainVersionNumber liefert die Hauptversionsnummer </summary>
        /// <returns> Hauptversionsnummer als Int </returns>
        public static int GetMainVersionNumber()
        {
            int iRet = 0;
            try
            {
                // The first two characters are the main version, e.g. "12.03.01.0456" gives 12. A
                // missing file gives an empty or null string; Substring then throws, the error is
                // logged, and 0 is returned.
                string iVers = SCStd.GetVersion();
                iVers = iVers.Substring(0, 2);
                // If the two characters are not a number, TryParse leaves 0.
                int.TryParse(iVers, out iRet);
            }
            catch (Exception eR)
            {
                SCStd.WriteSCErrorLog(eR, "Fehler beim Ermitteln der Hauptversion");
            }
            return iRet;
        }

        /// <summary>GetVersion holt die aktuelle Version.</summary>)
        /// <returns>Formatiert als VV.NN.MM.BBBB</returns>
        public static string GetVersion()
        {
            // The current version is the first line of version.dat in the PRG folder.
            string VersionFile = Path.Combine(GetPRGDir(), "version.dat");
            return GetVersion(VersionFile);
        }

        public static string GetPreviousVersion()
        {
            // The previous version is read from version.old in the PRG folder; its path is logged
            // first.
            string VersionFile = Path.Combine(GetPRGDir(), "version.old");
            SCStd.WriteSCLog("PreviousVersionFile: " + VersionFile);
            return GetVersion(VersionFile);
        }

        public static string GetVersion(string VersionFile)
        {
            string strVersion = string.Empty;
            // Only the first line is read; a missing file gives an empty string, and an empty file
            // gives null from ReadLine.
            if (File.Exists(VersionFile))
            {
                TextReader V = new StreamReader(VersionFile);
                strVersion = V.ReadLine();
                V.Close();
            }
            return strVersion;
        }



        #endregion
        #region " Zugriff auf die SC-Hilfe über diese Funktion"
        public static void SCHelp(Control owner,string TopicID)
        {
            // The help file name comes from a setting and is looked for in the PRG folder.
            string HFile = GetUserSettingAsString("ALLGEMEIN","HILFEDATEI");
            // If no help file is set, SelraTix.CHM in the PRG folder is used. Help is not shown if
            // that file is missing.
            if (HFile.Length == 0) HFile = "SelraTix.CHM";
            string FName = Path.Combine(SCStd.GetPRGDir(),HFile);
            if (File.Exists(FName))
            {
                // Opens the help file at the topic with the given id, shown for the owner control.
                Help.ShowHelp(owner, FName, HelpNavigator.TopicId,TopicID);
            }
        }
        #endregion

    }
}
