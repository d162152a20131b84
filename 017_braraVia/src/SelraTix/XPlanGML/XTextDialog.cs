/*
 * Edits an ordered list of text entries held in TextEntities, where each entry is either plain
 * text or an external reference. The list view on the left mirrors TextEntities index for index:
 * every add, delete and move changes both at the same position, so
 * TextEntities.IndexOf(SelectedText) also addresses the list view item. Selecting an item loads
 * its fields into the editors on the right while init is set, which keeps the change handlers from
 * writing back during loading. After that, every edit is written straight into SelectedText. A
 * reference entry is shown as a grid of the reference feature class's attributes, with a date
 * picker laid over the "datum" value cell. OnLoad must run first, because it fills the domain
 * lists that later handlers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.Controls;
using braraVia.SelraTix;
using System.Globalization;
using System.Drawing;
using braraVia.Forms;

namespace braraVia.SelraTix.XPlanGML
{
    public partial class XTextDialog : StdModal
    {
        /// <summary>
        /// Matches an optional "§" with optional whitespace, then digits, an optional dot with
        /// digits, and one optional word character. For example, "§ 3a" gives pre "§ ", num "3" and
        /// app "a". The match is not anchored, so the first such run anywhere in the key is used.
        /// </summary>
        private const string pattern = "(?<pre>§\\s?)?(?<num>\\d+)(?<dec>\\.\\d+)?(?<app>\\w)?";

        #region Properties

        /// <summary>
        /// The name of the reference class depends on the schema release: below 5 it is
        /// "XP_ExterneReferenz", otherwise "XP_SpezExterneReferenz". The result is null if the
        /// schema has no feature of that name, and OnSelChanged iterates its Attributes.
        /// </summary>
        private XFeature ReferenceFeatureClass
        {
            get
            {
                return TextEntities.Schema.Features.FirstOrDefault(f => f.Name == (TextEntities.Schema.Release < 5 ? "XP_ExterneReferenz" : "XP_SpezExterneReferenz"));
            }
        }

        /// <summary>
        /// Both domains are loaded in OnLoad. GetCell uses them to fill combo cells, and OnEndEdit
        /// maps a chosen display text back to a typ value.
        /// </summary>
        private XDomainValues refstates;
        private XDomainValues reftypes;
        /// <summary>
        /// This is set only when the feature class has a "rechtscharakter" attribute with a domain
        /// id.
        /// </summary>
        private XDomainValues LegalCharacterList { get; set; }

        /// <summary>
        /// This is true while the code itself fills the editors or resizes the date row, so the
        /// change handlers skip writing into SelectedText or reacting again.
        /// </summary>
        private bool init;

        private bool UseLegalBase
        {
            get { return TextEntities.TextType == XTextType.Planinhalt; }
        }

        /// <summary>
        /// The legal character needs both a Planinhalt text type and schema release 5 or higher.
        /// </summary>
        private bool UseLegalCharacter
        {
            get { return UseLegalBase && TextEntities.Schema.Release >= 5; }
        }

        /// <summary>
        /// A caller may preset this before showing the dialog, and OnLoad then selects it. A
        /// double-click sets it and closes with OK. It becomes null when the list selection is not
        /// a single tagged item.
        /// </summary>
        public XTextEntity SelectedText { get; set; }

        /// <summary>
        /// If this is still null at load, it is replaced by a new empty collection.
        /// </summary>
        public XTextEntities TextEntities { get; set; }

        #endregion

        public XTextDialog()
        {
            InitializeComponent();
            // Image 0 is the text icon and image 1 is the reference icon, matching the image index
            // chosen in AddLvItem.
            this.lvTexts.SmallImageList = new ImageList();
            this.lvTexts.SmallImageList.Images.Add(braraVia.Properties.Resources.icoText);
            this.lvTexts.SmallImageList.Images.Add(braraVia.Properties.Resources.icoXref);
            // These buttons stay disabled until OnSelChanged sees exactly one selected item.
            pbUp.Enabled = false;
            pbDown.Enabled = false;
            pbDel.Enabled = false;
        }

        /// <summary>
        /// Appends at the end, so callers must add entities in the same order as TextEntities to
        /// keep the index mirror. Tag carries the entity for OnSelChanged and OnDblClicked.
        /// </summary>
        private void AddLvItem(XTextEntity xent)
        {
            ListViewItem item = new ListViewItem(new string[] { xent.Key, GetContent(xent) }, xent.IsReference ? 1 : 0) { Tag = xent };
            lvTexts.Items.Add(item);
        }

        /// <summary>
        /// Creates a new entry and derives its key from the last key read before AddNew. With an
        /// empty collection the key is "0", which the increment turns into "1". "§ 7" becomes "§
        /// 8", and a key without digits falls back to Count + 1, with Count read after AddNew.
        /// </summary>
        private void CreateLvItem(bool asReference = false)
        {
            string key = "0";
            if (TextEntities.Count > 0) key = TextEntities.Last().Key;
            XTextEntity xent = TextEntities.AddNew();
            if (asReference)
            {
                // A reference entry carries no text. The second argument is true for release 5 or
                // higher.
                xent.Text = null;
                xent.Reference = new XReference(TextEntities.Schema, TextEntities.Schema.Release >= 5);
            }
            // look for a useful key in the previous entry
            if (TextEntities.Count > 0 && !string.IsNullOrEmpty(key))
            {
                // Each regex step below works on the previous key, not on the new entry's own key.
                Match m = Regex.Match(key, pattern);
                if (m.Success)
                {
                    var pre = m.Groups["pre"];
                    var num = m.Groups["num"];
                    var dec_ = m.Groups["dec"];
                    var app = m.Groups["app"];

                    // Optional groups that did not take part in the match have an empty Value, so
                    // the concatenation below simply leaves them out.
                    string value_pre = pre != null ? pre.Value : string.Empty;
                    string value_num = num != null ? num.Value : string.Empty;
                    string value_dec = dec_ != null ? dec_.Value : string.Empty;
                    string value_app = app != null ? app.Value : string.Empty;

                    if (!string.IsNullOrEmpty(value_num) && !string.IsNullOrEmpty(value_dec))
                    {
                        // Numbers with a decimal part step by 0.1 at invariant culture, so "§
                        // 3.1a" becomes "§ 3.2a". The result is split at the dot again; a whole
                        // result such as 3.9 + 0.1 = "4" has no dot and is given a ".0" part
                        // before the split.
                        double newDec = double.Parse(value_num + value_dec, NumberStyles.Number, CultureInfo.InvariantCulture);
                        string newVal = (newDec + 0.1).ToString(CultureInfo.InvariantCulture);
                        int pos = newVal.IndexOf('.');
                        if (pos < 0)
                        {
                            newVal += ".0";
                            // pos now points at the added dot. For example, "4" becomes "4.0" with
                            // length 3, so pos is 1, giving num "4" and dec ".0".
                            pos = newVal.Length - 2;
                        }
                        value_num = newVal.Substring(0, pos);
                        value_dec = newVal.Substring(pos);
                    }
                    else if (!string.IsNullOrEmpty(value_num))
                        value_num = (int.Parse(value_num) + 1).ToString();
                    // The prefix and suffix are kept as they were. For example, "§ 12b" becomes "§
                    // 13b".
                    xent.Key = value_pre + value_num + value_dec + value_app;
                }
                else
                    xent.Key = (TextEntities.Count + 1).ToString();
            }
            // The new entity sits at index Count - 1 in TextEntities, which is where AddLvItem
            // appends it. Selecting it fires OnSelChanged, which loads it into the editors.
            AddLvItem(xent);
            // select the new item
            lvTexts.SelectedIndices.Add(TextEntities.Count - 1);
        }

        /// <summary>
        /// Removes the selected entry after a confirmation. The same index is removed from
        /// TextEntities and from the list view, then the next entry is selected. For example, with
        /// 3 entries, deleting index 2 leaves pos 2, which is not below Count 2, so index 1 is
        /// selected.
        /// </summary>
        private void Delete()
        {
            if (SelectedText != null)
            {
                if (MsgBox.Ask("Wollen Sie wirklich den markierten Eintrag entfernen?", "Text löschen"))
                {
                    // The index must be read before Remove, because it is also the list view
                    // position.
                    int pos = TextEntities.IndexOf(SelectedText);
                    TextEntities.Remove(SelectedText);
                    lvTexts.Items.RemoveAt(pos);
                    if (TextEntities.Count > 0)
                    {
                        if (pos < TextEntities.Count)
                            lvTexts.SelectedIndices.Add(pos);
                        else
                            lvTexts.SelectedIndices.Add(TextEntities.Count - 1);
                    }
                    else
                    {
                        // SelectedText is cleared before the editors are emptied, so their change
                        // handlers find it null and write nothing back.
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
        }

        /// <summary>
        /// Uses the item's ToString and keeps at most its first 100 characters for the list column.
        /// </summary>
        private string GetContent(XTextItem xent)
        {
            string val = xent.ToString();
            // truncate long texts
            if (!string.IsNullOrEmpty(val) && val.Length > 100)
                val = val.Substring(0, 100);
            return val;
        }

        /// <summary>
        /// dir -2 moves the entry to the top, -1 up one, +1 down one and +2 to the bottom. The
        /// entry is first removed from both lists and then reinserted at the same new index in
        /// both.
        /// </summary>
        private void MoveText(int dir)
        {
            if (SelectedText != null)
            {
                int pos = TextEntities.IndexOf(SelectedText);
                var item = lvTexts.Items[pos];
                TextEntities.RemoveAt(pos);
                lvTexts.Items.RemoveAt(pos);
                switch (dir)
                {
                    case -2:
                        lvTexts.Items.Insert(0, item);
                        TextEntities.Insert(0, SelectedText);
                        pos = 0;
                        break;
                    case -1:
                        // At the top, pos is clamped to 0, so the entry goes back where it was.
                        pos -= 1;
                        if (pos < 0) pos = 0;
                        lvTexts.Items.Insert(pos, item);
                        TextEntities.Insert(pos, SelectedText);
                        break;
                    case +1:
                        pos += 1;
                        // Count has already dropped by one after the removal. For example, moving
                        // index 2 of 3 down gives pos 3, which is at least Count 2, so the entry
                        // is appended.
                        if (pos >= TextEntities.Count)
                        {
                            lvTexts.Items.Add(item);
                            TextEntities.Add(SelectedText);
                            pos = lvTexts.Items.Count - 1;
                        }
                        else
                        {
                            lvTexts.Items.Insert(pos, item);
                            TextEntities.Insert(pos, SelectedText);
                            lvTexts.SelectedIndices.Add(pos);
                        }
                        break;
                    case +2:
                        lvTexts.Items.Add(item);
                        TextEntities.Add(SelectedText);
                        pos = lvTexts.Items.Count - 1;
                        break;
                    default:
                        pos = -1;
                        break;
                }
                if (pos >= 0)
                {
                    // The selection is cleared and set again so that the moved item ends up as the
                    // only selected one.
                    lvTexts.SelectedIndices.Clear();
                    lvTexts.SelectedIndices.Add(pos);
                }
            }
        }

        /// <summary>
        /// The empty first item lets the user clear the value. A value is preset only when it is
        /// non-empty.
        /// </summary>
        private DataGridViewComboBoxCell CreateCombo(string[] values, string value = null)
        {
            DataGridViewComboBoxCell cbx = new DataGridViewComboBoxCell();
            cbx.Items.Add(string.Empty);
            cbx.Items.AddRange(values);
            if (!string.IsNullOrEmpty(value))
                cbx.Value = value;
            cbx.FlatStyle = FlatStyle.Flat;
            return cbx;
        }

        /// <summary>
        /// Items show each domain value's ToString, and a stored value is translated to its display
        /// text by matching on v.Value.
        /// </summary>
        private DataGridViewComboBoxCell CreateCombo(XDomainValues values, string value = null)
        {
            DataGridViewComboBoxCell cbx = new DataGridViewComboBoxCell();
            cbx.Items.Add(string.Empty);
            cbx.Items.AddRange(values.Select(v => v.ToString()).ToArray());
            if (!string.IsNullOrEmpty(value))
                cbx.Value = values.FirstOrDefault(v => v.Value == value).ToString();
            cbx.FlatStyle = FlatStyle.Flat;
            return cbx;
        }

        private DataGridViewTextBoxCell CreateTextbox(string value = null)
        {
            DataGridViewTextBoxCell txt = new DataGridViewTextBoxCell();
            if (!string.IsNullOrEmpty(value))
                txt.Value = value;
            return txt;
        }

        /// <summary>
        /// Builds the typed value cell for one reference attribute, preloaded from
        /// SelectedText.Reference. It returns null when there is no reference or the name is not
        /// listed. The names must match the switch in OnEndEdit. "datum" gets a plain text cell,
        /// over which the date picker is laid.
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
            }
            return null;
        }

        private void HideShowControls()
        {
            // Every term that reads SelectedText follows visible with &&, so a null SelectedText
            // is never dereferenced. The text box and the grid share the same location and size,
            // and at most one of them is shown.
            bool visible = SelectedText != null;
            txtKey.Visible = visible;
            edtKey.Visible = visible;
            txtLegalBase.Visible = visible && UseLegalBase;
            edtLegalBase.Visible = visible && UseLegalBase;
            txtLegalCharacter.Visible = visible && UseLegalCharacter;
            cbbLegalCharacter.Visible = visible && UseLegalCharacter;
            edtText.Visible = visible && !SelectedText.IsReference;
            datValues.Visible = visible && SelectedText.IsReference;
        }

        #region Date

        /// <summary>
        /// The picker is created on the first reference selection and then reused as a child of the
        /// grid. datePickerRow is the grid row index of the "datum" attribute in the current grid.
        /// </summary>
        private braraVia.Controls.FlatDateTimePicker datePicker;
        private int datePickerRow;

        private void ResizeDatePicker()
        {
            if (datePicker != null)
            {
                // Column 1 is the value column, and cutOverflow true limits the rectangle to the
                // visible part of the cell.
                Rectangle rc = datValues.GetCellDisplayRectangle(1, datePickerRow, true);
                datePicker.Location = rc.Location;
                datePicker.Size = rc.Size;
                // If the picker did not take the cell's height, the row is resized to the picker.
                // init stops OnRowHeightChanged from calling back into this method.
                if (rc.Size.Height != datePicker.Size.Height)
                {
                    init = true;
                    datValues.Rows[datePickerRow].Height = datePicker.Size.Height;
                    init = false;
                }
            }
        }

        #endregion

        #region Events

        private void OnLoad(object sender, EventArgs e)
        {
            // With no collection supplied, an empty Planinhalt collection for a BPlan is used.
            if (TextEntities == null)
                TextEntities = new XTextEntities(null, XTextType.Planinhalt, PlanType.BPlan);
            refstates = TextEntities.Schema.GetDomainValues("XP_ExterneReferenzArt");
            reftypes = TextEntities.Schema.GetDomainValues("XP_ExterneReferenzTyp");
            this.Text = "XPlanGML-Export - Schema-Version " + TextEntities.Schema.ReleaseString + " - " + TextEntities.FeatureClass.Name;
            lvTexts.Items.Clear();
            foreach (var te in TextEntities)
                AddLvItem(te);
            if (UseLegalCharacter)
            {
                cbbLegalCharacter.Items.Clear();
                if (TextEntities.FeatureClass != null && TextEntities.FeatureClass.Attributes.Any(a => a.Name == "rechtscharakter"))
                {
                    XFeatureAttribute attribute = TextEntities.FeatureClass.Attributes["rechtscharakter"];
                    if (attribute != null && attribute.DomainId.HasValue)
                    {
                        LegalCharacterList = TextEntities.Schema.GetDomainValues(attribute.DomainId.Value);
                        // The empty XDomainValue at index 0 stands for no legal character.
                        // OnSelChanged selects it for an empty value, and OnCharacterChanged maps
                        // it to null.
                        cbbLegalCharacter.Items.Add(new XDomainValue());
                        var allResults = LegalCharacterList.Cast<Object>().ToArray();
                        Object[] visibleResults;

                        var planTypeName = Settings.FromDrawing().PlanType.ToString();
                        string ValidAttribCodes = ScProduct.GetUserSettingAsString("XPLAN", "TEXTATTRIBS_" + planTypeName);
                        // On release 6 or higher, a non-empty user setting for the plan type
                        // restricts the list. Only values whose ToString starts with 4 characters
                        // found anywhere in the setting string are kept.
                        if ((TextEntities.Schema.Release >= 6) && (ValidAttribCodes.Length > 0))
                        {
                            visibleResults = allResults
                                .Where(item => ValidAttribCodes.Contains(
                                    item.ToString().Substring(0, 4)))
                                .Cast<Object>().ToArray();
                        } else
                        {
                            visibleResults = allResults;
                        }
                        cbbLegalCharacter.Items.AddRange(visibleResults);
                    }
                }
            }
            if (SelectedText == null && TextEntities.Count > 0)
                SelectedText = TextEntities[0];
            // Adding the selected index fires OnSelChanged, which fills the editors for that
            // entry.
            if (SelectedText != null)
                lvTexts.SelectedIndices.Add(TextEntities.IndexOf(SelectedText));
            HideShowControls();
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // The key column gets 30% of the list width less 24, and the text column twice that.
            // For example, a width of 250 gives round(226 * 0.3) = 68 and 136.
            int w = Convert.ToInt32(Math.Round((lvTexts.Width - 24) * 0.3, 0));
            colKey.Width = w;
            colText.Width = w * 2;
        }

        private void OnChangeColWidth(object sender, DataGridViewColumnEventArgs e)
        {
            // Columns 0 and 1 set the position and width of the value cell that the date picker
            // covers.
            if (e.Column.Index < 2)
                ResizeDatePicker();
        }

        private void OnRowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            // This reacts only to the "datum" row, and not while ResizeDatePicker itself sets the
            // height.
            if (!init && e.Row != null && e.Row.Tag != null && e.Row.Tag is XFeatureAttribute && ((XFeatureAttribute)e.Row.Tag).Name == "datum")
                ResizeDatePicker();
        }

        private void OnSelChanged(object sender, EventArgs e)
        {
            // Editing is enabled only for exactly one selected item that carries an entity in its
            // Tag.
            bool enable = lvTexts.SelectedIndices.Count == 1 && lvTexts.SelectedItems[0].Tag != null;
            pbUp.Enabled = enable;
            pbDown.Enabled = enable;
            pbDel.Enabled = enable;
            if (enable)
            {
                // init stays set until the end of loading. Without it, setting edtText to null
                // would make OnTextChanged drop the entry's Reference, and the other editors would
                // write back stale values.
                init = true;
                SelectedText = (XTextEntity)lvTexts.SelectedItems[0].Tag;
                edtKey.Text = SelectedText.Key;
                if (UseLegalBase)
                {
                    edtLegalBase.Text = SelectedText.LegalBase;
                }
                // The grid is rebuilt for every selection. The picker is hidden and shown again
                // only if the new entry has a "datum" row.
                datValues.Rows.Clear();
                if (datePicker != null)
                    datePicker.Visible = false;
                HideShowControls();
                if (SelectedText.IsReference)
                {
                    edtText.Text = null;
                    foreach (XFeatureAttribute attr in ReferenceFeatureClass.Attributes)
                    {
                        var cell = GetCell(attr);
                        DataGridViewRow row = new DataGridViewRow() { Tag = attr };
                        // Mandatory attributes are marked with a salmon row background.
                        if (attr.IsMandatory)
                            row.DefaultCellStyle.BackColor = Color.Salmon;
                        row.CreateCells(datValues, new object[] { attr.Name, cell.Value, attr.Description });
                        int pos = datValues.Rows.Add(row);
                        // The row is first built with plain cells, then its value cell is replaced
                        // by the typed text or combo cell from GetCell.
                        datValues[1, pos] = cell;
                        if (attr.Name == "datum")
                        {
                            if (datePicker == null)
                            {
                                datePicker = new FlatDateTimePicker();
                                datePicker.CustomFormat = "yyyy-MM-dd";
                                datePicker.Format = DateTimePickerFormat.Custom;
                                datePicker.SaveFormats();
                                datePicker.ValueChanged += OnDateChanged;
                                datValues.Controls.Add(datePicker);
                            }
                            else
                                datePicker.Visible = true;
                            DateTime dat;
                            // Only an exact yyyy-MM-dd date is shown. Anything else leaves the
                            // picker empty.
                            if (!string.IsNullOrEmpty(SelectedText.Reference.Datum) && DateTime.TryParseExact(SelectedText.Reference.Datum, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dat))
                                datePicker.Value = dat;
                            else
                                datePicker.Value = null;
                            datePickerRow = pos;
                            ResizeDatePicker();
                        }
                    }
                }
                else
                    edtText.Text = SelectedText.Text;
                if (UseLegalCharacter)
                {
                    // An empty legal character selects the placeholder at index 0. Otherwise the
                    // item whose domain Value matches is selected.
                    if (string.IsNullOrEmpty(SelectedText.LegalCharacter))
                        cbbLegalCharacter.SelectedIndex = 0;
                    else
                    {
                        foreach (var item in cbbLegalCharacter.Items.Cast<XDomainValue>())
                        {
                            if (item.Value == SelectedText.LegalCharacter)
                            {
                                cbbLegalCharacter.SelectedItem = item;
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

        /// <summary>
        /// Writes the picked date back as yyyy-MM-dd, or null when the picker is empty. It is
        /// skipped while OnSelChanged sets the picker.
        /// </summary>
        private void OnDateChanged(object sender, EventArgs e)
        {
            if (!init && SelectedText != null)
                SelectedText.Reference.Datum = datePicker.Value.HasValue ? datePicker.Value.Value.ToString("yyyy-MM-dd") : null;
        }

        /// <summary>
        /// A double-click accepts the clicked entry and closes the dialog with OK, returning that
        /// entry through SelectedText.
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
            MoveText(+1);
        }

        /// <summary>
        /// Delete removes the entry. Ctrl+N or Ctrl+T adds a text and Ctrl+R or Ctrl+X adds a
        /// reference. Ctrl+Up and Ctrl+Down move one step, and Ctrl+PageUp and Ctrl+PageDown move
        /// to the top or bottom.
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
                        {
                            CreateLvItem();
                            e.Handled = true;
                            break;
                        }
                    case Keys.R:
                    case Keys.X:
                        {
                            CreateLvItem(true);
                            e.Handled = true;
                            break;
                        }
                    case Keys.Up:
                        MoveText(-1);
                        e.Handled = true;
                        break;
                    case Keys.Down:
                        MoveText(+1);
                        e.Handled = true;
                        break;
                    case Keys.PageUp:
                        MoveText(-2);
                        e.Handled = true;
                        break;
                    case Keys.PageDown:
                        MoveText(+2);
                        e.Handled = true;
                        break;
                }
            }
        }

        private void OnAdd(object sender, EventArgs e)
        {
            // The button body and both menu items share this handler, and only mnuRef creates a
            // reference.
            CreateLvItem(sender.Equals(mnuRef));
        }

        private void OnDel(object sender, EventArgs e)
        {
            Delete();
        }

        private void OnBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Only the value column can be edited, while the name and description stay read-only.
            e.Cancel = e.ColumnIndex != 1;
        }

        private void OnEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Writes the edited value cell back into the reference property that matches the row's
            // attribute name. An empty cell is stored as null.
            if (SelectedText != null && e.ColumnIndex == 1 && e.RowIndex >= 0)
            {
                var row = datValues.Rows[e.RowIndex];
                if (row.Tag != null && row.Tag is XFeatureAttribute)
                {
                    string value = null;
                    if (row.Cells[1].Value != null && !string.IsNullOrEmpty(row.Cells[1].Value.ToString()))
                        value = row.Cells[1].Value.ToString();

                    XFeatureAttribute attr = (XFeatureAttribute)row.Tag;
                    switch (attr.Name)
                    {
                        case "georefURL":               SelectedText.Reference.GeorefUrl = value;               break;
                        case "georefMimeType":          SelectedText.Reference.GeorefMimetype = value;          break;
                        case "art":                     SelectedText.Reference.Art = value;                     break;
                        case "informationssystemURL":   SelectedText.Reference.InformationssystemUrl = value;   break;
                        case "referenzName":            SelectedText.Reference.ReferenzName = value;            break;
                        case "referenzURL":             SelectedText.Reference.ReferenzUrl = value;             break;
                        case "referenzMimeType":        SelectedText.Reference.ReferenzMimeType = value;        break;
                        case "beschreibung":            SelectedText.Reference.Beschreibung = value;            break;
                        case "datum":
                            // The date comes from the picker laid over the cell, not from the
                            // cell's own value.
                            SelectedText.Reference.Datum = datePicker.Value.HasValue ? datePicker.Value.Value.ToString("yyyy-MM-dd") : null;
                            break;
                        case "typ":
                            if (string.IsNullOrEmpty(value))
                                SelectedText.Reference.Typ = null;
                            else
                                SelectedText.Reference.Typ = reftypes.FirstOrDefault(t => t.ToString() == value).Value;
                            break;
                    }
                    // The list's text column is refreshed from the updated reference through
                    // GetContent.
                    lvTexts.Items[TextEntities.IndexOf(SelectedText)].SubItems[1].Text = GetContent(SelectedText);
                }
            }
        }

        private void OnDataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError keeps the grid from showing its default error dialog, for example
            // for a combo value that is not among its items.
            e.ToString();
        }

        private void OnKeyChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
            {
                // The key column of the list view is kept in step with the edited key.
                SelectedText.Key = edtKey.Text;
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
                // Index 0 is the empty placeholder, so selecting it or nothing stores null.
                if (cbbLegalCharacter.SelectedIndex > 0 && cbbLegalCharacter.SelectedItem != null)
                    SelectedText.LegalCharacter = ((XDomainValue)cbbLegalCharacter.SelectedItem).Value;
                else
                    SelectedText.LegalCharacter = null;
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (SelectedText != null && !init)
            {
                SelectedText.Text = edtText.Text;
                // Entering text turns the entry into a plain text entry by dropping its reference.
                // The list shows the text as typed, without GetContent's 100-character cut.
                SelectedText.Reference = null;
                lvTexts.Items[TextEntities.IndexOf(SelectedText)].SubItems[1].Text = string.IsNullOrEmpty(SelectedText.Text) ? string.Empty : SelectedText.Text;
            }
        }

        #endregion
    }
}
