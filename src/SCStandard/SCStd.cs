/*
 * Builds a SQL update script from the differences between two SQLite conversion databases picked
 * in a dialog: an older one, opened directly, and a newer one, attached to the same connection
 * under the alias neu. The single method walks the tables in a fixed order (CONV_GROUPS, new
 * CONV_CASES with their CONV_ATTRIBS, changed CONV_CASES, changed CONV_ATTRIBS, DEF_ATTNAME,
 * CONV_IMPORT). Each block opens a reader on the shared connection, turns every differing row into
 * insert or update text, and appends it to one StreamWriter. New cases are written with a
 * timestamp prefix on their description so that later attribute inserts can find the id the target
 * database gives them, and a final update strips the prefix again. Any exception is passed to
 * WriteSCErrorLog with the version in the message, and the finished script is opened for the user.
 */
using SelveDor;
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Net.Sockets;
using System.Management;
using System.Resources;
using HPControls;
using System.Diagnostics;
using System.Data.SQLite;


namespace SCStandard
{
  public partial class SCStd
  {
    // 15.01.2020 CreateXPlanUpdateScript wird neu gemacht
    public static void CreateXPlanUpdateScript(string XPlanVersion)
    {
      // Everything below runs inside this try, so a failing dialog, file, query or id conversion
      // ends the whole run in the catch handler below, with the script possibly only partly
      // written.
      try
        {
            // Zwei Datenbanken (alte Version und neue Version) auswählen
            string oldFile = GetDBKDir() + "XPlanGML.v" + XPlanVersion + ".db";
            // These default paths are built from GetDBKDir and the version argument, but both are
            // overwritten with the dialog's choices a few lines down unless the dialog is
            // cancelled.
            string xFile = GetDBKDir() + "XPlanGMLNeu.v" + XPlanVersion + ".db";

            // The dialog supplies OldFile and NewFile; cancelling it returns before any connection
            // is opened or any script file is created.
            dlgXPlanNewCases f = new dlgXPlanNewCases();
            f.ShowDialog();
            if (f.DialogResult == DialogResult.Cancel) { return; }
            // From here on the paths come from the dialog, and the XPlanVersion argument is used
            // only in the error message.
            oldFile = f.OldFile;
            xFile = f.NewFile;
            
            string thisVersion = string.Empty;
            // Upper-casing the file name first lets the following Replace calls match regardless
            // of the case the user typed. Example: "XPlanGML.v5.3_alt.db" becomes
            // "XPLANGML.V5.3_ALT.DB", then "5.3_ALT.DB", then is cut at the underscore to "5.3";
            // "XPlanGML.v5.3.db" becomes "5.3.DB" and then "5.3".
            thisVersion = Path.GetFileName(oldFile.ToUpper());
            thisVersion = thisVersion.Replace("XPLANGML.V", "");
            if (thisVersion.Contains("_")) { thisVersion = thisVersion.Substring(0, thisVersion.IndexOf("_")); }
            thisVersion = thisVersion.Replace(".DB", "");


            // Prüfen, ob beide Dateien vorhanden sind
            if (File.Exists(oldFile) && File.Exists(xFile))
            {
                // alte DB öffnen
                var objDBConn = new SQLiteConnection("Data Source=" + SelveDor.SQLiteTable.ChkDBFileName(oldFile));
                // The data source is whatever SelveDor.SQLiteTable.ChkDBFileName returns for the
                // old file; this connection serves every block of queries below and is closed only
                // at the end.
                objDBConn.Open();

                // If the connection did not open, nothing is written and no message is shown.
                if (objDBConn.State == ConnectionState.Open)
                {
                    // neue DB mit der alten verbinden
                    string sqlCmd1 = "attach database @neuFile as neu";     
                    // Attaching the new file as neu lets one statement address the old tables
                    // unqualified and the new ones as neu.TABLE. The path is bound as a parameter
                    // rather than pasted into the SQL text.
                    SQLiteCommand xcmd = new SQLiteCommand(sqlCmd1, objDBConn);
                    xcmd.Parameters.AddWithValue("@neuFile", xFile);
                    xcmd.ExecuteNonQuery();
                    // Vorhandene Felder, zu denen ein Konvertierungsfall erzeugt werden soll sind im zweiten Skript(Tabelle DESCRIPTIONS) zu erzeugen
                    // vorerst wird die Beschreibung im ersten generiert Skript(Tabelle CONV_CASES) eingesetzt

                    // Skriptdatei in StreamWriter öffnen
                    string sTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // The script lands next to the databases, named from the version derived above
                    // plus a 14-digit yyyyMMddHHmmss timestamp. The same timestamp later serves as
                    // the description prefix for new cases.
                    string sFileName = GetDBKDir() + "Update_XPlanGML.V" + thisVersion + "_" + sTimeStamp + ".sql";
                    // The false argument overwrites any file of the same name instead of appending
                    // to it, and ISO-8859-1 writes German umlauts in the generated SQL as single
                    // bytes.
                    StreamWriter xLogSW = new StreamWriter(sFileName, false, Encoding.GetEncoding("iso-8859-1"));

                    // This flag is set as soon as any attribute insert is written; together with
                    // the case counter i it decides whether the timestamp-stripping update is
                    // emitted.
                    bool blnWithDescriptions = false; 

                    // New groups are rows whose id exists in neu but not in the old database;
                    // ordering by id keeps their inserts in creation order.
                    string sqlCmd = "select * from neu.CONV_GROUPS where id not in (select id from CONV_GROUPS) order by id";
                    SQLiteCommand cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    SQLiteDataReader xDataReader = cmd.ExecuteReader();

                    while (xDataReader.Read())
                    {
                        string pID = xDataReader["ID"].ToString();
                        string pName = (xDataReader["NAME"] == DBNull.Value ? "null" : xDataReader["NAME"].ToString());
                        string pParent = (xDataReader["PARENT_ID"] == DBNull.Value ? "null" : xDataReader["PARENT_ID"].ToString());

                        // The insert leaves out ID so the target assigns its own. A null parent is
                        // written as the bare word null and so becomes SQL NULL, and single quotes
                        // in the name are doubled to keep the literal intact.
                        xLogSW.WriteLine("insert into CONV_GROUPS (NAME,PARENT_ID) values ('" + pName.Replace("'", "''") + "'," + pParent + ");");
                    }
                    xDataReader.Close();

                    // Änderungen in den Gruppen
                    sqlCmd = "select old.id,old.name,old.parent_id, neu.id as id_1,neu.name as name_1,neu.parent_id as parent_id_1 from (select * from conv_groups except select * from neu.conv_groups) as old inner join neu.conv_groups as neu on old.id = neu.id";
                    // EXCEPT keeps only old rows that differ from every neu row in at least one
                    // column. The join on id then restricts this to ids present in both databases,
                    // so each result is one changed group with its old and new values side by
                    // side.
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    while (xDataReader.Read())
                    {
                        string pID = xDataReader["ID"].ToString();
                        string pName = (xDataReader["NAME_1"] == DBNull.Value ? "null" : xDataReader["NAME_1"].ToString());
                        string pParent = (xDataReader["PARENT_ID_1"] == DBNull.Value ? "null" : xDataReader["PARENT_ID_1"].ToString());


                        // Both NAME and PARENT_ID are always written from the new row, even if
                        // only one of them changed, and the row is addressed by its shared id.
                        string s = "update CONV_GROUPS set NAME='" + pName.Replace("'", "''") + "',PARENT_ID=" + pParent + " where id=" + pID + ";";
                        xLogSW.WriteLine(s);
                    }
                    xDataReader.Close();

                    // neue Fälle
                    sqlCmd = "select * from neu.conv_cases where id not in (select id from conv_cases) order by id";
                    // New cases are rows in neu.conv_cases whose id is absent from the old table,
                    // processed in id order.
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    // Counts the new cases written; used after the loop to decide whether the
                    // prefix-stripping update is needed.
                    int i = 0;
                    xLogSW.WriteLine("-- Neue Konvertierungsfälle in CONV_CASES");
                    // This transaction wraps the case and attribute inserts and the
                    // prefix-stripping update, up to the commit written after the loop.
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        string pID = xDataReader["ID"].ToString();
                        string objID = (xDataReader["OBJ_ID"] == DBNull.Value ? "null" : xDataReader["OBJ_ID"].ToString());
                        string objPPOAttID = (xDataReader["OBJ_PPOATTID"] == DBNull.Value ? "null" : xDataReader["OBJ_PPOATTID"].ToString());
                        string objPPOstyle = (xDataReader["OBJ_PPOSTYLE"] == DBNull.Value ? "null" : xDataReader["OBJ_PPOSTYLE"].ToString());
                        string objTopol = (xDataReader["OBJ_TOPOL"] == DBNull.Value ? "null" : xDataReader["OBJ_TOPOL"].ToString());

                        // The description is prefixed with the run's timestamp, stripped of CR and
                        // LF, trimmed, and has its quotes doubled. Example: a timestamp T and the
                        // text "Fläche 'A'" give "TFläche ''A''". The prefix makes the text
                        // distinct from existing cases, so the subselect built below matches the
                        // row inserted by this script.
                        string objDesc = sTimeStamp + xDataReader["OBJ_DESC"].ToString().Replace("\r", "").Replace("\n", "").Replace(Environment.NewLine,"").Trim().Replace("'", "''");
                        string parentID = (xDataReader["PARENT_ID"] == DBNull.Value ? "null" : xDataReader["PARENT_ID"].ToString());
        
                        // ID is left out, so the target gives the case a new id that need not
                        // equal its id in neu; this is why attribute rows cannot simply reuse pID
                        // as CASE_ID.
                        xLogSW.WriteLine("insert into conv_cases (OBJ_ID,OBJ_PPOATTID,OBJ_PPOSTYLE,OBJ_TOPOL,OBJ_DESC,PARENT_ID) values (" + objID + "," + objPPOAttID + "," + objPPOstyle + "," + objTopol + ",'" + objDesc + "'," + parentID + ");");
                        

                        i++;

                        // Attribute zum nicht hinzugefügten Karteneintrag finden und ins call file schreiben
                        var objDBConn2 = new SQLiteConnection("Data Source=" + SelveDor.SQLiteTable.ChkDBFileName(oldFile));
                        // A second connection on the old file, with neu attached again below, is
                        // opened for each new case and closed at the end of that case's iteration.
                        objDBConn2.Open();
                        if (objDBConn2.State == ConnectionState.Open)
                        {
                            // neue DB mit der alten verbinden
                            sqlCmd = "attach database @neuFile as neu";
                            SQLiteCommand xcmd2 = new SQLiteCommand(sqlCmd, objDBConn2);
                            xcmd2.Parameters.AddWithValue("@neuFile", xFile);
                            xcmd2.ExecuteNonQuery();

                            // neue Attribute holen
                            sqlCmd = "select * from neu.conv_attribs where case_id=@caseId";
                            SQLiteCommand cmdAtt = new SQLiteCommand(sqlCmd, objDBConn2);
                            // The attributes are looked up by the case's id in neu, which is still
                            // correct here because they are read from the new database, not from
                            // the script's target.
                            cmdAtt.Parameters.AddWithValue("@caseId", pID);
                            SQLiteDataReader attXDataReader = cmdAtt.ExecuteReader();

                            // This subselect finds the target id of the case inserted just above:
                            // the row with the same prefixed description, parent and topology,
                            // taking the highest id if several match. SQL's "= null" never
                            // matches, so the Replace turns "PARENT_ID=null" into "PARENT_ID is
                            // null" when the parent is missing.
                            string whereClause = string.Format("(select ID from CONV_CASES WHERE OBJ_DESC='{0}' and PARENT_ID={1} and OBJ_TOPOL={2}  order by id desc limit 1)", objDesc, parentID, objTopol).Replace("=null", " is null");
                            while (attXDataReader.Read())
                            {
                                string idAtt = (attXDataReader["ATT_ID"] == DBNull.Value ? "null" : attXDataReader["ATT_ID"].ToString());
                                string valid = (attXDataReader["ATT_VALID"] == DBNull.Value ? "null" : attXDataReader["ATT_VALID"].ToString());
                                string value = (attXDataReader["ATT_VALUE"] == DBNull.Value ? "null" : attXDataReader["ATT_VALUE"].ToString());

                                // CASE_ID receives the subselect, so each attribute is tied to the
                                // case when the script runs. ATT_ID and ATT_VALID are written
                                // unquoted, and only ATT_VALUE is quoted with its quotes doubled.
                                xLogSW.WriteLine("insert into conv_attribs (ATT_ID,ATT_VALID,ATT_VALUE,CASE_ID) values (" + idAtt + "," + valid + ",'" + value.Replace("'", "''") + "'," + whereClause + ");");
                                blnWithDescriptions = true;
                            }
                        }
                        // Closing the per-case connection also drops its attachment of neu, so the
                        // next case attaches it again.
                        objDBConn2.Close();
                    }
                    // Entfernen des Zeitstempels
                    if (blnWithDescriptions || i > 0)
                    {
                        // This strips the timestamp prefix again after all attribute inserts have
                        // found their cases through it. It runs when at least one case or
                        // attribute was written.
                        xLogSW.WriteLine("update conv_cases set obj_desc=replace(obj_desc,'" + sTimeStamp + "','');");
                    }
                    xLogSW.Write("commit;");
                    xDataReader.Close();
                    

                    // Änderungen in den Konvertierungsfällen
                    sqlCmd = "select old.ID,old.OBJ_ID,old.OBJ_PPOATTID,old.OBJ_PPOSTYLE,old.OBJ_TOPOL,old.OBJ_DESC," +
                      "old.PARENT_ID,new.ID as ID_1,new.OBJ_ID as OBJ_ID_1,new.OBJ_PPOATTID as OBJ_PPOATTID_1,new.OBJ_PPOSTYLE as OBJ_PPOSTYLE_1,new.OBJ_TOPOL as OBJ_TOPOL_1, " +
                      " new.OBJ_DESC as OBJ_DESC_1,new.PARENT_ID as PARENT_ID_1 from conv_cases old inner join neu.conv_cases new on old.id=id_1";
                    // Unlike the group and import blocks, this join is not filtered by EXCEPT:
                    // every case id present in both databases is read, and the column-by-column
                    // comparison below decides whether anything is written.
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    string whereTemplate = "update conv_cases set {0} where id={1}";
                    xLogSW.WriteLine("-- Änderungen in CONV_CASES");
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        // Convert.ToInt32 throws on an id that is not an integer, which sends the
                        // whole run to the catch handler.
                        int id = Convert.ToInt32(xDataReader["ID"].ToString());
                        string objID_1 = xDataReader["OBJ_ID_1"].ToString();
                        string objPPOAttID_1 = xDataReader["OBJ_PPOATTID_1"].ToString(); 
                        string objPPOstyle_1 = xDataReader["OBJ_PPOSTYLE_1"].ToString();
                        string objTopol_1 = xDataReader["OBJ_TOPOL_1"].ToString();
                        // Line breaks are removed from the new description but not from the old
                        // one, so an old description that differs only by embedded CR or LF still
                        // counts as changed and is rewritten without them.
                        string objDesc_1 = xDataReader["OBJ_DESC_1"].ToString().Replace("\r","").Replace("\n","").Replace(Environment.NewLine,"").Trim();
                        string parentID_1 = xDataReader["PARENT_ID_1"].ToString();

                        string objID = xDataReader["OBJ_ID"].ToString();
                        string objPPOAttID = xDataReader["OBJ_PPOATTID"].ToString();
                        string objPPOstyle = xDataReader["OBJ_PPOSTYLE"].ToString();
                        string objTopol = xDataReader["OBJ_TOPOL"].ToString();
                        string objDesc = xDataReader["OBJ_DESC"].ToString().Trim();
                        string parentID = xDataReader["PARENT_ID"].ToString();

                        // Despite its name, this collects the comma-separated assignments for the
                        // SET part. Example: if only OBJ_TOPOL changes from 1 to 2 and PARENT_ID
                        // becomes NULL (DBNull gives an empty string, written as null), the result
                        // is "update conv_cases set OBJ_TOPOL=2,PARENT_ID=null where id=17;".
                        string whereClause = string.Empty;
                        if (objID != objID_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "OBJ_ID=" + (objID_1.Length > 0 ? objID_1 : "null"); }
                        if (objPPOAttID != objPPOAttID_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "OBJ_PPOATTID=" + (objPPOAttID_1.Length > 0 ? objPPOAttID_1 : "null"); }
                        if (objPPOstyle != objPPOstyle_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "OBJ_PPOSTYLE=" + (objPPOstyle_1.Length > 0 ? objPPOstyle_1 : "null"); }
                        if (objTopol != objTopol_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "OBJ_TOPOL=" + (objTopol_1.Length > 0 ? objTopol_1 : "null"); }
                        if (objDesc != objDesc_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "OBJ_DESC='" + objDesc_1.Replace("'", "''") + "'"; }
                        if (parentID != parentID_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "PARENT_ID=" + (parentID_1.Length > 0 ? parentID_1 : "null"); }
                        // A pair whose six columns all match produces no statement, so unchanged
                        // cases leave no trace in the script.
                        if (whereClause.Length > 0)
                        {
                            xLogSW.WriteLine(string.Format(whereTemplate, whereClause, id) + ";");
                        }
                    }
                    xLogSW.WriteLine("commit;");
                    xDataReader.Close();

                    // Änderungen in den Attributen
                    sqlCmd = "select old.ID,old.ATT_ID,old.ATT_VALID,old.ATT_VALUE,new.ID as ID_1,new.ATT_ID as ATT_ID_1,new.ATT_VALID as ATT_VALID_1,new.ATT_VALUE as ATT_VALUE_1 from conv_attribs old inner join neu.conv_attribs new on old.id=ID_1 and new.case_id=old.case_id";
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    whereTemplate = "update conv_attribs set {0} where id={1}";
                    xLogSW.WriteLine("-- Änderungen in CONV_ATTRIBS");
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        int id = Convert.ToInt32(xDataReader["ID"].ToString());
                        string attid_1 = xDataReader["ATT_ID_1"].ToString();
                        string valid_1 = xDataReader["ATT_VALID_1"].ToString();
                        string value_1 = xDataReader["ATT_VALUE_1"].ToString();

                        string attid = xDataReader["ATT_ID"].ToString();
                        string valid = xDataReader["ATT_VALID"].ToString();
                        string value = xDataReader["ATT_VALUE"].ToString();
                        
                        string whereClause = string.Empty;
                        // Each differing column adds one assignment, separated by commas. ATT_ID
                        // and ATT_VALID are inserted unquoted and ATT_VALUE quoted with doubled
                        // quotes.
                        if (attid != attid_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_ID=" + attid_1; }
                        if (valid != valid_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_VALID=" + valid_1; }
                        if (value != value_1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_VALUE='" + value_1.Replace("'", "''") + "'"; }
                        if (whereClause.Length > 0)
                        {
                            // The "=null" replacement runs over the whole finished statement,
                            // turning any unquoted null comparison into "is null".
                            xLogSW.WriteLine(string.Format(whereTemplate, whereClause, id).Replace("=null", " is null") + ";");
                        }

                       
                    }
                    xDataReader.Close();
                    xLogSW.WriteLine("commit;");

                    // Neue AttributDefinitionen
                    sqlCmd = "select * from neu.DEF_ATTNAME where id not in (select id from DEF_ATTNAME) order by id";
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    string inserttemplate = "insert into DEF_ATTNAME (ATT_OBJ,ATT_NAME,ATT_DESC,ATT_ISREL,ATT_SBN,ATT_ISIDENT,ATT_ISSONDER,ATT_GRDTYPE,ATT_TYPE,ATT_LIST,ATT_POS,ATT_CARD) values ();";
                    while (xDataReader.Read())
                    {
                        string pID = xDataReader["ID"].ToString();
                        string pObj = (xDataReader["ATT_OBJ"] == DBNull.Value ? "null" : xDataReader["ATT_OBJ"].ToString());
                        string pName = (xDataReader["ATT_NAME"] == DBNull.Value ? "null" : xDataReader["ATT_NAME"].ToString());
                        string pDesc = (xDataReader["ATT_DESC"] == DBNull.Value ? "null" : xDataReader["ATT_DESC"].ToString());
                        string pIsRel = (xDataReader["ATT_ISREL"] == DBNull.Value ? "null" : xDataReader["ATT_ISREL"].ToString());
                        string pSbn = (xDataReader["ATT_SBN"] == DBNull.Value ? "null" : xDataReader["ATT_SBN"].ToString());
                        string pISIdent = (xDataReader["ATT_ISIDENT"] == DBNull.Value ? "null" : xDataReader["ATT_ISIDENT"].ToString());
                        string pISSond = (xDataReader["ATT_ISSONDER"] == DBNull.Value ? "null" : xDataReader["ATT_ISSONDER"].ToString());
                        string pISGrd = (xDataReader["ATT_GRDTYPE"] == DBNull.Value ? "null" : xDataReader["ATT_GRDTYPE"].ToString());
                        string pType = (xDataReader["ATT_TYPE"] == DBNull.Value ? "null" : xDataReader["ATT_TYPE"].ToString());
                        string pList = (xDataReader["ATT_LIST"] == DBNull.Value ? "null" : xDataReader["ATT_LIST"].ToString());
                        string pPos = (xDataReader["ATT_POS"] == DBNull.Value ? "null" : xDataReader["ATT_POS"].ToString());
                        string pCard = (xDataReader["ATT_CARD"] == DBNull.Value ? "null" : xDataReader["ATT_CARD"].ToString());

                    }
                    xDataReader.Close();

                    // Änderungen in den AttributDefinitionen
                    // Änderungen im gesamten Datensatz kann nicht geprüft werden, da ID's abweichen würden.
                    // Aus diesem Grund müssen alle Änderungen aufgelistet werden, gepaart mit einer entsprechenden WHERE-Klausel
                    sqlCmd = "select old.ID,old.ATT_OBJ,old.ATT_NAME,old.ATT_DESC,old.ATT_ISREL,old.ATT_SBN,old.ATT_ISIDENT,old.ATT_ISSONDER,old.ATT_GRDTYPE,old.ATT_TYPE,old.ATT_LIST,old.ATT_POS,old.ATT_CARD," +
                      " neu.ID as ID_1,neu.ATT_OBJ as ATT_OBJ_1,neu.ATT_NAME as ATT_NAME_1,neu.ATT_DESC as ATT_DESC_1,neu.ATT_ISREL as ATT_ISREL_1,neu.ATT_SBN as ATT_SBN_1,neu.ATT_ISIDENT as ATT_ISIDENT_1,neu.ATT_ISSONDER as ATT_ISSONDER_1,neu.ATT_GRDTYPE as ATT_GRDTYPE_1,neu.ATT_TYPE as ATT_TYPE_1,neu.ATT_LIST as ATT_LIST_1,neu.ATT_POS as ATT_POS_1,neu.ATT_CARD as ATT_CARD_1 " +
                      "from (select * from def_attname except select * from neu.def_attname) as old " +
                      "inner join neu.def_attname as neu on old.id = neu.id and old.att_obj = neu.att_obj and old.att_name = neu.att_name";

                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    // The update is addressed by id, object and name together, following the
                    // German comment above.
                    whereTemplate = "update DEF_ATTNAME set {0} where id={1} and ATT_OBJ={2} and ATT_NAME='{3}'";
                    xLogSW.WriteLine("-- Änderungen in DEF_ATTNAME");
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        // Gleichlautende Werte vorher bestimmen
                        int id = Convert.ToInt32(xDataReader["ID"].ToString());
                        // Object and name are taken from the old row only; the join guarantees the
                        // new row has the same values.
                        string pObj = xDataReader["ATT_OBJ"].ToString();
                        string pName = xDataReader["ATT_NAME"].ToString();
                        // DBNull and the literal text "(null)" are treated alike: as an empty
                        // string for the text-like columns here and as "0" for type, list,
                        // position and cardinality. The old side below is normalized the same way.
                        // Example: old ATT_POS NULL and new ATT_POS 0 both become "0", so no
                        // update is written for that column.
                        string pDesc1 = (!DBNull.Value.Equals(xDataReader["ATT_DESC_1"])) && xDataReader["ATT_DESC_1"].ToString() != "(null)" ? xDataReader["ATT_DESC_1"].ToString() : "";
                        string pIsRel1 = (!DBNull.Value.Equals(xDataReader["ATT_ISREL_1"])) && xDataReader["ATT_ISREL_1"].ToString() != "(null)" ? xDataReader["ATT_ISREL_1"].ToString() : "";
                        string pSbn1 = (!DBNull.Value.Equals(xDataReader["ATT_SBN_1"])) && xDataReader["ATT_SBN_1"].ToString() != "(null)" ? xDataReader["ATT_SBN_1"].ToString() : "";
                        string pISIdent1 = (!DBNull.Value.Equals(xDataReader["ATT_ISIDENT_1"])) && xDataReader["ATT_ISIDENT_1"].ToString() != "(null)" ? xDataReader["ATT_ISIDENT_1"].ToString() : "";
                        string pISSond1 = (!DBNull.Value.Equals(xDataReader["ATT_ISSONDER_1"])) && xDataReader["ATT_ISSONDER_1"].ToString() != "(null)" ? xDataReader["ATT_ISSONDER_1"].ToString() : "";
                        string pISGrd1 = (!DBNull.Value.Equals(xDataReader["ATT_GRDTYPE_1"])) && xDataReader["ATT_GRDTYPE_1"].ToString() != "(null)" ? xDataReader["ATT_GRDTYPE_1"].ToString() : "";
                        string pType1 = (!DBNull.Value.Equals(xDataReader["ATT_TYPE_1"])) && xDataReader["ATT_TYPE_1"].ToString() != "(null)" ? xDataReader["ATT_TYPE_1"].ToString() : "0";
                        string pList1 = (!DBNull.Value.Equals(xDataReader["ATT_LIST_1"])) && xDataReader["ATT_LIST_1"].ToString() != "(null)" ? xDataReader["ATT_LIST_1"].ToString() : "0";
                        string pPos1 = (!DBNull.Value.Equals(xDataReader["ATT_POS_1"])) && xDataReader["ATT_POS_1"].ToString() != "(null)" ? xDataReader["ATT_POS_1"].ToString() : "0";
                        string pCard1 = (!DBNull.Value.Equals(xDataReader["ATT_CARD_1"])) && xDataReader["ATT_CARD_1"].ToString() != "(null)" ? xDataReader["ATT_CARD_1"].ToString() : "0";

                        string pDesc = (!DBNull.Value.Equals(xDataReader["ATT_DESC"])) && xDataReader["ATT_DESC"].ToString() != "(null)" ? xDataReader["ATT_DESC"].ToString() : "";
                        string pIsRel = (!DBNull.Value.Equals(xDataReader["ATT_ISREL"])) && xDataReader["ATT_ISREL"].ToString() != "(null)" ? xDataReader["ATT_ISREL"].ToString() : "";
                        string pSbn = (!DBNull.Value.Equals(xDataReader["ATT_SBN"])) && xDataReader["ATT_SBN"].ToString() != "(null)" ? xDataReader["ATT_SBN"].ToString() : "";
                        string pISIdent = (!DBNull.Value.Equals(xDataReader["ATT_ISIDENT"])) && xDataReader["ATT_ISIDENT"].ToString() != "(null)" ? xDataReader["ATT_ISIDENT"].ToString() : "";
                        string pISSond = (!DBNull.Value.Equals(xDataReader["ATT_ISSONDER"])) && xDataReader["ATT_ISSONDER"].ToString() != "(null)" ? xDataReader["ATT_ISSONDER"].ToString() : "";
                        string pISGrd = (!DBNull.Value.Equals(xDataReader["ATT_GRDTYPE"])) && xDataReader["ATT_GRDTYPE"].ToString() != "(null)" ? xDataReader["ATT_GRDTYPE"].ToString() : "";
                        string pType = (!DBNull.Value.Equals(xDataReader["ATT_TYPE"])) && xDataReader["ATT_TYPE"].ToString() != "(null)" ? xDataReader["ATT_TYPE"].ToString() : "0";
                        string pList = (!DBNull.Value.Equals(xDataReader["ATT_LIST"])) && xDataReader["ATT_LIST"].ToString() != "(null)" ? xDataReader["ATT_LIST"].ToString() : "0";
                        string pPos = (!DBNull.Value.Equals(xDataReader["ATT_POS"])) && xDataReader["ATT_POS"].ToString() != "(null)" ? xDataReader["ATT_POS"].ToString() : "0";
                        string pCard = (!DBNull.Value.Equals(xDataReader["ATT_CARD"])) && xDataReader["ATT_CARD"].ToString() != "(null)" ? xDataReader["ATT_CARD"].ToString() : "0";


                        string whereClause = string.Empty;
                        // Every DEF_ATTNAME assignment is written as a quoted literal, numeric
                        // columns included, and only ATT_DESC has its quotes doubled.
                        if (pDesc != pDesc1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_DESC='" + pDesc1.Replace("'", "''") + "'"; }
                        if (pIsRel != pIsRel1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_ISREL='" + pIsRel1 + "'"; }
                        if (pSbn != pSbn1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_SBN='" + pSbn1 + "'"; }
                        if (pISIdent != pISIdent1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_ISIDENT='" + pISIdent1 + "'"; }
                        if (pISSond != pISSond1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_ISSONDER='" + pISSond1 + "'"; }
                        if (pISGrd != pISGrd1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_GRDTYPE='" + pISGrd1 + "'"; }
                        if (pType != pType1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_TYPE='" + pType1 + "'"; }
                        if (pList != pList1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_LIST='" + pList1 + "'"; }
                        if (pPos != pPos1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_POS='" + pPos1 + "'"; }
                        if (pCard != pCard1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "ATT_CARD='" + pCard1 + "'"; }
                        
                        if (whereClause.Length > 0)
                        {
                            // The template receives the SET list, the id, the object and the name,
                            // in that order; the "=null" replacement applies to the whole
                            // statement.
                            xLogSW.WriteLine(string.Format(whereTemplate, whereClause, id, pObj, pName).Replace("=null", " is null") + ";");
                        }
                    }
                    xDataReader.Close();
                    xLogSW.WriteLine("commit;");

                    // Neue Importfälle
                    sqlCmd = "select * from neu.CONV_IMPORT where id not in (select id from CONV_IMPORT) order by ID";
                    // New import cases are neu rows whose id is absent from the old table; their
                    // inserts leave out ID and copy CASE_ID unchanged from neu.
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    // SCHEMA_ID and CASE_ID are placed unquoted, so a missing value becomes SQL
                    // NULL. The three text columns are wrapped in quotes without any escaping.
                    inserttemplate = "insert into CONV_IMPORT (SCHEMA_ID,SC_CODE,SC_PROF,SC_TEXT,CASE_ID) values ({0},'{1}','{2}','{3}',{4});";
                    xLogSW.WriteLine("-- Neue IMPORT-Fälle");
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        string pID = xDataReader["ID"].ToString();
                        string pScheme = (xDataReader["SCHEMA_ID"] == DBNull.Value ? "null" : xDataReader["SCHEMA_ID"].ToString());
                        string pSCCode = (xDataReader["SC_CODE"] == DBNull.Value ? "null" : xDataReader["SC_CODE"].ToString());
                        string pSCProf = (xDataReader["SC_PROF"] == DBNull.Value ? "null" : xDataReader["SC_PROF"].ToString());
                        string pSCText = (xDataReader["SC_TEXT"] == DBNull.Value ? "null" : xDataReader["SC_TEXT"].ToString());
                        string pCaseID = (xDataReader["CASE_ID"] == DBNull.Value ? "null" : xDataReader["CASE_ID"].ToString());

                        // Each new import case becomes one insert line inside the transaction
                        // opened above.
                        xLogSW.WriteLine(string.Format(inserttemplate, pScheme, pSCCode, pSCProf, pSCText, pCaseID));

                    }
                    xLogSW.WriteLine("commit;");
                    xDataReader.Close();

                    // Änderungen bei Importfällen
                    sqlCmd = "select old.ID,old.SCHEMA_ID,old.SC_CODE,old.SC_PROF,old.SC_TEXT,old.CASE_ID," +
                      " neu.ID as ID_1,neu.SCHEMA_ID as SCHEMA_ID_1,neu.SC_CODE as SC_CODE_1,neu.SC_PROF as SC_PROF_1,neu.SC_TEXT as SC_TEXT_1,neu.CASE_ID as CASE_ID_1 " +
                      "from (select * from CONV_IMPORT except select * from neu.CONV_IMPORT) as old " +
                      "inner join neu.CONV_IMPORT as neu on old.id = neu.id";
                    // As with groups, EXCEPT keeps only changed old rows, and the join on id pairs
                    // each with its new version.
                    cmd = new SQLiteCommand(sqlCmd, objDBConn);
                    xDataReader = cmd.ExecuteReader();
                    whereTemplate = "update CONV_IMPORT set {0} where id={1}";
                    xLogSW.WriteLine("-- Änderungen bei Importfällen");
                    xLogSW.WriteLine("begin transaction;");
                    while (xDataReader.Read())
                    {
                        // Gleichlautende Werte vorher bestimmen
                        int id = Convert.ToInt32(xDataReader["ID"].ToString());
                        // Both sides map DBNull to the word "null", so two missing values compare
                        // equal and produce no assignment.
                        string pScheme1 = (xDataReader["SCHEMA_ID_1"] == DBNull.Value ? "null" : xDataReader["SCHEMA_ID_1"].ToString());
                        string pSCCode1 = (xDataReader["SC_CODE_1"] == DBNull.Value ? "null" : xDataReader["SC_CODE_1"].ToString());
                        string pSCProf1 = (xDataReader["SC_PROF_1"] == DBNull.Value ? "null" : xDataReader["SC_PROF_1"].ToString());
                        string pSCText1 = (xDataReader["SC_TEXT_1"] == DBNull.Value ? "null" : xDataReader["SC_TEXT_1"].ToString());
                        string pCaseID1 = (xDataReader["CASE_ID_1"] == DBNull.Value ? "null" : xDataReader["CASE_ID_1"].ToString());

                        string pScheme = (xDataReader["SCHEMA_ID"] == DBNull.Value ? "null" : xDataReader["SCHEMA_ID"].ToString());
                        string pSCCode = (xDataReader["SC_CODE"] == DBNull.Value ? "null" : xDataReader["SC_CODE"].ToString());
                        string pSCProf = (xDataReader["SC_PROF"] == DBNull.Value ? "null" : xDataReader["SC_PROF"].ToString());
                        string pSCText = (xDataReader["SC_TEXT"] == DBNull.Value ? "null" : xDataReader["SC_TEXT"].ToString());
                        string pCaseID = (xDataReader["CASE_ID"] == DBNull.Value ? "null" : xDataReader["CASE_ID"].ToString());

                        string whereClause = string.Empty;
                        // SCHEMA_ID and CASE_ID are assigned unquoted, so a new NULL is written as
                        // "=null"; the three text columns are quoted.
                        if (pScheme != pScheme1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "SCHEMA_ID=" + pScheme1; }
                        if (pSCCode != pSCCode1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "SC_CODE='" + pSCCode1 + "'"; }
                        if (pSCProf != pSCProf1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "SC_PROF='" + pSCProf1 + "'"; }
                        if (pSCText != pSCText1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "SC_TEXT='" + pSCText1 + "'"; }
                        if (pCaseID != pCaseID1) { if (whereClause.Length > 0) { whereClause += ","; } whereClause += "CASE_ID=" + pCaseID1 + ""; }
                        
                        if (whereClause.Length > 0)
                        {
                            // Unlike the attribute blocks, this statement is written without the
                            // "=null" replacement, because "is null" would not be valid inside a
                            // SET list.
                            xLogSW.WriteLine(string.Format(whereTemplate, whereClause, id) + ";");
                        }
                    }
                    xLogSW.WriteLine("commit;");
                    xDataReader.Close();
                    // The writer must be flushed and closed before the file is opened, or the
                    // viewer could see a partial script or find the file locked.
                    xLogSW.Flush();
                    xLogSW.Close();

                    // Process.Start is given the script path so it opens in whatever program is
                    // associated with .sql files.
                    if (File.Exists(sFileName)){ Process.Start(sFileName);  }

                    xDataReader.Close();
                // Closing the main connection also ends its attachment of the new database.
                objDBConn.Close();
                }
            }
        }
      catch (Exception ex)
        { WriteSCErrorLog(ex, "Fehler beim Erzeugen des Udpates-Skripts für XPlan " + XPlanVersion); }
    }

  }
}
