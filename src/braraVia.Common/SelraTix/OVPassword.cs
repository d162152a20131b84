using System.Drawing;
using System.Windows.Forms;

namespace braraVia.SelraTix
{
	/// <summary>
	/// Password that protects the object management of the active object profile, kept for all
	/// users in SCUsers.db (OBJEKTVERWALTUNG/PASSWORT_&lt;profile id&gt;). A profile without
	/// password is open to everyone.
	/// </summary>
	public static class OVPassword
	{
		/// <summary>
		/// Password of the active profile; "" when it has none, null without active profile.
		/// </summary>
		public static string Get()
		{
			string id = ObjectProfiles.ActiveProfileID;
			return id == null ? null : ScProduct.GetSetting("OBJEKTVERWALTUNG", "PASSWORT_" + id, "ALLUSERS") ?? "";
		}

		public static bool Set(string strPassword)
		{
			string id = ObjectProfiles.ActiveProfileID;
			return id != null && ScProduct.SetSetting("OBJEKTVERWALTUNG", "PASSWORT_" + id, strPassword ?? "", "ALLUSERS");
		}

		/// <summary>
		/// Asks twice for a new password and sets it.
		/// </summary>
		/// <returns>the new password; null when cancelled, when both entries differ or it could not be set</returns>
		public static string New()
		{
			string first = Ask("Neues Kennwort für das Objektprofil \"" + ObjectProfiles.ActiveProfileName + "\":");
			if (first == null || Ask("Bitte wiederholen Sie das neue Kennwort:") != first) return null;
			return Set(first) ? first : null;
		}

		/// <summary>
		/// Logs the user in to the active profile: true when it has no password or the entered one
		/// matches.
		/// </summary>
		public static bool Login()
		{
			string password = Get();
			if (password == null) return false;
			return password.Length == 0 || Ask("Kennwort für das Objektprofil \"" + ObjectProfiles.ActiveProfileName + "\":") == password;
		}

		private static string Ask(string strPrompt)
		{
			using (Form dlg = new Form { Text = "Kennwort", ClientSize = new Size(320, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false })
			{
				TextBox edt = new TextBox { Location = new Point(10, 30), Width = 300, UseSystemPasswordChar = true };
				Button pbOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(154, 58) };
				Button pbCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(235, 58) };
				dlg.Controls.AddRange(new Control[] { new Label { Text = strPrompt, Location = new Point(10, 8), Width = 300 }, edt, pbOk, pbCancel });
				dlg.AcceptButton = pbOk;
				dlg.CancelButton = pbCancel;
				return dlg.ShowDialog() == DialogResult.OK ? edt.Text : null;
			}
		}
	}
}
