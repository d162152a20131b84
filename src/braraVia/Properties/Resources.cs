namespace braraVia.Properties
{
    /// <summary>
    /// The images of the main plug-in (Resources.resx), read by name.
    /// </summary>
    internal static class Resources
    {
        static System.Resources.ResourceManager resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get { return resourceManager ?? (resourceManager = new System.Resources.ResourceManager("braraVia.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static System.Drawing.Icon icoProduct => (System.Drawing.Icon)ResourceManager.GetObject("icoProduct");
    }
}
