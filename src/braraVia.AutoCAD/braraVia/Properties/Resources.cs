/*
 * Gives every icon name of the library the same blank image, so forms and commands that read these
 * properties get a valid Icon. Each property forwards to one generator instead of loading a
 * resource file.
 */
using System.Drawing;

namespace braraVia.Properties
{
	/// <summary>
	/// Die Symbole dieser Bibliothek. Der Quelltext enthält keine Bilddateien, daher ist jedes ein
	/// leeres Platzhaltersymbol (16 x 16).
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// Creates a 16 x 16 bitmap, turns it into an icon handle with GetHicon and wraps that
		/// handle with Icon.FromHandle. Because this is a property getter, the work is repeated on
		/// every read, and each caller gets its own Icon object.
		/// </summary>
		private static Icon Blank => Icon.FromHandle(new Bitmap(16, 16).GetHicon());

		/// <summary>
		/// This property and each one below return Blank, so all the named icons look identical and
		/// differ only by name.
		/// </summary>
		internal static Icon icoProduct => Blank;
		internal static Icon icoCheckMark => Blank;
		internal static Icon icoArc => Blank;
		internal static Icon icoArc3P => Blank;
		internal static Icon icoArcBulge => Blank;
		internal static Icon icoArcFillet => Blank;
		internal static Icon icoArcLine => Blank;
		internal static Icon icoArcRadius => Blank;
		internal static Icon icoArcTangential => Blank;
		internal static Icon icoCenter => Blank;
		internal static Icon icoDist => Blank;
		internal static Icon icoDot => Blank;
		internal static Icon icoPlineClose => Blank;
		internal static Icon icoPlineFollower => Blank;
		internal static Icon icoPointBackward => Blank;
		internal static Icon icoPointForward => Blank;
		internal static Icon icoPointPolar => Blank;
		internal static Icon icoRedraw => Blank;
		internal static Icon icoRegen => Blank;
		internal static Icon icoReverseSegment => Blank;
		internal static Icon icoSettings => Blank;
		internal static Icon icoSurveyPoint => Blank;
		internal static Icon icoSurveyTool => Blank;
		internal static Icon icoTime => Blank;
		internal static Icon icoUndo => Blank;
		/// <summary>
		/// The icoOsmode group also returns Blank, so these icons cannot be told apart by their
		/// image.
		/// </summary>
		internal static Icon icoOsmodeNone => Blank;
		internal static Icon icoOsmodeEnd => Blank;
		internal static Icon icoOsmodeMid => Blank;
		internal static Icon icoOsmodeInt => Blank;
		internal static Icon icoOsmodeAin => Blank;
		internal static Icon icoOsmodePer => Blank;
		internal static Icon icoOsmodeCen => Blank;
		internal static Icon icoOsmodeQua => Blank;
		internal static Icon icoOsmodeTan => Blank;
		internal static Icon icoOsmodeIns => Blank;
		internal static Icon icoOsmodePnt => Blank;
		internal static Icon icoOsmodeNea => Blank;
	}
}
