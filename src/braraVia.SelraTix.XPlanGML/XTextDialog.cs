/*
 * A modal dialog that edits an ordered collection of text entries for an XPlanGML export, where
 * each entry is either free text or an external reference. The list view on the left holds one row
 * per entity, in the same order as TextEntities, so every handler turns a list position into a
 * collection index and back. Selecting a row loads its key, legal fields and either the text box
 * or the attribute grid; change handlers then write each edit straight back into SelectedText. The
 * init flag is raised whenever the code itself fills controls, so those handlers skip writes
 * caused by the code rather than by the user. Double-clicking an entry closes the dialog with OK
 * and leaves that entry in SelectedText.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.Text.RegularExpressions;
using braraVia.Forms;
using braraVia.Common;
using braraVia.Controls;
using braraVia.Util;
using braraVia.SelraTix;
using braraVia.Drawing;
using braraVia.Properties;
using Convert = System.Convert;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Dialog for managing text and reference items.
    /// </summary>
    public class XTextDialog : StdModal
    {
        /// <summary>
        /// Splits a key into an optional section sign with optional whitespace, an integer part, an
        /// optional dot-decimal part and one optional trailing word character. For example "§ 12a"
        /// gives pre "§ ", num "12", dec empty and app "a".
        /// </summary>
        private const string pattern = @"(?<pre>§\s?)?(?<num>\d+)(?<dec>\.\d+)?(?<app>\w)?";
        #region Properties

        /// <summary>
        /// Gets or sets the selected text item.
        /// </summary>
        public XTextEntity SelectedText { get; set; }

        /// <summary>
        /// Gets or sets the text entity collection.
        /// </summary>
        public XTextEntities TextEntities { get; set; }

        /// <summary>
        /// Domain values for the reference attributes "art" and "typ". Both are loaded in OnLoad
        /// and used by the grid's combo cells.
        /// </summary>
        private XDomainValues refstates;
        private XDomainValues reftypes;
        /// <summary>
        /// True while the dialog writes to its own controls. Change handlers check it so that
        /// filling an editor is not stored back as a user edit, and row-height changes made by
        /// ResizeDatePicker don't trigger it again.
        /// </summary>
        private bool init = false;
        /// <summary>
        /// Created once, the first time a reference with a "datum" row is shown, and reused
        /// afterwards. datePickerRow records the grid row it overlays.
        /// </summary>
        private FlatDateTimePicker datePicker;
        private int datePickerRow;

        /// <summary>
        /// The feature class whose attributes become the grid rows for a reference. Its name
        /// depends on the schema release, with releases below 5.0 using the older name.
        /// </summary>
        private XFeature ReferenceFeatureClass
        {
            get { return TextEntities.Schema.Features.FirstOrDefault(f => f.Name == (TextEntities.Schema.Release < 5.0 ? "XP_ExterneReferenz" : "XP_SpezExterneReferenz")); }
        }

        private XDomainValues LegalCharacterList { get; set; }

        /// <summary>
        /// The legal-base field is offered only for explanatory texts (Begruendungstext).
        /// </summary>
        private bool UseLegalBase
        {
            get
            {
                return TextEntities.TextType == XTextType.XPlan_Begruendungstext;
            }
        }

        /// <summary>
        /// The legal-character choice needs the legal-base case and also a schema release of 5.0 or
        /// higher.
        /// </summary>
        private bool UseLegalCharacter
        {
            get
            {
                return UseLegalBase && TextEntities.Schema.Release >= 5.0;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the XTextDialog.
        /// </summary>
        public XTextDialog()
        {
            InitializeComponent();

            // Image index 0 is the text icon and index 1 the reference icon; AddLvItem picks one
            // by IsReference.
            lvTexts.SmallImageList = new ImageList();
            lvTexts.SmallImageList.Images.Add(Properties.Resources.icoText);
            lvTexts.SmallImageList.Images.Add(Properties.Resources.icoXref);

            pbUp.Enabled = false;
            pbDown.Enabled = false;
            pbDel.Enabled = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends a row whose Tag holds the entity, so selection handlers can read it back from
        /// the row. Column 2 shows at most 100 characters, via GetContent.
        /// </summary>
        private void AddLvItem(XTextEntity xent)
        {
            int imgidx = xent.IsReference ? 1 : 0;
            ListViewItem lvi = new ListViewItem(new string[] { xent.Key, GetContent(xent) }, imgidx);
            lvi.Tag = xent;
            lvTexts.Items.Add(lvi);
        }

        /// <summary>
        /// Adds a new entity at the end and gives it a key one step after the last existing key.
        /// With an empty collection the previous key is taken as "0", so the first entry is keyed
        /// "1".
        /// </summary>
        private void CreateLvItem(bool asReference = false)
        {

            string oldKey = "0";
            if (TextEntities.Count > 0)
                oldKey = TextEntities.Last().Key;

            XTextEntity xent = TextEntities.AddNew();

            if (asReference)
            {
                // A reference entry carries no text. The XReference is built with a flag that is
                // true for releases 5.0 and up.
                xent.Text = null;
                xent.Reference = new XReference(TextEntities.Schema, TextEntities.Schema.Release >= 5.0);
            }

            if (TextEntities.Count > 0 && !String.IsNullOrEmpty(oldKey))
            {
                // Regex.Match finds the first match anywhere in the key, and only the matched
                // groups are put back together. So "Abs. 3" becomes "4", because the leading "Abs.
                // " is not part of the match.
                Match match = Regex.Match(oldKey, pattern);
                if (match.Success)
                {
                    Group gpre = match.Groups["pre"];
                    Group gnum = match.Groups["num"];
                    Group gdec = match.Groups["dec"];
                    Group gapp = match.Groups["app"];

                    // Optional groups that did not match have an empty Value, so pre, dec and app
                    // become empty strings, not null.
                    string pre = gpre != null ? gpre.Value : string.Empty;
                    string num = gnum != null ? gnum.Value : string.Empty;
                    string dec = gdec != null ? gdec.Value : string.Empty;
                    string app = gapp != null ? gapp.Value : string.Empty;

                    if (!String.IsNullOrEmpty(num) && !String.IsNullOrEmpty(dec))
                    {
                        // Keys with a decimal part step by 0.1 through a decimal, so "4.2" becomes
                        // "4.3" and "4.9" becomes "5.0", since the sum keeps its decimal places.
                        decimal fnum = Decimal.Parse(num + dec, NumberStyles.Number, CultureInfo.InvariantCulture);
                        fnum = fnum + 0.1m;
                        string sum = fnum.ToString(CultureInfo.InvariantCulture);
                        int dec_i = sum.IndexOf('.');
                        num = sum.Substring(0, dec_i);
                        dec = sum.Substring(dec_i);
                    }
                    else if (!String.IsNullOrEmpty(num))
                        num = (Int32.Parse(num) + 1).ToString();
                    xent.Key = pre + num + dec + app;
                }
                else
                    xent.Key = (TextEntities.Count + 1).ToString();
            }

            AddLvItem(xent);
            // Selecting the new row fires OnSelChanged, which loads the new entity into the
            // editors.
            lvTexts.SelectedIndices.Add(TextEntities.Count - 1);
        }

        /// <summary>
        /// Removes the selected entity after the user confirms. The list view row is removed at the
        /// same index, which depends on the list and the collection having the same order.
        /// </summary>
        private void Delete()
        {
            if (SelectedText != null && MsgBox.Ask("Wollen Sie wirklich den markierten Eintrag entfernen?", "Text löschen", false))
            {
                int idx = TextEntities.IndexOf(SelectedText);
                TextEntities.Remove(SelectedText);
                lvTexts.Items.RemoveAt(idx);

                // The selection stays at the same position, or moves to the last row when the last
                // row was deleted. For example, deleting index 2 of three entries selects index 1.
                if (TextEntities.Count > 0)
                {
                    if (idx < TextEntities.Count)
                        lvTexts.SelectedIndices.Add(idx);
                    else
                        lvTexts.SelectedIndices.Add(TextEntities.Count - 1);
                }
                else
                {
                    // With no entries left, every editor is cleared and hidden, because no
                    // selection change will do it.
                    SelectedText = null;
                    edtKey.Text = null;
                    edtLegalBase.Text = null;
                    edtText.Text = null;
                    cbbLegalCharacter.SelectedIndex = -1;
                    datValues.Rows.Clear();

                    if (datePicker != null)
                        datePicker.Visible = false;

                    HideShowControls();
                }
            }
        }

        /// <summary>
        /// Gives the list-column preview: the item's ToString, cut to its first 100 characters.
        /// </summary>
        private string GetContent(XTextItem xent)
        {
            string content = xent.ToString();
            if (!String.IsNullOrEmpty(content) && content.Length > 100)
                content = content.Substring(0, 100);
            return content;
        }

        /// <summary>
        /// Moves the selected entity in both the collection and the list view. dir 0 moves to the
        /// top, -1 one up, 1 one down, and 99 to the bottom. The Ctrl+Up, Ctrl+Down, PageUp and
        /// PageDown keys and the arrow buttons map to these values.
        /// </summary>
        private void MoveText(int dir)
        {
            if (SelectedText != null)
            {
                int idx = TextEntities.IndexOf(SelectedText);
                ListViewItem lvi = lvTexts.Items[idx];

                // The entity is taken out first, so each target index counts positions in the
                // shortened list.
                TextEntities.RemoveAt(idx);
                lvTexts.Items.RemoveAt(idx);

                switch (dir)
                {
                    case 0:
                        lvTexts.Items.Insert(0, lvi);
                        TextEntities.Insert(0, SelectedText);
                        idx = 0;
                        break;
                    case -1:
                        --idx;
                        // Moving the first entry up leaves it at index 0.
                        if (idx < 0)
                            idx = 0;
                        lvTexts.Items.Insert(idx, lvi);
                        TextEntities.Insert(idx, SelectedText);
                        break;
                    case 1:
                        ++idx;
                        // For example, with three entries, moving index 1 down leaves two after
                        // removal, so idx 2 is not below Count and the entry is appended at the
                        // end.
                        if (idx < TextEntities.Count)
                        {
                            lvTexts.Items.Insert(idx, lvi);
                            TextEntities.Insert(idx, SelectedText);
                            lvTexts.SelectedIndices.Add(idx);
                        }
                        else
                        {
                            lvTexts.Items.Add(lvi);
                            TextEntities.Add(SelectedText);
                            idx = lvTexts.Items.Count - 1;
                        }
                        break;
                    case 99:
                        lvTexts.Items.Add(lvi);
                        TextEntities.Add(SelectedText);
                        idx = lvTexts.Items.Count - 1;
                        break;
                    default:
                        idx = -1;
                        break;
                }

                // Reselecting the moved row keeps the editors on the same entity at its new
                // position.
                if (idx >= 0)
                {
                    lvTexts.SelectedIndices.Clear();
                    lvTexts.SelectedIndices.Add(idx);
                }
            }
        }

        /// <summary>
        /// Builds a combo cell with a leading empty item, so a value can be cleared in the grid. A
        /// preset value has to be one of the items, or the grid raises its DataError event.
        /// </summary>
        private DataGridViewComboBoxCell CreateCombo(string[] values, string value = null)
        {
            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
            cell.Items.Add(String.Empty);
            cell.Items.AddRange(values);

            if (!String.IsNullOrEmpty(value))
                cell.Value = value;

            cell.FlatStyle = FlatStyle.Flat;

            return cell;
        }

        /// <summary>
        /// Shows domain values by their ToString text, but takes the preset by matching the stored
        /// code against each value's Value. OnEndEdit maps the chosen text back to the code for
        /// "typ".
        /// </summary>
        private DataGridViewComboBoxCell CreateCombo(XDomainValues values, string value = null)
        {
            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
            cell.Items.Add(String.Empty);
            cell.Items.AddRange(values.Select(v => v.ToString()).ToArray());

            if (!String.IsNullOrEmpty(value))
                cell.Value = values.FirstOrDefault(v => v.Value == value).ToString();

            cell.FlatStyle = FlatStyle.Flat;

            return cell;
        }

        private DataGridViewTextBoxCell CreateTextbox(string value = null)
        {
            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();

            if (!String.IsNullOrEmpty(value))
                cell.Value = value;

            return cell;
        }

        /// <summary>
        /// Builds the editing cell for one reference attribute, prefilled from the matching
        /// property of SelectedText.Reference. It returns null when there is no reference or when
        /// the attribute name has no case here.
        /// </summary>
        private DataGridViewCell GetCell(XFeatureAttribute att)
        {
            if (SelectedText.Reference == null)
                return null;

            switch (att.Name)
            {
                case "georefURL":
                    return CreateTextbox(SelectedText.Reference.GeorefUrl);

                case "georefMimeType":
                    return CreateCombo(TextEntities.Schema.MimeTypes.Values.ToArray(), SelectedText.Reference.GeorefMimetype);

                case "art":
                    return CreateCombo(refstates.Values.ToArray(), SelectedText.Reference.Art);

                case "informationssystemURL":
                    return CreateTextbox(SelectedText.Reference.InformationssystemUrl);

                case "referenzName":
                    return CreateTextbox(SelectedText.Reference.ReferenzName);

                case "referenzURL":
                    return CreateTextbox(SelectedText.Reference.ReferenzUrl);

                case "referenzMimeType":
                    return CreateCombo(TextEntities.Schema.MimeTypes.Values.ToArray(), SelectedText.Reference.ReferenzMimeType);

                case "beschreibung":
                    return CreateTextbox(SelectedText.Reference.Beschreibung);

                case "datum":
                    return CreateTextbox(SelectedText.Reference.Datum);

                case "typ":
                    return CreateCombo(reftypes, SelectedText.Reference.Typ);

                default:
                    return null;
            }
        }

        /// <summary>
        /// edtText and datValues have the same bounds in the right panel, so only one of them is
        /// shown: the text box for plain text and the grid for references.
        /// </summary>
        private void HideShowControls()
        {
            bool show = SelectedText != null;

            txtKey.Visible = show;
            edtKey.Visible = show;

            txtLegalBase.Visible = show && UseLegalBase;
            edtLegalBase.Visible = show && UseLegalBase;

            txtLegalCharacter.Visible = show && UseLegalCharacter;
            cbbLegalCharacter.Visible = show && UseLegalCharacter;

            edtText.Visible = show && !SelectedText.IsReference;
            datValues.Visible = show && SelectedText.IsReference;
        }

        /// <summary>
        /// Lays the date picker over the value cell (column 1) of the "datum" row. If the picker
        /// keeps a different height from the cell, the row is resized to match it.
        /// </summary>
        private void ResizeDatePicker()
        {
            if (datePicker != null)
            {
                Rectangle rect = datValues.GetCellDisplayRectangle(1, datePickerRow, true);
                datePicker.Location = rect.Location;
                datePicker.Size = rect.Size;

                if (rect.Size.Height != datePicker.Size.Height)
                {
                    // init is raised so that changing the row height does not call
                    // ResizeDatePicker again through OnRowHeightChanged.
                    init = true;
                    datValues.Rows[datePickerRow].Height = datePicker.Size.Height;
                    init = false;
                }
            }
        }

        #endregion

        #region Event-Handler

        private void OnLoad(object sender, EventArgs e)
        {
            // Without a supplied collection, an empty one is created so that the rest of the load
            // code has something to work with.
            if (TextEntities == null)
                TextEntities = new XTextEntities(null);

            refstates = TextEntities.Schema.GetDomainValues("XP_ExterneReferenzArt");
            reftypes = TextEntities.Schema.GetDomainValues("XP_ExterneReferenzTyp");

            //Set title
            Text = "XPlanGML-Export - Schema-Version " + TextEntities.Schema.ReleaseString + " - " + TextEntities.FeatureClass.Name;

            lvTexts.Items.Clear();

            foreach (XTextEntity xent in TextEntities)
                AddLvItem(xent);

            if (UseLegalCharacter)
            {
                // Item 0 is an empty XDomainValue meaning no legal character. OnCharacterChanged
                // stores null for index 0.
                cbbLegalCharacter.Items.Clear();

                if (TextEntities.FeatureClass != null && TextEntities.FeatureClass.Attributes.Any(a => a.Name == "rechtscharakter"))
                {
                    XFeatureAttribute att = TextEntities.FeatureClass.Attributes["rechtscharakter"];
                    if (att != null && att.DomainId != null)
                    {
                        LegalCharacterList = TextEntities.Schema.GetDomainValues(att.DomainId.Value);

                        cbbLegalCharacter.Items.Add(new XDomainValue());
                        var attributes = LegalCharacterList.Cast<object>().ToArray();
                        object[] characters;
                        string PlanType = Settings.FromDrawing().PlanType.ToString();
                        string ValidAttribCodes = ScProduct.GetUserSettingAsString("XPLAN", "TEXTATTRIBS_" + PlanType);
                        // From release 6.0, a non-empty per-plan-type user setting limits the
                        // choices. A domain value stays when its first four characters appear
                        // anywhere in that setting string.
                        if (TextEntities.Schema.Release >= 6.0 && ValidAttribCodes.Length>0)
                        {
                            characters = attributes.Where((object attribute) => ValidAttribCodes.Contains(attribute.ToString().Substring(0, 4))).Cast<object>().ToArray();
                        }
                        else
                        {
                            characters = attributes;
                        }
                        cbbLegalCharacter.Items.AddRange(characters);
                    }
                }
            }

            // With no preselection, the first entry is selected. Adding the index fires
            // OnSelChanged, which fills the editors.
            if (SelectedText == null && TextEntities.Count > 0)
                SelectedText = TextEntities[0];

            if (SelectedText != null)
                lvTexts.SelectedIndices.Add(TextEntities.IndexOf(SelectedText));

            HideShowControls();
        }

        /// <summary>
        /// Splits the list width minus 24 pixels into 30 % for the key column and 60 % for the text
        /// column. A width of 250 gives 68 and 136.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            int tmp = Convert.ToInt32(Math.Round((lvTexts.Width - 24) * 0.3, 0));
            colKey.Width = tmp;
            colText.Width = tmp * 2;
        }

        private void OnChangeColWidth(object sender, DataGridViewColumnEventArgs e)
        {
            // Only width changes in columns 0 and 1 move the value cell that the date picker
            // covers.
            if (e.Column.Index < 2)
                ResizeDatePicker();
        }

        private void OnRowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            // Only a height change of the "datum" row, not caused by ResizeDatePicker itself,
            // moves the picker again.
            if (!init && e.Row != null && e.Row.Tag != null && (e.Row.Tag as XFeatureAttribute)?.Name == "datum")
                ResizeDatePicker();
        }

        /// <summary>
        /// Enables the move and delete buttons only for a single selected row, then loads that
        /// entity into the editors with init raised. When nothing is selected, SelectedText is
        /// cleared.
        /// </summary>
        private void OnSelChanged(object sender, EventArgs e)
        {
            bool show = lvTexts.SelectedIndices.Count == 1 && lvTexts.SelectedItems[0].Tag != null;
            pbUp.Enabled = show;
            pbDown.Enabled = show;
            pbDel.Enabled = show;

            if (show)
            {
                init = true;

                SelectedText = (XTextEntity)lvTexts.SelectedItems[0].Tag;
                edtKey.Text = SelectedText.Key;

                if (UseLegalBase)
                {
                    edtLegalBase.Text = SelectedText.LegalBase;
                }

                // The grid is rebuilt on every selection. The picker is hidden here and shown
                // again only if the new entity has a "datum" row.
                datValues.Rows.Clear();

                if (datePicker != null)
                    datePicker.Visible = false;

                HideShowControls();

                if (SelectedText.IsReference)
                {
                    // Clearing the text box while init is raised matters: OnTextChanged would
                    // otherwise set Reference to null and turn the entry into plain text.
                    edtText.Text = null;

                    foreach (XFeatureAttribute xatt in ReferenceFeatureClass.Attributes)
                    {
                        DataGridViewCell cell = GetCell(xatt);
                        DataGridViewRow row = new DataGridViewRow() { Tag = xatt };

                        // Mandatory reference attributes are marked with a salmon background.
                        if (xatt.IsMandatory)
                            row.DefaultCellStyle.BackColor = Color.Salmon;

                        row.CreateCells(datValues, new object[] { xatt.Name, cell.Value, xatt.Description });
                        int index = datValues.Rows.Add(row);

                        // The row is created with plain cells and then its value cell is swapped
                        // for the typed cell that GetCell built.
                        datValues[1, index] = cell;

                        if (xatt.Name == "datum")
                        {
                            if (datePicker == null)
                            {
                                datePicker = new FlatDateTimePicker();
                                datePicker.CustomFormat = "yyyy-MM-dd";
                                datePicker.Format = DateTimePickerFormat.Custom;
                                datePicker.SaveFormats();

                                datePicker.ValueChanged += new EventHandler(OnDateChanged);
                                datValues.Controls.Add(datePicker);
                            }
                            else
                                datePicker.Visible = true;

                            DateTime datum;
                            // Only an exact yyyy-MM-dd date fills the picker. Anything else leaves
                            // it empty.
                            if (!String.IsNullOrEmpty(SelectedText.Reference.Datum) && DateTime.TryParseExact(SelectedText.Reference.Datum, "yyyy-MM-dd", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out datum))
                                datePicker.Value = datum;
                            else
                                datePicker.Value = null;

                            datePickerRow = index;
                            ResizeDatePicker();
                        }
                    }
                }
                else
                    edtText.Text = SelectedText.Text;

                if (UseLegalCharacter)
                {
                    // Empty selects the blank item 0. A stored code that matches no item leaves
                    // the combo's current selection as it is.
                    if (String.IsNullOrEmpty(SelectedText.LegalCharacter))
                        cbbLegalCharacter.SelectedIndex = 0;
                    else
                    {
                        foreach (XDomainValue dom in cbbLegalCharacter.Items.Cast<XDomainValue>())
                        {
                            if (dom.Value == SelectedText.LegalCharacter)
                            {
                                cbbLegalCharacter.SelectedItem = dom;
                                break;
                            }
                        }
                    }
                }

                init = false;
            }
            else
                SelectedText = null;
        }

        private void OnDateChanged(object sender, EventArgs e)
        {
            // Writes the picked date as yyyy-MM-dd, or null when the picker is empty.
            if (!init && SelectedText != null)
                SelectedText.Reference.Datum = datePicker.Value != null ? datePicker.Value.Value.ToString("yyyy-MM-dd") : null;
        }

        /// <summary>
        /// Double-clicking an entry accepts the dialog and returns that entry through SelectedText.
        /// </summary>
        private void OnDblClicked(object sender, EventArgs e)
        {
            if (lvTexts.SelectedIndices.Count == 1 && lvTexts.SelectedItems[0].Tag != null)
            {
                SelectedText = (XTextEntity)lvTexts.SelectedItems[0].Tag;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void OnUp(object sender, EventArgs e)
        {
            MoveText(-1);
        }

        private void OnDown(object sender, EventArgs e)
        {
            MoveText(1);
        }

        /// <summary>
        /// Delete removes an entry. Ctrl+N or Ctrl+T adds text, Ctrl+R or Ctrl+X adds a reference,
        /// and Ctrl with the arrows or PageUp and PageDown moves the selected entry.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                Delete();
                e.Handled = true;
            }
            else if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.N:
                    case Keys.T:
                        CreateLvItem();
                        e.Handled = true;
                        break;
                    case Keys.R:
                    case Keys.X:
                        CreateLvItem(true);
                        e.Handled = true;
                        break;
                    case Keys.Up:
                        MoveText(-1);
                        e.Handled = true;
                        break;
                    case Keys.Down:
                        MoveText(1);
                        e.Handled = true;
                        break;
                    case Keys.PageUp:
                        MoveText(0);
                        e.Handled = true;
                        break;
                    case Keys.PageDown:
                        MoveText(99);
                        e.Handled = true;
                        break;
                }
            }
        }

        private void OnAdd(object sender, EventArgs e)
        {
            // Only the "externe Referenz" menu item creates a reference; the button itself and the
            // "Text" item create text.
            CreateLvItem(sender.Equals(mnuRef));
        }

        private void OnDel(object sender, EventArgs e)
        {
            Delete();
        }

        private void OnBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Only the value column can be edited; name and description stay read-only.
            e.Cancel = e.ColumnIndex != 1;
        }

        /// <summary>
        /// Writes an edited value cell back to the reference property named by the row's attribute,
        /// then refreshes the list preview.
        /// </summary>
        private void OnEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (SelectedText != null && e.ColumnIndex == 1 && e.RowIndex >= 0)
            {
                DataGridViewRow row = datValues.Rows[e.RowIndex];

                if (row.Tag != null && row.Tag is XFeatureAttribute)
                {
                    // A null or empty cell value is stored as null.
                    string value = null;

                    if (row.Cells[1].Value != null && !String.IsNullOrEmpty(row.Cells[1].Value.ToString()))
                        value = row.Cells[1].Value.ToString();

                    XFeatureAttribute xatt = (XFeatureAttribute)row.Tag;
                    switch (xatt.Name)
                    {
                        case "georefURL":
                            SelectedText.Reference.GeorefUrl = value;
                            break;
                        case "georefMimeType":
                            SelectedText.Reference.GeorefMimetype = value;
                            break;
                        case "art":
                            SelectedText.Reference.Art = value;
                            break;
                        case "informationssystemURL":
                            SelectedText.Reference.InformationssystemUrl = value;
                            break;
                        case "referenzName":
                            SelectedText.Reference.ReferenzName = value;
                            break;
                        case "referenzURL":
                            SelectedText.Reference.ReferenzUrl = value;
                            break;
                        case "referenzMimeType":
                            SelectedText.Reference.ReferenzMimeType = value;
                            break;
                        case "beschreibung":
                            SelectedText.Reference.Beschreibung = value;
                            break;
                        case "datum":
                            // The date is taken from the picker overlay, not from the cell text
                            // underneath it.
                            SelectedText.Reference.Datum = datePicker.Value != null ? datePicker.Value.Value.ToString("yyyy-MM-dd") : null;
                            break;
                        case "typ":
                            if (String.IsNullOrEmpty(value))
                                SelectedText.Reference.Typ = null;
                            else
                                SelectedText.Reference.Typ = reftypes.FirstOrDefault(t => t.ToString() == value).Value;
                            break;
                    }

                    lvTexts.Items[TextEntities.IndexOf(SelectedText)].SubItems[1].Text = GetContent(SelectedText);
                }
            }
        }

        private void OnDataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // With a handler attached, the grid does not show its default error dialog. The call
            // itself leaves the event arguments unchanged.
            e.ToString();
        }

        private void OnKeyChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
            {
                SelectedText.Key = edtKey.Text;

                // Keeps the key column of the list row in step with the key field as the user
                // types.
                if (lvTexts.Items.Count > 0)
                    lvTexts.Items[TextEntities.IndexOf(SelectedText)].SubItems[0].Text = edtKey.Text;
            }
        }

        private void OnLegalBaseChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
                SelectedText.LegalBase = edtLegalBase.Text;
        }

        private void OnCharacterChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
            {
                // Index 0 is the blank entry added in OnLoad, so it clears the legal character.
                if (cbbLegalCharacter.SelectedIndex > 0 && cbbLegalCharacter.SelectedItem != null)
                    SelectedText.LegalCharacter = ((XDomainValue)cbbLegalCharacter.SelectedItem).Value;
                else
                    SelectedText.LegalCharacter = null;
            }
        }

        /// <summary>
        /// Typing text makes the entry plain text: the reference is dropped and the list preview
        /// shows the full text.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
            {
                SelectedText.Text = edtText.Text;
                SelectedText.Reference = null;

                lvTexts.Items[TextEntities.IndexOf(SelectedText)].SubItems[1].Text = (String.IsNullOrEmpty(SelectedText.Text)) ? string.Empty : SelectedText.Text;
            }
        }
        #endregion

        #region Windows Code

        private System.ComponentModel.IContainer components = null;
        private SplitContainer splContainer;
        private ListView lvTexts;
        private ColumnHeader colKey;
        private ColumnHeader colText;
        private DataGridView datValues;
        private ComboBox cbbLegalCharacter;
        private TextBox edtKey;
        private TextBox edtLegalBase;
        private Label txtKey;
        private Label txtLegalBase;
        private Label txtLegalCharacter;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colValue;
        private DataGridViewTextBoxColumn colDesc;
        private SplitButton pbAdd;
        private Button pbDel;
        private ContextMenuStrip ctxMenu;
        private ToolStripMenuItem mnuTxt;
        private ToolStripMenuItem mnuRef;
        private TextBox edtText;
        private Button pbUp;
        private Button pbDown;
        private ToolTip toolTip;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, sets their layout and hooks up every event handler used above. The
        /// text box and the grid are placed at the same position and size in the right panel of the
        /// split container.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(XTextDialog));
            splContainer = new SplitContainer();
            lvTexts = new ListView();
            colKey = new ColumnHeader();
            colText = new ColumnHeader();
            datValues = new DataGridView();
            colName = new DataGridViewTextBoxColumn();
            colValue = new DataGridViewTextBoxColumn();
            colDesc = new DataGridViewTextBoxColumn();
            edtText = new TextBox();
            txtKey = new Label();
            edtKey = new TextBox();
            txtLegalBase = new Label();
            edtLegalBase = new TextBox();
            txtLegalCharacter = new Label();
            cbbLegalCharacter = new ComboBox();
            pbAdd = new SplitButton();
            ctxMenu = new ContextMenuStrip(components);
            mnuTxt = new ToolStripMenuItem();
            mnuRef = new ToolStripMenuItem();
            pbDel = new Button();
            pbUp = new Button();
            pbDown = new Button();
            toolTip = new ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)splContainer).BeginInit();
            splContainer.Panel1.SuspendLayout();
            splContainer.Panel2.SuspendLayout();
            splContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)datValues).BeginInit();
            ctxMenu.SuspendLayout();
            SuspendLayout();
            //
            // pbHelp
            //
            pbHelp.Location = new System.Drawing.Point(629, 383);
            //
            // pbCancel
            //
            pbCancel.Location = new System.Drawing.Point(535, 383);
            //
            // pbAccept
            //
            pbAccept.Location = new System.Drawing.Point(441, 383);
            //
            // splContainer
            //
            splContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splContainer.Location = new System.Drawing.Point(12, 12);
            splContainer.Name = "splContainer";
            //
            // splContainer.Panel1
            //
            splContainer.Panel1.Controls.Add(lvTexts);
            //
            // splContainer.Panel2
            //
            splContainer.Panel2.Controls.Add(datValues);
            splContainer.Panel2.Controls.Add(edtText);
            splContainer.Panel2.Controls.Add(txtKey);
            splContainer.Panel2.Controls.Add(edtKey);
            splContainer.Panel2.Controls.Add(txtLegalBase);
            splContainer.Panel2.Controls.Add(edtLegalBase);
            splContainer.Panel2.Controls.Add(txtLegalCharacter);
            splContainer.Panel2.Controls.Add(cbbLegalCharacter);
            splContainer.Size = new System.Drawing.Size(705, 365);
            splContainer.SplitterDistance = 250;
            splContainer.TabIndex = 3;
            //
            // lvTexts
            //
            lvTexts.Columns.AddRange(new ColumnHeader[] { colKey, colText });
            lvTexts.Dock = DockStyle.Fill;
            lvTexts.FullRowSelect = true;
            lvTexts.HideSelection = false;
            lvTexts.LabelWrap = false;
            lvTexts.Location = new System.Drawing.Point(0, 0);
            lvTexts.MultiSelect = false;
            lvTexts.Name = "lvTexts";
            lvTexts.Size = new System.Drawing.Size(250, 365);
            lvTexts.TabIndex = 0;
            lvTexts.UseCompatibleStateImageBehavior = false;
            lvTexts.View = View.Details;
            lvTexts.SelectedIndexChanged += new EventHandler(OnSelChanged);
            lvTexts.SizeChanged += new EventHandler(OnSizeChanged);
            lvTexts.DoubleClick += new EventHandler(OnDblClicked);
            lvTexts.KeyDown += new KeyEventHandler(OnKeyDown);
            //
            // colKey
            //
            colKey.Text = "Schlüssel";
            //
            // colText
            //
            colText.Text = "Text";
            colText.Width = 204;
            //
            // datValues
            //
            datValues.AllowUserToAddRows = false;
            datValues.AllowUserToDeleteRows = false;
            datValues.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            datValues.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            datValues.Columns.AddRange(new DataGridViewColumn[] { colName, colValue, colDesc });
            datValues.Location = new System.Drawing.Point(3, 98);
            datValues.MultiSelect = false;
            datValues.Name = "datValues";
            datValues.SelectionMode = DataGridViewSelectionMode.CellSelect;
            datValues.Size = new System.Drawing.Size(441, 264);
            datValues.TabIndex = 0;
            datValues.CellBeginEdit += new DataGridViewCellCancelEventHandler(OnBeginEdit);
            datValues.CellEndEdit += new DataGridViewCellEventHandler(OnEndEdit);
            datValues.ColumnWidthChanged += new DataGridViewColumnEventHandler(OnChangeColWidth);
            datValues.DataError += new DataGridViewDataErrorEventHandler(OnDataError);
            datValues.RowHeightChanged += new DataGridViewRowEventHandler(OnRowHeightChanged);
            //
            // colName
            //
            colName.Frozen = true;
            colName.HeaderText = "Eigenschaft";
            colName.Name = "colName";
            colName.Width = 130;
            //
            // colValue
            //
            colValue.Frozen = true;
            colValue.HeaderText = "Wert";
            colValue.Name = "colValue";
            colValue.Width = 130;
            //
            // colDesc
            //
            colDesc.Frozen = true;
            colDesc.HeaderText = "Beschreibung";
            colDesc.Name = "colDesc";
            colDesc.Width = 300;
            //
            // edtText
            //
            edtText.AcceptsReturn = true;
            edtText.AcceptsTab = true;
            edtText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            edtText.HideSelection = false;
            edtText.Location = new System.Drawing.Point(3, 98);
            edtText.Multiline = true;
            edtText.Name = "edtText";
            edtText.ScrollBars = ScrollBars.Both;
            edtText.Size = new System.Drawing.Size(441, 264);
            edtText.TabIndex = 0;
            edtText.TextChanged += new EventHandler(OnTextChanged);
            //
            // txtKey
            //
            txtKey.AutoSize = true;
            txtKey.Location = new System.Drawing.Point(9, 6);
            txtKey.Name = "txtKey";
            txtKey.Size = new System.Drawing.Size(57, 13);
            txtKey.TabIndex = 0;
            txtKey.Text = "Schlüssel:";
            //
            // edtKey
            //
            edtKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            edtKey.Location = new System.Drawing.Point(141, 3);
            edtKey.Name = "edtKey";
            edtKey.Size = new System.Drawing.Size(303, 22);
            edtKey.TabIndex = 3;
            edtKey.TextChanged += new EventHandler(OnKeyChanged);
            //
            // txtLegalBase
            //
            txtLegalBase.AutoSize = true;
            txtLegalBase.Location = new System.Drawing.Point(9, 34);
            txtLegalBase.Name = "txtLegalBase";
            txtLegalBase.Size = new System.Drawing.Size(98, 13);
            txtLegalBase.TabIndex = 1;
            txtLegalBase.Text = "Rechtsgrundlage:";
            //
            // edtLegalBase
            //
            edtLegalBase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            edtLegalBase.Location = new System.Drawing.Point(141, 31);
            edtLegalBase.Name = "edtLegalBase";
            edtLegalBase.Size = new System.Drawing.Size(303, 22);
            edtLegalBase.TabIndex = 4;
            edtLegalBase.TextChanged += new EventHandler(OnLegalBaseChanged);
            //
            // txtLegalCharacter
            //
            txtLegalCharacter.AutoSize = true;
            txtLegalCharacter.Location = new System.Drawing.Point(9, 62);
            txtLegalCharacter.Name = "txtLegalCharacter";
            txtLegalCharacter.Size = new System.Drawing.Size(92, 13);
            txtLegalCharacter.TabIndex = 2;
            txtLegalCharacter.Text = "Rechtscharakter:";
            //
            // cbbLegalCharacter
            //
            cbbLegalCharacter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbbLegalCharacter.DropDownStyle = ComboBoxStyle.DropDownList;
            cbbLegalCharacter.FormattingEnabled = true;
            cbbLegalCharacter.Location = new System.Drawing.Point(141, 59);
            cbbLegalCharacter.Name = "cbbLegalCharacter";
            cbbLegalCharacter.Size = new System.Drawing.Size(303, 21);
            cbbLegalCharacter.TabIndex = 5;
            cbbLegalCharacter.SelectedIndexChanged += new EventHandler(OnCharacterChanged);
            //
            // pbAdd
            //
            pbAdd.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            pbAdd.Location = new System.Drawing.Point(12, 384);
            pbAdd.Menu = ctxMenu;
            pbAdd.Name = "pbAdd";
            pbAdd.Size = new System.Drawing.Size(88, 23);
            pbAdd.TabIndex = 5;
            pbAdd.Text = "Neu...";
            toolTip.SetToolTip(pbAdd, "Neuer Texteintrag");
            pbAdd.UseVisualStyleBackColor = true;
            pbAdd.Click += new EventHandler(OnAdd);
            //
            // ctxMenu
            //
            ctxMenu.Items.AddRange(new ToolStripItem[] { mnuTxt, mnuRef });
            ctxMenu.Name = "ctxMenu";
            ctxMenu.Size = new System.Drawing.Size(162, 48);
            //
            // mnuTxt
            //
            mnuTxt.Image = (System.Drawing.Image)resources.GetObject("mnuTxt.Image");
            mnuTxt.Name = "mnuTxt";
            mnuTxt.Size = new System.Drawing.Size(161, 22);
            mnuTxt.Text = "Text";
            mnuTxt.Click += new EventHandler(OnAdd);
            //
            // mnuRef
            //
            mnuRef.Image = (System.Drawing.Image)resources.GetObject("mnuRef.Image");
            mnuRef.Name = "mnuRef";
            mnuRef.Size = new System.Drawing.Size(161, 22);
            mnuRef.Text = "externe Referenz";
            mnuRef.Click += new EventHandler(OnAdd);
            //
            // pbDel
            //
            pbDel.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            pbDel.Location = new System.Drawing.Point(106, 384);
            pbDel.Name = "pbDel";
            pbDel.Size = new System.Drawing.Size(88, 23);
            pbDel.TabIndex = 4;
            pbDel.Text = "Löschen";
            toolTip.SetToolTip(pbDel, "Texteintrag löschen");
            pbDel.UseVisualStyleBackColor = true;
            pbDel.Click += new EventHandler(OnDel);
            //
            // pbUp
            //
            pbUp.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            pbUp.FlatAppearance.BorderSize = 0;
            pbUp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(229, 241, 251);
            pbUp.FlatStyle = FlatStyle.Flat;
            pbUp.Image = (System.Drawing.Image)resources.GetObject("pbUp.Image");
            pbUp.Location = new System.Drawing.Point(200, 384);
            pbUp.Name = "pbUp";
            pbUp.Size = new System.Drawing.Size(23, 23);
            pbUp.TabIndex = 6;
            toolTip.SetToolTip(pbUp, "Nach oben");
            pbUp.UseVisualStyleBackColor = true;
            pbUp.Click += new EventHandler(OnUp);
            //
            // pbDown
            //
            pbDown.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            pbDown.FlatAppearance.BorderSize = 0;
            pbDown.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(229, 241, 251);
            pbDown.FlatStyle = FlatStyle.Flat;
            pbDown.Image = (System.Drawing.Image)resources.GetObject("pbDown.Image");
            pbDown.Location = new System.Drawing.Point(226, 384);
            pbDown.Name = "pbDown";
            pbDown.Size = new System.Drawing.Size(23, 23);
            pbDown.TabIndex = 6;
            toolTip.SetToolTip(pbDown, "Nach unten");
            pbDown.UseVisualStyleBackColor = true;
            pbDown.Click += new EventHandler(OnDown);
            //
            // XTextDialog
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(729, 419);
            Controls.Add(pbDown);
            Controls.Add(pbUp);
            Controls.Add(pbAdd);
            Controls.Add(splContainer);
            Controls.Add(pbDel);
            this.MinimumSize = new System.Drawing.Size(600, 400);
            Name = "XTextDialog";
            Text = "XP_TextAbschnitt";
            Load += new EventHandler(OnLoad);
            Controls.SetChildIndex(pbDel, 0);
            Controls.SetChildIndex(splContainer, 0);
            Controls.SetChildIndex(pbAdd, 0);
            Controls.SetChildIndex(pbHelp, 0);
            Controls.SetChildIndex(pbCancel, 0);
            Controls.SetChildIndex(pbAccept, 0);
            Controls.SetChildIndex(pbUp, 0);
            Controls.SetChildIndex(pbDown, 0);
            splContainer.Panel1.ResumeLayout(false);
            splContainer.Panel2.ResumeLayout(false);
            splContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)splContainer).EndInit();
            splContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)datValues).EndInit();
            ctxMenu.ResumeLayout(false);
            ResumeLayout(false);
        }

#endregion
    }
}
