/*
 * Pairs a display name with its plan feature type; ids come from a static counter that ResetId
 * sets back to zero.
 */
namespace braraVia.SelraTix.XPlanGML.Schema
{
    public class Plan : DataType
    {
        public FeatureType BaseType { get; private set; }

        public Plan(string name, FeatureType ftype)
        {
            Id = ++_Id;
            Name = name;
            BaseType = ftype;
        }

        static int _Id;

        internal static void ResetId()
        {
            _Id = 0;
        }
    }
}
