using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using braraVia.Common;

namespace braraVia.ADO
{
    /// <summary>
    /// Static helper over System.Data.SQLite. Each call opens the database file (or uses its
    /// connection from the pool, see AddToPool), reports its error text through the error
    /// parameter and LastError, and passes values as SQL parameters ("?" in the given SQL).
    /// </summary>
    public static class SQLite
    {
        private static readonly Dictionary<string, SQLiteConnection> _Pool = new Dictionary<string, SQLiteConnection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Error text of the last call; null when it succeeded.</summary>
        public static string LastError { get; private set; }

        public static bool HasErrors => !string.IsNullOrEmpty(LastError);

        #region Connections

        /// <summary>A new, not yet opened connection to an existing database file.</summary>
        public static SQLiteConnection Open(string file) => new SQLiteConnection(ConnectionString(file, true));

        /// <summary>Keeps a connection to the file open for the following calls.</summary>
        public static bool AddToPool(string file)
        {
            LastError = null;
            try
            {
                if (!_Pool.ContainsKey(Key(file)))
                {
                    SQLiteConnection c = Open(file);
                    c.Open();
                    _Pool.Add(Key(file), c);
                }
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        public static bool ConnectionOpened(string file) => file != null && _Pool.ContainsKey(Key(file));

        public static void RemoveFromPool(string file)
        {
            if (_Pool.TryGetValue(Key(file), out SQLiteConnection c))
            {
                _Pool.Remove(Key(file));
                c.Dispose();
            }
        }

        public static void ClearPool()
        {
            foreach (SQLiteConnection c in _Pool.Values) c.Dispose();
            _Pool.Clear();
        }

        private static string Key(string file) => Path.GetFullPath(file);

        private static string ConnectionString(string file, bool mustExist) =>
            new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = mustExist }.ConnectionString;

        /// <summary>Runs f on the pooled or a new connection; on an exception the error is kept and failed returned.</summary>
        private static T Run<T>(string file, ref string error, Func<SQLiteConnection, T> f, T failed, bool mustExist = true)
        {
            error = LastError = null;
            try
            {
                if (_Pool.TryGetValue(Key(file), out SQLiteConnection pooled))
                    return f(pooled);
                using (SQLiteConnection c = new SQLiteConnection(ConnectionString(file, mustExist)))
                {
                    c.Open();
                    return f(c);
                }
            }
            catch (Exception ex)
            {
                error = LastError = ex.Message;
                return failed;
            }
        }

        private static SQLiteCommand Command(SQLiteConnection c, string sql, IEnumerable<object> values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, c);
            if (values != null)
                foreach (object v in values) cmd.Parameters.Add(new SQLiteParameter { Value = v ?? DBNull.Value });
            return cmd;
        }

        private static string Name(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        #endregion

        #region Database and tables

        /// <summary>Creates an empty database file unless it exists.</summary>
        public static bool Create(string file)
        {
            string error = null;
            return Run(file, ref error, c => true, false, false) && File.Exists(file);
        }

        /// <summary>Drops a table; returns -1 on an error.</summary>
        public static int Drop(string file, string table, ref string error) => Execute(file, "drop table " + Name(table), ref error);

        public static bool Vacuum(string file, out string error)
        {
            error = null;
            return Vacuum(file, ref error);
        }

        /// <summary>Compacts the database (or only the attached schema).</summary>
        public static bool Vacuum(string file, ref string error, string schema = null) =>
            Execute(file, "vacuum" + (schema == null ? "" : " " + Name(schema)), ref error) >= 0;

        public static string[] GetTableNames(string file, ref string error) =>
            Values(file, "select name from sqlite_master where type='table' and name not like 'sqlite_%' order by name", ref error)?.Select(v => v.ToString()).ToArray();

        public static string[] GetFieldNames(string file, string table, ref string error) =>
            Values(file, "select name from pragma_table_info(?)", ref error, table)?.Select(v => v.ToString()).ToArray();

        /// <summary>Insert command for a DataAdapter: every column of the table, values from the row's columns.</summary>
        public static SQLiteCommand CreateInsertCommand(SQLiteConnection connection, DataTable table)
        {
            List<string> cols = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            SQLiteCommand cmd = new SQLiteCommand("insert into " + Name(table.TableName) + " (" + string.Join(",", cols.Select(Name)) +
                ") values (" + string.Join(",", cols.Select(c => "?")) + ")", connection);
            foreach (string col in cols) cmd.Parameters.Add(new SQLiteParameter { SourceColumn = col });
            return cmd;
        }

        #endregion

        #region Queries

        public static int Execute(string file, string sql, out string error)
        {
            error = null;
            return Execute(file, sql, ref error);
        }

        /// <summary>Runs the statement(s); returns the number of changed rows, -1 on an error.</summary>
        public static int Execute(string file, string sql, ref string error, params object[] values) =>
            Run(file, ref error, c => { using (SQLiteCommand cmd = Command(c, sql, values)) return cmd.ExecuteNonQuery(); }, -1);

        public static object ExecuteScalar(string file, string sql, out string error)
        {
            error = null;
            return ExecuteScalar(file, sql, ref error);
        }

        /// <summary>First column of the first row; null on an error.</summary>
        public static object ExecuteScalar(string file, string sql, ref string error, params object[] values) =>
            Run(file, ref error, c => { using (SQLiteCommand cmd = Command(c, sql, values)) return cmd.ExecuteScalar(); }, null);

        public static DataTable Select(string file, string sql, out string error)
        {
            error = null;
            return Select(file, sql, ref error);
        }

        /// <summary>The result as a table; null on an error.</summary>
        public static DataTable Select(string file, string sql, ref string error, params object[] values) =>
            Run(file, ref error, c =>
            {
                DataTable table = new DataTable();
                using (SQLiteCommand cmd = Command(c, sql, values))
                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd))
                    adp.Fill(table);
                return table;
            }, null);

        /// <summary>The rows as records keyed by the upper-case column names; empty on an error.</summary>
        public static DataRecords SelectWithUpperKeys(string file, string sql, out string error)
        {
            error = null;
            return Run(file, ref error, c =>
            {
                DataRecords records = new DataRecords();
                using (SQLiteCommand cmd = Command(c, sql, null))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        DataRecord record = new DataRecord();
                        for (int i = 0; i < reader.FieldCount; i++) record[reader.GetName(i).ToUpper()] = reader.GetValue(i);
                        records.Add(record);
                    }
                return records;
            }, new DataRecords());
        }

        public static object[] Values(string file, string sql, out string error)
        {
            error = null;
            return Values(file, sql, ref error);
        }

        /// <summary>The values of the first column; a bare table name reads that table. Null on an error.</summary>
        public static object[] Values(string file, string sql, ref string error, params object[] values)
        {
            if (!sql.Trim().Contains(" ")) sql = "select * from " + Name(sql.Trim());
            return Run(file, ref error, c =>
            {
                List<object> list = new List<object>();
                using (SQLiteCommand cmd = Command(c, sql, values))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read()) list.Add(reader.GetValue(0));
                return list.ToArray();
            }, null);
        }

        #endregion

        #region Changes

        /// <summary>Inserts a record; returns the new row id (returnId) or the number of rows, 0 on an error.</summary>
        public static int Insert(string file, string table, IDictionary<string, object> record, ref string error, bool returnId = true) =>
            Run(file, ref error, c => InsertRecord(c, table, record, returnId), 0);

        public static int Insert(string file, string table, string[] fields, object[] values, ref string error, bool returnId = true) =>
            Insert(file, table, new DataRecord(fields, values), ref error, returnId);

        public static int Insert(string file, string table, DataRecords records, ref string error)
        {
            IEnumerable<int> ids = null;
            return Insert(file, table, records, ref error, ref ids, false);
        }

        /// <summary>Inserts all records in one transaction; returns their number and (returnIds) their new ids.</summary>
        public static int Insert(string file, string table, DataRecords records, ref string error, ref IEnumerable<int> ids, bool returnIds = true)
        {
            List<int> newIds = new List<int>();
            int count = Run(file, ref error, c =>
            {
                using (SQLiteTransaction ta = c.BeginTransaction())
                {
                    foreach (DataRecord record in records) newIds.Add(InsertRecord(c, table, record, true));
                    ta.Commit();
                }
                return newIds.Count;
            }, 0);
            if (returnIds && error == null) ids = newIds;
            return count;
        }

        private static int InsertRecord(SQLiteConnection c, string table, IDictionary<string, object> record, bool returnId)
        {
            List<string> keys = record.Keys.ToList();
            string sql = "insert into " + Name(table) + " (" + string.Join(",", keys.Select(Name)) + ") values (" + string.Join(",", keys.Select(k => "?")) + ")";
            using (SQLiteCommand cmd = Command(c, sql, keys.Select(k => record[k])))
            {
                int count = cmd.ExecuteNonQuery();
                return returnId ? (int)c.LastInsertRowId : count;
            }
        }

        /// <summary>Sets the record's fields in the rows where keyField = keyValue; returns their number, 0 on an error.</summary>
        public static int Update(string file, string table, string keyField, object keyValue, IDictionary<string, object> record, ref string error) =>
            UpdateWhere(file, table, Name(keyField) + "=?", record, keyValue, ref error);

        public static int Update(string file, string table, string keyField, object keyValue, string[] fields, object[] values, ref string error) =>
            Update(file, table, keyField, keyValue, new DataRecord(fields, values), ref error);

        public static int Update(string file, string table, string keyField, object keyValue, string field, object value, out string error)
        {
            error = null;
            return Update(file, table, keyField, keyValue, new DataRecord { { field, value } }, ref error);
        }

        public static int Update<T>(string file, string table, string keyField, object keyValue, string field, T value, ref string error) =>
            Update(file, table, keyField, keyValue, new DataRecord { { field, value } }, ref error);

        /// <summary>Sets the record's fields in the rows of the given SQL condition (all rows when it is empty).</summary>
        public static int Update(string file, string table, string where, IDictionary<string, object> record, ref string error) =>
            UpdateWhere(file, table, where, record, null, ref error);

        private static int UpdateWhere(string file, string table, string where, IDictionary<string, object> record, object keyValue, ref string error)
        {
            List<string> keys = record.Keys.ToList();
            List<object> values = keys.Select(k => record[k]).ToList();
            if (keyValue != null) values.Add(keyValue);
            string sql = "update " + Name(table) + " set " + string.Join(",", keys.Select(k => Name(k) + "=?")) + (string.IsNullOrEmpty(where) ? "" : " where " + where);
            return Run(file, ref error, c => { using (SQLiteCommand cmd = Command(c, sql, values)) return cmd.ExecuteNonQuery(); }, 0);
        }

        /// <summary>Deletes the rows where field = value; returns their number, 0 on an error.</summary>
        public static int Delete(string file, string table, string field, object value, ref string error) =>
            Math.Max(0, Execute(file, "delete from " + Name(table) + " where " + Name(field) + "=?", ref error, value));

        /// <summary>
        /// Writes survey points into table POINTS of the file (created as needed; without a file,
        /// points.db in the temp folder), one row per record with a column per field. A field
        /// holding a coordinate table (number -> x, y, z) goes into POINTS_GEOREF instead.
        /// </summary>
        public static bool ExportPoints(string file, DataRecords points)
        {
            if (string.IsNullOrEmpty(file)) file = Path.Combine(Path.GetTempPath(), "points.db");
            if (!Create(file)) return false;
            List<string> fields = points.SelectMany(p => p.Where(f => !(f.Value is IDictionary<int, double[]>)).Select(f => f.Key))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            string error = null;
            return Run(file, ref error, c =>
            {
                using (SQLiteTransaction ta = c.BeginTransaction())
                {
                    using (SQLiteCommand cmd = Command(c, "create table if not exists POINTS (ID integer primary key autoincrement" +
                        string.Concat(fields.Select(f => "," + Name(f))) + "); create table if not exists POINTS_GEOREF " +
                        "(POINT_ID integer references POINTS(ID), FIELD text, NR integer, X real, Y real, Z real)", null))
                        cmd.ExecuteNonQuery();
                    foreach (DataRecord point in points)
                    {
                        DataRecord row = new DataRecord();
                        foreach (var f in point.Where(f => !(f.Value is IDictionary<int, double[]>))) row[f.Key] = f.Value;
                        int id = row.Count > 0 ? InsertRecord(c, "POINTS", row, true) : InsertDefault(c);
                        foreach (var f in point.Where(f => f.Value is IDictionary<int, double[]>))
                            foreach (var xyz in (IDictionary<int, double[]>)f.Value)
                                InsertRecord(c, "POINTS_GEOREF", new DataRecord(new[] { "POINT_ID", "FIELD", "NR", "X", "Y", "Z" },
                                    new object[] { id, f.Key, xyz.Key, xyz.Value[0], xyz.Value[1], xyz.Value[2] }), false);
                    }
                    ta.Commit();
                }
                return true;
            }, false);
        }

        private static int InsertDefault(SQLiteConnection c)
        {
            using (SQLiteCommand cmd = Command(c, "insert into POINTS default values", null)) cmd.ExecuteNonQuery();
            return (int)c.LastInsertRowId;
        }

        #endregion
    }
}
