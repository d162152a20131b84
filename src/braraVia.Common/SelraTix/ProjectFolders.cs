using System.IO;

namespace braraVia.SelraTix
{
	/// <summary>
	/// The six folders of a project (columns Z_PFAD, R_PFAD, S_PFAD, T_PFAD, K_PFAD, M_PFAD of the
	/// table PROJEKTE), or their names.
	/// </summary>
	public class ProjectFolders
	{
		public string Zeichnungen { get; set; } = "";
		public string Grundlagen { get; set; } = "";
		public string Dokumentation { get; set; } = "";
		public string Verfahren { get; set; } = "";
		public string JPG_PDF { get; set; } = "";
		public string Plot { get; set; } = "";

		public bool IsEmpty { get { return (Zeichnungen + Grundlagen + Dokumentation + Verfahren + JPG_PDF + Plot).Length == 0; } }

		public ProjectFolders() { }

		/// <summary>
		/// Folders derived from a drawing that belongs to no project: its folder holds the drawings,
		/// and the others are found by putting each folder name in place of the first one in that
		/// path, as a new project lays them out.
		/// </summary>
		public ProjectFolders(string strDrawing)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(strDrawing));
			ProjectFolders names = Projects.GetProjectFolders(true);
			string[] folders = Projects.ToArray(names);
			for (int i = 0; i < folders.Length; i++)
				folders[i] = names.Zeichnungen.Length > 0 ? dir.Replace(names.Zeichnungen, folders[i]) : dir;
			Projects.FromArray(this, folders);
		}
	}
}
