/*
 * Holds one value of a code list with its ID and a description that falls back to the value itself
 * when empty.
 */
namespace braraVia.SelraTix.XPlanGML
{
    public struct XDomainValue
    {
        public int Id { get; private set; }

        public string Value { get; private set; }

        public string Description { get; private set; }

        public XDomainValue(int id, string value, string description = null)
            : this()
        {
            Id = id;
            Value = value;
            Description = string.IsNullOrEmpty(description) ? value : description;
        }

        /// <summary>
        /// Example: value "1000" with description "Text" prints "1000: Text"; the default struct
        /// with a null value prints an empty string.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Value)) return string.Empty;
            else if (string.IsNullOrEmpty(Description) || (Value == Description)) return Value;
            else return Value +": "+ Description;
        }
    }
}
