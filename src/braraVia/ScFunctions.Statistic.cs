using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using braraVia.AutoCAD;
using braraVia.Forms;

namespace braraVia
{
    public partial class ScFunctions
    {
        /// <summary>Shows the statistic palette for the current drawing.</summary>
        [CommandMethod("ScStatistic")]
        public static void ScStatistic()
        {
            StatisticPalette.Show(Docs.CurrentDoc);
        }

        /// <summary>Moves the objects selected in the statistic's details to a layer (its layer tool posts this command).</summary>
        [CommandMethod("ScStatisticChangeLayer")]
        public static void ScStatisticChangeLayer()
        {
            PromptResult oRes = Docs.CurrentDoc.Editor.GetString("\nNeuer Layer: ");
            if (oRes.Status == PromptStatus.OK && oRes.StringResult != "") StatisticPalette.ChangeLayer(oRes.StringResult);
        }
    }
}
