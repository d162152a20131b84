/*
 * Lists the kinds of enumeration a schema entry can use, from none to manual.
 */
namespace braraVia.SelraTix.XPlanGML.Schema
{
    public enum EnumerationType
    {
        none,           
        boolean,        
        internally,     
        externally,     
        manual
    }
}
