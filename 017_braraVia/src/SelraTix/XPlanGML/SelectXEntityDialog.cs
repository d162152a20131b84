/*
 * Lists entities in a modal tree grouped by feature class name, tracks the clicked entity and
 * returns it when the dialog closes with OK. On load, Items are grouped and sorted into parent
 * nodes, and each child node carries one entity in its Tag. Selecting or hovering a child zooms
 * the drawing view to that entity's object and raises Selected or Highlighted. SelectModal
 * creates, shows and disposes the dialog and hands back the chosen entity or null.
 */
#region Usings

using braraVia.AutoCAD;
using braraVia.DataManagement;
using braraVia.DataManagement.GDBDataReferences;
using braraVia.DataManagement.GDBDatasetReference;
using braraVia.Forms;
using braraVia.GeoSpatial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

#endregion Usings

namespace braraVia.SelraTix.XPlanGML
{
	public partial class XEntityDialog : StdModal
	{
		public event EventHandler<XEntityEventArgs> Selected;
		public event EventHandler<XEntityEventArgs> Highlighted;

		public XEntityDialog()
		{
			InitializeComponent();
		}

		public IEnumerable<XEntity> Items { get; set; }
		public XEntity? SelectedEntity { get; private set; }
		private void OnFormLoad(object sender, EventArgs e)
		{
			trvObjects.Nodes.Clear();
			if (Items.Count() > 0)
			{
				List<IGrouping<string, XEntity>> items = new List<IGrouping<string, XEntity>>(Items.GroupBy(v => (string)v.FeatureClass.Name));
				if (items.Count > 0)
				{
					items.Sort((o1, o2) => o1.Key.CompareTo(o2.Key));
					foreach (var item in items)
					{
						List<TreeNode> children = new List<TreeNode>();
						foreach (var subitem in item)
						{
							// A child is labelled with the entity's Id when it has one, otherwise
							// with its object handle in hex, so a handle of 255 shows as "FF".
							TreeNode child = new TreeNode(subitem.HasId ? subitem.Id : subitem.ObjectId.Handle.Value.ToString("X"));
							child.Tag = subitem;
							children.Add(child);
						}
						TreeNode parent = new TreeNode(item.Key, children.ToArray());
						trvObjects.Nodes.Add(parent);
					}
				}
				// Items held at least one entity here, so at least one group node exists, and the
				// first one opens expanded.
				trvObjects.Nodes[0].Expand();
			}
			pbAccept.Enabled = SelectedEntity.HasValue;
			if (Highlighted != null)
			{
				// The Accept and Cancel click handlers are attached only when a Highlighted
				// subscriber is present.
				pbAccept.Click += OnAccept;
				pbCancel.Click += OnCancel;
			}

		}

		private void OnAccept(object sender, EventArgs e)
		{
			if (SelectedEntity.HasValue)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnCancel(object sender, EventArgs e)
		{
			SelectedEntity = null;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void OnSelectEntity(object sender, TreeViewEventArgs e)
		{
			if (e.Node != null && e.Node.Tag != null)
			{
				// Only child nodes carry a Tag, so clicking a group node clears the selection and
				// disables Accept.
				SelectedEntity = (XEntity)e.Node.Tag;
				AutoCAD.View.ZoomToObj(SelectedEntity.Value.ObjectId, 1.1, Highlighted == null);
			}
			else
			{
				SelectedEntity = null;
			}
			if (SelectedEntity.HasValue)
				Selected?.Invoke(this, new XEntityEventArgs(SelectedEntity.Value));
			pbAccept.Enabled = SelectedEntity.HasValue;
		}

		private void OnDblClicked(object sender, EventArgs e)
		{
			if (SelectedEntity.HasValue)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
		{
			if (e.Node != null && e.Node.Tag != null)
			{
                AutoCAD.View.ZoomToObj(((XEntity)e.Node.Tag).ObjectId, 1.1, Highlighted == null);
				// Hovering zooms and notifies without changing SelectedEntity, so Accept still
				// uses the last clicked node.
				Highlighted?.Invoke(this, new XEntityEventArgs((XEntity)e.Node.Tag));
			}
		}

		public static XEntity? SelectModal(IEnumerable<XEntity> items)
		{
			XEntity? result = null;
			using (XEntityDialog dlg = new XEntityDialog())
			{
				dlg.Items = items;
				// Any close other than OK, including Cancel, leaves the result null.
				if (dlg.ShowDialog() == DialogResult.OK)
					result = (XEntity)dlg.SelectedEntity;
			}
			return result;
		}
	}

	public class XEntityEventArgs : EventArgs
	{
		public XEntity Entity { get; private set; }
		public XEntityEventArgs(XEntity entity)
		{
			Entity = entity;
		}
	}
}
