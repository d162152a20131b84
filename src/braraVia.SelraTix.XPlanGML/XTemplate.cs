/*
 * Ties an XML template string to an object code and plan type, XPlan by default, and parses it
 * into an XElement on demand.
 */
using System.Xml.Linq;

namespace braraVia.SelraTix.XPlanGML
{
    public class XTemplate
    {
        public XPlanType PlanType { get; private set; }

        public ScCode Object { get; private set; }

        public string Template { get; set; }

        public XTemplate(ScCode sc_object, XPlanType plantype = XPlanType.XPlan, string template = null)
        {
            this.Object = sc_object;
            this.PlanType = plantype;
            this.Template = template;
        }

        public XTemplate(string sc_prof, string sc_code, XPlanType plantype = XPlanType.XPlan, string template = null) 
            : this(new ScCode(sc_prof, sc_code), plantype, template)
        {
        }

        /// <summary>
        /// Returns null for an empty template; otherwise XElement.Parse throws on text that is not
        /// well-formed XML, and each call parses anew.
        /// </summary>
        public XElement AsXml()
        {
            if (string.IsNullOrEmpty(Template)) return null;
            else return XElement.Parse(Template);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Object.Code, Template);
        }
    }
}
