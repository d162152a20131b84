using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;

namespace braraVia.Forms
{
    public partial class StatisticDetails : UserControl
    {
        /// <summary>The list and the rows a batch edit such as ChangePrimitiveType works on.</summary>
        private StatisticDetails ic;
        private ListView.SelectedListViewItemCollection oColl;

        /// <summary>The drawing new objects of the edit tools go to: the active one.</summary>
        private Document NewDocument => Docs.CurrentDoc;

        /// <summary>
        /// Runs an edit of the selected rows in one locked transaction with the progress bar, then
        /// rebuilds the tree if objects were removed on the way.
        /// </summary>
        private void ExecAsTransaction(TransactionHandler oHandler)
        {
            ic = this;
            oColl = lstObjectList.SelectedItems;
            pgProgress.Minimum = 0; pgProgress.Value = 0; pgProgress.Maximum = oColl.Count + 1; pgProgress.Visible = true;
            _SuppressRebuildTree = true; _HasDeletedObjects = false;
            using (Docs.CurrentDoc.LockDocument())
                TransactionHelper.Run(oHandler);
            if (_HasDeletedObjects) { _SuppressRebuildList = true; RebuildTree(true); _SuppressRebuildList = false; }
            _SuppressRebuildTree = false; _HasDeletedObjects = false;
            pgProgress.Value = 0; pgProgress.Visible = false;
            UpdateStatus();
            AcadApp.SetFocusToAutoCAD();
        }

        private ObjectIdCollection GetObjects(ListView.SelectedListViewItemCollection lstItems)
        {
            var oRet = new ObjectIdCollection();
            foreach (ListViewItem oItem in new System.Collections.ArrayList(lstItems))
                if (GetObject(oItem) is ObjectId oId) oRet.Add(oId);
            return oRet;
        }

        /// <summary>Makes the objects of the selected rows the drawing's selection.</summary>
        private void _SelectObjects()
        {
            var oIds = GetObjects(lstObjectList.SelectedItems);
            var arrIds = new ObjectId[oIds.Count];
            oIds.CopyTo(arrIds, 0);
            Docs.CurrentDoc.Editor.SetImpliedSelection(arrIds);
        }
    }
}
