/*
 * Loads the proxy settings into the controls in the constructor. It writes them back in
 * FormClosing, but only when the dialog ends with OK and is not read-only. EnableFields runs at
 * the start and on every change of either check box, so the server, port, user and password boxes
 * are usable only for an own proxy. The stored password is never shown; its box starts empty.
 */
using System;
using System.Windows.Forms;
using SCStandard;

namespace SCDialogs {
    // Proxy-Einstellungen for the online functions (settings ONLINE/PROXY*, as SCStd's downloads read them;
    // the password is kept encrypted as they decrypt it). ReadOnly shows them without saving.
    public class dlgProxySettings : Form {
        private readonly CheckBox chkProxy = new CheckBox { Text = "Proxyserver verwenden", AutoSize = true };
        private readonly CheckBox chkDefault = new CheckBox { Text = "Standard-Proxy des Systems verwenden", AutoSize = true };
        private readonly TextBox txtName = new TextBox { Width = 220 };
        private readonly TextBox txtPort = new TextBox { Width = 60 };
        private readonly TextBox txtUser = new TextBox { Width = 220 };
        private readonly TextBox txtPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        /// <summary>
        /// In read-only mode OK, both check boxes and all text boxes are disabled and Save is never
        /// called, so only Abbrechen does anything.
        /// </summary>
        private readonly bool m_ReadOnly;

        public dlgProxySettings(bool ReadOnly) {
            m_ReadOnly = ReadOnly;
            Text = "Proxy-Einstellungen";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FlowLayoutPanel pnl = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = !ReadOnly };
            Button btnCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            pnl.Controls.AddRange(new Control[] {
                chkProxy, chkDefault, new Label { Text = "Proxyserver", AutoSize = true }, txtName, new Label { Text = "Port", AutoSize = true }, txtPort,
                new Label { Text = "Benutzer", AutoSize = true }, txtUser, new Label { Text = "Passwort", AutoSize = true }, txtPassword, btnOK, btnCancel
            });
            Controls.Add(pnl);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Only the exact value '1' counts as on; any other value, or none, leaves the box
            // unchecked.
            chkProxy.Checked = SCStd.GetUserSettingAsString("ONLINE", "PROXYVERWENDEN") == "1";
            chkDefault.Checked = SCStd.GetUserSettingAsString("ONLINE", "DEFAULTPROXYVERWENDEN") == "1";
            txtName.Text = SCStd.GetUserSettingAsString("ONLINE", "PROXYNAME");
            txtPort.Text = SCStd.GetUserSettingAsString("ONLINE", "PROXYPORT");
            txtUser.Text = SCStd.GetUserSettingAsString("ONLINE", "PROXYUSER");
            chkProxy.CheckedChanged += (s, e) => EnableFields();
            chkDefault.CheckedChanged += (s, e) => EnableFields();
            EnableFields();
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK && !m_ReadOnly) Save(); };
        }

        private void EnableFields() {
            // Example: with the proxy on and the system default on, own is false, so the four
            // boxes are disabled while the default box stays usable. With the proxy off, the
            // default box is disabled too.
            bool own = chkProxy.Checked && !chkDefault.Checked && !m_ReadOnly;
            chkDefault.Enabled = chkProxy.Checked && !m_ReadOnly;
            chkProxy.Enabled = !m_ReadOnly;
            txtName.Enabled = txtPort.Enabled = txtUser.Enabled = txtPassword.Enabled = own;
        }

        private void Save() {
            SCStd.SetUserSetting("ONLINE", "PROXYVERWENDEN", chkProxy.Checked ? "1" : "0");
            SCStd.SetUserSetting("ONLINE", "DEFAULTPROXYVERWENDEN", chkDefault.Checked ? "1" : "0");
            // Text values are trimmed before they are stored, and the check boxes are stored as
            // '1' or '0'.
            SCStd.SetUserSetting("ONLINE", "PROXYNAME", txtName.Text.Trim());
            SCStd.SetUserSetting("ONLINE", "PROXYPORT", txtPort.Text.Trim());
            SCStd.SetUserSetting("ONLINE", "PROXYUSER", txtUser.Text.Trim());
            // An empty password box leaves the stored password unchanged, so reopening the dialog
            // and confirming does not erase it.
            if (txtPassword.Text.Length > 0) {
                try {
                    SCStd.SetUserSetting("ONLINE", "PROXYPASSWORD", JalviNia.HP_Crypt.Encrypt(txtPassword.Text, "<PROXY_PASSPHRASE>", "<PROXY_SALT>", "MD5", 1, "<PROXY_INIT_VECTOR>", 256));
                }
                catch (Exception ex) {
                    // If encrypting or storing the password fails, the error is logged and the
                    // dialog still closes, with the other settings already saved.
                    ex.WriteSCErrorLog("Fehler beim Speichern des Proxy-Passworts");
                }
            }
        }
    }
}
