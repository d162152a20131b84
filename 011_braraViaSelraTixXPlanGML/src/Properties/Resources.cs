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
            get { return resourceManager ?? (resourceManager = new System.Resources.ResourceManager("braraVia.Properties.Resources", typeof(Resources).Assembly)); }
        }
    }
}
