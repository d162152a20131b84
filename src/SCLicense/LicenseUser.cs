namespace SCLicense
{
    /// <summary>
    /// Nutzer einer Modullizenz (Bitwert)
    /// </summary>
    public enum LicenseUser : int
    {
        /// <summary>
        /// Values are bit flags combined in the per-module setting: 1 Manager, 2 CAD, 3 both.
        /// </summary>
        Manager = 1,
        CAD = 2,
    }
}
