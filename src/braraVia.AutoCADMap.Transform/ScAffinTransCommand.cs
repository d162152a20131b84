using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace braraVia.AutoCADMap.Transform
{
/// <summary>
/// The start of the affine transformation: shows the dialog and lists the vectors it accepted.
/// </summary>
public class ScAffinTransCommand
  {
  [CommandMethod("ScAffinTrans")]
  public static void ScAffinTrans()
    {
    Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
    using(ScAffinTransDialog dlg = new ScAffinTransDialog())
      {
      if(Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg) != DialogResult.OK) return;
      foreach(TransformVector v in dlg.Reader.Vectors)
        ed.WriteMessage("\n{0} -> {1}: {2:0.###}",v.Source,v.Target,v.Length);
      ed.WriteMessage("\n{0} Transformationsvektoren\n",dlg.Reader.Vectors.Count);
      }
    }
  }
}
