using System.IO;
using System.IO.Compression;

namespace braraVia.AutoCAD
{
	/// <summary>
	/// Packt Dateien mit Druckerdefinitionen (GZip).
	/// </summary>
	public static class Plot
	{
		/// <summary>
		/// Komprimiert die Datei in die Zieldatei; false bei einem Fehler.
		/// </summary>
		public static bool CompressPlotParam(string strSource, string strTarget)
		{
			try
			{
				using (FileStream oIn = File.OpenRead(strSource))
				using (var oOut = new GZipStream(File.Create(strTarget), CompressionMode.Compress))
					oIn.CopyTo(oOut);
				return true;
			}
			catch (IOException) { return false; }
			catch (InvalidDataException) { return false; }
		}

		/// <summary>
		/// Dekomprimiert die Datei in die Zieldatei; false bei einem Fehler.
		/// </summary>
		public static bool DecompressPlotParam(string strSource, string strTarget)
		{
			try
			{
				using (var oIn = new GZipStream(File.OpenRead(strSource), CompressionMode.Decompress))
				using (FileStream oOut = File.Create(strTarget))
					oIn.CopyTo(oOut);
				return true;
			}
			catch (IOException) { return false; }
			catch (InvalidDataException) { return false; }
		}

		/// <summary>
		/// Dekomprimiert die Datei neben sich, unter ihrem Namen ohne die letzte Endung (x.pc3.gz wird
		/// x.pc3), mit einer Nummer, wenn es die Datei schon gibt; gibt den Pfad zurück oder null.
		/// </summary>
		public static string DecompressPlotParam(string strSource)
		{
			string strName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(strSource)), Path.GetFileNameWithoutExtension(strSource));
			string strTarget = strName;
			for (int i = 1; File.Exists(strTarget); i++)
				strTarget = Path.Combine(Path.GetDirectoryName(strName), Path.GetFileNameWithoutExtension(strName) + "(" + i + ")" + Path.GetExtension(strName));
			return DecompressPlotParam(strSource, strTarget) ? strTarget : null;
		}
	}
}
