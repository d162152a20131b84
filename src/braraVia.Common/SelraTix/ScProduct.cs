using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Product paths, databases, user settings and registry values of SelraTix.
	/// </summary>
	/// <remarks>
	/// The data directory is named by the element DataDir of selratix.xml beside this assembly (the
	/// installer writes it); a relative DataDir counts from the folder of selratix.xml. The
	/// databases lie in its subfolder DBK.
	/// </remarks>
	public static class ScProduct
	{
		#region Membervariablen

		private const string _Product = "SelraTix";
		private static string _DataPath = null;

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Installation folder: the setting VERZEICHNISSE/PROGRAMDIR, else the folder of this
		/// assembly without a trailing BIN.
		/// </summary>
		public static string ScProductPath
		{
			get
			{
				string path = GetUserSettingAsString("VERZEICHNISSE", "PROGRAMDIR");
				if (path.Length == 0)
				{
					path = AssemblyDir;
					if (Path.GetFileName(path).ToUpper() == "BIN") path = Path.GetDirectoryName(path);
				}
				return path;
			}
		}

		/// <summary>
		/// Data directory from selratix.xml; "" when selratix.xml is missing or names no existing
		/// folder.
		/// </summary>
		public static string ScProductDataPath
		{
			get
			{
				if (_DataPath != null && Directory.Exists(_DataPath)) return _DataPath;
				string xml = Path.Combine(AssemblyDir, "selratix.xml");
				if (!File.Exists(xml)) return "";
				XmlDocument doc = new XmlDocument();
				doc.Load(xml);
				XmlNode node = doc.GetElementsByTagName("DataDir").Item(0);
				string path = node == null ? "" : node.InnerText.Trim();
				if (path.Length == 0) return "";
				path = Path.GetFullPath(Path.Combine(AssemblyDir, path));
				if (!Directory.Exists(path)) return "";
				return _DataPath = path;
			}
		}

		/// <summary>
		/// Folder of the product databases (SCObjects.db, SCUsers.db, SCSys.db, CRS.db, ...).
		/// </summary>
		public static string ScProductDb { get { return GetDir("DBK"); } }

		/// <summary>
		/// Registry key of the product below HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE: the setting
		/// ALLGEMEIN/REGISTRYKEY, else Software\braraVia\SelraTix\SelraTix plus the version.
		/// </summary>
		public static string ScProductReg
		{
			get
			{
				string key = GetUserSettingAsString("ALLGEMEIN", "REGISTRYKEY");
				return key.Length > 0 ? key : @"Software\braraVia\" + _Product + @"\" + _Product + GetUserSettingAsString("ALLGEMEIN", "VERSION");
			}
		}

		/// <summary>
		/// Product version: the setting ALLGEMEIN/VERSION, else the version of this assembly.
		/// </summary>
		public static string ScProductVersion
		{
			get
			{
				string version = GetUserSettingAsString("ALLGEMEIN", "VERSION");
				return version.Length > 0 ? version : Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Product name with version, e.g. for captions and tool tips.
		/// </summary>
		public static string ScProductCaption { get { return _Product + " " + ScProductVersion; } }

		/// <summary>
		/// Folder of the user data (USR in the data directory).
		/// </summary>
		public static string ScUserData { get { return GetDir("USR"); } }

		/// <summary>
		/// Name the user gave himself (ALLGEMEIN/USERNAME), else the login name.
		/// </summary>
		public static string ScUserName
		{
			get
			{
				string name = GetUserSettingAsString("ALLGEMEIN", "USERNAME");
				return name.Length > 0 ? name : Environment.UserName;
			}
		}

		/// <summary>
		/// The data model of the active object profile, whose layers the drawing may use.
		/// </summary>
		public static ObjectProfile ScCurDb { get { return ObjectProfiles.ActiveProfile; } }

		private static string AssemblyDir
		{
			get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
		}

		#endregion


		/// <summary>
		/// Folder of the product for a key: PRG and BIN lie in the installation folder, every other
		/// key (DBK, USR, GFK, ...) is a subfolder of the data directory. A setting
		/// VERZEICHNISSE/&lt;key&gt;DIR takes precedence.
		/// </summary>
		public static string GetDir(string strKey)
		{
			strKey = strKey.ToUpper();
			string path = GetUserSettingAsString("VERZEICHNISSE", strKey + "DIR");
			if (path.Length > 0) return path;
			if (strKey == "PRG" || strKey == "BIN") return Path.Combine(ScProductPath, strKey);
			return ScProductDataPath.Length > 0 ? Path.Combine(ScProductDataPath, strKey) : "";
		}

		/// <summary>
		/// Reads a setting of the current user from SCUsers.db; if there is none, the global setting
		/// from SCSys.db. The category is matched without case. "" when there is none.
		/// </summary>
		public static string GetUserSettingAsString(string strCategory, string strName)
		{
			string value = GetSetting(strCategory, strName, Environment.UserName);
			if (string.IsNullOrEmpty(value))
				value = ReadSetting("SCSys.db", "select VALUE from SETTINGS where upper(CATEGORIE)=@c and upper(NAME)=upper(@n)", strCategory, strName, null);
			return value ?? "";
		}

		/// <summary>
		/// Stores a setting of the current user in SCUsers.db; true when one row was written.
		/// </summary>
		public static bool SetUserSetting(string strCategory, string strName, string strValue)
		{
			return SetSetting(strCategory, strName, strValue, Environment.UserName);
		}

		/// <summary>
		/// Setting of a user in SCUsers.db (ALLUSERS for the settings shared by all); null when
		/// there is none.
		/// </summary>
		internal static string GetSetting(string strCategory, string strName, string strUser)
		{
			return ReadSetting("SCUsers.db", "select VALUE from SETTINGS where upper(CATEGORIE)=@c and NAME=@n and USERNAME=@u", strCategory, strName, strUser);
		}

		internal static bool SetSetting(string strCategory, string strName, string strValue, string strUser)
		{
			string file = Path.Combine(ScProductDb, "SCUsers.db");
			if (!File.Exists(file)) return false;
			using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + file))
			{
				cnn.Open();
				using (SQLiteCommand cmd = new SQLiteCommand("update SETTINGS set VALUE=@v where upper(CATEGORIE)=@c and NAME=@n and USERNAME=@u", cnn))
				{
					cmd.Parameters.AddWithValue("@v", strValue);
					cmd.Parameters.AddWithValue("@c", strCategory.ToUpper());
					cmd.Parameters.AddWithValue("@n", strName);
					cmd.Parameters.AddWithValue("@u", strUser.ToUpper());
					int rows = cmd.ExecuteNonQuery();
					if (rows == 0)
					{
						cmd.CommandText = "insert into SETTINGS (CATEGORIE,NAME,VALUE,USERNAME) values (@c,@n,@v,@u)";
						rows = cmd.ExecuteNonQuery();
					}
					return rows == 1;
				}
			}
		}

		/// <summary>
		/// Value of the product's AutoCAD profile below HKEY_CURRENT_USER\ScProductReg\strProfile;
		/// the default when it is missing.
		/// </summary>
		public static string ScProfileVal(string strProfile, string strName, string strDefault)
		{
			object value = ScSubKeyValueGet(strProfile, strName);
			return value == null ? strDefault : value.ToString();
		}

		/// <summary>
		/// Reads a value below HKEY_CURRENT_USER\ScProductReg\strSubKey; null when it is missing.
		/// </summary>
		public static object ScSubKeyValueGet(string strSubKey, string strName)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKey(strSubKey)))
				return key == null ? null : key.GetValue(strName);
		}

		/// <summary>
		/// Writes a value below HKEY_CURRENT_USER\ScProductReg\strSubKey, creating the key.
		/// </summary>
		public static void ScSubKeyValueSet(string strSubKey, string strName, object oValue)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey(strSubKey)))
				key.SetValue(strName, oValue);
		}

		// Callers write the sub key with or without a leading backslash ("\ScAnalysis", "Extras").
		private static string SubKey(string strSubKey)
		{
			return ScProductReg + @"\" + strSubKey.Trim('\\');
		}

		private static string ReadSetting(string strDb, string strSql, string strCategory, string strName, string strUser)
		{
			string file = ScProductDataPath.Length > 0 ? Path.Combine(ScProductDataPath, "DBK", strDb) : "";
			if (!File.Exists(file)) return null;
			using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + file + ";Read Only=True"))
			{
				cnn.Open();
				using (SQLiteCommand cmd = new SQLiteCommand(strSql, cnn))
				{
					cmd.Parameters.AddWithValue("@c", strCategory.ToUpper());
					cmd.Parameters.AddWithValue("@n", strName);
					cmd.Parameters.AddWithValue("@u", (strUser ?? "").ToUpper());
					object value = cmd.ExecuteScalar();
					return value == null || value is DBNull ? null : value.ToString();
				}
			}
		}
	}
}
