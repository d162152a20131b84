/*
 * Manages SQLite database files and tables through System.Data.SQLite. An instance is bound to one
 * file and one table: it builds SELECT statements, fills DataSets and runs commands. Static
 * helpers create database files, read column metadata, and bring a data database in line with a
 * separate catalog database that lists tables, columns, foreign keys, unique constraints, triggers
 * and views. Every path goes through ChkDBFileName, and file checks then collapse a doubled UNC
 * prefix again. Each operation opens and closes its own connection, and many failures are caught
 * and written to SCError.LOG by WriteSQLError instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Text;

namespace SelveDor
{
    /// <summary>
    /// Each instance holds a database path and a table name and no open connection. GetData,
    /// Execute and the other operations each open a fresh connection and close it before returning.
    /// The only state carried between calls is the DataSet and adapter from the last query, which
    /// Update needs.
    /// </summary>
    public class SQLiteTable : IDisposable
    {
        /// <summary>
        /// Holds the path after ChkDBFileName. Applying ChkDBFileName to it again, as later calls
        /// do, changes nothing: the path already ends in .db, and a UNC path already starts with
        /// four backslashes.
        /// </summary>
        private string _cDataBaseFile;
        /// <summary>
        /// The table name is used both in the FROM clause of generated SELECTs and as the name of
        /// the DataTable that GetDataSet fills, which is why callers look results up with
        /// Tables[_cTable].
        /// </summary>
        private string _cTable;

        /// <summary>
        /// The DataSet from the most recent GetDataSet call. It is replaced on every query, and
        /// Update writes it back.
        /// </summary>
        private DataSet _oDataSet;
        /// <summary>
        /// The adapter from the most recent GetDataSet call, with a command builder attached. It
        /// stays null until a query has run.
        /// </summary>
        private SQLiteDataAdapter _oDataAdapter;
        /// <summary>
        /// Records the state right after the last Open in GetDataSet or one of the Execute
        /// overloads. It is not a live connection.
        /// </summary>
        private ConnectionState _ConnectionState;

        /// <summary>
        /// Starts empty. It is set when the constructor does not find the file, or when GetDataSet
        /// reports a connection that is not open.
        /// </summary>
        private string _cError;
        public ConnectionState ConnectionState => _ConnectionState;
        public string ErrorString => _cError;
        private bool disposed = false;

        /// <summary>
        /// Normalises the path and stores path and table name even when the file is missing. A
        /// missing file only sets ErrorString; the constructor does not throw, so callers check
        /// ErrorString themselves.
        /// </summary>
        public SQLiteTable(string cDataBaseFile, string cTable)
        {


            cDataBaseFile = ChkDBFileName(cDataBaseFile);
            _cDataBaseFile = cDataBaseFile;
            _cTable = cTable;

            _cError = string.Empty;
            // ChkDBFileName may have turned a UNC prefix of two backslashes into four. Replacing
            // four with two gives back the real path for File.Exists, for example
            // \\\\srv\share\a.db becomes \\srv\share\a.db.
            if (File.Exists(cDataBaseFile.Replace(@"\\\\",@"\\")))
            {
                _cDataBaseFile = cDataBaseFile;
                _cTable = cTable;
            }
            else
            {
                // The message includes the normalised path. Later queries will still try to open
                // this path.
                _cError = "Datei " + cDataBaseFile + " nicht gefunden!";
            }
        }

        /// <summary>
        /// Makes sure a database file exists, creating an empty one when needed. It returns whether
        /// the file exists after that attempt.
        /// </summary>
        public static bool ChkDataBase(string DataBase)
        {
            DataBase = ChkDBFileName(DataBase);

            if (!File.Exists(DataBase.Replace(@"\\\\",@"\\")))
            {
                try
                {
                    // CreateFile writes an empty SQLite file. A failure here is logged rather than
                    // thrown, and the File.Exists check below then reports false.
                    SQLiteConnection.CreateFile(DataBase.Replace(@"\\\\", @"\\"));
                }
                catch(Exception ex)
                {
                    // WriteSQLError only appends when SCError.LOG already exists in the database's
                    // directory, so this error may leave no trace.
                    WriteSQLError(ex, "Fehler beim Erzeugen der Datenbank " + DataBase, Path.GetDirectoryName(DataBase));
                }
            }
            // The result comes from the file system alone, whether the file existed before or was
            // just created.
            return (File.Exists(DataBase.Replace(@"\\\\",@"\\")));
        }

        /// <summary>
        /// Returns one entry per column of Table, each holding the value at schema index 3 and the
        /// uppercased value at index 11. GetFieldList uses the first element as the column name. A
        /// missing file or an unknown table gives an empty list.
        /// </summary>
        public static List<string[]> GetStructure(string DataBase, string Table, bool IgnoreAutoFields)
        {
            List<string[]> Fields = new List<string[]>();
            DataBase = ChkDBFileName(DataBase);

            if (File.Exists(DataBase.Replace(@"\\\\",@"\\")))
            {
                // The path is normalised a second time here. That is harmless because
                // ChkDBFileName leaves an already normalised path unchanged.
                using (SQLiteConnection connDB = new SQLiteConnection("Data Source=" + ChkDBFileName(DataBase)))
                {
                    connDB.Open();
                    if (connDB.State == ConnectionState.Open)
                    {
                        // The restriction array filters the Columns schema collection to one
                        // table. Its third entry is the table name, and the null entries leave the
                        // other restrictions open.
                        DataTable schemaTable = connDB.GetSchema("Columns", new string[] { null, null, Table, null });
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            // With IgnoreAutoFields set, columns whose schema value at index 29
                            // converts to true are skipped. The value goes through ToString before
                            // Convert.ToBoolean, so it must read as True or False.
                            if (IgnoreAutoFields) { if (Convert.ToBoolean(row[29].ToString())) continue; }
                            // Index 11 is uppercased so callers can compare those values without
                            // regard to case.
                            Fields.Add(new string[] { row[3].ToString(), row[11].ToString().ToUpper() });
                        }
                    }
                }
            }
            return Fields;



        }

        /// <summary>
        /// Same schema query as GetStructure. It keeps only the columns whose value at index 27
        /// converts to true, using the same two-element entry shape.
        /// </summary>
        public static List<string[]> GetPrimaryKey(string DataBase, string Table)
        {
            List<string[]> Fields = new List<string[]>();
            DataBase = ChkDBFileName(DataBase);

            if (File.Exists(DataBase.Replace(@"\\\\",@"\\")))
            {
                using (SQLiteConnection connDB = new SQLiteConnection("Data Source=" + ChkDBFileName(DataBase)))
                {
                    connDB.Open();
                    if (connDB.State == ConnectionState.Open)
                    {
                        DataTable schemaTable = connDB.GetSchema("Columns", new string[] { null, null, Table, null });
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            // Index 27 is tested here, while GetStructure tests index 29. The two
                            // methods therefore filter on different schema columns.
                            if (Convert.ToBoolean(row[27].ToString()))
                            {
                                Fields.Add(new string[] { row[3].ToString(), row[11].ToString().ToUpper() });
                            }
                        }
                    }
                }
            }
            return Fields;

        }

        /// <summary>
        /// Builds a comma-separated column list for use in INSERT and SELECT text. For columns [A]
        /// and B it returns A,B.
        /// </summary>
        public static string GetFieldList(string DataBase, string Table, bool IgnoreAutoFields)
        {
            string FieldList = string.Empty;


            List<string[]> Fields = GetStructure(DataBase, Table, IgnoreAutoFields);
            foreach (string[] Field in Fields)
            {
                // Square brackets are removed so the names can be placed straight into generated
                // SQL.
                FieldList = FieldList + Field[0].Replace("[","").Replace("]","") + ",";
            }
            // Strips the trailing comma. With no columns, for instance a missing file or table,
            // FieldList is empty and Substring(0, -1) throws ArgumentOutOfRangeException, so
            // callers need at least one column.
            FieldList = FieldList.Substring(0, FieldList.Length - 1);

            return FieldList;
        }

        /// <summary>
        /// Aligns one table in DataBase with its description in the catalog database sysDB. If the
        /// column counts differ, it drops every view and trigger, renames the table to Table_OLD,
        /// recreates it from the STRUCTURE, FOREIGNKEY and UNIQUE_FIELDS catalog tables, copies the
        /// shared columns back and restores the triggers. It also creates the table from the
        /// catalog when it does not exist at all. Errors are logged, and the method returns true in
        /// every case.
        /// </summary>
        public static bool ChkTable(string sysDB, string DataBase, string Table)
        {
            int TableID = 0;
            sysDB = ChkDBFileName(sysDB);
            DataBase = ChkDBFileName(DataBase);

            if (File.Exists(DataBase.Replace(@"\\\\",@"\\")))
            {
                try
                {
                    using (SQLiteConnection connData = new SQLiteConnection("Data Source=" + ChkDBFileName(DataBase)))
                    {
                        connData.Open();
                        using (SQLiteConnection connSys = new SQLiteConnection("Data Source=" + sysDB))
                        {
                            connSys.Open();
                            if (connData.State == ConnectionState.Open && connSys.State == ConnectionState.Open)
                            {
                                bool TriggerRedefined = false;
                                List<string> Triggers = new List<string>();

                                using (SQLiteCommand cmdData = new SQLiteCommand(connData))
                                {
                                    // Counts the existing columns, leaving out those GetStructure
                                    // treats as auto fields. This matches the catalog, which lists
                                    // the ID column separately from its STRUCTURE rows.
                                    int FieldCount = GetStructure(DataBase, Table, true).Count;
                                    int NewFieldCount = FieldCount;
                                    // NewFieldCount ist bei der ersten ermittlung der Tabellenfieldgröße = Feldzahl in der Tabelle
                                    // nach neuladen der Tabelle ist NewFieldCount die Feldzahl der im System festgelegten
                                    using (SQLiteCommand Table_IdCommand = new SQLiteCommand(connSys))
                                    {
                                        // The table name is matched with LIKE, so case does not
                                        // matter. If the table has no TABLES row, NewFieldCount
                                        // keeps the value FieldCount and no rebuild follows.
                                        Table_IdCommand.CommandText = "select ID from TABLES where NAME like '" + Table + "'";
                                        SQLiteDataReader readTable = Table_IdCommand.ExecuteReader();
                                        if (readTable.HasRows)
                                        {
                                            readTable.Read();
                                            TableID = Convert.ToInt32(readTable["ID"]);
                                            readTable.Close();
                                            // NewFieldCount becomes the number of STRUCTURE rows
                                            // the catalog holds for this table ID.
                                            Table_IdCommand.CommandText = "select count(*) as NewFieldCount from STRUCTURE where TABLE_ID=" + TableID.ToString();
                                            readTable = Table_IdCommand.ExecuteReader();
                                            if (readTable.HasRows)
                                            {
                                                readTable.Read();
                                                NewFieldCount = Convert.ToInt32(readTable["NewFieldCount"].ToString());
                                                readTable.Close();
                                            }
                                        }
                                    }


                                    // A rebuild happens only when the table exists with at least
                                    // one column and its column count differs from the catalog's.
                                    // For example, 5 existing columns against 6 catalog rows
                                    // rebuilds the table, while a missing table (count 0) skips
                                    // straight to creation. Only counts are compared, so a change
                                    // that keeps the count does not rebuild.
                                    if (FieldCount > 0 && FieldCount != NewFieldCount)
                                    {

                                        // Collects every view in the database, not only views
                                        // built on this table, because all of them are dropped
                                        // before the rename.
                                        cmdData.CommandText = "select name from SQLITE_MASTER where TYPE='view'";

                                        List<string> Views = new List<string>();
                                        using (SQLiteDataReader readView = cmdData.ExecuteReader())
                                        {
                                            while (readView.Read())
                                            {
                                                Views.Add((string)readView["NAME"]);
                                            }
                                        }

                                        // Keeps each trigger's name for dropping it and its full
                                        // CREATE text for recreating it after the copy further
                                        // down.
                                        cmdData.CommandText = "select * from SQLITE_MASTER where TYPE='trigger'";

                                        List<string> TriggerNames = new List<string>();
                                        using (SQLiteDataReader readTrigger = cmdData.ExecuteReader())
                                        {
                                            while (readTrigger.Read())
                                            {
                                                TriggerNames.Add((string)readTrigger["NAME"]);
                                                Triggers.Add((string)readTrigger["SQL"]);
                                            }
                                        }

                                        //Felder haben sich geändert
                                        using (SQLiteTable DB = new SQLiteTable(DataBase, Table))
                                        {

                                            foreach (string Name in Views)
                                            {
                                                // Views are dropped before the rename, and this
                                                // method does not recreate them. ChkViews creates
                                                // missing views from the catalog.
                                                DB.Execute("drop view if exists " + Name);
                                            }
                                            foreach (string Name in TriggerNames)
                                            {
                                                // Drops every trigger before the rename. Their
                                                // stored SQL in Triggers is replayed at the end of
                                                // the method.
                                                DB.Execute("drop trigger if exists " + Name);
                                            }
                                            // Renaming keeps the old rows in Table_OLD. The
                                            // existence check below then finds no table named
                                            // Table and creates it from the catalog.
                                            DB.Execute("ALTER Table " + Table + " RENAME TO " + Table + "_OLD");

                                            // This flag drives the copy from Table_OLD into the
                                            // new table.
                                            TriggerRedefined = true;
                                        }
                                    }
                                    // Checks whether the table currently exists. After a rename it
                                    // no longer does, so the create branch runs.
                                    cmdData.CommandText = "select NAME from SQLITE_MASTER where TYPE='table' and NAME='" + Table + "'";
                                    using (SQLiteDataReader readTable = cmdData.ExecuteReader())
                                    {
                                        if (!readTable.HasRows)
                                        {
                                            //Objekt nicht vorhank
                                            SQLiteCommand cmdID = new SQLiteCommand(connSys) { CommandText = "select ID from TABLES where NAME like '" + Table + "'" };
                                            SQLiteDataReader readID = cmdID.ExecuteReader();

                                            // Creation needs a TABLES row. Without one the table
                                            // stays missing and nothing is created.
                                            if (readID.HasRows)
                                            {
                                                readID.Read();
                                                TableID = Convert.ToInt32(readID["ID"]);
                                                readID.Close();

                                                // Maps each uppercased field name to its referenced
                                                // table. If the catalog lists the same field twice,
                                                // Dictionary.Add throws, and the outer catch logs
                                                // it.
                                                Dictionary<string, string> ForeignKeys = new Dictionary<string, string>();
                                                using (SQLiteCommand cmdForeignKeys = new SQLiteCommand(connSys))
                                                {
                                                    cmdForeignKeys.CommandText = "select * from FOREIGNKEY where TABLE_ID=" + TableID.ToString();

                                                    SQLiteDataReader readForeignKeys = cmdForeignKeys.ExecuteReader();
                                                    while (readForeignKeys.Read())
                                                    {
                                                        string FieldName = ((string)readForeignKeys["FIELDNAME"]).ToUpper();
                                                        string IntTable = (string)readForeignKeys["FOREIGNTABLE"];
                                                        ForeignKeys.Add(FieldName, IntTable);
                                                    }
                                                }

                                                // Columns are emitted in alphabetical order by name,
                                                // whatever order the catalog rows were inserted in.
                                                cmdID.CommandText = "select * from STRUCTURE where TABLE_ID=" + TableID.ToString() + " order by NAME";

                                                readID = cmdID.ExecuteReader();

                                                // Every created table starts with an ID integer
                                                // primary key using AUTOINCREMENT. The catalog
                                                // columns follow it.
                                                string SQL = "create table '" + Table + "' ( 'ID' INTEGER PRIMARY KEY AUTOINCREMENT";

                                                while (readID.Read())
                                                {
                                                    string Type = (string)readID["TYPE"];
                                                    string FieldName = (string)readID["NAME"];
                                                    // Both the column name and the type come from the
                                                    // catalog. The name is quoted with single quotes,
                                                    // and the type text is used as it stands.
                                                    SQL += ", '" + (string)readID["NAME"] + "' " + Type;

                                                    string DefaultValue;
                                                    // A NULL default in the catalog is read as an empty
                                                    // string, so the type checks below can test it by
                                                    // length.
                                                    if (readID["DEFAULT_VALUE"].GetType().Name == "DBNull")
                                                    {
                                                        DefaultValue = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        DefaultValue = (string)readID["DEFAULT_VALUE"];
                                                    }
                                                    switch (Type)
                                                    {
                                                        case "TEXT":
                                                            // TEXT columns always get a quoted default, so an
                                                            // empty catalog value produces DEFAULT ''.
                                                            SQL += " DEFAULT '" + DefaultValue + "'";
                                                            break;
                                                        case "INTEGER":
                                                            // For INTEGER, DATETIME, BOOLEAN, NUMERIC and REAL,
                                                            // a default is added only when one is given, and it
                                                            // is inserted unquoted as a literal or expression.
                                                            if (DefaultValue.Length > 0)
                                                            {
                                                                SQL += " DEFAULT " + DefaultValue;
                                                            }
                                                            break;
                                                        case "DATETIME":
                                                            if (DefaultValue.Length > 0)
                                                            {
                                                                SQL += " DEFAULT " + DefaultValue;
                                                            }
                                                            break;
                                                        case "BOOLEAN":
                                                            if (DefaultValue.Length > 0)
                                                            {
                                                                SQL += " DEFAULT " + DefaultValue;
                                                            }
                                                            break;
                                                        case "NUMERIC":
                                                            if (DefaultValue.Length > 0)
                                                            {
                                                                SQL += " DEFAULT " + DefaultValue;
                                                            }
                                                            break;
                                                        case "REAL":
                                                            if (DefaultValue.Length > 0)
                                                            {
                                                                SQL += " DEFAULT " + DefaultValue;
                                                            }
                                                            break;
                                                        // Any other type string gets no DEFAULT clause, even
                                                        // when the catalog has a value.
                                                        default:
                                                            break;
                                                    }
                                                    // IS_PRIMARYKEY, NOT_NULL and IS_UNIQUE are cast
                                                    // directly to bool, so these catalog columns must
                                                    // hold values the reader returns as Boolean.
                                                    bool IsPrimaryKey = (bool)readID["IS_PRIMARYKEY"];
                                                    if (IsPrimaryKey)
                                                    {
                                                        SQL += " PRIMARY KEY";
                                                    }

                                                    bool NotNull = (bool)readID["NOT_NULL"];
                                                    if (NotNull)
                                                    {
                                                        SQL += " NOT NULL";
                                                    }

                                                    bool IsUnique = (bool)readID["IS_UNIQUE"];
                                                    if (IsUnique)
                                                    {
                                                        SQL += " UNIQUE";
                                                    }
                                                    // The foreign key refers to a column with the same
                                                    // name in the other table. A field A pointing to
                                                    // table T gives REFERENCES T(A).
                                                    if (ForeignKeys.ContainsKey(FieldName.ToUpper()))
                                                    {
                                                        SQL = SQL + " REFERENCES " + ForeignKeys[FieldName.ToUpper()] + "(" + FieldName + ")";
                                                    }

                                                }
                                                readID.Close();

                                                // Each UNIQUE_FIELDS row adds one table-level
                                                // constraint over a comma-separated list of columns.
                                                cmdID.CommandText = "select * from UNIQUE_FIELDS where TABLE_ID=" + TableID.ToString();
                                                readID = cmdID.ExecuteReader();
                                                if (readID.HasRows)
                                                {
                                                    while (readID.Read())
                                                    {
                                                        string UniqueFields = (string)readID["UNIQUE_FIELDS"];
                                                        // For example, the value NAME,ORT adds , UNIQUE
                                                        // (NAME,ORT) ON CONFLICT IGNORE. Inserts that would
                                                        // duplicate the pair are then silently skipped,
                                                        // which also affects the copy from Table_OLD.
                                                        SQL = SQL + ", UNIQUE (" + UniqueFields + ") ON CONFLICT IGNORE";
                                                    }

                                                }
                                                readID.Close();

                                                SQL = SQL + ")";
                                                // Closes the reader that is open on cmdData before
                                                // the same command object runs the CREATE TABLE
                                                // statement.
                                                readTable.Close();

                                                // Das Create Table Stmt zusammenstellen

                                                cmdData.CommandText = SQL;
                                                // ExecuteReader is used here only to run the
                                                // statement. The returned reader is not kept.
                                                cmdData.ExecuteReader();
                                            }
                                        }
                                        else
                                        {
                                            readTable.Close();
                                        }
                                        // Only runs after a rename. At this point the new table
                                        // exists and Table_OLD still holds the old rows.
                                        if (TriggerRedefined)
                                        {
                                            // Both lists leave out auto fields, so the ID values
                                            // are not copied by default.
                                            string OLDFields = GetFieldList(DataBase, Table + "_OLD", true);
                                            string NewFields = GetFieldList(DataBase, Table, true);
                                            // The table named GRUPPEN, in any case, also copies
                                            // ID, so its rows keep their IDs in the new table.
                                            if (Table.ToUpper() == "GRUPPEN")
                                            { OLDFields += ",ID"; NewFields += ",ID"; }
                                            string[] OldFieldnames = OLDFields.Split(',');
                                            string[] NewFieldnames = NewFields.Split(',');
                                            List<string> KeptFieldnames = new List<string>();
                                            // Keeps the old columns that also exist in the new
                                            // table, in their old order. Columns that were removed
                                            // are dropped, and new columns get their defaults.
                                            foreach (string fieldname in OldFieldnames)
                                            {
                                                if (NewFieldnames.Contains(fieldname))
                                                {
                                                    KeptFieldnames.Add(fieldname);
                                                }
                                            }
                                            OLDFields = string.Join(",", KeptFieldnames);
                                            // Removes doubled, leading and trailing commas so the
                                            // list can go straight into an INSERT column list.
                                            OLDFields = OLDFields.Replace(",,", ",");
                                            if (OLDFields.StartsWith(","))
                                            {
                                                OLDFields = OLDFields.Substring(1);
                                            }
                                            if (OLDFields.EndsWith(","))
                                            {
                                                OLDFields = OLDFields.Substring(0, OLDFields.Length - 1);
                                            }
        

                                            using (SQLiteTable DB = new SQLiteTable(DataBase, Table))
                                            {
                                                // With kept columns A,B this runs insert into T
                                                // (A,B) select A,B from T_OLD. A failure is logged
                                                // by Execute and not thrown.
                                                DB.Execute("insert into " + Table + " (" + OLDFields + ") select " + OLDFields + " from " + Table + "_OLD");
                                                // Removes the renamed copy once the rows have been
                                                // copied, whether or not the insert succeeded.
                                                DB.Execute("drop table " + Table + "_OLD");
                                            }
                                        }
                                    }
                                }
                                // Triggers is filled only in the rebuild branch, so this step runs
                                // only after a rebuild.
                                if (Triggers.Count > 0)
                                {
                                    using (SQLiteTable DB = new SQLiteTable(DataBase, Table))
                                    {
                                        foreach (string Trigger in Triggers)
                                        {
                                            try
                                            {
                                                // Rewrites CREATE TRIGGER x into CREATE TRIGGER IF
                                                // NOT EXISTS x, so a trigger that already exists is
                                                // skipped. The replacement is case-sensitive and
                                                // matches the uppercase text SQLite stores.
                                                DB.Execute(Trigger.Replace("CREATE TRIGGER ", "CREATE TRIGGER IF NOT EXISTS "));
                                            }
                                            catch (Exception ex)
                                            {
                                                WriteSQLError(ex, "Fehler beim Erzeugen des Triggers " + Trigger, Path.GetDirectoryName(DataBase));

                                            }
                                        }
                                    }
                                }
                            }
                            // Closes both connections explicitly, ahead of the using blocks that
                            // dispose them.
                            connData.Close();
                            connSys.Close();
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure in the steps above lands here and is logged next to the data
                    // database. Work already done, such as a rename, stays in place.
                    WriteSQLError(ex, "Fehler beim Prüfen der Datenbanken", Path.GetDirectoryName(DataBase));
                }
            }
            // The result does not reflect success. Callers must look in SCError.LOG to learn of
            // failures.
            return true;

        }

        /// <summary>
        /// Looks up a table's catalog ID using a parameter and LIKE, and returns 0 when there is no
        /// match.
        /// </summary>
        private static int GetTableID(SQLiteConnection dbSys,string TableName)
        {
            int ID = 0;
            SQLiteCommand cmd = new SQLiteCommand(dbSys) { CommandText = "select ID from TABLES where NAME like @Name" };
            cmd.Parameters.AddWithValue("@Name", TableName);

            using (SQLiteDataReader read = cmd.ExecuteReader())
            {
                if (read.HasRows)
                {
                    read.Read();
                    ID = Convert.ToInt32(read["ID"]);
                }
                read.Close();
            }
            return ID;

        }

        /// <summary>
        /// Returns the catalog ID of a database by name, or 0 when none matches. Callers then query
        /// rows with ID 0.
        /// </summary>
        private static int GetDatabaseID(SQLiteConnection dbSys, string DataBase)
        {
            int ID = 0;
            SQLiteCommand cmd = new SQLiteCommand(dbSys) { CommandText = "select ID from DATABASE where NAME like @Name" };
            cmd.Parameters.AddWithValue("@Name", DataBase);

            using (SQLiteDataReader read = cmd.ExecuteReader())
            {
                if (read.HasRows)
                {
                    read.Read();
                    ID = Convert.ToInt32(read["ID"]);
                }
                read.Close();
            }
            return ID;
        }

        /// <summary>
        /// Creates in DataBase every trigger the catalog's TRIGGER table lists for that database
        /// and that does not exist there yet. Existing triggers are left as they are. Errors are
        /// logged, and the method always returns true.
        /// </summary>
        public static bool ChkTrigger(string DbPath, string sysDB, string DataBase)
        {
            try
            {
                // A name that does not exist as given is looked up again under DbPath. For
                // example, data with DbPath C:\db\ becomes C:\db\data.db after normalisation.
                if (!File.Exists(ChkDBFileName(DataBase)))
                {
                    DataBase = DbPath + DataBase;
                }
                if (File.Exists(ChkDBFileName(DataBase)))
                {

                    SQLiteConnection connData = new SQLiteConnection("Data Source=" + ChkDBFileName(DataBase));
                    connData.Open();
                    // The catalog database is always taken from DbPath.
                    SQLiteConnection connSys = new SQLiteConnection("Data Source=" + ChkDBFileName(DbPath + sysDB));
                    connSys.Open();
                    if (connData.State == ConnectionState.Open && connSys.State == ConnectionState.Open)
                    {

                        // The database is looked up in the catalog by its file name without
                        // extension, so C:\db\data.db is looked up as data.
                        int DbID = GetDatabaseID(connSys, Path.GetFileNameWithoutExtension(DataBase));

                        //Trigger in Database anlegen
                        SQLiteCommand DbCommand = new SQLiteCommand(connData);
                        // Each TRIGGER row supplies a name and the trigger text that follows the
                        // name in a CREATE TRIGGER statement.
                        SQLiteCommand TrCommand = new SQLiteCommand(connSys) { CommandText = "select * from TRIGGER where DATABASE_ID=" + DbID.ToString() };
                        SQLiteDataReader TrRead = TrCommand.ExecuteReader();
                        while (TrRead.Read())
                        {
                            string Name = (string)TrRead["NAME"];
                            // LIKE makes the name check ignore case, and _ or % in a trigger name
                            // act as wildcards.
                            DbCommand.CommandText = "select NAME from SQLITE_MASTER where TYPE like 'trigger' and NAME like '" + Name + "'";
                            SQLiteDataReader rTrigger = DbCommand.ExecuteReader();
                            if (!rTrigger.HasRows)
                            {
                                rTrigger.Close();
                                // Builds create trigger NAME followed by the stored body.
                                // ExecuteReader runs the statement, and the reader is closed
                                // below.
                                DbCommand.CommandText = "create trigger " + Name + " " + (string)TrRead["SQLTRIGGER"];
                                rTrigger = DbCommand.ExecuteReader();
                            }
                            rTrigger.Close();
                            rTrigger = null;
                        }
                    }
                    connSys.Close();
                    connData.Close();
                }
            }
            catch (Exception ex)
            {
                // Connections opened in this method are not closed on this path. The error is
                // written to DbPath\SCError.LOG if that file exists.
                WriteSQLError(ex, "Fehler beim Triggerprüfung", DbPath);
            }
            return true;
        }


        /// <summary>
        /// Creates in DataBase each view the catalog's VIEWS table lists for that database and that
        /// does not exist there yet. Unlike the other helpers it has no try block, so SQLite errors
        /// reach the caller. It always returns true.
        /// </summary>
        public static bool ChkViews(string Path, string sysDB, string DataBase)
        {
            if (File.Exists(ChkDBFileName(DataBase).Replace(@"\\\\",@"\\")))
            {

                SQLiteConnection connData = new SQLiteConnection("Data Source=" + ChkDBFileName(DataBase));
                connData.Open();
                SQLiteConnection connSys = new SQLiteConnection("Data Source=" + ChkDBFileName(Path + sysDB));
                connSys.Open();
                if (connData.State == ConnectionState.Open && connSys.State == ConnectionState.Open)
                {

                    // The parameter named Path hides System.IO.Path, hence the full name. The
                    // catalog lookup here uses the file name with its extension, while ChkTrigger
                    // drops the extension.
                    int DbID = GetDatabaseID(connSys, System.IO.Path.GetFileName(DataBase));

                    //Views in Database anlegen
                    SQLiteCommand DbCommand = new SQLiteCommand(connData);
                    // Each VIEWS row supplies a name and the SELECT text placed after create view
                    // NAME as.
                    SQLiteCommand ViCommand = new SQLiteCommand(connSys) { CommandText = "select * from VIEWS where DATABASE_ID=" + DbID.ToString() };
                    SQLiteDataReader ViRead = ViCommand.ExecuteReader();
                    while (ViRead.Read())
                    {
                        string Name = (string)ViRead["NAME"];
                        DbCommand.CommandText = "select NAME from SQLITE_MASTER where TYPE like 'view' and NAME like '" + Name + "'";
                        SQLiteDataReader rView = DbCommand.ExecuteReader();
                        if (!rView.HasRows)
                        {
                            rView.Close();
                            string SQLView = (string)ViRead["SQLVIEW"];
                            // Line breaks in the stored view text become spaces, so a multi-line
                            // definition runs as one statement.
                            SQLView = SQLView.Replace(System.Environment.NewLine, " ");
                            // The view is created only when the LIKE-based name check above found
                            // no match.
                            DbCommand.CommandText = "create view " + Name + " as " + SQLView;
                            DbCommand.ExecuteReader();
                        }
                        rView.Close();
                    }
                }
                // The connections are closed only when no exception occurred.
                connSys.Close();
                connData.Close();

            }
            return true;
        }

        /// <summary>
        /// Builds select cFields from table, adds where and group by only when those arguments are
        /// not "", and always adds order by. For example, ("NAME", "ID&gt;3", "NAME", "") gives
        /// select NAME from T where ID&gt;3 order by NAME. cOrder must not be empty.
        /// </summary>
        public DataSet GetData(string cFields, string cWhere, string cOrder, string GroupBy)
        {
            string cSelectStatement = "select " + cFields + " from " + _cTable;
            if (cWhere != "")
            {
                cSelectStatement = cSelectStatement + " where " + cWhere;
            }

            // GROUP BY comes before ORDER BY, matching the clause order SQLite requires.
            if (GroupBy != "") { cSelectStatement += " group by " + GroupBy; }
            cSelectStatement += " order by " + cOrder;
            return GetDataSet(cSelectStatement);
        }

        /// <summary>
        /// Like the four-argument overload without GROUP BY. The where clause is optional, and
        /// cOrder is required.
        /// </summary>
        public DataSet GetData(string cFields, string cWhere, string cOrder)
        {
            string cSelectStatement = "select " + cFields + " from " + _cTable;
            if (cWhere != "")
            {
                cSelectStatement = cSelectStatement + " where " + cWhere;
            }
            cSelectStatement = cSelectStatement + " order by " + cOrder;

            return GetDataSet(cSelectStatement);


        }
        /// <summary>
        /// Always appends where, so cWhere must hold a condition.
        /// </summary>
        public DataSet GetData(string cFields, string cWhere)
        {
            string cSelectStatement = "select " + cFields + " from " + _cTable + " where " + cWhere;
            return GetDataSet(cSelectStatement);

        }

        /// <summary>
        /// Returns the first row's value for Field, or null when no row matches. Field has to be
        /// one column whose result name equals Field, since the value is read by that name.
        /// </summary>
        public object GetValue(string Field, string Where)
        {
            object RetValue = null;
            using (DataSet ds = GetData(Field, Where))
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is read. Any further matching rows are ignored.
                    RetValue = ds.Tables[0].Rows[0][Field];
                }
            }
            return RetValue;

        }
        /// <summary>
        /// Turns GetValue's result into text. No row gives an empty string, and a NULL column also
        /// gives an empty string, because DBNull.ToString returns one.
        /// </summary>
        public string GetString(string Field, string Where)
        {
            object value = GetValue(Field, Where);
            if (value == null) { return string.Empty; } else return value.ToString();
        }

        /// <summary>
        /// Selects the given columns from every row, without filter or order.
        /// </summary>
        public DataSet GetData(string cFields)
        {
            string cSelectStatement = "select " + cFields + " from " + _cTable;
            return GetDataSet(cSelectStatement);
        }


        /// <summary>
        /// Joins the names with commas. For example, {"A","B"} gives select A,B from T.
        /// </summary>
        public DataSet GetData(string[] Fields)
        {
            string cSelectStatement;
            string cFields = string.Empty;
            foreach (string Field in Fields)
            {
                cFields = cFields + Field + ",";
            }
            // An empty array leaves cFields empty, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            cFields = cFields.Substring(0, cFields.Length - 1);

            cSelectStatement = "select " + cFields + " from " + _cTable;
            return GetDataSet(cSelectStatement);
        }


        /// <summary>
        /// Selects all columns and rows. GetDataTable() uses this.
        /// </summary>
        public DataSet GetAllData()
        {
            string cSelectStatement = "select * from " + _cTable;
            return GetDataSet(cSelectStatement);
        }

        /// <summary>
        /// cOrder is inserted as it stands after order by and must be a valid ordering expression.
        /// </summary>
        public DataSet GetAllData(string cOrder)
        {
            string cSelectStatement = "select * from " + _cTable + " order by " + cOrder;
            return GetDataSet(cSelectStatement);
        }
        /// <summary>
        /// Returns true when a row matches every field and value pair exactly. Fields and Values
        /// must have the same length, since values are read by position and the and separators
        /// depend on Values.Length.
        /// </summary>
        public bool Exists(string[] Fields, string[] Values)
        {
            int i = 0;
            string WhereClause = string.Empty;
            foreach (string FieldName in Fields)
            {
                // Single quotes are doubled and null becomes ''. For example, Fields {A,B} and
                // Values {x, o'k} give A='x' and B='o''k'.
                WhereClause = WhereClause + FieldName + "='" + (Values[i] ?? string.Empty).Replace("'", "''") + "'";
                if (i < Values.Length - 1)
                {
                    WhereClause += " and ";
                }
                i++;
            }
            // Only the first field is selected, because only the row count matters.
            using (DataSet ds = GetData(Fields[0], WhereClause))
            {
                return (ds.Tables[_cTable].Rows.Count > 0);
            }
        }

        public bool Exists(string Field, string Value)
        {
            return Exists(Field, Value, false);
        }
        /// <summary>
        /// Matches Value exactly with = when Exact is set. Otherwise it matches any row whose Field
        /// contains Value, through LIKE '%Value%'.
        /// </summary>
        public bool Exists(string Field, string Value, bool Exact)
        {
            string WhereClause;
            string SafeValue = (Value ?? string.Empty).Replace("'", "''");
            if (Exact)
            {
                WhereClause = Field + "='" + SafeValue + "'";
            }
            else
            {
                // In this mode, % and _ inside Value act as wildcards, and SQLite's LIKE ignores
                // case for ASCII letters.
                WhereClause = Field + " like '%" + SafeValue + "%'";
            }
            using (DataSet ds = GetData(Field, WhereClause))
            {
                return (ds.Tables[_cTable].Rows.Count > 0);
            }
        }

        /// <summary>
        /// The returned table belongs to the DataSet stored in _oDataSet. It is the table Update
        /// writes back if the caller changes it.
        /// </summary>
        public DataTable GetDataTable()
        {
            using (DataSet ds = GetAllData())
            {
                return ds.Tables[_cTable];
            }
        }
        public DataTable GetDataTable(string cFields)
        {
            using (DataSet ds = GetData(cFields))
            {
                return ds.Tables[_cTable];
            }
        }
        public DataTable GetDataTable(string[] Fields)
        {
            string cFields = string.Empty;
            foreach (string Field in Fields)
            {
                cFields = cFields + Field + ",";
            }
            cFields = cFields.Substring(0, cFields.Length - 1);
            using (DataSet ds = GetData(cFields))
            {
                return ds.Tables[_cTable];
            }
        }
        /// <summary>
        /// string.Join already handles the commas here. An empty array gives an empty column list.
        /// </summary>
        public DataTable GetDataTable(string[] Fields, string WhereClause)
        {
            string cFields = string.Join(",", Fields);

            return GetDataTable(cFields, WhereClause);
        }
        public DataTable GetDataTable(string cFields, string WhereClause)
        {
            using (DataSet ds = GetData(cFields, WhereClause))
            {
                return ds.Tables[_cTable];
            }
        }
        public DataTable GetDataTable(string cFields, string WhereClause, string cOrder)
        {
            using (DataSet ds = GetData(cFields, WhereClause, cOrder))
            {
                return ds.Tables[_cTable];
            }
        }
        public DataTable GetDataTable(string cFields, string WhereClause, string cOrder, string GroupBy)
        {
            using (DataSet ds = GetData(cFields, WhereClause, cOrder, GroupBy))
            {
                return ds.Tables[_cTable];
            }
        }

        /// <summary>
        /// Every query passes through here. It opens a fresh connection, builds a new DataSet and
        /// adapter, fills a table named after _cTable, closes the connection and returns the
        /// DataSet. The DataSet and adapter stay in the fields, where Update uses them.
        /// </summary>
        private DataSet GetDataSet(string cSelectStatement)
        {
            using (SQLiteConnection SQLiteConnection = new SQLiteConnection("Data Source=" + ChkDBFileName(_cDataBaseFile)))
            {
                SQLiteConnection.Open();
                _ConnectionState = SQLiteConnection.State;
                if (SQLiteConnection.State == ConnectionState.Open)
                {
                    // Replacing the DataSet and adapter means Update only ever sees the result of
                    // the most recent query.
                    _oDataSet = new DataSet();
                    _oDataAdapter = new SQLiteDataAdapter(cSelectStatement, SQLiteConnection);
                    // The command builder gives the adapter insert, update and delete commands
                    // derived from the SELECT. Update relies on it, so the query must select from
                    // one table and include a key.
                    SQLiteCommandBuilder scb = new SQLiteCommandBuilder(_oDataAdapter);
                    _oDataAdapter.Fill(_oDataSet, _cTable);
                }
                else
                {
                    // The DataSet is not replaced on this path, so the caller gets the previous
                    // call's DataSet, or null when there was none.
                    _cError = "Fehler beim Aufbau der Datenbankverbindung zu " + _cDataBaseFile;
                }
                SQLiteConnection.Close();
            }
            return _oDataSet;
        }

        /// <summary>
        /// Runs one non-query statement on a new pooled connection and returns the affected row
        /// count. On error it logs and returns 0.
        /// </summary>
        public int Execute(string cSQLCommand)
        {
            int RetValue = 0;

            // Pooling is requested, but every pool is cleared at the end of this method, so each
            // call in effect opens a new connection.
            using (SQLiteConnection SQLiteConnection = new SQLiteConnection("Data Source=" + ChkDBFileName(_cDataBaseFile) + ";Pooling=True"))
            {
                SQLiteConnection.Open();
                _ConnectionState = SQLiteConnection.State;
                // Sets the busy timeout for this connection before the statement runs.
                SQLiteConnection.BusyTimeout = 3;
                if (SQLiteConnection.State == ConnectionState.Open)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(SQLiteConnection))
                    {
                        cmd.CommandText = cSQLCommand;
                        try
                        {
                            RetValue = cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Gets the log directory from the connection string. For Data
                            // Source=C:\db\a.db;Pooling=True it uppercases the string, strips DATA
                            // SOURCE=, and GetDirectoryName yields C:\DB.
                            WriteSQLError(ex, " Fehler bei SQL-Befehl " + cSQLCommand, Path.GetDirectoryName(SQLiteConnection.ConnectionString.ToUpper().Replace("DATA SOURCE=", "")));
                        }
                    }
                }
                SQLiteConnection.Close();
                // The local variable has the same name as its type, so this call resolves to the
                // static SQLiteConnection.ClearAllPools and empties every pool in the process.
                SQLiteConnection.ClearAllPools();
                SQLiteConnection.Dispose();
            }
            return RetValue;
        }

        /// <summary>
        /// Treats each array element as one complete statement, runs them in order on one
        /// connection, and returns the sum of affected rows. A failing statement is logged and
        /// skipped, and the rest still run.
        /// </summary>
        public int Execute(string[] SQLCommands)
        {
            int RetValue = 0;

            using (SQLiteConnection SQLiteConnection = new SQLiteConnection("Data Source=" + ChkDBFileName(_cDataBaseFile) + ";Pooling=True"))
            {
                SQLiteConnection.Open();
                _ConnectionState = SQLiteConnection.State;
                SQLiteConnection.BusyTimeout = 3;
                if (SQLiteConnection.State == ConnectionState.Open)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(SQLiteConnection))
                    {
                        foreach (string SQLCommandline in SQLCommands)
                        {
                            // Elements starting with -- are treated as comments and skipped. A
                            // comment that follows SQL on the same line is sent along with the
                            // statement.
                            if (SQLCommandline.ToUpper().StartsWith("--"))
                            {
                                continue;
                            }
                            // Line breaks inside an element are removed without adding a space, so
                            // each element must already hold a whole statement.
                            cmd.CommandText = SQLCommandline.Replace(Environment.NewLine,"");
                            // Empty lines, such as blank lines in a script read by ReadAllLines,
                            // are skipped.
                            if (cmd.CommandText.Length > 0)
                            {
                                try
                                {
                                    int NumRows = cmd.ExecuteNonQuery();
                                    // For example, {"-- x", "", "update T set A=1"} runs only the
                                    // update, and its row count becomes the result.
                                    RetValue += NumRows;
                                }
                                catch (Exception ex)
                                {
                                    WriteSQLError(ex, " Fehler bei SQL-Befehl " + SQLCommandline, Path.GetDirectoryName(SQLiteConnection.ConnectionString.ToUpper().Replace("DATA SOURCE=", "")));
                                }

                            }
                        }
                    }
                }
                SQLiteConnection.Close();
                SQLiteConnection.ClearAllPools();
                SQLiteConnection.Dispose();
            }
            return RetValue;
        }

        public int Execute(string cSQLCommand, List<KeyValuePair<string,object>> Params)
        {
            int RetValue = 0;

            using (SQLiteConnection SQLiteConnection = new SQLiteConnection("Data Source=" + ChkDBFileName(_cDataBaseFile) + ";Pooling=True"))
            {
                SQLiteConnection.Open();
                _ConnectionState = SQLiteConnection.State;
                SQLiteConnection.BusyTimeout = 3;
                if (SQLiteConnection.State == ConnectionState.Open)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(SQLiteConnection))
                    {
                        cmd.CommandText = cSQLCommand;
                        foreach(KeyValuePair<string, object> Param in Params)
                        {
                            cmd.Parameters.AddWithValue(Param.Key, Param.Value);
                        }
                        try
                        {
                            RetValue = cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            WriteSQLError(ex, " Fehler bei SQL-Befehl " + cSQLCommand, Path.GetDirectoryName(SQLiteConnection.ConnectionString.ToUpper().Replace("DATA SOURCE=", "")));
                        }
                    }
                }
                SQLiteConnection.Close();
                SQLiteConnection.ClearAllPools();
                SQLiteConnection.Dispose();
            }
            return RetValue;
        }
        /// <summary>
        /// Writes changes made to the last queried DataSet back through the adapter's generated
        /// commands. GetData, GetAllData or another query must run first, because _oDataAdapter is
        /// null before then.
        /// </summary>
        public int Update()
        {
            // GetDataSet closed the connection the adapter was built on, so a new one is attached
            // here before Update runs.
            _oDataAdapter.SelectCommand.Connection = new SQLiteConnection("Data Source=" + ChkDBFileName(_cDataBaseFile));
            return (_oDataAdapter.Update(_oDataSet, _cTable));
        }

        /// <summary>
        /// Normalises a database path. It adds .db when the name does not end in .db in any case,
        /// and it turns a UNC prefix of two backslashes into four. For example, \\srv\share\data
        /// becomes \\\\srv\share\data.db. Applying it twice gives the same result.
        /// </summary>
        public static string ChkDBFileName(string DBFileName)
        {
            //Prüfung auf ".db" am Ende des Dateinamens
            if (!DBFileName.ToUpper().EndsWith(".DB"))
            {
                DBFileName += ".db";
            }

            // Wenn es ein UNC-Pfadname ist, dann noch einen \ hinzufügen
            if (DBFileName.StartsWith(@"\\") && DBFileName.Substring(0,4) != @"\\\\")
            {

                // A name that already starts with four backslashes is not changed. The Replace
                // calls elsewhere turn four back into two for file-system checks.
                DBFileName = @"\\" + DBFileName;

            }
            return DBFileName;
        }

        /// <summary>
        /// Follows the standard dispose pattern. There is no connection or other resource held
        /// between calls, so disposing only marks the instance as disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }


                // The flag makes repeated Dispose calls do nothing.
                disposed = true;
            }
        }

        /// <summary>
        /// Opens the file with BOM detection, using Encoding.Default as the fallback, and returns
        /// the encoding the reader ends up with. A file without a BOM reports the default.
        /// </summary>
        public static System.Text.Encoding GetEncoding(string filename)
        {
            using (var stream = new StreamReader(filename, System.Text.Encoding.Default, true))
            {
                // Reading one character triggers BOM detection. An empty file is not read, and the
                // fallback encoding is returned.
                if (stream.Peek() >= 0) stream.Read();
                return stream.CurrentEncoding;
            }
        }

        /// <summary>
        /// Runs every update_*.sql script in DBKDir, in name order, against the database its name
        /// points to. A script is skipped when the database is missing or the version in its name
        /// is not newer than PreviousVersion. Each script is then renamed with a .Run_ or .Skipped_
        /// suffix and a timestamp. It returns the run databases as a semicolon-prefixed list,
        /// leaving out SCUSERS.DB.
        /// </summary>
        public static string UpdateSQLDb(string DBKDir,string PreviousVersion)
        {
            string UpdatedDBs = string.Empty;
            string DBBackup;
            string PreviousDir;
            try
            {
                if (Directory.Exists(DBKDir))
                {

                    // The working directory is switched to DBKDir for the duration of the scripts
                    // and restored from this value after each script.
                    PreviousDir = Directory.GetCurrentDirectory();

                    Directory.SetCurrentDirectory(DBKDir);

                    // Files are ordered by full path, so for scripts in one folder the name
                    // decides the run order.
                    var files = from file in Directory.EnumerateFiles(DBKDir, "update_*.sql")
                                orderby file
                                select file;

                    string DBFile = string.Empty;
                    // Progress is appended to SC.LOG in the same folder. Errors go separately to
                    // SCError.LOG.
                    string LogFile = Path.Combine(DBKDir, "SC.LOG");

                    using (StreamWriter log = File.AppendText(LogFile))
                    {
                        foreach (string file in files)
                        {
                            try
                            {
                                string filename = file.ToUpper();
                                log.WriteLine("SQLUpdate: prüfe Datei " + filename);
                                string Finished = filename.Replace("UPDATE_", "").Replace(".SQL", ".DB");
                                string SPNeeded = "";
                                string SPv = "";
                                // Takes the text before the first space as the current version, so
                                // 3.1 build gives 3.1. Without a space the current version stays
                                // empty and parses as 0.
                                if (PreviousVersion.Length > 0 && PreviousVersion.Contains(" "))
                                {
                                    SPv = PreviousVersion.Substring(0, PreviousVersion.IndexOf(" "));
                                }
                                // A further underscore splits off the required version. For
                                // example, 3.2_DATA.DB gives SPNeeded 3.2 and Finished DATA.DB.
                                // The check runs on the full path, so an underscore anywhere in it
                                // takes this branch.
                                if (Finished.Contains("_"))
                                {
                                    Finished = Path.GetFileName(Finished);
                                    int p = Finished.IndexOf("_");
                                    SPNeeded = Finished.Substring(0, p);
                                    Finished = Finished.Substring(p + 1);
                                }

                                // Finished is uppercase, so the folder is searched without regard
                                // to case, which keeps the path as stored on disk. If nothing
                                // matches, the combined path is used. A rooted Finished from the
                                // no-version case passes through Path.Combine unchanged.
                                DBFile = Directory.GetFiles(DBKDir).FirstOrDefault(f => string.Equals(f, Path.Combine(DBKDir, Finished), StringComparison.OrdinalIgnoreCase)) ?? Path.Combine(DBKDir, Finished);
                                double SPActiveNumber = 0;
                                double SPNeededNumber = 0;
                                if (SPNeeded.Length > 0)
                                {
                                    // Dots become commas before parsing with the current culture,
                                    // so versions are read as comma-decimal numbers. A failed
                                    // parse leaves 0.
                                    double.TryParse(SPv.Replace(".", ","), out SPActiveNumber);
                                    double.TryParse(SPNeeded.Replace(".", ","), out SPNeededNumber);
                                }
                                log.WriteLine("SQLUpdate: prüfe Datei " + filename + " Aktuelle Version: " + SPActiveNumber.ToString() + " Version aus Dateiname: " + SPNeededNumber.ToString());
                                // Runs when the database exists and either there is no version in
                                // the name, the current version is 0, or it is lower than the
                                // required one. For example, current 3.1 with update_3.2_data.sql
                                // runs, while current 3.2 skips.
                                if (File.Exists(DBFile) && ((SPNeeded.Length == 0) || (SPActiveNumber == 0) || (SPActiveNumber < SPNeededNumber)))
                                {
                                    log.WriteLine(filename + " wird vearbeitet");


                                    GetEncoding(file);

                                    // Reads the script as ISO-8859-1, one line per array element,
                                    // as Execute(string[]) expects.
                                    string[] SQLStatements = File.ReadAllLines(file, Encoding.GetEncoding("iso-8859-1"));

                                    // The table name is empty because only Execute is used, and
                                    // Execute does not touch the table.
                                    using (SQLiteTable DB = new SQLiteTable(DBFile, ""))
                                    {
                                        try
                                        {
                                            // Statements that fail are logged inside Execute.
                                            // numRows counts only the rows changed by statements
                                            // that succeeded.
                                            int numRows = DB.Execute(SQLStatements);
                                            log.WriteLine(DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + numRows.ToString() + $" Datensätze geändert in {Finished}");
                                        }
                                        catch(Exception ex)
                                        {
                                            WriteSQLError(ex, "Fehler beim Update der Datei " + DBFile, DBKDir);
                                        }
                                    }
                                    // The suffix records that the script was run and when. The
                                    // Move below applies it.
                                    DBBackup = ".Run_" + DateTime.Now.ToString("yyyyMMddHHmmss");


                                }
                                else
                                {
                                    log.WriteLine(filename + " wird übersprungen" + DBFile + (File.Exists(DBFile)?" existiert":" nicht gefunden") + " Stringlänge SPNeeded: " + SPNeeded.Length.ToString() + "Aktuelle Versionsnummer " + SPActiveNumber.ToString() + " Vergleich SPActiveNumber -- SPNeededNumber: " + SPActiveNumber.ToString() + " -- " + SPNeededNumber.ToString());
                                    // Skipped scripts are renamed too, so they are not offered
                                    // again on a later run.
                                    DBBackup = ".Skipped_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                                // After renaming, the file no longer ends in .sql, so the
                                // update_*.sql pattern does not pick it up again.
                                File.Move(file, file + DBBackup);
                                // Adds each run database once, except SCUSERS.DB. For example, two
                                // scripts for DATA.DB and one for OTHER.DB give
                                // ;C:\X\DATA.DB;C:\X\OTHER.DB. Duplicates are detected by
                                // substring match.
                                if (!Finished.ToUpper().EndsWith("SCUSERS.DB") && !DBBackup.Contains("Skipped") && !UpdatedDBs.Contains(DBFile))
                                {
                                    UpdatedDBs = UpdatedDBs + ";" + DBFile;
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteSQLError(ex, "Fehler beim Update der Datei " + DBFile, DBKDir);
                            }
                            // The directory is restored after every script, whether it succeeded,
                            // was skipped, or threw.
                            Directory.SetCurrentDirectory(PreviousDir);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches failures outside the per-script handling, such as opening SC.LOG, and
                // returns whatever list was built so far.
                WriteSQLError(ex, "Fehler beim Aktualisieren einer SQLite-DB", DBKDir);
            }
            return UpdatedDBs;
        }

        /// <summary>
        /// Appends a timestamp, the exception message and the description as one line to
        /// SCError.LOG in the given directory. If that file does not exist, nothing is written and
        /// no file is created.
        /// </summary>
        private static void WriteSQLError(Exception ex, string ErrorDescription, string DBKDir)
        {
            string ErrorFile = Path.Combine(DBKDir, "SCError.LOG");
            // This check makes logging opt-in: a site enables it by creating an empty SCError.LOG.
            if (File.Exists(ErrorFile))
            {
                using (StreamWriter ErrorLog = File.AppendText(ErrorFile))
                {
                    ErrorLog.WriteLine(DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + " " + ex.Message + " " + ErrorDescription);
                }
            }


        }
        

    }

}
