using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using braraVia.Common;

namespace braraVia.SelraTix
{
	/// <summary>
	/// The installed object profiles (table PROFILE of SCObjects.db) and the active one, which is
	/// kept in the user setting OBJEKTVERWALTUNG/AKTUELLESPROFIL.
	/// </summary>
	public class ObjectProfiles : List<ObjectProfile>
	{
		private static ObjectProfiles _Installed = null;
		private static string _ActiveProfileID = null;

		/// <summary>
		/// Profile with the id; null when it is not installed.
		/// </summary>
		public ObjectProfile this[string strId] { get { return Find(item => item.ID == strId); } }

		#region statische Eigenschaften

		public static ObjectProfiles Installed
		{
			get
			{
				if (_Installed == null)
				{
					_Installed = new ObjectProfiles();
					_Installed.Rebuild();
				}
				return _Installed;
			}
		}

		/// <summary>
		/// Id of the active profile: the one stored for the user, else the first installed; null
		/// without profiles.
		/// </summary>
		public static string ActiveProfileID
		{
			get
			{
				if (_ActiveProfileID == null || !Exists(_ActiveProfileID))
				{
					_ActiveProfileID = ScProduct.GetUserSettingAsString("OBJEKTVERWALTUNG", "AKTUELLESPROFIL");
					if (!Exists(_ActiveProfileID))
						_ActiveProfileID = Installed.Count > 0 ? Installed[0].ID : null;
				}
				return _ActiveProfileID;
			}
		}

		public static ObjectProfile ActiveProfile { get { return ActiveProfileID == null ? null : Installed[ActiveProfileID]; } }

		public static string ActiveProfileName { get { return NameOf(ActiveProfileID); } }

		/// <summary>
		/// Field names of the object table (OBJEKTE), in upper case.
		/// </summary>
		public static List<string> FieldNames
		{
			get { return ObjectManager.Read("pragma table_info(OBJEKTE)").Select(r => r["NAME"].ToString().ToUpper()).ToList(); }
		}

		/// <summary>
		/// The profiles of the profile library in SCSys.db (table PROFILES), id and name.
		/// </summary>
		public static Dictionary<string, string> StandardProfiles
		{
			get
			{
				Dictionary<string, string> profiles = new Dictionary<string, string>();
				string file = Path.Combine(ScProduct.ScProductDb, "SCSys.db");
				if (File.Exists(file) && ObjectManager.ReadFrom(file, "select NAME from sqlite_master where type='table' and upper(NAME)='PROFILES'").Count > 0)
					foreach (DataRecord rec in ObjectManager.ReadFrom(file, "select UNIQUEID, NAME from PROFILES"))
						profiles[rec.GetString("UNIQUEID")] = rec.GetString("NAME");
				return profiles;
			}
		}

		#endregion

		/// <summary>
		/// Reads the installed profiles again from the database.
		/// </summary>
		public void Rebuild()
		{
			Clear();
			if (File.Exists(ObjectManager.Database))
				AddRange(ObjectManager.Read("select * from PROFILE").Select(rec => new ObjectProfile(rec)));
		}

		public void SortByName() { Sort((a, b) => string.Compare(a.Name, b.Name, true)); }

		/// <summary>
		/// Properties of the listed profiles; unknown ids are left out.
		/// </summary>
		public DataRecords GetRecordsets(IEnumerable<string> lstIds)
		{
			DataRecords records = new DataRecords();
			records.AddRange(lstIds.Select(id => this[id]).Where(p => p != null).Select(p => p.AsRecord()));
			return records;
		}

		public static bool Exists(string strId) { return !string.IsNullOrEmpty(strId) && Installed[strId] != null; }

		/// <summary>
		/// Name of the profile with the id; null when it is not installed.
		/// </summary>
		public static string NameOf(string strId)
		{
			ObjectProfile oProf = strId == null ? null : Installed[strId];
			return oProf == null ? null : oProf.Name;
		}

		/// <summary>
		/// Makes the profile the active one and stores it for the user.
		/// </summary>
		public static void Activate(string strId)
		{
			if (!Exists(strId)) return;
			_ActiveProfileID = strId;
			ScProduct.SetUserSetting("OBJEKTVERWALTUNG", "AKTUELLESPROFIL", strId);
		}

		/// <summary>
		/// Lets the user choose an installed profile, the given one marked; profiles whose id is in
		/// arrExclude are not offered. With bUpdate the chosen profile becomes the active one.
		/// </summary>
		/// <returns>the chosen profile, or null when cancelled</returns>
		public static ObjectProfile Select(ObjectProfile oProfile = null, bool bUpdate = false, string[] arrExclude = null)
		{
			using (Form dlg = new Form { Text = "Objektprofil wählen", Size = new Size(360, 320), StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false })
			{
				ListBox lst = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
				Button pbOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				Button pbCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
				lst.Items.AddRange(Installed.Where(p => arrExclude == null || !arrExclude.Contains(p.ID)).ToArray());
				if (oProfile != null) lst.SelectedItem = lst.Items.Cast<ObjectProfile>().FirstOrDefault(p => p.ID == oProfile.ID);
				lst.DoubleClick += (s, e) => { if (lst.SelectedItem != null) dlg.DialogResult = DialogResult.OK; };
				dlg.Controls.AddRange(new Control[] { lst, pbOk, pbCancel });
				dlg.AcceptButton = pbOk;
				dlg.CancelButton = pbCancel;
				ObjectProfile oSelected = dlg.ShowDialog() == DialogResult.OK ? lst.SelectedItem as ObjectProfile : null;
				if (oSelected != null && bUpdate) Activate(oSelected.ID);
				return oSelected;
			}
		}
	}
}
