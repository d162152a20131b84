/*
 * Offers a cached on/off switch for reading islands, kept in a product setting under a subkey,
 * plus shortcuts that build IslandData for a curve. IsIslandOf ranks how a candidate curve relates
 * to an outer area, and IslandData calls it for every selected candidate.
 */
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using System;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Bricscad.ApplicationServices;

namespace braraVia.Analyse
{
    public static class Islands
    {
        /// <summary>
        /// Loaded once when the class is first used; afterwards only ReadIslandsSet changes it.
        /// </summary>
        static int _ReadIslands = ReadIslandsGet();

        public static bool ReadIslands
        {
            get { return _ReadIslands == 1; }
            set { ReadIslandsSet(value); }
        }

        public static int ReadIslandsGet()
        {
            int result = 0;
            object value = ScProduct.ScSubKeyValueGet(@"\ScAnalysis", "ScStatisticAnalyseIslands");
            // Only a stored int counts; a missing value or any other type reads as 0, meaning off.
            if (value != null && value.GetType() == typeof(int)) result = System.Convert.ToInt32(value);
            return result;
        }

        public static int ReadIslandsSet(bool doRead)
        {
            int value = doRead == true ? 1 : 0;
            // Writes the store and the cache together, so ReadIslands reflects the change without
            // a reread.
            ScProduct.ScSubKeyValueSet(@"\ScAnalysis", "ScStatisticAnalyseIslands", value);
            _ReadIslands = value;
            return value;
        }

        public static IslandData Get(Curve oCurve)
        {
            return new IslandData(oCurve);
        }

        public static IslandData Get(Curve oCurve, IslandSettings oSettings)
        {
            return new IslandData(oCurve, oSettings);
        }

        /// <summary>
        /// Uses the database settings; gives the full outer area when no islands are kept or the
        /// data check fails.
        /// </summary>
        public static double GetArea(Curve oCurve)
        {
            return new IslandData(oCurve).Area;
        }

        /// <summary>
        /// Returns -2 for a null curve, 0 when the candidate is not smaller, -1 when it lacks area
        /// data, and otherwise 1 to 4 from the tables below.
        /// </summary>
        public static int IsIslandOf(string strThisProf, string strThisCode, double reaThisArea, int intThisIslandType, Curve oCurve)
        {
            DataRecord data;
            if (oCurve == null) return -2;
            // Areas are compared at four decimals; 12.34561 and 12.34559 both round to 12.3456 and
            // give 0.
            if (Math.Round(reaThisArea, 4) > Math.Round(oCurve.Area, 4))
            {
                int result = -1;
                string profileThat = ScObj.GetScProf(oCurve);
                string codeThat = ScObj.GetScCode(oCurve as Entity);
                // Only null falls back to the active profile; an empty profile then fails the
                // check below.
                if (profileThat == null)
                {
                    profileThat = ObjectProfiles.ActiveProfileID;
                }
                if (profileThat != null && profileThat != "" && codeThat != null && codeThat != "" && (data = ObjectManager.FieldsGet(profileThat, codeThat, new string[] { "INSEL_KENN", "FLAECHE" }, false)) != null && data.Count == 2 && data.ContainsKey("FLAECHE") && data["FLAECHE"] != null && data["FLAECHE"].ToString() == "1")
                {
                    int ovlType = ScObj.GetOvlType(oCurve);
                    // For island type 1, the candidate's overlay type decides; overlay 3 gives 3
                    // only for the same profile and code, and an overlay type outside 0 to 3 keeps
                    // -1.
                    if (intThisIslandType == 1)
                    {
                        switch (ovlType)
                        {
                            case 0:
                                result = 2;
                                break;
                            case 1:
                                result = 1;
                                break;
                            case 2:
                                result = 3;
                                break;
                            case 3:
                                result = (strThisProf == profileThat && strThisCode == codeThat) ? 3 : 1;
                                break;
                        }
                    }
                    else
                    {
                        // The same profile and code give 4, except that type 0 with overlay 1
                        // gives 1; a different object gives 3 for overlay 2 and 1 otherwise.
                        if (strThisProf == profileThat && strThisCode == codeThat)
                        {
                            result = (intThisIslandType == 0 && ovlType == 1) ? 1 : 4;
                        }
                        else
                        {
                            switch (ovlType)
                            {
                                case 1:
                                    result = 1;
                                    break;
                                case 2:
                                    result = 3;
                                    break;
                                default:
                                    result = 1;
                                    break;
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                return 0;
            }
        }
    }
}
