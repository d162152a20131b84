/*
 * Translates between the numeric geometry codes stored with objects and the GeometryType enum, and
 * supplies German display names. Get accepts the code either as text or as an int. Both overloads
 * map 1 to 9 onto the same nine types and send every other value, including null text, to
 * UndefinedOrFolder. ToInt is the reverse mapping used when writing records, and gives 0 for
 * UndefinedOrFolder and for any type it does not list. The mapping is not symmetric for Point:
 * ToInt gives it 3, which Get turns back into Block, and Get never returns Point.
 */
using braraVia.Common;

namespace braraVia.SelraTix
{
	public static class GeometryTypeReader
	{
		/// <summary>
		/// Matching is on the exact text, so " 1" or "01" does not match and falls through to
		/// UndefinedOrFolder.
		/// </summary>
		public static GeometryType Get(string strType)
		{
			try
			{
				switch (strType)
				{
					case "1":  return GeometryType.Polygon;
					case "2":  return GeometryType.Polyline;
					case "3":  return GeometryType.Block;
					case "4":  return GeometryType.FPO;
					case "5":  return GeometryType.LPO;
					case "6":  return GeometryType.PPO;
					case "7":  return GeometryType.LT;
					case "8":  return GeometryType.PT;
					case "9":  return GeometryType.NS;
					default:   return GeometryType.UndefinedOrFolder;
				}
			}
			catch
			{
				return GeometryType.UndefinedOrFolder;
			}
		}

		public static GeometryType Get(int nType)
		{
			try
			{
				switch (nType)
				{
					case 1:  return GeometryType.Polygon;
					case 2:  return GeometryType.Polyline;
					case 3:  return GeometryType.Block;
					case 4:  return GeometryType.FPO;
					case 5:  return GeometryType.LPO;
					case 6:  return GeometryType.PPO;
					case 7:  return GeometryType.LT;
					case 8:  return GeometryType.PT;
					case 9:  return GeometryType.NS;
					default: return GeometryType.UndefinedOrFolder;
				}
			}
			catch
			{
				return GeometryType.UndefinedOrFolder;
			}
		}

		/// <summary>
		/// Returns an empty string for any type not listed, such as None.
		/// </summary>
		public static string DisplayName(GeometryType nType)
		{
			switch (nType)
			{
				case GeometryType.Polygon:         return "Fläche";
				case GeometryType.Polyline:        return "Linie";
				case GeometryType.Block:           return "Symbol";
				case GeometryType.UndefinedOrFolder:           return "Ordner";
				case GeometryType.Point:           return "Punkt";
				case GeometryType.FPO:             return "flächenhaftes Präsentationsobjekt";
				case GeometryType.LPO:             return "lineares Präsentationsobjekt";
				case GeometryType.PPO:             return "punktförmiges Präsentationsobjekt";
				case GeometryType.LT:              return "textförmiges Präsentationsobjekt mit linienförmiger Textgeometrie";
				case GeometryType.PT:              return "textförmiges Präsentationsobjekt mit punktförmiger Textgeometrie";
				case GeometryType.NS:              return "Nutzungsschablone";
			}
			return "";
		}

		/// <summary>
		/// Declared as an extension so callers can write Topology.ToInt(). Block and Point both
		/// give 3.
		/// </summary>
		public static int ToInt(this GeometryType nType)
		{
			switch (nType)
			{
				case GeometryType.Polygon:         return 1;
				case GeometryType.Polyline:        return 2;
				case GeometryType.Block:           return 3;
				case GeometryType.UndefinedOrFolder:           return 0;
				case GeometryType.Point:           return 3;
				case GeometryType.FPO:             return 4;
				case GeometryType.LPO:             return 5;
				case GeometryType.PPO:             return 6;
				case GeometryType.LT:              return 7;
				case GeometryType.PT:              return 8;
				case GeometryType.NS:              return 9;
			}
			return 0;
		}
	}
}
