/*
 * Keeps a leaf validation record with a message, and finds its item, property name and a readable
 * path by following Parent links up through collections and complex records.
 */
namespace Lanmeno.Beltaro.Domain.Validation
{
    public class SimpleValidationRecord : ValidationRecord
    {
        private readonly string message;

        public SimpleValidationRecord(ValidationType validationType, string message) : base(validationType)
        {
            this.message = message;
        }

        /// <summary>
        /// Resolves to the item of the complex record that owns this record's collection, or null
        /// if either link is missing.
        /// </summary>
        public DomainItem Item => Parent?.Parent?.Item;
        public string PropertyName
        {
            get
            {
                string key = null;
                if (Parent != null)
                    if (Parent.ContainsValue(this, out key))
                        return key;
                return null;
            }
        }

        public override string ToString()
        {
            return message;
        }

        public string GetUniquePath()
        {
            var path = message;
            RecursePath(Parent, this, ref path);
            return path;
        }

        /// <summary>
        /// Alternates with the overload below, first prepending this record's raw dictionary key
        /// and then the owning complex record's QualifiedPath, moving outward each time. For
        /// example, "Required" stored under "Name" inside item path "A.B" becomes "A.B &gt; Name
        /// &gt; Required"; the walk stops when the record is not found or a collection has no
        /// owner.
        /// </summary>
        private void RecursePath(ValidationRecords records, ValidationRecord record, ref string path)
        {
            if (records == null)
                return;
            if (records.ContainsValue(record, out string key))
            {
                path = key + " > " + path;
                RecursePath(records.Parent, ref path);
            }
        }

        private void RecursePath(ComplexValidationRecord record, ref string path)
        {
            if (record == null)
                return;
            path = record.Item.QualifiedPath + " > " + path;
            RecursePath(record.Parent, record, ref path);
        }
    }
}
