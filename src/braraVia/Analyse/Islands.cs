using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.Analyse
{
	/// <summary>
	/// Diese Klasse ermittelt die Inseldaten eines Polygons.
	/// </summary>
	public static class Islands
	{
		/// <summary>
		/// Flag, whether islands have to be considered or not
		/// </summary>
		public static bool ReadIslands
		{
			set
			{
				ReadIslandsSet(value);
			}
			get
			{
				return _ReadIslands == 1;
			}
		}

		/// <summary>
		/// Read once when the type is first used; afterwards only ReadIslandsSet changes the cached
		/// value.
		/// </summary>
		static int _ReadIslands = ReadIslandsGet();
		public static int ReadIslandsGet()
		{
			// Default
			int nRetVal = 0;

			// Jetzige Wert holen
			object objValue = braraVia.SelraTix.ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticAnalyseIslands");
			// Only a stored int is accepted; any other type falls back to 0, meaning islands are
			// not read.
			if (objValue != null && objValue.GetType() == typeof(int)) nRetVal = Convert.ToInt32(objValue);

			// Return-Wert
			return nRetVal;
		}
		public static int ReadIslandsSet(bool doRead)
		{
			int nRetVal = doRead ? 1 : 0;
			// Writes the stored setting and the cache together, so the getter matches the stored
			// value.
			braraVia.SelraTix.ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalyseIslands", nRetVal);
			_ReadIslands = nRetVal;
			return nRetVal;
		}

		public static IslandData Get(Curve oCurve)
		{
			return new IslandData(oCurve);
		}

		public static IslandData Get(Curve oCurve, IslandSettings oSettings)
		{
			return new IslandData(oCurve, oSettings);
		}

		public static double GetArea(Curve oCurve)
		{
			return new IslandData(oCurve).Area;
		}

		/// <summary>
		/// Diese Methode überprüft, ob ein Polygon eine Flaeche, Inselflaeche oder was für ein Element ist
		/// </summary>
		/// <param name="oCurve">Polygon to be checekd for island</param>
		/// <returns> returns Code to define if Polygon is
		/// 1. Flaeche
		/// 2. Inselflaeche
		/// 3. same island
		/// 4. Platzhalterflaeche
		/// -1 kein Flächenobjekt oder unbekannter Inseltyp
		/// -2 keine Kurve übergeben
		/// 0 Polygon würde nicht ins Innere des originalen Polygons passen.
		/// </returns>
		public static int IsIslandOf(string strThisProf, string strThisCode, double reaThisArea, int intThisIslandType, Curve oCurve)
		{
			// Polygone größer-gleich dürfen nicht als Innenpolygon abgespeichert werden, weil diese auch externe Objekte wären.
			if (oCurve == null) return -2;
			// Compared after rounding to four decimals, so a polygon equal to or larger than the
			// outer area is reported as 0 before any profile lookup is done.
			if (Math.Round(reaThisArea, 4) <= Math.Round(oCurve.Area, 4)) return 0;

			int nRetVal = -1;

			// Profil und Code holen
			string strProf = braraVia.SelraTix.ScObj.GetScProf(oCurve);
			string strCode = braraVia.SelraTix.ScObj.GetScCode(oCurve);
			// Only a null profile falls back to the active profile, while an empty one leads to -1
			// below.
			if (strProf == null) strProf = braraVia.SelraTix.ObjectProfiles.ActiveProfileID;

			// Feldernamen holen
			braraVia.Common.DataRecord objFields;
			bool isFlaeche;
			if (strProf != null && strProf != "" && strCode != null && strCode != "")
			{
				objFields = braraVia.SelraTix.ObjectManager.FieldsGet(strProf, strCode, new string[] { "INSEL_KENN", "FLAECHE" }, false);
				isFlaeche = objFields != null && objFields.Count == 2 && objFields.ContainsKey("FLAECHE") && objFields["FLAECHE"] != null &&
					objFields["FLAECHE"].ToString() == "1";
			}
			else
			{
				objFields = null;
				isFlaeche = false;
			}


			// Flächenobjekt?
			if (isFlaeche)
			{

				// Inseltyp holen
				int intOvl = braraVia.SelraTix.ScObj.GetOvlType(oCurve);
				// Übergabeobjekt ist Hauptpolygon
				if (intThisIslandType == 1)
				{
					// Alle untergeordneten Objekte sind Inseln, egal was für welche
					switch (intOvl)
					{
						// Platzhalterflache == Fläche
						case 0:
							nRetVal = 2;
							break;

						// Grabungsfläche == Insel
						case 1:
							nRetVal = 1;
							break;

						// Platzhalterinsel == Fläche
						case 2:
							nRetVal = 3;
							break;

						// Inselfläche == Fläche aber nur wenn im selben profil und code
						case 3:
							// Änderung, da im selben Code und Profil als die übergeordnete und fläche übereinanderliegen dürfen.
							nRetVal = (strThisProf == strProf && strThisCode == strCode) ? 3 : 1;
							break;
					}
				}
				// Übergabeobjkte ist Innenobjekt
				else
				{
					// Innenobjekt und Außenobjekt
					// ist im selben Profil und Code
					if (strThisProf == strProf && strThisCode == strCode)
					{
						// nur wenn übergenordnetes ein Polygon und internes eine Grabung ist. 
						nRetVal = (intThisIslandType == 0 && intOvl == 1) ? 1 : 4;
					}
					else
					{
						// Grabung im anderen Code, ist immer Fläche
						if (intOvl == 1)
							nRetVal = 1;
						else
						{
							// In another code, only overlay type 2 gives 3; all other types give
							// 1.
							if (intOvl == 2)
								nRetVal = 3;
							else
								nRetVal = 1;
						}
					}
				}
			}
			// end if

			return nRetVal;
		}


	} // Class
} // namespace
