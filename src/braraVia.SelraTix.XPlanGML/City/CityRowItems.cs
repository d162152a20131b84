using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using braraVia.ADO;

namespace braraVia.SelraTix.XPlanGML.City
{
    /// <summary>
    /// The municipality table GEMLIST in its own database in the product's database folder, filled
    /// from a text file: one municipality a line, fields separated by ';', the first line naming
    /// the GEMLIST columns of the fields (see CityItem.AsDictionary).
    /// </summary>
    public static class CityRowItems
    {
        static readonly string[] Columns = { "KEY_LAND", "KEY_REGBEZ", "KEY_KREIS", "KEY_VERBAND", "KEY_GEMEINDE", "KEY_TYP", "LAND", "REGBEZ", "KREIS", "VERBAND", "GEMEINDE", "TYP", "PLZ", "AGS", "RGS", "AREA" };

        public static string DatabaseFile { get { return Path.Combine(ScProduct.ScProductDb, "Gemeinden.db"); } }

        /// <summary>
        /// Asks for the municipality file and imports it; returns the number of rows written.
        /// </summary>
        public static int Import()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Gemeindeverzeichnis (*.txt;*.csv)|*.txt;*.csv", Title = "Gemeindeverzeichnis wählen" })
                return dlg.ShowDialog() == DialogResult.OK ? Import(dlg.FileName) : 0;
        }

        /// <summary>
        /// Replaces the rows of GEMLIST with the lines of the file; fields under a name that is no
        /// GEMLIST column are left out, missing columns stay empty.
        /// </summary>
        public static int Import(string file)
        {
            string[] lines = File.ReadAllLines(file, System.Text.Encoding.UTF8).Where(l => l.Trim().Length > 0).ToArray();
            if (lines.Length == 0) return 0;
            string[] header = lines[0].Split(';').Select(h => h.Trim().ToUpper()).ToArray();
            int count = 0;
            if (!File.Exists(DatabaseFile)) SQLite.Create(DatabaseFile);
            using (SQLiteConnection connection = SQLite.Open(DatabaseFile))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "create table if not exists GEMLIST (" + string.Join(", ", Columns.Select(c => c + " text")) + "); delete from GEMLIST";
                    command.ExecuteNonQuery();
                    command.CommandText = "insert into GEMLIST (" + string.Join(", ", Columns) + ") values (" + string.Join(", ", Columns.Select(c => "@" + c)) + ")";
                    foreach (string line in lines.Skip(1))
                    {
                        string[] fields = line.Split(';');
                        command.Parameters.Clear();
                        foreach (string column in Columns)
                        {
                            int i = System.Array.IndexOf(header, column);
                            command.Parameters.AddWithValue("@" + column, i >= 0 && i < fields.Length ? fields[i].Trim() : null);
                        }
                        count += command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                connection.Close();
            }
            return count;
        }
    }
}
