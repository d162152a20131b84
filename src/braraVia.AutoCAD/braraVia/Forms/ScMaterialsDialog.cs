/*
 * The dialog lists the drawing's materials, leaving out BYBLOCK, BYLAYER and GLOBAL, sorted by
 * name and shown in a MaterialListBox. ReadMaterials refills the list and runs on Load. SelectItem
 * sets the selection. A double-click on a selected entry closes the dialog with OK, and the caller
 * can then read SelectedItem. The add button creates a new material from a JPEG or PNG image under
 * a name that no material already has. MaterialListBox draws each entry as a bold name, its source
 * file and a 50x50 thumbnail, which it caches until the control is disposed.
 */
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using Autodesk.AutoCAD.DatabaseServices;
using OpenFileDialog = Autodesk.AutoCAD.Windows.OpenFileDialog;

namespace braraVia.Forms
{
	public partial class ScMaterialsDialog : StdModal
	{
		public ListBox.ObjectCollection Items => MaterialList.Items;

		public object SelectedItem => MaterialList.SelectedItem;

		public ScMaterialsDialog()
		{
			InitializeComponent();
		}

		public void ReadMaterials()
		{
			string[] arrDefault = new string[3] { "BYBLOCK", "BYLAYER", "GLOBAL" };
			MaterialList.Items.Clear();
			// Names are upper-cased before the check, so "ByLayer" or "Global" is left out as
			// well.
			IEnumerable<MappingInfo> oList = Materials.GetMaterials(null).Where((MappingInfo oData) => !arrDefault.Contains(oData.Name.ToUpper()));
			object[] oData2 = oList.Cast<object>().ToArray();
			MaterialList.Items.AddRange(oData2);
			MaterialList.SortItems();
		}

		public void SelectItem(MappingInfo oInfo)
		{
			MaterialList.SelectedItem = oInfo;
		}

		private void OnInitialize(object sender, EventArgs e)
		{
			ReadMaterials();
		}

		private void OnDblClicked(object sender, EventArgs e)
		{
			// A double-click with no selection does nothing.
			if (MaterialList.SelectedItem != null)
			{
				base.DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnAddImage(object sender, EventArgs e)
		{
			OpenFileDialog.OpenFileDialogFlags oFlags = OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder;
			OpenFileDialog oDlg = new OpenFileDialog("Bild für Fassade wählen", string.Empty, "jpg;png;", "JPEG;PNG", oFlags);
			if (oDlg.ShowDialog() == DialogResult.OK)
			{
				ImageData oData = new ImageData(oDlg.Filename);
				string strName = TextInput.GetText("Neues Material", "Materialname: ", oData.Filename, "", bAllowEmpty: false);
				// A null or empty name ends the handler without creating a material.
				if (string.IsNullOrEmpty(strName))
				{
					return;
				}
				// The name check ignores case and runs against every material, including the
				// default ones hidden from the list. For example, "global" is refused even though
				// no entry shows it.
				if (!Materials.GetMaterials(null).Select((MappingInfo oMat) => oMat.Name.ToUpper()).Contains(strName.ToUpper()))
				{
					ObjectId nMatId = Materials.Create(strName, oData, Autodesk.AutoCAD.GraphicsInterface.Projection.Planar);
					// ObjectId.Null is taken as a failed creation and reported. Otherwise the new
					// entry is added, the list is re-sorted and the new entry is selected.
					if (nMatId != ObjectId.Null)
					{
						MappingInfo oInfo = new MappingInfo(strName, oDlg.Filename, nMatId);
						MaterialList.Items.Add(oInfo);
						MaterialList.SortItems();
						MaterialList.SelectedItem = oInfo;
					}
					else
					{
						MessageBox.Show("Ich konnte das Material \"" + strName + "\" nicht anlegen, " + ScProduct.ScUserName + "!", "Neues Material", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
				}
				else
				{
					MessageBox.Show("Es existiert bereits ein Material mit dem Namen \"" + strName + "\", " + ScProduct.ScUserName + "!", "Neues Material", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}
	}

	public class MaterialListBox : ListBox
	{
		/// <summary>
		/// Thumbnails are looked up by MappingInfo as the key. Entries are not removed when items
		/// leave the list, only in ClearCache.
		/// </summary>
		private Dictionary<MappingInfo, Image> images = new Dictionary<MappingInfo, Image>();

		public void SortItems()
		{
			// The selection is saved first because Items.Clear resets it. After the refill it is
			// restored to the same object.
			object oValue = base.SelectedItem;
			List<MappingInfo> oItems = new List<MappingInfo>();
			oItems.AddRange(base.Items.Cast<MappingInfo>());
			// Both names are upper-cased before comparing, so "apple" and "Apple" sort next to
			// each other.
			oItems.Sort((MappingInfo o1, MappingInfo o2) => o1.Name.ToUpper().CompareTo(o2.Name.ToUpper()));
			base.Items.Clear();
			object[] oData = oItems.Cast<object>().ToArray();
			base.Items.AddRange(oData);
			if (oValue != null)
			{
				base.SelectedItem = oValue;
			}
		}

		private void ClearCache()
		{
			// The entries are copied first because removing keys while enumerating the dictionary
			// itself would throw.
			List<KeyValuePair<MappingInfo, Image>> oList = images.ToList();
			foreach (KeyValuePair<MappingInfo, Image> oData in oList)
			{
				images.Remove(oData.Key);
				oData.Value.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The cache is cleared whether or not disposing is true.
			ClearCache();
			base.Dispose(disposing);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			object oData = null;
			// The index can be -1, for example when the list is empty. In that case only the
			// background and the focus rectangle are drawn.
			if (base.Items.Count > 0 && e.Index >= 0)
			{
				oData = base.Items[e.Index];
			}
			if (oData != null && oData is MappingInfo)
			{
				MappingInfo oInfo = (MappingInfo)oData;
				Font oFont = new Font(e.Font, FontStyle.Bold);
				e.DrawBackground();
				// Text starts 60 pixels right to leave room for the 50-pixel thumbnail. The second
				// line sits 25 pixels lower so both lines fit the item height of 50.
				e.Graphics.DrawString(oInfo.Name, oFont, new SolidBrush(e.ForeColor), new PointF(e.Bounds.Left + 60, e.Bounds.Top + 2));
				e.Graphics.DrawString(oInfo.SourceFile, e.Font, new SolidBrush(e.ForeColor), new PointF(e.Bounds.Left + 60, e.Bounds.Top + 25 + 2));
				Image oImg = null;
				if (images.ContainsKey(oInfo))
				{
					oImg = images[oInfo];
				}
				else
				{
					using Image oLoad = oInfo.GetImage();
					// The loaded image is disposed once scaling is done. Only the scaled copy is
					// cached and redrawn on later paints.
					oImg = ImageFile.ScaleProportionally(oLoad, 50, 50);
					images.Add(oInfo, oImg);
				}
				e.Graphics.DrawImage(oImg, e.Bounds.X, e.Bounds.Top, 50, 50);
				e.DrawFocusRectangle();
				return;
			}
			e.DrawBackground();
			e.DrawFocusRectangle();
		}
	}
}
