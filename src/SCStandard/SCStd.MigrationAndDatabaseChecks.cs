/*
 * Copies project groups, projects and drawings from an older installation into the current project
 * database, and checks and repairs the related SQLite databases. MigrateProjects chooses one of
 * two paths from the old version number. Above 17 it attaches the old SQLite file and copies rows
 * with SQL inside one transaction. Otherwise it reads dBase tables row by row through a late-bound
 * COM server and builds old-to-new ID maps as it goes. Groups are copied first, then projects,
 * then drawings, because each later step looks up parents created by the earlier one. The profile
 * helpers compare standard profiles with those stored in SCObjects, and the check methods create
 * tables and triggers and fill empty UUIDs once, with most errors logged through WriteSCErrorLog
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Reflection;
using System.Data;
using System.Data.SQLite;

namespace SCStandard
{
    public partial class SCStd
    {
        /// <summary>
        /// Runs once per old version. No exception reaches the caller: every failure is logged, and
        /// work already done before the failure may remain. InsertParentID &gt; 0 moves the newly
        /// added top-level groups and projects under that group, in the SQLite path only.
        /// </summary>
        public static void MigrateProjects(int m_OldVersion, string OldProjectDataDir, int InsertParentID)
        {
            object m_oDB;
            object projRecordset;
            String DataPath = String.Empty;
            // Maps an old dBase GROUP_NR to the new GRUPPEN ID as text. The group pass fills it
            // and the project pass reads it.
            Dictionary<string, string> groups=new Dictionary<string, string>();
            // Maps an old dBase P_NR to the new PROJEKTE ID as text. The project pass fills it and
            // the drawing pass reads it.
            Dictionary<string, string> projects=new Dictionary<string, string>();
            // Taken once, before any insert, so that the later CREATED and MODIFIED filters pick
            // out only rows added during this call.
            DateTime dNow = DateTime.Now;
            string SCOldProjectsDB = String.Empty;
            object[] Parameters;
            // Versions above 17 keep their data in SQLite and are copied with SQL. Lower versions
            // use dBase files.
            if (Convert.ToInt32(m_OldVersion) > 17)
            {
                String slDBPath = SCStd.GetProjectDBDir();
                string m_sl_DB=Path.Combine(slDBPath, "SCProjekte.db");
                string m_oldDB = Path.Combine(OldProjectDataDir, "SCProjekte.db");
                // The case-insensitive comparison stops the method from attaching the current
                // database to itself. When both paths are equal, nothing is done and nothing is
                // logged.
                if (m_sl_DB.ToUpper() != m_oldDB.ToUpper())
                {
                    try
                    {
                        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + SelveDor.SQLiteTable.ChkDBFileName(m_sl_DB) + ";Pooling=True"))
                        {
                            conn.Open();
                            if (conn.State == ConnectionState.Open)
                            {
                                using (SQLiteCommand sqlcmd = new SQLiteCommand(conn))
                                {
                                    // Once attached, the old tables are reachable with the
                                    // OldProjects prefix, so single statements can copy rows
                                    // between the two files.
                                    sqlcmd.CommandText = "attach database '" + m_oldDB + "' as 'OldProjects'";
                                    sqlcmd.ExecuteNonQuery();
                                    // One transaction spans both files. The temporary renames and
                                    // the delete in the old file are committed together with the
                                    // inserts into the target.
                                    sqlcmd.CommandText = "begin";
                                    sqlcmd.ExecuteNonQuery();

                                    // Bezeichnungen der Projektgruppen ändern, um keine Duplikate zu bekommen
                                    sqlcmd.CommandText = "update oldprojects.gruppen set name=name || '{' || substr('0000000000' || ltrim(id), -10, 10)";
                                    sqlcmd.ExecuteNonQuery();
                                    // Hauptgrss | Untergrp --> eine sehr einfache Struktur
                                    sqlcmd.CommandText = "insert into gruppen (name,parent_id) select name, parent_id+100000000000 from OldProjects.gruppen";
                                    sqlcmd.ExecuteNonQuery();
                                    // Die PARENT_IDs der Projektgruppen wieder updaten
                                    sqlcmd.CommandText = "select g.ID,g.name,g.Parent_ID,old.name as parentname from oldprojects.gruppen g inner join oldprojects.gruppen old where g.parent_id=old.id";
                                    using (SQLiteDataReader reader1 = sqlcmd.ExecuteReader())
                                    {
                                        while (reader1.Read())
                                        {
                                            string oldgroupname = (string)reader1["PARENTNAME"];
                                            Int64 parent_id=Convert.ToInt64(reader1["PARENT_ID"].ToString());
                                            // Old top-level groups have parent 0 and are handled
                                            // by the reset after the loop.
                                            if (parent_id > 0)
                                            {
                                                using (SQLiteCommand sqlcmd1 = new SQLiteCommand(conn))
                                                {
                                                    // The suffixed name is unique, so this finds the
                                                    // copied parent group in the target.
                                                    sqlcmd1.CommandText = "select id from gruppen where NAME=@name";
                                                    sqlcmd1.Parameters.AddWithValue("@name", oldgroupname);
                                                    SQLiteDataReader reader2 = sqlcmd1.ExecuteReader();
                                                    if (reader2.Read())
                                                    {
                                                        string groupid = reader2["ID"].ToString();
                                                        using (SQLiteCommand sqlcmd2 = new SQLiteCommand(conn))
                                                        {
                                                            // This resolves all copied siblings at once. When
                                                            // later siblings are read, their rows no longer
                                                            // carry the offset, so the same update matches
                                                            // nothing.
                                                            sqlcmd2.CommandText = "update gruppen set parent_id=" + groupid + " where PARENT_ID=" + (parent_id + 100000000000).ToString();
                                                            sqlcmd2.ExecuteNonQuery();
                                                        }
                                                    }
                                                    reader2.Close();
                                                }
                                            }

                                        }
                                        reader1.Close();
                                        // die 1. Ebene (100000000000)  und die darunter liegenden  entfernen
                                        sqlcmd.CommandText = "update gruppen set parent_id=0 where PARENT_ID=" + ((Int64)100000000000).ToString();
                                        sqlcmd.ExecuteNonQuery();
                                    }
                                    // Projekte
                                    // Die neuen Projekte aufnehmen
                                    String sFields = SelveDor.SQLiteTable.GetFieldList(m_oldDB, "PROJEKTE", true);
                                    // Replace rewrites every occurrence of PARENT_ID in the field
                                    // list. An old project is copied only when no target project
                                    // has the same name.
                                    sqlcmd.CommandText = "insert into projekte (" + sFields + ") select " + sFields.Replace("PARENT_ID", "PARENT_ID+100000000000") + " from OldProjects.projekte where (OldProjects.projekte.name not in (select name from projekte))";
                                    sqlcmd.ExecuteNonQuery();
                                    // die parent_id der neuen Projekte ermitteln
                                    sqlcmd.CommandText = "select p.name,p.Parent_ID,old.name as parentname from oldprojects.projekte p inner join oldprojects.gruppen old where p.parent_id=old.id";
                                    using (SQLiteDataReader reader3 = sqlcmd.ExecuteReader())
                                    {
                                        while (reader3.Read())
                                        {
                                            string oldgroupname = (string)reader3["PARENTNAME"];
                                            // Example: "Bau{0000000042" gives the suffix
                                            // "0000000042", and the shortened oldgroupname "Bau"
                                            // is not used again.
                                            string migrate_suff = oldgroupname.Substring(oldgroupname.Length - 10);
                                            oldgroupname = oldgroupname.Substring(0, oldgroupname.Length - 11);
                                            Int64 parent_id = Convert.ToInt64(reader3["PARENT_ID"].ToString());
                                            if (parent_id > 0)
                                            {
                                                using (SQLiteCommand sqlcmd3 = new SQLiteCommand(conn))
                                                {
                                                    // In LIKE, '_' matches any single character, so the
                                                    // pattern finds a name with at least one character
                                                    // before the ten digits. This works only while the
                                                    // suffixes are still present, which is why they are
                                                    // stripped further down.
                                                    sqlcmd3.CommandText = "select id from gruppen where name like '%_' || @suffix";
                                                    sqlcmd3.Parameters.AddWithValue("@suffix", migrate_suff);
                                                    SQLiteDataReader reader4 = sqlcmd3.ExecuteReader();
                                                    if (reader4.Read())
                                                    {
                                                        string groupid = reader4["ID"].ToString();
                                                        using (SQLiteCommand sqlcmd4 = new SQLiteCommand(conn))
                                                        {
                                                            // As with the groups, the first project of each old
                                                            // group resolves all of its offset rows, and later
                                                            // ones match nothing.
                                                            sqlcmd4.CommandText = "update projekte set parent_id=" + groupid + " where PARENT_ID=" + (parent_id + 100000000000).ToString();
                                                            sqlcmd4.ExecuteNonQuery();
                                                        }
                                                    }
                                                    reader4.Close();
                                                }
                                            }
                                        }
                                        reader3.Close();
                                        // Projects that were at the top level in the old file
                                        // (parent 0) hold exactly the offset and return to 0.
                                        sqlcmd.CommandText = "update projekte set parent_id=0 where PARENT_ID=" + ((Int64)100000000000).ToString();
                                        sqlcmd.ExecuteNonQuery();
                                        // all diese Projekte die noch im Stammverzeichnis sind in ein Zielverzeichnis verschieben
                                        if (InsertParentID > 0)
                                        {
                                            // The comparison is textual against the start time in
                                            // UTC 'yyyy-MM-dd HH:mm:ss'. It selects only the root
                                            // groups added by this run, and only when CREATED is
                                            // stored as UTC text in this same format.
                                            sqlcmd.CommandText = "update gruppen set parent_id=" + InsertParentID.ToString() + " where PARENT_ID=0 and CREATED >= '" + dNow.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "'";
                                            sqlcmd.ExecuteNonQuery();

                                            // Projects are selected by MODIFIED instead of
                                            // CREATED, with the same textual UTC comparison.
                                            sqlcmd.CommandText = "update projekte set parent_id=" + InsertParentID.ToString() + " where PARENT_ID=0 and MODIFIED >= '" + dNow.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "'";
                                            sqlcmd.ExecuteNonQuery();

                                        }

                                        // die anhängenden Migrationsendungen wieder entfernen
                                        sqlcmd.CommandText = "update gruppen set name=substr(name,1,length(name)-11) where substr(name,length(name)-10,1)='{'";
                                        sqlcmd.ExecuteNonQuery();
                                        sqlcmd.CommandText = "update oldprojects.gruppen set name=substr(name,1,length(name)-11) where substr(name,length(name)-10,1)='{'";
                                        sqlcmd.ExecuteNonQuery();
                                    }
                                    // Zeichnungen
                                    sFields = SelveDor.SQLiteTable.GetFieldList(m_oldDB, "ZEICHNUNGEN", true);


                                    // GLOB '*[^0-9]*' matches values containing any non-digit, and
                                    // LIKE '_%' needs at least one character. So "A12" is deleted
                                    // while "" and "123" stay. This delete acts on the old file
                                    // and is committed with the rest.
                                    sqlcmd.CommandText = "delete from oldprojects.ZEICHNUNGEN WHERE oldprojects.ZEICHNUNGEN.PROJEKT_ID GLOB '*[^0-9]*' AND oldprojects.ZEICHNUNGEN.PROJEKT_ID LIKE '_%'";
                                    sqlcmd.ExecuteNonQuery();


                                    // Copied drawings get PROJEKT_ID = marker || old id, for
                                    // example marker + "12". This tells them apart from existing
                                    // drawings until they are resolved.
                                    String mg_id = "X#X#X#X#X#X#X#X#X#X#_";
                                    // A drawing is skipped when the target already holds one with
                                    // the same Z_NAME and DATUM_BEARBEITET.
                                    sqlcmd.CommandText = "insert into zeichnungen (" + sFields + ") select " + sFields.Replace("PROJEKT_ID", "'" + mg_id + "' || PROJEKT_ID") + " from OldProjects.zeichnungen where not exists (select 1 from zeichnungen where (OldProjects.Zeichnungen.Z_NAME = Z_NAME and OldProjects.Zeichnungen.DATUM_BEARBEITET=DATUM_BEARBEITET) )";
                                    sqlcmd.ExecuteNonQuery();
                                    // die projekt_id der neuen Zeichnungen ermitteln
                                    sqlcmd.CommandText = "select z.z_name,z.Projekt_id,old.name as parentname from oldprojects.zeichnungen z inner join oldprojects.projekte old where z.projekt_id=old.id";

                                    using (SQLiteDataReader reader5 = sqlcmd.ExecuteReader())
                                    {
                                        while (reader5.Read())
                                        {
                                            string oldprojectname = (string)reader5["PARENTNAME"];
                                            string real_pid = mg_id + reader5["PROJEKT_ID"].ToString();
                                            // Old project id 0 is not looked up. Such rows keep
                                            // the marker and are cleared by the statement after
                                            // the loop.
                                            if (real_pid != mg_id + "0")
                                            {
                                                using (SQLiteCommand sqlcmd5 = new SQLiteCommand(conn))
                                                {
                                                    // The lookup is by name, so a drawing whose old
                                                    // project was skipped as a duplicate is linked to
                                                    // the target project of that name.
                                                    sqlcmd5.CommandText = "select id from projekte where NAME=@name";
                                                    sqlcmd5.Parameters.AddWithValue("@name", oldprojectname);
                                                    SQLiteDataReader reader6 = sqlcmd5.ExecuteReader();
                                                    if (reader6.Read())
                                                    {
                                                        string projectid = reader6["ID"].ToString();
                                                        using (SQLiteCommand sqlcmd6 = new SQLiteCommand(conn))
                                                        {
                                                            // PROJEKT_ID is compared and written as quoted text.
                                                            // All drawings of one old project are resolved by
                                                            // the first matching row.
                                                            sqlcmd6.CommandText = "update zeichnungen set projekt_id='" + projectid + "' where PROJEKT_ID='" + real_pid + "'";
                                                            sqlcmd6.ExecuteNonQuery();
                                                        }

                                                    }
                                                    reader6.Close();
                                                }
                                            }
                                        }
                                        reader5.Close();
                                        // Drawings whose old PROJEKT_ID was empty or 0, or whose
                                        // project was not found, still hold the marker and are
                                        // cleared to ''.
                                        sqlcmd.CommandText = "update zeichnungen set projekt_id='' where substr(PROJEKT_ID,1," + mg_id.Length + ")='" + mg_id + "'";
                                        sqlcmd.ExecuteNonQuery();

                                    }
                                    // Detach only after every statement that reads OldProjects has
                                    // run. An exception before this point goes straight to the
                                    // catch, and the connection is disposed, which rolls back the
                                    // open transaction.
                                    sqlcmd.CommandText = "commit";
                                    sqlcmd.ExecuteNonQuery();
                                    // Detaching after commit releases the old file. An exception
                                    // earlier skips this step.
                                    sqlcmd.CommandText = "detach database 'OldProjects'";
                                    sqlcmd.ExecuteNonQuery();
                                }
                            }
                            conn.Close();
                        }
                    }
                    catch (Exception er)
                    {
                        // The failure is only logged. The caller gets no signal and no
                        // MIGRATIONINFO setting is written on this path.
                        SCStd.WriteSCErrorLog(er, "Fehler bei der Projektübernahmne aus SC18 oder höher");
                    }
                }
            }
            else 
            {

                // dBase path. Each of the three tables is read only if its file is present, and
                // groups must come first so the maps are filled.
                SCOldProjectsDB = Path.Combine(DataPath, "PRJGROUP.DBF");
                Type oType;
                if (File.Exists(SCOldProjectsDB))
                {
                    // The COM ProgID comes from user setting COM/DBSERVER. If it is not
                    // registered, GetTypeFromProgID returns null, CreateInstance throws, and the
                    // outer catch logs the type as an empty string.
                    oType = Type.GetTypeFromProgID(SCStd.GetUserSettingAsString("COM", "DBSERVER"));
                    // The outer try covers creating the COM object. The inner try covers reading
                    // the records.
                    try
                    {
                        m_oDB = Activator.CreateInstance(oType);
                        try
                        {
                            if (m_oDB != null)
                            {
                                Parameters = new object[] { SCOldProjectsDB };
                                // Everything on the recordset is late-bound: OpenDB returns it,
                                // EOF ends the loop, FieldGetEx reads a column by name, Skip
                                // advances and Close finishes.
                                projRecordset = m_oDB.GetType().InvokeMember("OpenDB", BindingFlags.InvokeMethod, null, m_oDB, Parameters);
                                Parameters = null;
                                while (!(bool)projRecordset.GetType().InvokeMember("EOF", BindingFlags.GetProperty, null, projRecordset,null))
                                {
                                    Parameters = new Object[] { "GROUP_NAME" };
                                    string groupname = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    Parameters = new Object[] { "GROUP_NR" };
                                    string oldid = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    Parameters = new Object[] { "PARENT_ID" };
                                    string oldparentid = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    // dBase character fields are padded with spaces, so all three
                                    // values are trimmed before comparing or mapping.
                                    groupname = groupname.Trim();
                                    oldid = oldid.Trim();
                                    oldparentid = oldparentid.Trim();
                                    // A group whose name already exists is neither copied nor
                                    // mapped. Its child groups and projects therefore end up with
                                    // parent 0.
                                    if (!SCStd.ProjectGroupExists(groupname))
                                    {
                                        using (SelveDor.SQLiteTable m_oldgroups = new SelveDor.SQLiteTable(SCStd.GetProjectDBDir() + "SCPROJEKTE.DB", "GRUPPEN"))
                                        {
                                            string newparentid = "0";
                                            // The map only knows groups read earlier, so a child
                                            // that comes before its parent in file order also gets
                                            // parent 0.
                                            if (groups.ContainsKey(oldparentid))
                                            {
                                                groups.TryGetValue(oldparentid, out newparentid);
                                                if (newparentid == null)
                                                {
                                                    newparentid = "0";
                                                }
                                            }
                                            // Single quotes in the name are doubled. The parent id
                                            // is placed unquoted as a number.
                                            string sqlstr = "insert into GRUPPEN (NAME,PARENT_ID) values ('" + groupname.Replace("'", "''") + "'," + newparentid + ")";
                                            m_oldgroups.Execute(sqlstr);
                                        }
                                        // The new ID is read back by name, so the mapping depends
                                        // on group names being unique in the target.
                                        string newGroupID = SCStd.GetProjectGroupID(groupname).ToString();
                                        // If an old GROUP_NR appears twice, the first mapping is
                                        // kept.
                                        if (!groups.ContainsKey(oldid))
                                        {
                                            groups.Add(oldid, newGroupID);
                                        }

                                    }
                                    // Advancing the cursor happens for every record, including
                                    // skipped ones, so the loop reaches EOF.
                                    projRecordset.GetType().InvokeMember("Skip", BindingFlags.InvokeMethod, null, projRecordset, null);
                                }
                                projRecordset.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, projRecordset, null);
                                projRecordset = null;
                                m_oDB = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            SCStd.WriteSCErrorLog(ex, "Datenmigration - Fehler bei der Projektgruppenübernahme");
                        }
                    }
                    catch (Exception e)
                    {
                        SCStd.WriteSCErrorLog(e, "Datenmigration - Fehler bei der Initialisierung von " + Convert.ToString(oType));
                    }
                }

                SCOldProjectsDB = Path.Combine(DataPath, "PROJEKTE.DBF");
                // Projects are read only when both the table and its .FPT memo file exist.
                if (File.Exists(SCOldProjectsDB) && File.Exists(Path.Combine(DataPath, "PROJEKTE.FPT")))
                {
                    Type oType2 = Type.GetTypeFromProgID(SCStd.GetUserSettingAsString("COM", "DBSERVER"));
                    try
                    {
                        m_oDB = Activator.CreateInstance(oType2);
                        try
                        {
                            if (m_oDB != null)
                            {
                                Parameters = new object[] { SCOldProjectsDB };
                                projRecordset = m_oDB.GetType().InvokeMember("OpenDB", BindingFlags.InvokeMethod, null, m_oDB, Parameters);
                                Parameters = null;
                                // The 15 old column names are also used as target column names.
                                // The last four must stay FIRSTWRITE, FIRSTTIME, LASTWRITE,
                                // LASTTIME, because they are addressed from the end of the array
                                // below.
                                string[] oldTags = new string[] { "BEARBEITER", "BEARB_NAME", "ERZEUGER", "ERZ_NAME", "INFO", "K_PFAD", "M_PFAD", "R_PFAD", "S_PFAD", "T_PFAD", "Z_PFAD", "FIRSTWRITE", "FIRSTTIME", "LASTWRITE", "LASTTIME" };
                                string sqlstring = "insert into PROJEKTE (NAME,PARENT_ID";
                                foreach (string str in oldTags)
                                {
                                    sqlstring += "," + str;
                                }
                                // The result is "insert into PROJEKTE
                                // (NAME,PARENT_ID,BEARBEITER,...) values
                                // ('{0}',{1},'{2}',...,'{16}')": 17 placeholders for 15 tags plus
                                // name and parent. {1} stays unquoted.
                                sqlstring += ") values ('{0}',{1}";
                                int k = 0;
                                for (; k < oldTags.Length; k++)
                                {
                                    sqlstring += ",'{" + (k + 2).ToString() + "}'";
                                }

                                sqlstring += ")";
                                while (!(bool)projRecordset.GetType().InvokeMember("EOF", BindingFlags.GetProperty, null, projRecordset, null))
                                {
                                    Parameters = new Object[] { "P_NAME" };
                                    string projectname = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    Parameters = new Object[] { "PARENT" };
                                    string parentID = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    parentID = parentID.Trim();
                                    Parameters = new Object[] { "P_NR" };
                                    // ToString is used so that a non-string P_NR value still
                                    // becomes the map key.
                                    string oldProjectID = projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters).ToString();
                                    oldProjectID = oldProjectID.Trim();
                                    projectname = projectname.Trim();
                                    // Only projects with new names are inserted and mapped.
                                    // Drawings of a skipped project later get PROJEKT_ID 0.
                                    if (!SCStd.ProjectExists(projectname))
                                    {
                                        string[] fields = new string[oldTags.Length + 2];
                                        string newID = "0";
                                        // If the old parent group is unmapped, the project goes to
                                        // the top level (0).
                                        if (groups.ContainsKey(parentID))
                                        {
                                            groups.TryGetValue(parentID, out newID);
                                            if (newID == null)
                                            {
                                                newID = "0";
                                            }
                                        }
                                        fields[0] = projectname;
                                        fields[1] = newID;
                                        for (int i = 0; i < oldTags.Length; i++)
                                        {
                                            Parameters = new Object[] { oldTags[i] };
                                            // Each tag value fills slot i+2, matching placeholder
                                            // {i+2} of the statement.
                                            fields[i + 2] = ((string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters)).Trim();
                                            if (fields[i + 2] == null)
                                            {
                                                fields[i + 2] = "";
                                            }
                                        }

                                        // With 17 slots, indices 13 to 16 hold FIRSTWRITE,
                                        // FIRSTTIME, LASTWRITE and LASTTIME. Each date/time pair
                                        // is merged by MakeDateTimeString, and the merged value is
                                        // written to both columns of the pair.
                                        string dStr = fields[fields.Length - 4];
                                        string tStr = fields[fields.Length - 3];
                                        fields[fields.Length - 4] = SCStd.MakeDateTimeString(dStr, tStr);
                                        fields[fields.Length - 3] = fields[fields.Length - 4];
                                        dStr = fields[fields.Length - 2];
                                        tStr = fields[fields.Length - 1];
                                        fields[fields.Length - 2] = SCStd.MakeDateTimeString(dStr, tStr);
                                        fields[fields.Length - 1] = fields[fields.Length - 2];

                                        using (SelveDor.SQLiteTable m_oldgroups = new SelveDor.SQLiteTable(SCStd.GetProjectDBDir() + "SCPROJEKTE.DB", "PROJEKTE"))
                                        {
                                            // Quotes are doubled in every value before formatting.
                                            // Array.ConvertAll passes nulls through unchanged.
                                            m_oldgroups.Execute(String.Format(sqlstring, Array.ConvertAll(fields, f => f == null ? f : f.Replace("'", "''"))));
                                        }

                                        if (!projects.ContainsKey(oldProjectID))
                                        {
                                            // The new ID is read back by name right after the
                                            // insert and stored under the old project number.
                                            projects.Add(oldProjectID, SCStd.GetProjectID(projectname).ToString());
                                        }


                                    }
                                    projRecordset.GetType().InvokeMember("Skip", BindingFlags.InvokeMethod, null, projRecordset, null);
                                }
                                projRecordset.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, projRecordset, null);
                                projRecordset = null;
                                m_oDB = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            SCStd.WriteSCErrorLog(ex, "Datenmigration - Fehler bei der Projektübernahme");
                        }
                    }
                    catch (Exception e)
                    {
                        SCStd.WriteSCErrorLog(e, "Datenmigration - Fehler bei der Initialisierung von " + Convert.ToString(oType2));
                    }
                }

                SCOldProjectsDB = Path.Combine(DataPath, "ZEICHN.DBF");
                // Drawings are read only when both the table and its .FPT memo file exist, using
                // the project map built just before.
                if (File.Exists(SCOldProjectsDB) && File.Exists(Path.Combine(DataPath, "ZEICHN.FPT")))
                {
                    Type oType3 = Type.GetTypeFromProgID(SCStd.GetUserSettingAsString("COM", "DBSERVER"));
                    try
                    {
                        object m_oDB3 = Activator.CreateInstance(oType3);
                        try
                        {
                            if (m_oDB3 != null)
                            {
                                Parameters = new object[] { SCOldProjectsDB };
                                projRecordset = m_oDB3.GetType().InvokeMember("OpenDB", BindingFlags.InvokeMethod, null, m_oDB3, Parameters);
                                Parameters = null;
                                // Tag order matches the target columns INFO, DATUM_ERSTELLT,
                                // UHRZEIT_ERSTELLT, DATUM_BEARBEITET, UHRZEIT_BEARBEITET.
                                string[] oldTags = new string[] { "Z_INFO", "D_ERSTELL", "T_ERSTELL", "D_BEARB", "T_BEARB" };
                                string sqlstring = "insert into ZEICHNUNGEN (Z_NAME,PROJEKT_ID,INFO,DATUM_ERSTELLT,UHRZEIT_ERSTELLT,DATUM_BEARBEITET,UHRZEIT_BEARBEITET";

                                // Produces placeholders {0} to {6}, with {1} (PROJEKT_ID)
                                // unquoted.
                                sqlstring += ") values ('{0}',{1}";
                                for (int k = 0; k < oldTags.Length; k++)
                                {
                                    sqlstring += ",'{" + (k + 2).ToString() + "}'";
                                }

                                sqlstring += ")";

                                while (!(bool)projRecordset.GetType().InvokeMember("EOF", BindingFlags.GetProperty, null, projRecordset, null))
                                {
                                    Parameters = new Object[] { "Z_NAME" };
                                    // Despite its name, this variable holds the drawing name
                                    // Z_NAME.
                                    string projectname = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    Parameters = new Object[] { "P_NR" };
                                    string parentID = (string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters);
                                    parentID = parentID.Trim();
                                    projectname = projectname.Trim();

                                    string[] fields = new string[oldTags.Length + 2];
                                    string newID = "0";
                                    // An unknown or unmapped old project number gives PROJEKT_ID
                                    // 0.
                                    if (projects.ContainsKey(parentID))
                                    {
                                        projects.TryGetValue(parentID, out newID);
                                        if (newID == null)
                                        {
                                            newID = "0";
                                        }
                                    }
                                    fields[0] = projectname;
                                    fields[1] = newID;
                                    for (int i = 0; i < oldTags.Length; i++)
                                    {
                                        Parameters = new Object[] { oldTags[i] };
                                        fields[i + 2] = ((string)projRecordset.GetType().InvokeMember("FieldGetEx", BindingFlags.InvokeMethod, null, projRecordset, Parameters)).Trim();
                                        if (fields[i + 2] == null)
                                        {
                                            fields[i + 2] = "";
                                        }
                                    }

                                    // With 7 slots, index 3 D_ERSTELL is merged with index 4
                                    // T_ERSTELL, and index 5 D_BEARB with index 6 T_BEARB. The
                                    // merged value goes into both columns of each pair.
                                    string dStr = fields[fields.Length - 4];
                                    string tStr = fields[fields.Length - 3];
                                    fields[fields.Length - 4] = SCStd.MakeDateTimeString(dStr, tStr);
                                    fields[fields.Length - 3] = fields[fields.Length - 4];
                                    dStr = fields[fields.Length - 2];
                                    tStr = fields[fields.Length - 1];
                                    fields[fields.Length - 2] = SCStd.MakeDateTimeString(dStr, tStr);
                                    fields[fields.Length - 1] = fields[fields.Length - 2];

                                    // Every dBase drawing is inserted. Unlike groups and projects,
                                    // there is no existence check.
                                    using (SelveDor.SQLiteTable m_oldgroups = new SelveDor.SQLiteTable(SCStd.GetProjectDBDir() + "SCPROJEKTE.DB", "ZEICHNUNGEN"))
                                    {
                                        m_oldgroups.Execute(String.Format(sqlstring, Array.ConvertAll(fields, f => f == null ? f : f.Replace("'", "''"))));
                                    }

                                    projRecordset.GetType().InvokeMember("Skip", BindingFlags.InvokeMethod, null, projRecordset, null);
                                }
                                projRecordset.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, projRecordset, null);
                                projRecordset = null;
                                m_oDB3 = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            SCStd.WriteSCErrorLog(ex, "Datenmigration - Fehler bei der Zeichnungsübernahme");
                        }
                    }
                    catch (Exception e)
                    {
                        SCStd.WriteSCErrorLog(e, "Datenmigration - Fehler bei der Initialisierung von " + Convert.ToString(oType3));
                    }
                }
                // This is written at the end of the dBase path whether or not any file was found
                // or any step failed.
                SCStd.SetUserSetting("MIGRATIONINFO" + m_OldVersion.ToString(), "PROJEKTE", "migriert am " + DateTime.Now.ToShortDateString());
            }
        }
        /// <summary>
        /// Returns entries of the form "UNIQUEID|NAME". The STANDARDPROFILE list from the ALLUSERS
        /// settings takes precedence, and SCSys.db is read only when that list is empty.
        /// </summary>
        public static string[] GetStandardProfiles()
        {
            string[] retValues = new string[0];
            try
            {
                retValues = SCStd.GetUserSettingsAsList("STANDARDPROFILE", "ALLUSERS");
                if (retValues.Length == 0)
                {
                    string SCSysDB = Path.Combine(GetDBKDir(), "SCSys.db");
                    SCSysDB = SQLiteChkUNCFileName(SCSysDB);
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + SelveDor.SQLiteTable.ChkDBFileName(SCSysDB)))
                    {
                        conn.Open();
                        if (conn.State == ConnectionState.Open)
                        {
                            using (SQLiteCommand sqlcmd = new SQLiteCommand(conn))
                            {
                                // Only profiles flagged import=1 count as standard profiles.
                                sqlcmd.CommandText = "select * from profiles where import=1";
                                SQLiteDataReader reader = sqlcmd.ExecuteReader();
                                string Profiles = String.Empty;
                                while (reader.Read())
                                {
                                    if (Profiles.Length > 0)
                                    {
                                        Profiles += "#";
                                    }
                                    // Entries are joined with '#' and split afterwards. Casting a
                                    // NULL column to string throws, which is logged by the catch,
                                    // and the empty array is returned.
                                    Profiles += (string)reader["UNIQUEID"] + "|" + (string)reader["NAME"];
                                }
                                reader.Close();
                                // With no rows, Split of the empty string returns one empty entry,
                                // not an empty array. GetMissingProfiles filters such entries out.
                                retValues = Profiles.Split(new Char[] { '#' });

                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // On failure the method returns the empty array set before the exception.
                SCStd.WriteSCErrorLog(er, "Fehler beim Ermitteln der gewünschten Standardprofile");
            }
            return retValues;
        }
        /// <summary>
        /// Lists the profiles stored in SCObjects.db as "UNIQUEID|PNAME" entries, in the same
        /// format as GetStandardProfiles. Any failure is logged and yields an empty array.
        /// </summary>
        public static string[] GetExistingProfiles()
        {
            string[] retValues = new string[0];
            try
            {
                string SCObjectDB = Path.Combine(GetDBKDir(), "SCObjects.db");
                SCObjectDB = SQLiteChkUNCFileName(SCObjectDB);
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + SelveDor.SQLiteTable.ChkDBFileName(SCObjectDB)))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        using (SQLiteCommand sqlcmd = new SQLiteCommand(conn))
                        {
                            // Here the table is profile and the name column is PNAME, unlike
                            // SCSys.db, which uses profiles and NAME.
                            sqlcmd.CommandText = "select * from profile";
                            SQLiteDataReader reader = sqlcmd.ExecuteReader();
                            string Profiles = String.Empty;
                            while (reader.Read())
                            {
                                if (Profiles.Length > 0)
                                {
                                    Profiles += "#";
                                }
                                Profiles += (string)reader["UNIQUEID"] + "|" + (string)reader["PNAME"];
                            }
                            reader.Close();
                            // As in GetStandardProfiles, no rows gives a single empty entry.
                            retValues = Profiles.Split(new Char[] { '#' });

                        }
                    }
                }
            }
            catch (Exception er)
            {
                SCStd.WriteSCErrorLog(er, "Fehler beim Ermitteln der vorhandenen Profile");
            }
            return retValues;
        }
        /// <summary>
        /// Returns the standard profiles whose UNIQUEID is not found among the existing profiles,
        /// keeping their order and their "UNIQUEID|NAME" text.
        /// </summary>
        public static string[] GetMissingProfiles()
        {
            string[] retStr = new string[0];
            string[] stdProfiles = GetStandardProfiles();
            string[] existingProfiles = GetExistingProfiles();
            try 
            {
                string retProfiles = String.Empty;
                foreach (string UniqueID in stdProfiles)
                {
                    // gibt es das Standardprofile in der vorhandenen Profileliste, dann nichts unternehmen, sonst zur Liste der fehlenden hinzufügen
                    if (System.Linq.Enumerable.FirstOrDefault<string>(existingProfiles, (string p) => p.Split('|')[0] == UniqueID.Split('|')[0]) == null)
                    {
                        if (retProfiles.Length > 0)
                        {
                            retProfiles += "#";
                        }
                        retProfiles += UniqueID;
                    }
                }
                string[] sep = { "#" };
                // RemoveEmptyEntries drops empty entries coming from empty source lists. An empty
                // result therefore comes back as an empty array.
                retStr = retProfiles.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            }
            catch (Exception er)
            {
                SCStd.WriteSCErrorLog(er, "Fehler beim Ermitteln der fehlenden Objektprofile");
            }

            return retStr;

        }
        /// <summary>
        /// DBKDir is joined to the database names by plain concatenation, so it needs a trailing
        /// separator. The database check runs first, then the four table checks, and the trigger
        /// check runs last.
        /// </summary>
        public static void CheckSCObjetcsDB(String DBKDir)
        {
            // Prüfung der SCObjektDB
            SelveDor.SQLiteTable.ChkDataBase(DBKDir + "SCObjects");
            SelveDor.SQLiteTable.ChkTable(DBKDir + "SCSys", DBKDir + "SCObjects", "PROFILE");
            SelveDor.SQLiteTable.ChkTable(DBKDir + "SCSys", DBKDir + "SCObjects", "OBJEKTE");
            SelveDor.SQLiteTable.ChkTable(DBKDir + "SCSys", DBKDir + "SCObjects", "BILANZEN");
            SelveDor.SQLiteTable.ChkTable(DBKDir + "SCSys", DBKDir + "SCObjects", "BILANZDEFINITION");
            SCStd.WriteSCLog("vor ChkTrigger SCObjects");
            SelveDor.SQLiteTable.ChkTrigger(DBKDir, "SCSys", "SCObjects");
            SCStd.WriteSCLog("CheckSCObjetcsDB fertig " + DBKDir);

        }
        /// <summary>
        /// Fills empty UUIDs in GRUPPEN, PROJEKTE and ZEICHNUNGEN once. The ALLUSERS setting
        /// PROJEKTE/UUIDGENERATED guards the run, so an empty value means it has not happened yet.
        /// </summary>
        public static void ChkSCProjectsDB(String ProjectDir)
        {
            // UUID in der Projektdatenbank eintragen
            if (GetUserSettingAsString("PROJEKTE", "UUIDGENERATED", "ALLUSERS") == "")
            {
                try 
                {
                    // ProjectDir is concatenated directly with the file name and needs a trailing
                    // separator.
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + ProjectDir + SelveDor.SQLiteTable.ChkDBFileName("SCProjekte.db"));
                    string[] tables={"GRUPPEN","PROJEKTE","ZEICHNUNGEN"};
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        foreach (string table in tables)
                        {
                            // Rows with either NULL or empty UUID are selected. The IDs are
                            // collected first, and the updates run only after the reader is
                            // closed.
                            string sqlfind = "select * from " + table + " where UUID is null or UUID=''";
                            SQLiteCommand sqlcmd = new SQLiteCommand(sqlfind, conn);
                            SQLiteDataReader reader = sqlcmd.ExecuteReader();
                            // The subquery builds a version-4 style UUID with hex groups
                            // 8-4-4-4-12, a '4' as version digit and one of A, B, 8, 9 leading the
                            // fourth group, all lowercased. One statement per id gives each row
                            // its own random value.
                            string sqlupdate = "update " + table + " set UUID=(select lower(hex( randomblob(4)) || '-' || hex( randomblob(2)) || '-' || '4' || substr( hex( randomblob(2)), 2) || '-' || substr('AB89', 1 + (abs(random()) % 4) , 1)  || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))) where id={0}";
                            // Example: ids 3 and 5 give "begin;" + update for id 3 + ";" + update
                            // for id 5 + ";end;", each separated by new lines. With no ids the
                            // script is just "begin;" followed by "end;".
                            string sql = "begin";
                            while (reader.Read())
                            {
                                if (sql.Length > 0)
                                {
                                    sql = sql + ";" + Environment.NewLine;
                                }
                                sql = sql + String.Format(sqlupdate, reader["ID"].ToString());
                            }
                            reader.Close();
                            sql = sql + ";" + Environment.NewLine + "end;";
                            sqlcmd = new SQLiteCommand(sql , conn);
                            // The count returned by ExecuteNonQuery is written to the log together
                            // with the table name.
                            SCStd.WriteSCLog(sqlcmd.ExecuteNonQuery().ToString() + " " + table + "IDs ersetzt");
                        }
                        conn.Close();
                        // The flag is set only after all three tables are done. An exception, or a
                        // connection that does not open, leaves it empty so the next call tries
                        // again.
                        SCStd.SetUserSetting("PROJEKTE", "UUIDGENERATED", "1", "ALLUSERS");
                    }
                }
                catch (Exception e)
                {
                    SCStd.WriteSCErrorLog(e, "Fehler beim Update der Projektdatenbank");
                }

            }
        }
    }

}
