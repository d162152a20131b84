/*
 * Holds a named, numbered group of cases that may sit under a parent group, forming a tree through
 * Parent.
 */
using braraVia.ADO;
using braraVia.Common;

namespace braraVia.SelraTix.XPlanGML
{
    public class XCaseGroup
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public XCaseGroup Parent { get; private set; }

        /// <summary>
        /// Parent stays null for a top-level group.
        /// </summary>
        public XCaseGroup(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public XCaseGroup(int id, string name, XCaseGroup parent) : this(id, name)
        {
            Parent = parent;
        }
    }
}
