using braraVia.SelraTix;

namespace braraVia.Forms
{
    public static partial class StatisticPalette
    {
        /// <summary>The geometry name of the group chosen in the details tree ("Polylinie" for all).</summary>
        public static string SelectedObjectType
        {
            get
            {
                var oCode = _CurrentStatistic == null || _CurrentStatistic.SelectedNode == "*" ? null : new ScCode(_CurrentStatistic.SelectedNode);
                var oDef = oCode == null ? null : _CurrentStatistic.UsedDefinitions[oCode.Prof, oCode.Code];
                return oDef != null && oDef.IsValid ? GeometryTypeReader.DisplayName(oDef.GeomDef) : "Polylinie";
            }
        }
    }
}
