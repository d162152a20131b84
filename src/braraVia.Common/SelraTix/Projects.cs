using System.Collections.Generic;
using System.IO;
using System.Linq;
using braraVia.Common;

namespace braraVia.SelraTix
{
	/// <summary>
	/// The projects of SCProjekte.db (table PROJEKTE with its drawings in ZEICHNUNGEN). The database
	/// lies in the folder of the setting PROJEKTE/PROJEKTVERZEICHNIS, else beside the other
	/// product databases.
	/// </summary>
	public static class Projects
	{
		private static readonly string[] _Columns = { "Z_PFAD", "R_PFAD", "S_PFAD", "T_PFAD", "K_PFAD", "M_PFAD" };

		private static string Database
		{
			get
			{
				string dir = ScProduct.GetUserSettingAsString("PROJEKTE", "PROJEKTVERZEICHNIS");
				return Path.Combine(dir.Length > 0 && Directory.Exists(dir) ? dir : ScProduct.ScProductDb, "SCProjekte.db");
			}
		}

		/// <summary>
		/// Names of all projects, sorted.
		/// </summary>
		public static List<string> GetProjects()
		{
			return Read("select NAME from PROJEKTE order by upper(NAME)").Select(r => r.GetString("NAME")).ToList();
		}

		/// <summary>
		/// Project of a drawing: the project whose drawing folder holds it, else the one that lists
		/// it among its drawings; null when there is none.
		/// </summary>
		public static string ProjectName(string strDrawing)
		{
			if (string.IsNullOrEmpty(strDrawing)) return null;
			string dir = (Path.GetDirectoryName(strDrawing) ?? "").TrimEnd('\\', '/').ToUpper();
			DataRecord rec = (dir.Length == 0 ? null : Read("select NAME, Z_PFAD from PROJEKTE").FirstOrDefault(r => r.GetString("Z_PFAD").TrimEnd('\\', '/').ToUpper() == dir))
				?? Read("select p.NAME from PROJEKTE p join ZEICHNUNGEN z on z.PROJEKT_ID=p.ID where upper(z.Z_NAME)=@p0 or upper(z.Z_NAME)=@p1", strDrawing.ToUpper(), Path.GetFileName(strDrawing).ToUpper()).FirstOrDefault();
			return rec == null ? null : rec.GetString("NAME");
		}

		/// <summary>
		/// Folders of the project; empty when there is no such project.
		/// </summary>
		public static ProjectFolders GetProjectFolders(string strProject)
		{
			ProjectFolders folders = new ProjectFolders();
			DataRecord rec = strProject == null ? null : Read("select * from PROJEKTE where upper(NAME)=@p0", strProject.ToUpper()).FirstOrDefault();
			if (rec != null) FromArray(folders, _Columns.Select(c => rec.GetString(c)).ToArray());
			return folders;
		}

		/// <summary>
		/// With bNames the names of the six project folders (settings PROJEKTMAPPE_NAMEN), else the
		/// folders of the active project (setting PROJEKTMAPPE/AKTIVESPROJEKT).
		/// </summary>
		public static ProjectFolders GetProjectFolders(bool bNames)
		{
			if (!bNames) return GetProjectFolders(ScProduct.GetUserSettingAsString("PROJEKTMAPPE", "AKTIVESPROJEKT"));
			ProjectFolders names = new ProjectFolders();
			foreach (string db in new[] { "SCUsers.db", "SCSys.db" })
			{
				string file = Path.Combine(ScProduct.ScProductDb, db);
				string[] values = File.Exists(file) ? ObjectManager.ReadFrom(file, "select VALUE from SETTINGS where upper(CATEGORIE)='PROJEKTMAPPE_NAMEN' order by NAME").Select(r => r.GetString("VALUE")).ToArray() : new string[0];
				if (values.Length == 6) { FromArray(names, values); break; }
			}
			return names;
		}

		/// <summary>
		/// Folder in which the data files of a drawing are kept: the folder of the drawing, or the
		/// user data folder for a drawing not saved yet.
		/// </summary>
		public static string GetDrawingDataDir(string strDrawing)
		{
			string dir = string.IsNullOrEmpty(strDrawing) ? null : Path.GetDirectoryName(strDrawing);
			return string.IsNullOrEmpty(dir) ? ScProduct.ScUserData : dir;
		}

		/// <summary>
		/// Name for a file exported from the drawing: the drawing's name with the extension.
		/// </summary>
		public static string GetExportFileName(string strDrawing, string strExtension)
		{
			return Path.GetFileNameWithoutExtension(strDrawing) + "." + strExtension.TrimStart('.');
		}

		/// <summary>
		/// One folder (column name such as S_PFAD; Z_PFAD when none is given) of a project, given
		/// by name or by one of its drawings. A drawing without project gets the folder derived from
		/// its path.
		/// </summary>
		public static string GetProjectFolderByDrawingFolder(string strProjectOrDrawing, string strColumn)
		{
			int index = System.Array.IndexOf(_Columns, (strColumn ?? "Z_PFAD").ToUpper());
			if (index < 0 || string.IsNullOrEmpty(strProjectOrDrawing)) return null;
			ProjectFolders folders = GetProjectFolders(strProjectOrDrawing);
			if (folders.IsEmpty) folders = GetProjectFolders(ProjectName(strProjectOrDrawing));
			if (folders.IsEmpty && Path.GetDirectoryName(strProjectOrDrawing) != "") folders = new ProjectFolders(strProjectOrDrawing);
			return ToArray(folders)[index];
		}

		internal static string[] ToArray(ProjectFolders f) { return new[] { f.Zeichnungen, f.Grundlagen, f.Dokumentation, f.Verfahren, f.JPG_PDF, f.Plot }; }

		internal static void FromArray(ProjectFolders f, string[] a)
		{
			f.Zeichnungen = a[0]; f.Grundlagen = a[1]; f.Dokumentation = a[2]; f.Verfahren = a[3]; f.JPG_PDF = a[4]; f.Plot = a[5];
		}

		private static DataRecords Read(string strSql, params object[] args)
		{
			return File.Exists(Database) ? ObjectManager.ReadFrom(Database, strSql, args) : new DataRecords();
		}
	}
}
