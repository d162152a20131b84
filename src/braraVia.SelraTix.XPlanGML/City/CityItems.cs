/*
 * Loads every row of the GEMLIST table from the SQLite file at CityRowItems.DatabaseFile into a
 * list of CityItem values. It then offers sorted, de-duplicated lists of each name column and of
 * PLZ. FillFromDatabase must run first, because until then all the lists are empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Windows.Forms;
using braraVia.ADO;

namespace braraVia.SelraTix.XPlanGML.City
{
    public class CityItems
    {
        #region Eigenschaften

        private List<CityItem> items = new List<CityItem>();

        /// <summary>
        /// Each list property below is a lazy query, Distinct then OrderBy with the default string
        /// comparer. It is evaluated anew on every enumeration, so it reflects items that a later
        /// FillFromDatabase adds.
        /// </summary>
        public IEnumerable<CityItem> Items { get { return items; } }

        /// <summary>
        /// Bundesländer
        /// </summary>
        public IEnumerable<string> LandItems { get { return items.Select(i => i.Land).Distinct().OrderBy(i => i); } }
        /// <summary>
        /// Regierungsbezirke
        /// </summary>
        public IEnumerable<string> RegBezItems { get { return items.Select(i => i.RegBez).Distinct().OrderBy(i => i); } }

        /// <summary>
        /// Kreise
        /// </summary>
        public IEnumerable<string> KreisItems { get { return items.Select(i => i.Kreis).Distinct().OrderBy(i => i); } }

        /// <summary>
        /// Verbände
        /// </summary>
        public IEnumerable<string> VerbandItems { get { return items.Select(i => i.Verband).Distinct().OrderBy(i => i); } }

        /// <summary>
        /// Gemeinden
        /// </summary>
        public IEnumerable<string> GemeindeItems { get { return items.Select(i => i.Gemeinde).Distinct().OrderBy(i => i); } }

        /// <summary>
        /// Postleitzahlen
        /// </summary>
        public IEnumerable<string> PLZItems { get { return items.Select(i => i.PLZ).Distinct().OrderBy(i => i); } }
        #endregion

        #region Methoden

        /// <summary>
        /// Appends to the existing items without clearing them, so a second call adds every row
        /// again. If the file does not exist, nothing is loaded and no error is raised.
        /// </summary>
        public void FillFromDatabase()
        {
            if(File.Exists(CityRowItems.DatabaseFile))
            {
                using (SQLiteConnection connection = SQLite.Open(CityRowItems.DatabaseFile))
                {
                    connection.Open();

                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "select * from GEMLIST";

                        using (SQLiteDataReader rdr = command.ExecuteReader())
                        {
                            if (rdr.HasRows)
                                while (rdr.Read())
                                    items.Add(CityItem.Create(rdr));

                            rdr.Close();
                        }
                    }

                    connection.Close();
                }
            }

        }

        #endregion
    }
}
