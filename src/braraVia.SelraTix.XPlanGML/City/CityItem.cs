/*
 * Holds one database row of municipality data as strings, with six key columns, the name columns,
 * type, PLZ, AGS, RGS and Area. Create fills it from a SQLite reader by column name, and
 * AsDictionary hands the values back under those same names.
 */
using System;
using System.Collections.Generic;

namespace braraVia.SelraTix.XPlanGML.City
{
    public struct CityItem
    {
        /// <summary>
        /// Key fields have private setters, so they keep the values Create read from the row. Land,
        /// RegBez, Kreis, Verband, Gemeinde and PLZ have internal setters and can be changed within
        /// the assembly.
        /// </summary>
        public string IdLand { get; private set; }
        public string IdRegBez { get; private set; }
        public string IdKreis { get; private set; }
        public string IdVerband { get; private set; }
        public string IdGemeinde { get; private set; }
        public string IdTyp { get; private set; }
        public string Land { get; internal set; }
        public string RegBez { get; internal set; }
        public string Kreis { get; internal set; }
        public string Verband { get; internal set; }
        public string Gemeinde { get; internal set; }
        public string Typ { get; private set; }
        public string PLZ { get; internal set; }
        public string AGS { get; private set; }
        public string RGS { get; private set; }
        public string Area { get; private set; }
        /// <summary>
        /// Builds a new array on each read, in the fixed order Gemeinde, PLZ, Land, RegBez, Kreis,
        /// Verband; the keys, Typ, AGS, RGS and Area are left out.
        /// </summary>
        public string[] DisplayValues { get { return new string[]
        {
            Gemeinde,
            PLZ,
            Land,
            RegBez,
            Kreis,
            Verband,
        }; } }

        /// <summary>
        /// Only RGS decides validity, so a default struct with null RGS is not valid, and neither
        /// is a row whose RGS was empty or DB null.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(RGS); } }

        /// <summary>
        /// The keys are exactly the column names Create reads, each added once, so Add never meets
        /// a duplicate key.
        /// </summary>
        public Dictionary<string, string> AsDictionary()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("KEY_LAND", IdLand);
            dict.Add("KEY_REGBEZ", IdRegBez);
            dict.Add("KEY_KREIS", IdKreis);
            dict.Add("KEY_VERBAND", IdVerband);
            dict.Add("KEY_GEMEINDE", IdGemeinde);
            dict.Add("KEY_TYP", IdTyp);

            dict.Add("LAND", Land);
            dict.Add("REGBEZ", RegBez);
            dict.Add("KREIS", Kreis);
            dict.Add("VERBAND", Verband);
            dict.Add("GEMEINDE", Gemeinde);
            dict.Add("TYP", Typ);
            dict.Add("PLZ", PLZ);
            dict.Add("AGS", AGS);
            dict.Add("RGS", RGS);
            dict.Add("AREA", Area);

            return dict;
        }

        /// <summary>
        /// Reads only the reader's current row, so Read must already have returned true. A DB null
        /// value becomes an empty string through DBNull.ToString.
        /// </summary>
        public static CityItem Create(System.Data.SQLite.SQLiteDataReader oReader)
        {
            return new CityItem
            {
                IdLand = oReader["KEY_LAND"].ToString(),
                IdRegBez = oReader["KEY_REGBEZ"].ToString(),
                IdKreis = oReader["KEY_KREIS"].ToString(),
                IdVerband = oReader["KEY_VERBAND"].ToString(),
                IdGemeinde = oReader["KEY_GEMEINDE"].ToString(),
                IdTyp = oReader["KEY_TYP"].ToString(),
                Land = oReader["LAND"].ToString(),
                RegBez = oReader["REGBEZ"].ToString(),
                Kreis = oReader["KREIS"].ToString(),
                Verband = oReader["VERBAND"].ToString(),
                Gemeinde = oReader["GEMEINDE"].ToString(),
                Typ = oReader["TYP"].ToString(),
                PLZ = oReader["PLZ"].ToString(),
                AGS = oReader["AGS"].ToString(),
                RGS = oReader["RGS"].ToString(),
                Area = oReader["AREA"].ToString(),
            };
        }

        /// <summary>
        /// Joins PLZ and name with one space, e.g. PLZ 12345 and Gemeinde Ort give "12345 Ort".
        /// Without a PLZ only the name shows, and without a Gemeinde the result is "Unbekannt".
        /// </summary>
        public override string ToString()
        {
            string plz = PLZ;
            if (string.IsNullOrEmpty(plz))
                plz = String.Empty;
            else
                plz += " ";

            return string.IsNullOrEmpty(Gemeinde) ? "Unbekannt" : plz + Gemeinde;
        }
    }
}
