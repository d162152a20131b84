/*
 * Hands out this assembly's icons by name through one resource manager made on first use.
 */
namespace braraVia.Properties
{
    /// <summary>
    /// The images of this assembly (Resources.resx), read as bytes by name.
    /// </summary>
    internal static class Resources
    {
        static System.Resources.ResourceManager resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            // Later calls reuse the manager created on the first one.
            get { return resourceManager ?? (resourceManager = new System.Resources.ResourceManager("braraVia.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// Each read fetches the object again and casts it to an Icon.
        /// </summary>
        internal static System.Drawing.Icon icoText => (System.Drawing.Icon)ResourceManager.GetObject("icoText");

        internal static System.Drawing.Icon icoXref => (System.Drawing.Icon)ResourceManager.GetObject("icoXref");
    }
}
