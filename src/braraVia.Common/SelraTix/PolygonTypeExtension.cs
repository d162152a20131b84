/*
 * Maps the text codes 0 to 3 to a PolygonType. Null, empty or any other text gives null rather
 * than a default type.
 */
using braraVia.Common;

namespace braraVia.SelraTix
{
	public static class PolygonTypeExtension
	{
		public static PolygonType? ToPolygonType(this string value)
		{
			if (string.IsNullOrEmpty(value)) return null;
			switch (value)
			{
				case "0": return PolygonType.Island;
				case "1": return PolygonType.Overlay;
				case "2": return PolygonType.Exclusion;
				case "3": return PolygonType.OverlayIsland;
			}
			return null;
		}
	}
}
