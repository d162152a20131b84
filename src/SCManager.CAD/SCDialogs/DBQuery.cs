/*
 * Runs one query against a SQLite file and returns the result as a DataTable, which stays usable
 * after the connection is closed.
 */
using System.Data;
using System.Data.SQLite;
using SelveDor;

namespace SCDialogs {
    // The dialogs' reads of the product databases: SQL with its values as parameters @p0, @p1, ...
    internal static class DBQuery {
        public static DataTable Table(string DBFile, string Sql, params object[] Values) {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + SQLiteTable.ChkDBFileName(DBFile))) {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(Sql, conn)) {
                    for (int i = 0; i < Values.Length; i++) {
                        // Values[i] binds to @pi, so the SQL must use the placeholders in argument
                        // order. No value is pasted into the SQL text.
                        cmd.Parameters.AddWithValue("@p" + i, Values[i]);
                    }

                    DataTable dt = new DataTable();
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
                        da.Fill(dt);
                    }

                    return dt;
                }
            }
        }
    }
}
