/*
 * Stores a keyed collection of validation records that forms one level of the validation tree.
 * Each record added is linked back to this collection, and the collection is linked to the complex
 * record that owns it. Complex records can be added under a key taken from their item's hash code,
 * which enumeration turns back into the item name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.Validation
{
    public class ValidationRecords : IEnumerable<KeyValuePair<string, ValidationRecord>>
    {
        private readonly Dictionary<string, ValidationRecord> records;

        public ValidationRecords()
        {
            records = new Dictionary<string, ValidationRecord>();
        }

        internal ComplexValidationRecord Parent { get; set; }

        public ValidationRecord this[string key]
        {
            get { return records[key]; }
            set { records[key] = value; }
        }

        /// <summary>
        /// A duplicate key throws before Parent is set, so the rejected record keeps its old link.
        /// </summary>
        public void Add(string propertyName, ValidationRecord validationRecord)
        {
            CheckForDuplicateKey(propertyName);
            validationRecord.Parent = this;
            records.Add(propertyName, validationRecord);
        }

        public void Add(ComplexValidationRecord validationRecord)
        {
            // Two items with the same hash code in one collection make the second Add throw.
            var propertyName = CreateKey(validationRecord);
            Add(propertyName, validationRecord);
        }

        public IEnumerator<KeyValuePair<string, ValidationRecord>> GetEnumerator()
        {
            return new ValidationRecordEnumerator(records);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal bool ContainsKey(string key)
        {
            return records.ContainsKey(key);
        }

        internal bool ContainsValue(ValidationRecord validationRecord, out string key)
        {
            // Matches by reference. A missing record yields the default pair, whose null key no
            // real dictionary entry can have.
            var entry = records.FirstOrDefault(kvp => kvp.Value == validationRecord);
            if (!entry.Equals(default(KeyValuePair<string, ValidationRecord>)))
            {
                key = entry.Key;
                return true;
            }
            key = null;
            return false;
        }

        internal static string CreateKey(ComplexValidationRecord validationRecord)
        {
            // Uses the item's hash code as text, such as "12345"; enumeration recomputes it and
            // renames the entry only while it still matches the stored key.
            return validationRecord.Item.GetHashCode().ToString();
        }

        private void CheckForDuplicateKey(string key)
        {
            if (records.ContainsKey(key))
                throw new Exception("Record collection already contains key [" + key + "].");
        }
    }
}
