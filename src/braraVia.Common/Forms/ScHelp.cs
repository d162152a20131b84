using System.IO;
using System.Windows.Forms;
using braraVia.SelraTix;

namespace braraVia.Forms
{
    /// <summary>
    /// The product's help.
    /// </summary>
    public static class ScHelp
    {
        /// <summary>The help file: SelraTix.chm in the program folder.</summary>
        public static string ScProductHelp => Path.Combine(ScProduct.ScProductPath, Properties.Version.Name + ".chm");

        /// <summary>Shows a topic of the help file (its page &lt;topic&gt;.htm); without a topic its contents.</summary>
        public static void Show(Control parent, string topic)
        {
            if (string.IsNullOrEmpty(topic))
                System.Windows.Forms.Help.ShowHelp(parent, ScProductHelp);
            else
                System.Windows.Forms.Help.ShowHelp(parent, ScProductHelp, HelpNavigator.Topic, topic + ".htm");
        }
    }
}
