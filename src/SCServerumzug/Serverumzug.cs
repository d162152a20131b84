/*
 * Runs a Windows Forms dialog that moves a network installation's data directory, and optionally
 * its licence-data directory, to a new network location. The constructor reads the current data
 * directory and refuses local installations. It then reads the old paths from the INI files and
 * may prefill the new data directory. The folder pickers and the two textbox handlers keep
 * m_NewDataDir and m_NewSCLicDataDir in step and call ChkButtonStart, which enables saving only
 * when the required subfolders exist and the new directory's version file matches the running
 * major version. Saving writes the new paths to the user settings, the XML file, both registry
 * views and the INI files, and reports the collected failures at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SCStandard;
using System.Management;
using System.Xml;
using Microsoft.Win32;
using HPClasses;
using HPControls;

namespace SCServerumzug
{
    /// <summary>
    /// Form state lives in the public m_ fields: the Old* fields are filled once in the
    /// constructor, and the New* fields follow the textboxes and folder pickers.
    /// </summary>
    public class Serverumzug : Form
    {
        public string m_NewDataDir;
        public string m_NewSCLicDataDir;
        public string m_OldDataDirFromInstallIni;
        public string m_OldSCLicDirFromInstallIni;
        public string m_OldDataDirFromSetupIni;
        public string m_OldSCLicDirFromSetupIni;
        public string m_OldDataDirFromDB;
        public string m_OldDataDirFromXML;
        public string m_Version;
        /// <summary>
        /// True when install.ini names the same folder for data and licence data, or neither value
        /// could be read, since string.Equals(null, null) is true; then the licence group is hidden
        /// and the licence path follows the data path.
        /// </summary>
        public bool m_NoSCLicDir;
        private Label labelOldDataDir;
        private Button buttonNewDataDir;
        private Button buttonStart;
        private Label labelOldDataDirValue;
        private Label labelOldSCLicDataDirValue;
        private Label labelOldScLicDir;
        private Button buttonNewSCLicDataDir;
        private Label labelNewDataDirValue;
        private Label labelNewDataDir;
        private Label labelNewSCLicDirValue;
        private Label labelNewSCLicDir;
        private GroupBox groupBoxDataDir;
        private GroupBox groupBoxSCLicDir;
        private Button buttonClose;
        private HPTextbox hpTextboxNewDataDirValue;
        private ToolTip toolTip1;
        private HPTextbox hpTextboxNewSCLicDirValue;
        /// <summary>
        /// Collects one message per failed store during CreateNewDataDirEntries; the final message
        /// box lists them all.
        /// </summary>
        public List<string> m_Error = new List<string>();
        private IContainer components = null;

        public Serverumzug()
        {
            InitializeComponent();

            // Datenverzeichnis ermitteln
            m_OldDataDirFromXML = SCStd.GetDataDir();

            // Prüfen, ob an einer Netzwerkumgebung vorliegt...
            if (GetUncPath(m_OldDataDirFromXML).Length == 0)
            {
                MessageBox.Show("Ich habe eine Einzelplatzinstallation von SelraTix gefunden." + Environment.NewLine +
                     "Dieses Programm kann nur in einer Netzwerkumgebung genutzt werden.", "Serverumzug", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The form closes and the constructor returns before any INI values are read.
                this.Close();
                return;
            }

            SCVersionInfo versionInfo = new SCVersionInfo(SCStd.GetVersion());
            // m_Version must be set before GetOldIniValues, because the setup INI file name is
            // built from it, as in sc<major>_setup.ini.
            m_Version = versionInfo.MajorVersion;
            this.Text += " " + m_Version;

            // SCLic-Verzeichnis ermitteln
            GetOldIniValues();

            // Datenverzeichnis setzen...
            this.labelOldDataDirValue.Text = m_OldDataDirFromXML;

            // SCLic-Datenverzeichnis setzen...
            this.labelOldSCLicDataDirValue.Text = m_OldSCLicDirFromInstallIni;

            // Neue Datenverzeichnisse setzen...
            this.labelNewDataDirValue.Text = "Bitte wählen Sie das neue Datenverzeichnis!";
            this.labelNewSCLicDirValue.Text = "Bitte wählen Sie das neue Verzeichnis für Lizenzdaten";

            // The comparison ignores case, so "X:\Daten" and "x:\daten" count as one folder with
            // no separate licence directory.
            m_NoSCLicDir = string.Equals(m_OldDataDirFromInstallIni, m_OldSCLicDirFromInstallIni, StringComparison.OrdinalIgnoreCase);
            this.groupBoxSCLicDir.Visible = !m_NoSCLicDir;
            if (m_NoSCLicDir)
            {
                // Shrinks the form by the hidden group's height plus a gap: 155 + 20 = 175 pixels
                // with the designer sizes.
                this.Height -= groupBoxSCLicDir.Height + 20;
            }

            buttonStart.Enabled = false;
            this.labelNewDataDirValue.Text = "<bitte wählen Sie das neue Datenverzeichnis>";
            this.labelNewSCLicDirValue.Text = "<bitte wählen Sie das neue Datenverzeichnis für Lizenzdaten>";
            // Prefills only when install.ini already points elsewhere than the XML data directory
            // and that folder exists. For example, if the XML still names the old server but
            // install.ini names a new one, the new one is offered.
            if (!string.Equals(m_OldDataDirFromXML, m_OldDataDirFromInstallIni, StringComparison.OrdinalIgnoreCase) && Directory.Exists(m_OldDataDirFromInstallIni))
            {
                this.labelNewDataDirValue.Text = m_OldDataDirFromInstallIni;
                // Setting Text raises TextChanged, which checks the folder again and recalculates
                // buttonStart. ChkButtonStart on the next line decides the final state.
                this.hpTextboxNewDataDirValue.Text = m_OldDataDirFromInstallIni;
                ChkButtonStart();
            }
        }

        /// <summary>
        /// Reads the old data and licence paths from the current data directory's ClientSetup
        /// folder. A missing file leaves its fields null, and a read error is only logged, so the
        /// constructor always continues.
        /// </summary>
        private void GetOldIniValues()
        {
            string filePath = Path.Combine(SCStd.GetDataDir(), "ClientSetup", "install.ini");
            if (File.Exists(filePath))
            {
                try
                {
                    using (HPIniFile ini = new HPIniFile(filePath))
                    {
                        m_OldDataDirFromInstallIni = ini.Read("DataDir", "Info");
                        m_OldSCLicDirFromInstallIni = ini.Read("SCLicDir", "Info");
                    }
                }
                catch (Exception exc)
                {
                    SCStd.WriteSCErrorLog(exc, "Fehler beim Lesen des LIC-Datenverzeichnisses in der Datei " + filePath);
                }
            }

            // The setup INI keeps its values in the CustomSetup section, while install.ini uses
            // Info; the write step picks the section in the same way.
            filePath = Path.Combine(SCStd.GetDataDir(), "ClientSetup", "sc" + m_Version + "_setup.ini");
            if (File.Exists(filePath))
            {
                try
                {
                    using (HPIniFile ini = new HPIniFile(filePath))
                    {
                        m_OldDataDirFromSetupIni = ini.Read("DataDir", "CustomSetup");
                        m_OldSCLicDirFromSetupIni = ini.Read("SCLicDir", "CustomSetup");
                    }
                }
                catch (Exception exc)
                {
                    SCStd.WriteSCErrorLog(exc, "Fehler beim Lesen des LIC-Datenverzeichnisses in der Datei " + filePath);
                }
            }
        }

        private void buttonNewDataDir_Click(object sender, EventArgs e)
        {
            // Cleared first, so after a cancelled or rejected dialog the field stays empty until
            // the textbox text changes again.
            m_NewDataDir = string.Empty;
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Neues Datenverzeichnis wählen...";
                folderBrowserDialog.ShowNewFolderButton = false;
                DialogResult result = folderBrowserDialog.ShowDialog();
                // Disabled while the choice is checked; ChkButtonStart at the end of the method
                // sets the final state.
                buttonStart.Enabled = false;
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    // Only the emptiness of the UNC result is used, to require a network location;
                    // the selected path itself is stored as it was picked, with its drive letter
                    // if it has one.
                    if (GetUncPath(folderBrowserDialog.SelectedPath).Length > 0)
                    {
                        m_NewDataDir = folderBrowserDialog.SelectedPath;

                        // Prüfung auf die Datenverzeichnisse, die erforderlich sind...

                        string strUserSetting = SCStd.GetUserSettingAsString("SERVERMOVE", "DATADIRS");
                        // The setting is a semicolon-separated list of required subfolders. An
                        // empty setting splits to one empty entry, and Path.Combine(dir, "") is
                        // dir itself, so that check passes whenever the folder exists.
                        string[] checkedDataDirsAr = strUserSetting.Split(';');
                        string datadirMissings = string.Empty;

                        foreach (string datadir in checkedDataDirsAr)
                        {
                            if (!Directory.Exists(Path.Combine(m_NewDataDir, datadir)))
                            {
                                // For a setting "A;B" with both missing, this builds "A, B"; the
                                // comma then selects the plural wording of the warning.
                                datadirMissings += (datadirMissings.Length > 0 ? ", " : "") + datadir;
                            }

                        }
                        if (datadirMissings.Length > 0)
                        {
                            MessageBox.Show("Im gewählten Verzeichnis " + m_NewDataDir + " ist die StadCAD-Installaton unvollständig." +
                                            Environment.NewLine + "Es fehl" + (datadirMissings.Contains(",") ? "en die Verzeichnisse " : "t das Verzeichnis ") + datadirMissings, "Unvollständige Installation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // Setting the text raises the TextChanged handler, which copies the
                            // path into m_NewDataDir again and revalidates it.
                            this.hpTextboxNewDataDirValue.Text = m_NewDataDir;
                            buttonStart.Enabled = true;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Bitte wählen Sie ein Verzeichnis in Ihrem Netzwerk aus!", "Ungültiges Verzeichnis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }

            ChkButtonStart();
        }

        /// <summary>
        /// Writes the new paths to the user database, SelraTix.XML, both registry views and the INI
        /// files. Each store is handled separately, so a failure in one does not stop the others.
        /// All failures are collected in m_Error.
        /// </summary>
        private void CreateNewDataDirEntries()
        {
            // Setzen des Datenverzeichnis in der SCUsers.DB setzen...
            try
            {
                SCStd.SetUserSetting("VERZEICHNISSE", "DATADIR", this.m_NewDataDir, "ALLUSERS");
            }
            catch (Exception exc)
            {
                m_Error.Add("Fehler beim Anpassen des Datenverzeichznisses in der SCUsers.db (" + exc.Message + ")");
                SCStd.WriteSCErrorLog(exc, "Fehler beim Anpassen des Datenverzeichznisses in der SCUsers.db");
            }

            // Setzen des Datenverzeichnisses im SelraTix.XML setzen...
            string SCProgramDir = SCStd.GetProgramDir();
            // The XML file is looked up under the program directory's BIN folder. If it does not
            // exist, this step is skipped without an error entry.
            string path = SCStd.FindInProgramDir(Path.Combine(SCProgramDir.TrimEnd('\\'), "BIN", "selratix.xml"));
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                if (File.Exists(path))
                {
                    xmlDocument.Load(path);

                    XmlNode mainNode = xmlDocument.DocumentElement;
                    XmlNode xmlNode = null;
                    string xpath = string.Empty;
                    // Das SelraTix.XML hat diese Struktur: <SelraTix><Directories><DataDir>
                    // Ältere Versionen des SelraTix.XML hatten nur <Directories> als Hauptelement...
                    if (mainNode.Name == "SelraTix") xpath = "Directories/DataDir";
                    else if (mainNode.Name == "Directories") xpath = "DataDir";
                    // With a <SelraTix> root, the path is "Directories/DataDir". With any root
                    // other than the two known ones, xpath stays empty, the node stays null, and
                    // an error naming an empty entry is recorded.
                    if (xpath.Length > 0) xmlNode = mainNode.SelectSingleNode(xpath);

                    if (xmlNode != null)
                    {
                        xmlNode.InnerText = m_NewDataDir;
                        xmlDocument.Save(path);
                    }
                    else
                    {
                        m_Error.Add("Fehler beim Anpassen des Datenverzeichnisses in " + path + " (Eintrag " + xpath + " nicht gefunden)");
                    }
                }
                xmlDocument = null;
            }
            catch (Exception exc)
            {
                m_Error.Add("Fehler beim Anpassen des Datenverzeichnisses in " + path + " (" + exc.Message + ")");
                SCStd.WriteSCErrorLog(exc, "Fehler beim Anpassen des Datenverzeichnisses in " + path);
            }

            // Setzen des Datenverzeichnis in der Registry setzen...
            string registryKey = SCStd.GetUserSettingAsString("ALLGEMEIN", "REGISTRYKEY");
            try
            {
                // OpenSubKey returns null when the key is absent, and the write is then skipped
                // without an error entry; opening it writable needs write access to
                // HKEY_LOCAL_MACHINE.
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(registryKey, true))
                {
                    if (reg != null)
                    {
                        reg.SetValue("DataDir", m_NewDataDir);
                        // m_NewSCLicDataDir equals m_NewDataDir when there is no separate licence
                        // directory, because the data-dir TextChanged handler mirrors it.
                        reg.SetValue("SCLic_DataDir", m_NewSCLicDataDir);
                    }
                }
            }
            catch (Exception exc)
            {
                m_Error.Add("Fehler beim Anpassen des Datenverzeichnisses in der Registry " + registryKey + " (" + exc.Message + ")");
                SCStd.WriteSCErrorLog(exc, "Fehler beim Anpassen des Datenverzeichnisses in der Registry " + registryKey);
            }

            // Targets the 32-bit registry view. For example, "SOFTWARE\Vendor\App" becomes
            // "SOFTWARE\WOW6432Node\Vendor\App". Replace is case-sensitive and changes every
            // occurrence.
            registryKey = registryKey.Replace("SOFTWARE", "SOFTWARE\\WOW6432Node");
            try
            {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(registryKey, true))
                {
                    if (reg != null)
                    {
                        reg.SetValue("DataDir", m_NewDataDir);
                        reg.SetValue("SCLic_DataDir", m_NewSCLicDataDir);
                    }
                }
            }
            catch (Exception exc)
            {
                m_Error.Add("Fehler beim Anpassen des Datenverzeichnisses in der Registry " + registryKey + " (" + exc.Message + ")");
                SCStd.WriteSCErrorLog(exc, "Fehler beim Anpassen des Datenverzeichnisses in der Registry " + registryKey);
            }

            // Four candidates: install.ini and the versioned setup INI, in both the new and the
            // old ClientSetup folders. The old folder comes from install.ini, or from the XML data
            // directory when install.ini gave no value.
            string[] installFiles = new string[] {
                Path.Combine(m_NewDataDir, "ClientSetup", "install.ini"), Path.Combine(m_OldDataDirFromInstallIni ?? m_OldDataDirFromXML, "ClientSetup", "install.ini"),
                Path.Combine(m_NewDataDir, "ClientSetup", "sc"+m_Version+"_setup.ini"), Path.Combine(m_OldDataDirFromInstallIni ?? m_OldDataDirFromXML, "ClientSetup", "sc" + m_Version + "_setup.ini") };

            foreach (var iniPath in installFiles)
            {
                // Missing INI files are skipped silently. If the old and new folders are the same,
                // the same file is written twice with identical values.
                if (File.Exists(iniPath))
                {
                    try
                    {
                        using (HPIniFile ini = new HPIniFile(iniPath))
                        {
                            // The section follows the file name. "...\ClientSetup\sc12_setup.ini"
                            // upper-cased contains "_SETUP" and is written under CustomSetup,
                            // while install.ini goes under Info.
                            ini.Write("DataDir", m_NewDataDir, iniPath.ToUpper().Contains("_SETUP") ? "CustomSetup" : "Info");
                            ini.Write("SCLicDir", m_NewSCLicDataDir, iniPath.ToUpper().Contains("_SETUP") ? "CustomSetup" : "Info");
                        }
                    }
                    catch (Exception exc)
                    {
                        m_Error.Add("Fehler beim Anpassen des Datenverzeichnisses in der Datei " + iniPath + "(" + exc.Message + ")");
                        SCStd.WriteSCErrorLog(exc, "Fehler beim Anpassen des Datenverzeichnisses in der Datei " + iniPath);
                    }
                }
            }

            if (m_Error.Count > 0)
            {
                MessageBox.Show("Ich konnte nicht alle erforderlichen Änderungen vornehmen." + Environment.NewLine +
                    string.Join(Environment.NewLine, m_Error), "Serverumzug", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show("Ich habe die erforderlichen Änderungen vorgenommen." + Environment.NewLine + 
                    "Bitte aktualisieren Sie für jeden Benutzer das CAD-Benutzerprofil mit dem SelraTix CAD-Plattform-Manager.", "Serverumzug", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Returns a UNC form of the path, or an empty string when the path is not on a network
        /// drive. A path starting with a backslash is treated as UNC and returned unchanged.
        /// </summary>
        private string GetUncPath(string path)
        {
            if (path.StartsWith(@"\")) return path;

            try
            {
                ManagementObject mo = new ManagementObject();
                // Queries WMI for the drive named by the first two characters, for example "Z:". A
                // path shorter than two characters or an unknown drive throws, and the catch below
                // turns that into an empty string.
                mo.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'", path.Substring(0, 2)));

                //DriveType 4 = Network Drive
                if (Convert.ToUInt32(mo["DriveType"]) == 4)
                    return Convert.ToString(mo["ProviderName"]) + path.Substring(2);
                else
                    return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            // Writes the new paths immediately; the button is only enabled after ChkButtonStart
            // has passed.
            CreateNewDataDirEntries();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonNewSCLicDataDir_Click(object sender, EventArgs e)
        {
            m_NewSCLicDataDir = string.Empty;
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Neues Datenverzeichnis für Lizenzdaten wählen...";
                folderBrowserDialog.ShowNewFolderButton = false;
                DialogResult result = folderBrowserDialog.ShowDialog();
                // Re-enabling is left to the licence textbox's TextChanged handler, which runs
                // ChkButtonStart when the text is set below.
                buttonStart.Enabled = false;
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    if (GetUncPath(folderBrowserDialog.SelectedPath).Length > 0)
                    {
                        m_NewSCLicDataDir = folderBrowserDialog.SelectedPath;

                        // Prüfung auf die Datenverzeichnisse, die erforderlich sind...
                        string checkedDataDir = "DBK";
                        // The licence directory only needs a DBK subfolder; the data directory's
                        // configured subfolder list is not checked here.
                        if (!Directory.Exists(Path.Combine(m_NewSCLicDataDir, checkedDataDir)))
                        {
                            MessageBox.Show("Im gewählten Verzeichnis " + m_NewSCLicDataDir + " ist die StadCAD-Installaton unvollständig." +
                                            Environment.NewLine + "Es fehlt das Verzeichnis DBK", "Unvollständige Installation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            this.hpTextboxNewSCLicDirValue.Text = m_NewSCLicDataDir;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Bitte wählen Sie ein Verzeichnis in Ihrem Netzwerk aus!", "Ungültiges Verzeichnis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Runs both for typed input and for text set by code, so m_NewDataDir always follows the
        /// textbox.
        /// </summary>
        private void hpTextboxNewDataDirValue_TextChanged(object sender, EventArgs e)
        {
            m_NewDataDir = this.hpTextboxNewDataDirValue.Text;
            if (m_NoSCLicDir)
                m_NewSCLicDataDir = m_NewDataDir;
            if (Directory.Exists(this.hpTextboxNewDataDirValue.Text) && ChkDataDir(this.hpTextboxNewDataDirValue.Text))
            {
                this.labelNewDataDirValue.Text = "Das gewählte Datenverzeichnis ist gültig!";
            }
            else
            {
                this.labelNewDataDirValue.Text = "Das gewählte Datenverzeichnis ist ungültig!";
            }

            ChkButtonStart();
        }

        /// <summary>
        /// Start is enabled only when three conditions all hold: the required data subfolders
        /// exist, the licence folder contains DBK (skipped when there is no separate licence
        /// directory), and the data directory's major version matches the running one.
        /// </summary>
        private void ChkButtonStart()
        {
            this.buttonStart.Enabled = ChkDataDir(this.hpTextboxNewDataDirValue.Text) &&
                                        (m_NoSCLicDir || (!string.IsNullOrEmpty(m_NewSCLicDataDir) && Directory.Exists(Path.Combine(m_NewSCLicDataDir, "DBK")))) &&
                                        ChkNewDataDir4Version();
        }

        /// <summary>
        /// Walks the same semicolon-separated SERVERMOVE/DATADIRS list as the folder picker and
        /// returns false at the first subfolder that is missing under m_NewDataDir.
        /// </summary>
        private bool ChkDataDir(string DataDir)
        {
            string strUserSetting = SCStd.GetUserSettingAsString("SERVERMOVE", "DATADIRS");
            string[] checkedDataDirsAr = strUserSetting.Split(';');

            foreach (string datadir in checkedDataDirsAr)
            {
                if (!Directory.Exists(Path.Combine(m_NewDataDir, datadir)))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Returns true only when DBK\VERSION.DAT exists under m_NewDataDir and its parsed major
        /// version equals m_Version as a string. A missing file or a parse error gives false, and
        /// the parse error is logged.
        /// </summary>
        private bool ChkNewDataDir4Version()
        {
            bool result = false;

            string strDataDirFilePath = Path.Combine(m_NewDataDir, "DBK", "VERSION.DAT");
            if (File.Exists(strDataDirFilePath))
            {
                // Versionsinfo des Datenverzeichnisses ermitteln
                string strDataDirVersion = File.ReadAllText(strDataDirFilePath);

                // Prüfung auf gewünschte Version
                try
                {
                    SCVersionInfo versionInfo = new SCVersionInfo(strDataDirVersion);
                    result = versionInfo.MajorVersion == this.m_Version;
                }
                catch (Exception exc)
                {
                    SCStd.WriteSCErrorLog(exc, "Fehler beim Auslesen der Versionsinfo aus " + strDataDirFilePath);
                }
            }

            return result;
        }

        private void hpTextboxNewSCLicDirValue_TextChanged(object sender, EventArgs e)
        {
            m_NewSCLicDataDir = hpTextboxNewSCLicDirValue.Text;
            // The licence folder counts as valid when it contains a DBK subfolder;
            // Directory.Exists on the subfolder already implies that the parent exists.
            if (Directory.Exists(this.hpTextboxNewSCLicDirValue.Text) && Directory.Exists(Path.Combine(this.hpTextboxNewSCLicDirValue.Text, "DBK")))
            {
                this.labelNewSCLicDirValue.Text = "Das gewählte Verzeichnis für Lizenzdaten ist gültig!";
            }
            else
            {
                this.labelNewSCLicDirValue.Text = "Das gewählte Verzeichnis für Lizenzdaten ist ungültig!";
            }

            ChkButtonStart();
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. It wires four click handlers (both folder pickers, Start and
        /// Close) and both TextChanged handlers, with layout suspended until the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Serverumzug));
            this.labelOldDataDir = new Label();
            this.buttonNewDataDir = new Button();
            this.buttonStart = new Button();
            this.labelOldDataDirValue = new Label();
            this.labelOldSCLicDataDirValue = new Label();
            this.labelOldScLicDir = new Label();
            this.buttonNewSCLicDataDir = new Button();
            this.labelNewDataDirValue = new Label();
            this.labelNewDataDir = new Label();
            this.labelNewSCLicDirValue = new Label();
            this.labelNewSCLicDir = new Label();
            this.groupBoxDataDir = new GroupBox();
            this.groupBoxSCLicDir = new GroupBox();
            this.buttonClose = new Button();
            this.hpTextboxNewDataDirValue = new HPTextbox();
            this.toolTip1 = new ToolTip(this.components);
            this.hpTextboxNewSCLicDirValue = new HPTextbox();
            this.groupBoxDataDir.SuspendLayout();
            this.groupBoxSCLicDir.SuspendLayout();
            this.SuspendLayout();

            // labelOldDataDir
            this.labelOldDataDir.AutoSize = true;
            this.labelOldDataDir.Location = new Point(17, 31);
            this.labelOldDataDir.Name = "labelOldDataDir";
            this.labelOldDataDir.Size = new Size(58, 20);
            this.labelOldDataDir.TabIndex = 0;
            this.labelOldDataDir.Text = "Bisher:";

            // buttonNewDataDir
            this.buttonNewDataDir.Image = (Image)resources.GetObject("buttonNewDataDir.Image");
            this.buttonNewDataDir.Location = new Point(661, 66);
            this.buttonNewDataDir.Margin = new Padding(3, 4, 3, 4);
            this.buttonNewDataDir.Name = "buttonNewDataDir";
            this.buttonNewDataDir.Size = new Size(55, 44);
            this.buttonNewDataDir.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonNewDataDir, "Neues Datenverzeichnis wählen....");
            this.buttonNewDataDir.UseVisualStyleBackColor = true;
            this.buttonNewDataDir.Click += new EventHandler(this.buttonNewDataDir_Click);

            // buttonStart
            this.buttonStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonStart.Location = new Point(17, 381);
            this.buttonStart.Margin = new Padding(3, 4, 3, 4);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new Size(308, 39);
            this.buttonStart.TabIndex = 3;
            this.buttonStart.Text = "Änderungen speichern";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new EventHandler(this.buttonStart_Click);

            // labelOldDataDirValue
            this.labelOldDataDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelOldDataDirValue.AutoSize = true;
            this.labelOldDataDirValue.Location = new Point(99, 31);
            this.labelOldDataDirValue.Name = "labelOldDataDirValue";
            this.labelOldDataDirValue.Size = new Size(51, 20);
            this.labelOldDataDirValue.TabIndex = 4;
            this.labelOldDataDirValue.Text = "label1";

            // labelOldSCLicDataDirValue
            this.labelOldSCLicDataDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelOldSCLicDataDirValue.AutoSize = true;
            this.labelOldSCLicDataDirValue.Location = new Point(98, 35);
            this.labelOldSCLicDataDirValue.Name = "labelOldSCLicDataDirValue";
            this.labelOldSCLicDataDirValue.Size = new Size(51, 20);
            this.labelOldSCLicDataDirValue.TabIndex = 6;
            this.labelOldSCLicDataDirValue.Text = "label1";

            // labelOldScLicDir
            this.labelOldScLicDir.AutoSize = true;
            this.labelOldScLicDir.Location = new Point(7, 35);
            this.labelOldScLicDir.Name = "labelOldScLicDir";
            this.labelOldScLicDir.Size = new Size(58, 20);
            this.labelOldScLicDir.TabIndex = 5;
            this.labelOldScLicDir.Text = "Bisher:";

            // buttonNewSCLicDataDir
            this.buttonNewSCLicDataDir.Image = (Image)resources.GetObject("buttonNewSCLicDataDir.Image");
            this.buttonNewSCLicDataDir.Location = new Point(660, 70);
            this.buttonNewSCLicDataDir.Margin = new Padding(3, 4, 3, 4);
            this.buttonNewSCLicDataDir.Name = "buttonNewSCLicDataDir";
            this.buttonNewSCLicDataDir.Size = new Size(55, 44);
            this.buttonNewSCLicDataDir.TabIndex = 7;
            this.toolTip1.SetToolTip(this.buttonNewSCLicDataDir, "Neues Verzeichnis für Lizenzdaten wählen");
            this.buttonNewSCLicDataDir.UseVisualStyleBackColor = true;
            this.buttonNewSCLicDataDir.Click += new EventHandler(this.buttonNewSCLicDataDir_Click);

            // labelNewDataDirValue
            this.labelNewDataDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelNewDataDirValue.AutoSize = true;
            this.labelNewDataDirValue.Location = new Point(99, 116);
            this.labelNewDataDirValue.Name = "labelNewDataDirValue";
            this.labelNewDataDirValue.Size = new Size(169, 20);
            this.labelNewDataDirValue.TabIndex = 9;
            this.labelNewDataDirValue.Text = "labelNewDataDirValue";

            // labelNewDataDir
            this.labelNewDataDir.AutoSize = true;
            this.labelNewDataDir.Location = new Point(17, 78);
            this.labelNewDataDir.Name = "labelNewDataDir";
            this.labelNewDataDir.Size = new Size(42, 20);
            this.labelNewDataDir.TabIndex = 8;
            this.labelNewDataDir.Text = "Neu:";

            // labelNewSCLicDirValue
            this.labelNewSCLicDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelNewSCLicDirValue.AutoSize = true;
            this.labelNewSCLicDirValue.Location = new Point(98, 121);
            this.labelNewSCLicDirValue.Name = "labelNewSCLicDirValue";
            this.labelNewSCLicDirValue.Size = new Size(176, 20);
            this.labelNewSCLicDirValue.TabIndex = 11;
            this.labelNewSCLicDirValue.Text = "labelNewSCLicDirValue";

            // labelNewSCLicDir
            this.labelNewSCLicDir.AutoSize = true;
            this.labelNewSCLicDir.Location = new Point(7, 79);
            this.labelNewSCLicDir.Name = "labelNewSCLicDir";
            this.labelNewSCLicDir.Size = new Size(42, 20);
            this.labelNewSCLicDir.TabIndex = 10;
            this.labelNewSCLicDir.Text = "Neu:";

            // groupBoxDataDir
            this.groupBoxDataDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxDataDir.Controls.Add(this.hpTextboxNewDataDirValue);
            this.groupBoxDataDir.Controls.Add(this.labelNewDataDirValue);
            this.groupBoxDataDir.Controls.Add(this.labelOldDataDir);
            this.groupBoxDataDir.Controls.Add(this.buttonNewDataDir);
            this.groupBoxDataDir.Controls.Add(this.labelOldDataDirValue);
            this.groupBoxDataDir.Controls.Add(this.labelNewDataDir);
            this.groupBoxDataDir.Location = new Point(17, 15);
            this.groupBoxDataDir.Margin = new Padding(3, 4, 3, 4);
            this.groupBoxDataDir.Name = "groupBoxDataDir";
            this.groupBoxDataDir.Padding = new Padding(3, 4, 3, 4);
            this.groupBoxDataDir.Size = new Size(736, 161);
            this.groupBoxDataDir.TabIndex = 12;
            this.groupBoxDataDir.TabStop = false;
            this.groupBoxDataDir.Text = "Datenverzeichnis";

            // groupBoxSCLicDir
            this.groupBoxSCLicDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxSCLicDir.Controls.Add(this.hpTextboxNewSCLicDirValue);
            this.groupBoxSCLicDir.Controls.Add(this.labelOldScLicDir);
            this.groupBoxSCLicDir.Controls.Add(this.labelOldSCLicDataDirValue);
            this.groupBoxSCLicDir.Controls.Add(this.labelNewSCLicDirValue);
            this.groupBoxSCLicDir.Controls.Add(this.buttonNewSCLicDataDir);
            this.groupBoxSCLicDir.Controls.Add(this.labelNewSCLicDir);
            this.groupBoxSCLicDir.Location = new Point(17, 202);
            this.groupBoxSCLicDir.Margin = new Padding(3, 4, 3, 4);
            this.groupBoxSCLicDir.Name = "groupBoxSCLicDir";
            this.groupBoxSCLicDir.Padding = new Padding(3, 4, 3, 4);
            this.groupBoxSCLicDir.Size = new Size(736, 155);
            this.groupBoxSCLicDir.TabIndex = 13;
            this.groupBoxSCLicDir.TabStop = false;
            this.groupBoxSCLicDir.Text = "Verzeichnis für Lizenzdaten";

            // buttonClose
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.Location = new Point(579, 381);
            this.buttonClose.Margin = new Padding(3, 4, 3, 4);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(174, 39);
            this.buttonClose.TabIndex = 14;
            this.buttonClose.Text = "&Beenden";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);

            // hpTextboxNewDataDirValue
            this.hpTextboxNewDataDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hpTextboxNewDataDirValue.DecimalPointAsComma = false;
            this.hpTextboxNewDataDirValue.InValidChars = "";
            this.hpTextboxNewDataDirValue.IsNumeric = false;
            this.hpTextboxNewDataDirValue.Location = new Point(103, 75);
            this.hpTextboxNewDataDirValue.Name = "hpTextboxNewDataDirValue";
            this.hpTextboxNewDataDirValue.Size = new Size(552, 26);
            this.hpTextboxNewDataDirValue.TabIndex = 10;
            this.hpTextboxNewDataDirValue.ValidChars = "";
            this.hpTextboxNewDataDirValue.TextChanged += new EventHandler(this.hpTextboxNewDataDirValue_TextChanged);

            // hpTextboxNewSCLicDirValue
            this.hpTextboxNewSCLicDirValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hpTextboxNewSCLicDirValue.DecimalPointAsComma = false;
            this.hpTextboxNewSCLicDirValue.InValidChars = "";
            this.hpTextboxNewSCLicDirValue.IsNumeric = false;
            this.hpTextboxNewSCLicDirValue.Location = new Point(102, 79);
            this.hpTextboxNewSCLicDirValue.Name = "hpTextboxNewSCLicDirValue";
            this.hpTextboxNewSCLicDirValue.Size = new Size(552, 26);
            this.hpTextboxNewSCLicDirValue.TabIndex = 12;
            this.hpTextboxNewSCLicDirValue.ValidChars = "";
            this.hpTextboxNewSCLicDirValue.TextChanged += new EventHandler(this.hpTextboxNewSCLicDirValue_TextChanged);

            // Serverumzug
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(777, 444);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBoxSCLicDir);
            this.Controls.Add(this.groupBoxDataDir);
            this.Controls.Add(this.buttonStart);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Serverumzug";
            this.Text = "Serverumzug";
            this.groupBoxDataDir.ResumeLayout(false);
            this.groupBoxDataDir.PerformLayout();
            this.groupBoxSCLicDir.ResumeLayout(false);
            this.groupBoxSCLicDir.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
