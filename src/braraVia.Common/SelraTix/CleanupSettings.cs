using System;
using System.Collections.Generic;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Tolerances for cleaning up and dividing polylines, kept in the global settings of the
	/// drawing (keys CLN_*); keys the drawing lacks keep their standard values.
	/// </summary>
	public class CleanupSettings
	{
		public static readonly string[] SettingKeys = { "CLN_ARCANGLE", "CLN_DEVIATION", "CLN_CHORDTOSPLINE", "CLN_DOUBLED" };

		/// <summary>
		/// Reads the global settings of the current drawing for the given keys. The library that
		/// knows the drawing (braraVia.AutoCAD) sets it; while it is unset, the standard values
		/// are used.
		/// </summary>
		public static Func<string[], IDictionary<string, object>> ReadFromDwg { get; set; }

		/// <summary>
		/// Angle in degrees of the segments that arcs are divided into.
		/// </summary>
		public double AngleOfArcSegments { get; set; } = 5.0;

		/// <summary>
		/// Largest deviation of a divided curve from the original.
		/// </summary>
		public double TolaranceDeviation { get; set; } = 0.001;

		/// <summary>
		/// Ratio of the distance between chord and curve to the chord length above which a chord is
		/// divided further.
		/// </summary>
		public double ToleranceChordToSpline { get; set; } = 0.01;

		/// <summary>
		/// Segments shorter than this are removed as doubled points.
		/// </summary>
		public double ToleranceDoubled { get; set; } = 0.001;

		public CleanupSettings() { }

		public CleanupSettings(IDictionary<string, object> lstValues) : this()
		{
			if (lstValues == null) return;
			object value;
			if (lstValues.TryGetValue("CLN_ARCANGLE", out value)) AngleOfArcSegments = braraVia.Common.Convert.ToDouble(value);
			if (lstValues.TryGetValue("CLN_DEVIATION", out value)) TolaranceDeviation = braraVia.Common.Convert.ToDouble(value);
			if (lstValues.TryGetValue("CLN_CHORDTOSPLINE", out value)) ToleranceChordToSpline = braraVia.Common.Convert.ToDouble(value);
			if (lstValues.TryGetValue("CLN_DOUBLED", out value)) ToleranceDoubled = braraVia.Common.Convert.ToDouble(value);
		}

		/// <summary>
		/// The settings of the current drawing.
		/// </summary>
		public static CleanupSettings FromDwg { get { return new CleanupSettings(ReadFromDwg == null ? null : ReadFromDwg(SettingKeys)); } }
	}
}
