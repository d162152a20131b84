namespace braraVia.Controls
{
    /// <summary>
    /// Handler of the profile and object selection events of CtrlObj.
    /// </summary>
    public delegate void ScObjSelectorEventHandler(object sender, ScObjSelectorEventArgs e);
}
