/*
 * Defines the base validation record: it holds a severity and a link to the owning collection,
 * compares records by severity, and climbs the record and collection tree to find an enclosing
 * item of a requested type.
 */
namespace Lanmeno.Beltaro.Domain.Validation
{
    public abstract class ValidationRecord
    {
        public ValidationRecord(ValidationType validationType)
        {
            ValidationType = validationType;
        }

        public ValidationType ValidationType { get; }

        /// <summary>
        /// Set by ValidationRecords.Add; it stays null for a record that has not been added, which
        /// ends upward walks.
        /// </summary>
        internal ValidationRecords Parent { get; set; }

        /// <summary>
        /// Compares the integer values of ValidationType. A null record ranks below any record, and
        /// two nulls give false for both &gt;= and &lt;=.
        /// </summary>
        public static bool operator >=(ValidationRecord x, ValidationRecord y)
        {
            if (x == null && y == null) return false;
            if (x == null) return false;
            if (y == null) return true;
            return (int)x.ValidationType >= (int)y.ValidationType;
        }

        public static bool operator <=(ValidationRecord x, ValidationRecord y)
        {
            if (x == null && y == null) return false;
            if (x == null) return true;
            if (y == null) return false;
            return (int)x.ValidationType <= (int)y.ValidationType;
        }

        public T GetInstanceOfType<T>() where T : DomainItem
        {
            return GetInstanceOfType<T>(this);
        }

        /// <summary>
        /// Checks this record first, then goes to its collection and that collection's complex
        /// record, returning the first Item assignable to T, or null at the top.
        /// </summary>
        private static T GetInstanceOfType<T>(ValidationRecord record) where T : DomainItem
        {
            if (record is ComplexValidationRecord complexRecord && typeof(T).IsAssignableFrom(complexRecord.Item.GetType()))
                return (T)complexRecord.Item;

            if (record.Parent != null)
                return GetInstanceOfType<T>(record.Parent);

            return null;
        }

        private static T GetInstanceOfType<T>(ValidationRecords records) where T : DomainItem
        {
            if (records.Parent != null)
                return GetInstanceOfType<T>(records.Parent);
            return null;
        }
    }
}
