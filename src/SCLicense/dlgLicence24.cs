/*
 * Runs an online workstation registration: the main button writes a request file with host, serial
 * and version, uploads the same data, then polls a web folder until a licence file for the main
 * serial appears. The button caption doubles as the dialog's state: it starts as the start
 * caption, becomes '&OK' on success or '&Abbrechen' on failure, and a later click on either closes
 * the form. A downloaded licence file is saved in the DBK directory and turned into readable
 * module lines by AnalyzeLicFile, which parses one of two layouts chosen by the file name's
 * leading digits. When upload or polling fails, the mail button sends the same identifiers by
 * e-mail instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using SCStandard;
using SCLicense;
using System.Net;

namespace SCLicense {
    public class dlgLicence24 : Form {
        /// <summary>
        /// Size defaults; the constructor replaces both from the LICENCE settings, and later steps
        /// load the height for each phase (DIALOGHEIGHT1 to 3), the same numbering SaveSize writes
        /// back.
        /// </summary>
        private int m_Width = 550;
        private int m_Height = 280;
        private string m_HostName;
        private string m_MainSerial;
        private string m_Version;
        /// <summary>
        /// Caption that marks the not-yet-started state; buttonOK_Click compares the button text
        /// with it, so both must stay identical.
        /// </summary>
        String m_StartText = "Start...";

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelDatenschutz;
        private System.Windows.Forms.Label labelLicence;
        private System.Windows.Forms.PictureBox pictureBoxModules;
        private System.Windows.Forms.Button buttonMail;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TextBox textBoxLicence;
        private System.Windows.Forms.PictureBox pictureBoxAnimation;
        private System.ComponentModel.IContainer components = null;

        public dlgLicence24() {
            InitializeComponent();
            buttonOK.Text = m_StartText;
            m_HostName = SCLicence.GetHostName();
            m_MainSerial = SCStandard.SCStd.GetMainSerial();
            m_Version = SCStandard.SCStd.GetVersion();
            pictureBoxAnimation.Hide();

            String defaultDatenschutz = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "DSGVO");
            m_Width = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "DIALOGWIDTH");
            m_Height = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "DIALOGHEIGHT1");

            // An empty DSGVO setting keeps the designer's default privacy note.
            if (defaultDatenschutz.Length > 0) labelDatenschutz.Text = defaultDatenschutz;

            // Start mit folgenden Parametern

            labelInfo.Text = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MESSAGE_LICENCESTART");
            labelLicence.Visible = false;
            buttonMail.Visible = false;
            pictureBoxModules.Visible = true;
            pictureBoxModules.Image = (System.Drawing.Image)SCStandard.SCStd.GetResource("modulelicences_32x32");
            // These identifiers reappear in the click handler, in the request file, in the upload
            // and in the mail body.
            textBoxLicence.Text = 
                "Seriennummer: " + SCStandard.SCStd.GetSerialNumber() + 
                System.Environment.NewLine +
                "Version: " + m_Version + 
                System.Environment.NewLine +
                "Rechnercode: " + m_HostName;
            // Die Buttons nochmal zeichnen, ansonsten wird der untere zuerst angezeigt
            buttonOK.Select();
        }
        /// <summary>
        /// Dispatches on the caption: '&amp;OK' or '&amp;Abbrechen' closes the dialog, while the
        /// start caption runs the request, upload and poll sequence. The button is disabled during
        /// that run, so it cannot be started twice.
        /// </summary>
        private void buttonOK_Click(System.Object sender, System.EventArgs e) {
            if (buttonOK.Text == "&OK" || buttonOK.Text == "&Abbrechen")
                Close();

            if (buttonOK.Text == m_StartText) {
                try {
                    buttonOK.Enabled = false;
                    // For main serial 'X123' this is 'request_X123.lic' in the DBK directory; the
                    // download below uses the same name with the 8 characters of 'request_'
                    // removed, here 'X123.lic'.
                    string request_file = System.IO.Path.Combine(SCStandard.SCStd.GetDBKDir(), "request_" + m_MainSerial + ".lic");
                    // Optional animated image shown while waiting; if the file is missing, no
                    // animation is shown.
                    String GifPath = System.IO.Path.Combine(SCStandard.SCStd.GetDBKDir(), "tempel.gif");
                    // Creates or overwrites the request file; it is flushed and closed before its
                    // existence is checked below.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(request_file);
                    textBoxLicence.Text = "Seriennummer: " + SCStandard.SCStd.GetSerialNumber() + System.Environment.NewLine +
                                        "Version: " + m_Version + System.Environment.NewLine +
                                        "Rechnercode: " + m_HostName;
                    pictureBoxModules.Visible = true;

                    writer.WriteLine("HOST: " + m_HostName);
                    writer.WriteLine("SERIAL: " + m_MainSerial);
                    writer.WriteLine("VERSION: " + m_Version);
                    writer.WriteLine("SERIENNUMMER: " + SCStandard.SCStd.GetSerialNumber());

                    writer.Flush();
                    writer.Close();

                    // Continues only when the request file exists on disk; otherwise nothing
                    // further happens here and the button stays disabled.
                    if (System.IO.File.Exists(request_file)) {
                        labelInfo.Text += System.Environment.NewLine + System.Environment.NewLine + "Ich verbinde zum Lizenzserver.....";

                        // Sends the identifiers to the licence server; false leads to the
                        // upload-failure branch below, and an exception leads to the catch block.
                        if (SCStandard.SCStd.UploadLicenceRequest(m_HostName,m_MainSerial, m_Version,SCStandard.SCStd.GetSerialNumber()))
                        {
                            m_Height = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "DIALOGHEIGHT2");
                            labelInfo.Text = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MESSAGE_UPLOAD") + System.Environment.NewLine;
                            
                            int maxRunden = 60;

                            if (System.IO.File.Exists(GifPath))
                            {
                                // Narrows the info text by 60 pixels to leave room for the
                                // animation; the widening after the loop checks the animation's
                                // visibility, so the width is restored only when it was narrowed.
                                labelInfo.Width -= 60;
                                pictureBoxAnimation.Image = Image.FromFile(GifPath);
                                pictureBoxAnimation.Visible = true;
                            }

                            // Seconds to wait before the first poll; a setting of 0 means 30.
                            int initialTimeout = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "TIMEOUT1");
                            if (initialTimeout == 0) initialTimeout = 30;
                            wait(initialTimeout);

                            // Seconds between polls; a setting of 0 means 1.
                            int timeout = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "TIMEOUT2");
                            if (timeout == 0) timeout = 1;

                            // get Filename
                            string filename = System.IO.Path.GetFileName(request_file).Substring(8);
                            bool success = false;
                            for (int i = 0; i < maxRunden; i++)
                            {
                                this.Cursor = Cursors.WaitCursor;
                                wait(timeout);
                                // One star is appended per poll as progress feedback.
                                labelInfo.Text += "*";
                                String urlText = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "URL");

                                if (urlText.Length == 0) {
                                    String httpText = SCStandard.SCStd.GetDefaultUserSettingAsString("ALLEMGEIN", "URLSTART", @"http://");
                                    urlText = httpText + @"www.licences.example/de/Lizenzen/";
                                }

                                String CompleteURL = SCStandard.SCStd.MakeCompletePath(urlText) + filename;
                                String completeFile = SCStandard.SCStd.DownloadFileContent(CompleteURL);
                                // An empty download counts as not yet available and the loop polls
                                // again; any non-empty content is accepted as the licence file.
                                if (completeFile.Length > 0)
                                {
                                    // Stores the text under the server-side name in the DBK
                                    // directory; AnalyzeLicFile then reads it back from that path.
                                    using (System.IO.StreamWriter OutputFile = System.IO.File.CreateText(System.IO.Path.Combine(SCStandard.SCStd.GetDBKDir(), filename)))
                                    {
                                        OutputFile.Write(completeFile);
                                    }
                                    
                                    labelInfo.Text = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MESSAGE_SUCCESS");

                                    String LicenceInfo = AnalyzeLicFile(System.IO.Path.Combine(SCStandard.SCStd.GetDBKDir(), filename));

                                    m_Height = SCStandard.SCStd.GetUserSettingAsInt("LICENCE", "DIALOGHEIGHT3");
                                    pictureBoxModules.Visible = true;
                                    textBoxLicence.Text = LicenceInfo;
                                    labelDatenschutz.Visible = false;
                                    // With the caption set to '&OK', the next click closes the
                                    // dialog.
                                    buttonOK.Text = "&OK";
                                    buttonOK.Enabled = true;
                                    buttonOK.Select();
                                    success = true;
                                    break;
                                }
                                ++i;
                            }
                            if (pictureBoxAnimation.Visible) {
                                labelInfo.Width += 60;
                                pictureBoxAnimation.Visible = false;
                            }
                            this.Cursor = Cursors.Default;
                            // No file arrived during polling: the e-mail route is offered and the
                            // button turns into a cancel button.
                            if (!success)
                            {
                                labelInfo.Text = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MESSAGE_DOWNLOADFAIL");
                                buttonMail.Visible = true;
                                buttonMail.Select();
                                buttonOK.Text = "&Abbrechen";
                                buttonOK.Enabled = true;
                            }
                        }
                        else
                        {
                            labelInfo.Text = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MESSAGE_UPLOADFAIL");
                            buttonMail.Visible = true;
                            buttonMail.Select();
                            buttonOK.Text = "&Abbrechen";
                            buttonOK.Enabled = true;
                            // Upload rejected; the caller sees DialogResult.No.
                            this.DialogResult = DialogResult.No;
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    // Any exception in the sequence, such as a network or file error, is logged,
                    // and the user may ask for proxy settings. Yes becomes the dialog result so
                    // the caller can react, and the caption is set to '&OK' before closing.
                    SCStandard.SCStd.WriteSCErrorLog(exc, "Fehler bei der Online-Registrierung");
                    if (System.Windows.Forms.MessageBox.Show("Ich konnte keine Verbindung ins Internet herstellen. Bitte überprüfen Sie Ihren Online-Zugang und versuchen Sie es später noch einmal." + System.Environment.NewLine + "Wollen Sie die Proxyeinstellungen bearbeiten?", this.Text, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.Yes;
                    }
                    buttonOK.Text = "&OK";
                    Close();
                }
            }
        }

        /// <summary>
        /// Stores the current window size: the height under DIALOGHEIGHT plus the given phase
        /// number, the width under DIALOGWIDTH, and both in the fields.
        /// </summary>
        private void SaveSize(int CurSize) {
            m_Width = this.Size.Width;
            m_Height = this.Size.Height;
            SCStandard.SCStd.SetUserSetting("LICENCE", "DIALOGHEIGHT" + CurSize.ToString(), this.Size.Height);
            SCStandard.SCStd.SetUserSetting("LICENCE", "DIALOGWIDTH", this.Size.Width);
        }
        /// <summary>
        /// Returns one text line per licensed module; any exception is logged and the text built so
        /// far is returned, so an unreadable file yields an empty string.
        /// </summary>
        private string AnalyzeLicFile(string LicFileName)
        {
            string Result = String.Empty;

            try {
                System.IO.StreamReader LicenceFile37 = new System.IO.StreamReader(LicFileName);

                // Upper-casing makes markers such as "LIC", "NET 1" and "CM" match regardless of
                // case; removing '\n' leaves only '\r' from Windows line ends.
                String LicFileContent = LicenceFile37.ReadToEnd().ToUpper();
                LicFileContent = LicFileContent.Replace("\n", "");


                // The layout is chosen by the first two characters of the file name, which are
                // those of the main serial. '25' or more selects the newer layout and '24' or less
                // the older one; non-digits throw and end the analysis through the outer catch.
                bool isLicence24 = Convert.ToInt16(System.IO.Path.GetFileName(LicFileName).Substring(0, 2)) > 24;

                // "LIC" und "PC" ausschneiden...
                int pos_lic = 0;
                if (isLicence24) {
                    LicFileContent = LicFileContent.Replace(System.Environment.NewLine, " ");
                    // Drops everything up to and including the quoted LIC marker (5 characters);
                    // if the marker is absent or at position 0, the text stays unchanged.
                    pos_lic = LicFileContent.IndexOf("\"LIC\"");
                    if (pos_lic > 0)
                        LicFileContent = LicFileContent.Substring(pos_lic + 5).Trim();
                    // Prefix is the first 10 characters of this seat's serial. Prefix_Net1
                    // replaces its characters 2-3 with '00', so 'AB05CDEFGH' gives 'AB00CDEFGH'.
                    String Prefix = SCStandard.SCStd.GetSerialNumber().Substring(0, 10);
                    Boolean isMain = Prefix.Substring(2, 2) == "00";
                    String Prefix_Net1 = Prefix.Substring(0, 2) + "00" + Prefix.Substring(4);

                    // Normalises the text: removes spaces after ';', quotes and line breaks, and
                    // collapses ') )' to '))' so each block ends in '))'.
                    LicFileContent = System.Text.RegularExpressions.Regex.Replace(LicFileContent, "; *", ";");
                    LicFileContent = LicFileContent.Replace("\"", "");
                    LicFileContent = System.Text.RegularExpressions.Regex.Replace(LicFileContent, @"\r\n?|\n", "");
                    LicFileContent = System.Text.RegularExpressions.Regex.Replace(LicFileContent, @"\)" + @" *" + @"\)", "))");
                    // Everything from the first ';;;' on is cut off.
                    int L1 = LicFileContent.IndexOf(";;;");
                    if (L1 > 0) LicFileContent = LicFileContent.Substring(0, L1);

                    List<string> FoundLicences = new List<string>();

                    // Counts the '00' prefix occurrences; the loop then takes each match up to the
                    // next '))', searching onward from the previous end. A match at position 0 is
                    // not taken.
                    int NeedleCount = System.Text.RegularExpressions.Regex.Matches(LicFileContent, Prefix_Net1).Count;
                    int ptr = 0;
                    for (int i = 0; i < NeedleCount; i++) {
                        int L2 = LicFileContent.IndexOf(Prefix_Net1, ptr);
                        if (L2 > 0) {
                            ptr = LicFileContent.IndexOf("))", ptr + 1);
                            if (ptr > 0) {
                                // A length of ptr - L2 + 1 keeps the block through the first ')'
                                // of '))': a match at 5 with '))' at 30 gives characters 5 to 30.
                                FoundLicences.Add(LicFileContent.Substring(L2, (ptr - (L2 - 1))));
                            }
                        }
                    }

                    // Also collects the first block for each variant '01' to '99' in characters
                    // 2-3 of the prefix, for example 'AB01CDEFGH' through 'AB99CDEFGH', in the
                    // same way.
                    for (int i = 1; i < 100; i++) {
                        string Net = i.ToString("D2");
                        string ssNetPrefix = Prefix_Net1.Substring(0, 2) + Net + Prefix_Net1.Substring(4);
                        int ii = LicFileContent.IndexOf(ssNetPrefix);
                        if (ii > 0) {
                            ptr = LicFileContent.IndexOf("))", ii);
                            if (ptr > 0) {
                                FoundLicences.Add(LicFileContent.Substring(ii, (ptr - (ii - 1))));
                            }
                        }
                    }

                    // Names are indexed by log2 of the module code: '01' is index 0, '02' 1, '04'
                    // 2, '08' 3, '16' 4, '32' 5. PCount sums the seats per index.
                    String[] ModuleName = { "Grundmodul", "Bauleitplanung", "Objektplanung", "Pflanzenverwendung", "Topobase", "XPlanung PRO" };
                    int[] PCount = new int[6];

                    // Optional map from type code to display text, stored as 'CODE|Text' pairs
                    // separated by '#'; a pair without '|' throws and ends the analysis through
                    // the outer catch.
                    String LicenceTypes = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "LICENCETYPES");
                    List<KeyValuePair<string, string>> liste = new List<KeyValuePair<string, string>>();


                    if (LicenceTypes.Length > 0) {
                        String[] FoundTypes = LicenceTypes.Split('#');
                        foreach (var type in FoundTypes) {
                            String[] ModuleNumberAndLicencetype = type.Split('|');
                            liste.Add(new KeyValuePair<string, string>(ModuleNumberAndLicencetype[0], ModuleNumberAndLicencetype[1]));
                        }
                    }



                    foreach (string lic in FoundLicences) {
                        // Since && binds tighter than ||, a block is taken when (a) it contains
                        // this seat's own prefix and the seat's characters 2-3 are not '01', or
                        // (b) the seat's own characters are '00', the block contains 'NET 1' and
                        // the block's characters 2-3 are not '01', or (c) the block contains the
                        // '00' prefix and the seat's characters are '01'.
                        if (lic.Contains(Prefix) && Prefix.Substring(2, 2) != "01" || Prefix == Prefix_Net1 && lic.Contains("NET 1") && lic.Substring(2, 2) != "01" || lic.Contains(Prefix_Net1) && Prefix.Substring(2, 2) == "01") {
                            // Drops the 10-character serial prefix and the NET markers, then turns
                            // ')(' into ';' and strips the remaining parentheses, so '(A)(B)'
                            // becomes 'A;B'.
                            string PureLic = lic.Substring(10);
                            PureLic = PureLic.Replace("(NET 0)", "").Replace("(NET 1)", "").Trim();
                            PureLic = System.Text.RegularExpressions.Regex.Replace(PureLic, @"\r\n?|\n", "");
                            PureLic = System.Text.RegularExpressions.Regex.Replace(PureLic, @"\)" + @" *", @")");
                            PureLic = PureLic.Replace(")(", ";").Replace("(", "").Replace(")", "");
                            String[] FoundPureLic = PureLic.Split(';');

                            // Entry layout by position: 0-1 module code, 4-5 type code, 6-12 date
                            // digits, then optionally a space and a seat count. Every entry needs
                            // at least 13 characters, or Substring throws. Sorting is by type,
                            // then date, then module code.
                            String[] SortedPureLic = FoundPureLic.OrderBy(entry => entry.Substring(4, 2)).ThenBy(entry => entry.Substring(6, 7)).ThenBy(entry => entry.Substring(0, 2)).ToArray();

                            string AnalyzeDateFrom = String.Empty;
                            string AnalyzeType = String.Empty;
                            for (int i = 0; i < SortedPureLic.Length; i++) {

                                string Lizenz = SortedPureLic[i];
                                String Modul = Lizenz.Substring(0, 2);
                                String ModulNr = Lizenz.Substring(2, 2);
                                string CurrentLicenceInfo = Lizenz.Substring(2, 11);

                                AnalyzeType = Lizenz.Substring(4, 2);
                                AnalyzeDateFrom = Lizenz.Substring(6, 7);
                                // Keeps only the digits and dots of the 7-character date field.
                                AnalyzeDateFrom = System.Text.RegularExpressions.Regex.Replace(AnalyzeDateFrom, "[^0-9.]", "");
                                try {
                                    // The value minus 2415018.5 is passed to DateTime.FromOADate;
                                    // a field that is not a number or is out of range ends up as
                                    // an empty text and is logged.
                                    AnalyzeDateFrom = DateTime.FromOADate((Convert.ToDouble(AnalyzeDateFrom) - 2415018.5)).ToShortDateString();
                                    // A fixed far-future date is shown as 'unbegrenzt'; the string
                                    // comparison matches only when the current culture prints
                                    // short dates as day.month.year.
                                    if (AnalyzeDateFrom == "31.12.2123") AnalyzeDateFrom = "unbegrenzt";
                                }
                                catch (Exception exc) {
                                    AnalyzeDateFrom = "";
                                    SCStandard.SCStd.WriteSCErrorLog(exc, "Fehler bei der Analyse der Lizenzdatei");
                                }

                                // When the field did not become a dotted date and the type is
                                // 'CM', leading zeros are stripped and ' Tage' is appended.
                                if (!AnalyzeDateFrom.Contains(".") && AnalyzeType == "CM")
                                    AnalyzeDateFrom = AnalyzeDateFrom.TrimStart('0') + " Tage";

                                // Entries whose date has already passed are skipped and add no
                                // seats.
                                if (AnalyzeDateFrom.Contains(".") && Convert.ToDateTime(AnalyzeDateFrom) < DateTime.Now)
                                    continue;

                                // The seat count is 1 when there is no space; text after the first
                                // space that is not an integer gives 0, because TryParse writes 0
                                // on failure.
                                int Count = 1;

                                if (Lizenz.Contains(" ")) {
                                    String a = Lizenz.Substring(Lizenz.IndexOf(" ") + 1);
                                    int.TryParse(a, out Count);
                                }
 
                                // Adds the seats to the module's slot: code '08' gives log2(8) =
                                // 3, which is Pflanzenverwendung. Codes that are not powers of two
                                // are truncated down, so '12' goes to index 3.
                                PCount[(int)(Math.Log(Convert.ToInt16(Modul), 2))] += Count;

                                /*  Hier wird überprüft, ob es eine weitere Lizenz gibt, die auf dem gleichen Text beruht.Es wäre ansonsten unsinnig, die Lizenzen einzeln anzuzeigen XPlanungPRO Lizenz 1 und 2 - Nur die eine ist relevant */
                                if (i == SortedPureLic.Length - 1 || CurrentLicenceInfo != SortedPureLic[i + 1].Substring(2, 11)) {
                                    // Reached only at the last entry or when the next entry
                                    // differs in characters 2-12, so seats of consecutive entries
                                    // sharing those characters are added into one output group.
                                    int ModuleCounter = 0;
                                    string LicenceTypeLong = string.Empty;
                                    // The type text is looked up by type code (characters 4-5 of
                                    // the entry); with no match, the default pair has a null key
                                    // and nothing is added.
                                    KeyValuePair<string, string> l = liste.FirstOrDefault(kvp => kvp.Key == CurrentLicenceInfo.Substring(2, 2));
                                    if (l.Key != null && l.Value != null) {
                                        LicenceTypeLong = l.Value + ", ";
                                    }
                                    // Emits one line per module that has seats, such as '2
                                    // Grundmodul, <type>, <date>', then resets the counters for
                                    // the next group.
                                    foreach (int c in PCount) {

                                        if (c > 0) {
                                            Result += c + " " + ModuleName[ModuleCounter] + ", " + LicenceTypeLong + AnalyzeDateFrom + System.Environment.NewLine;
                                        }
                                        ModuleCounter++;
                                    }
                                    PCount = new int[6];
                                }
                            }
                        }
                    }
                }
                else {
                    // In the older layout, only the text between the quoted LIC and PC markers is
                    // kept; the cut before PC also drops the character just before the marker.
                    pos_lic = LicFileContent.IndexOf("\"LIC\"");
                    if (pos_lic > 0)
                        LicFileContent = LicFileContent.Substring(pos_lic + 5).Trim();

                    int pos_pc = LicFileContent.IndexOf("\"PC\"");
                    if (pos_pc > 0)
                        LicFileContent = LicFileContent.Substring(0, pos_pc - 1).Trim();

                    LicFileContent = LicFileContent.Replace("\"", "");
                    LicFileContent = LicFileContent.Replace(System.Environment.NewLine, "");
                    // Removes quotes, line breaks and the ';;;#' marker, then splits at every
                    // parenthesis so that each non-blank piece is one entry.
                    LicFileContent = LicFileContent.Replace(";;;#", "");


                    string[] LicListe = LicFileContent.Split('(', ')');

                    int[] PCount = new int[6];

                    string[] ModuleName = { "Grundmodul", "Bauleitplanung", "Objektplanung", "Pflanzenverwendung", "Topobase", "XPlanung PRO" };

                    List<KeyValuePair<string, string>> liste = new List<KeyValuePair<string, string>>();
                    int i = 0;
                    // Builds the code-to-name table from 2^i formatted as two digits: '01', '02',
                    // '04', '08', '16', '32'.
                    foreach (var element in ModuleName) {
                        liste.Add(new KeyValuePair<string, string>(Math.Pow(2, i).ToString("00"), element));
                        i++;
                    }

                    String AddLic = String.Empty;
                    foreach (string lic in LicListe) {
                        if (lic.Trim().Length > 0) {
                            // Piece layout: characters 0-1 are the module code, the text from
                            // index 4 up to the first space holds the date digits, and the text
                            // after the first space holds the seat count. A piece without a space
                            // throws and ends the analysis.
                            string ModuleNumber = lic.Substring(0, 2);
                            string a = lic.Substring(lic.IndexOf(" ") + 1);
                            string b = lic.Substring(4);
                            string name = b.Substring(0, b.IndexOf(" "));
                            name = System.Text.RegularExpressions.Regex.Replace(name, "[^0-9.]", "");

                            try {
                                // Uses the same conversion as the newer layout, but here a failure
                                // keeps the raw digits, which the CM rule below turns into days:
                                // '0000090' becomes '90 Tage'.
                                name = DateTime.FromOADate((Convert.ToDouble(name) - 2415018.5)).ToShortDateString();
                                if (name == "31.12.2123") name = "unbegrenzt";
                            }
                            catch { }

                            int count = 0;
                            int.TryParse(a, out count);

                            // An unknown module code gives the default pair, so the line shows an
                            // empty name.
                            KeyValuePair<string, string> Module = liste.SingleOrDefault(x => x.Key == ModuleNumber);
                            var k = Module.Value;

                            if (!name.Contains(".") && lic.Contains("CM"))
                                name = name.TrimStart('0') + " Tage";
                            // Output line, for example '3 Objektplanung (Laufzeit: unbegrenzt)'.
                            Result += count + " " + k + " (Laufzeit: " + name + ")" + System.Environment.NewLine;


                        }
                    }
                }
            }
            catch (System.Exception exc) {
                SCStandard.SCStd.WriteSCErrorLog(exc, "Fehler bei der Analyse der Lizenzdatei " + LicFileName);
            }
            return Result;
        }
        /// <summary>
        /// Holds the caller for the given number of seconds while pumping window messages through
        /// Application.DoEvents, so the dialog repaints and the Tick can fire; zero or negative
        /// returns at once. Other event handlers, such as clicks, can run during the wait.
        /// </summary>
        public void wait(int Seconds) {
            System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer( );
            if (Seconds == 0 || Seconds < 0) return; //Given cond if user enter 0     
            timer1.Interval = Seconds * 1000;
            timer1.Enabled = true;
            timer1.Start();
            timer1.Tick += (s, e) =>	//	Timertick
            {
                timer1.Enabled = false;		// Timer time was out
                timer1.Stop();
            };
            while (timer1.Enabled) {
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Downloads FileName from the default licence folder into the DBK directory with
        /// WebClient; returns true only if the local file exists afterwards, and false after a
        /// logged exception.
        /// </summary>
        private bool DownloadLicFile(String FileName) {
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential("<username>", "<password>");
                try
                {
                    String ProxyServer = String.Empty;
                    String ProxyPort = String.Empty;

                    // A proxy is used only when PROXYVERWENDEN is '1' and a name is set; a port
                    // that is not an integer falls back to the address-only WebProxy constructor.
                    if (SCStandard.SCStd.GetUserSettingAsString("ONLINE", "PROXYVERWENDEN") == "1")
                    {
                        ProxyServer = SCStandard.SCStd.GetUserSettingAsString("ONLINE", "PROXYNAME");
                        ProxyPort = SCStandard.SCStd.GetUserSettingAsString("ONLINE", "PROXYPORT");
                    }

                    if (ProxyServer.Length > 0)
                    {
                        IWebProxy proxy;
                        if (int.TryParse(ProxyPort, out int port))
                        {
                            proxy = new WebProxy(ProxyServer, port);
                        }
                        else
                        {
                            proxy = new WebProxy(ProxyServer);
                        }
                        client.Proxy = proxy;
                    }

                    String httpText = SCStandard.SCStd.GetDefaultUserSettingAsString("ALLGEMEIN", "URLSTART", @"http://");


                    String ServerURLToDownload = httpText + @"www.licences.example/de/Lizenzen/" + FileName;
                    String LocalFullFilename = System.IO.Path.Combine(SCStandard.SCStd.GetDBKDir(), FileName);
                    SCStandard.SCStd.WriteSCLog("Lade " + ServerURLToDownload + " herunter nach " + LocalFullFilename);

                    client.DownloadFile(ServerURLToDownload, LocalFullFilename);

                    if (System.IO.File.Exists(LocalFullFilename))
                        return true;
                }
                catch (System.Exception exc)
                {
                    SCStandard.SCStd.WriteSCErrorLog(exc, "Fehler bein Abruf der Lizenzdatei: " + FileName + " ");
                }
            }
            return false;
        }

        /// <summary>
        /// Composes a mail with the same identifiers as the request file, using a default recipient
        /// and subject when the settings are empty, then hides the mail button.
        /// </summary>
        private void buttonMail_Click(System.Object sender, System.EventArgs e) {
            string Mailadresse2 = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "MAIL");
            String Subject = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "SUBJECT");
            String Body = SCStandard.SCStd.GetUserSettingAsString("LICENCE", "BODY");
            if (Mailadresse2.Length == 0) Mailadresse2 = "freigabe@licences.example";

            if (Subject.Length == 0) Subject = "SelraTix-Registierung";

            Body += System.Environment.NewLine;
            Body += "HOST: " + SCLicence.GetHostName() + System.Environment.NewLine;
            Body += "SERIAL: " + SCStandard.SCStd.GetMainSerial() + System.Environment.NewLine;
            Body += "VERSION: " + SCStandard.SCStd.GetVersion() + System.Environment.NewLine + System.Environment.NewLine;

            Body += SCStandard.SCStd.GetUserSettingAsString("LICENCE", "LICENCECONFIRM");
            // Literal 'CRLF' tokens in the configured texts become real line breaks.
            Body = Body.Replace("CRLF", System.Environment.NewLine);
            HPClasses.HPMAPI mailing = new HPClasses.HPMAPI();
            mailing.AddRecipientTo(Mailadresse2);
            mailing.SendMailPopup(Subject, Body);
            buttonMail.Visible = false;
            buttonOK.Select();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dlgLicence24));
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelDatenschutz = new System.Windows.Forms.Label();
            this.labelLicence = new System.Windows.Forms.Label();
            this.pictureBoxModules = new System.Windows.Forms.PictureBox();
            this.buttonMail = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.textBoxLicence = new System.Windows.Forms.TextBox();
            this.pictureBoxAnimation = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModules)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAnimation)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(460, 328);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(113, 32);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInfo.Location = new System.Drawing.Point(9, 20);
            this.labelInfo.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(438, 146);
            this.labelInfo.TabIndex = 1;
            this.labelInfo.Text = "Lizensierungsprozess...";
            // 
            // labelDatenschutz
            // 
            this.labelDatenschutz.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDatenschutz.Location = new System.Drawing.Point(9, 300);
            this.labelDatenschutz.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelDatenschutz.Name = "labelDatenschutz";
            this.labelDatenschutz.Size = new System.Drawing.Size(428, 59);
            this.labelDatenschutz.TabIndex = 2;
            this.labelDatenschutz.Text = "Hinweis zum Datenschutz: Es werden keine personenenbezogenen Daten übermittelt!";
            this.labelDatenschutz.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // labelLicence
            // 
            this.labelLicence.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelLicence.AutoSize = true;
            this.labelLicence.Location = new System.Drawing.Point(85, 179);
            this.labelLicence.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelLicence.Name = "labelLicence";
            this.labelLicence.Size = new System.Drawing.Size(116, 13);
            this.labelLicence.TabIndex = 3;
            this.labelLicence.Text = "Lizensierungsprozess...";
            // 
            // pictureBoxModules
            // 
            this.pictureBoxModules.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBoxModules.Location = new System.Drawing.Point(13, 179);
            this.pictureBoxModules.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.pictureBoxModules.Name = "pictureBoxModules";
            this.pictureBoxModules.Size = new System.Drawing.Size(32, 31);
            this.pictureBoxModules.TabIndex = 4;
            this.pictureBoxModules.TabStop = false;
            // 
            // buttonMail
            // 
            this.buttonMail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonMail.Image = global::SCLicense.Properties.Resources.mail_32x32;
            this.buttonMail.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonMail.Location = new System.Drawing.Point(460, 289);
            this.buttonMail.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.buttonMail.Name = "buttonMail";
            this.buttonMail.Size = new System.Drawing.Size(113, 32);
            this.buttonMail.TabIndex = 5;
            this.buttonMail.Text = "&E-Mail";
            this.toolTip1.SetToolTip(this.buttonMail, "Lizenzanforderung per E-Mail versenden");
            this.buttonMail.UseVisualStyleBackColor = true;
            this.buttonMail.Click += new System.EventHandler(this.buttonMail_Click);
            // 
            // textBoxLicence
            // 
            this.textBoxLicence.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLicence.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxLicence.Location = new System.Drawing.Point(87, 179);
            this.textBoxLicence.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.textBoxLicence.Multiline = true;
            this.textBoxLicence.Name = "textBoxLicence";
            this.textBoxLicence.ReadOnly = true;
            this.textBoxLicence.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLicence.Size = new System.Drawing.Size(360, 124);
            this.textBoxLicence.TabIndex = 6;
            // 
            // pictureBoxAnimation
            // 
            this.pictureBoxAnimation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxAnimation.Location = new System.Drawing.Point(530, 20);
            this.pictureBoxAnimation.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBoxAnimation.Name = "pictureBoxAnimation";
            this.pictureBoxAnimation.Size = new System.Drawing.Size(43, 42);
            this.pictureBoxAnimation.TabIndex = 7;
            this.pictureBoxAnimation.TabStop = false;
            // 
            // dlgLicence24
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 374);
            this.Controls.Add(this.pictureBoxAnimation);
            this.Controls.Add(this.textBoxLicence);
            this.Controls.Add(this.buttonMail);
            this.Controls.Add(this.pictureBoxModules);
            this.Controls.Add(this.labelLicence);
            this.Controls.Add(this.labelDatenschutz);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.buttonOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(686, 528);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(529, 363);
            this.Name = "dlgLicence24";
            this.Text = "Registrierung des Arbeitsplatzes";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModules)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAnimation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
