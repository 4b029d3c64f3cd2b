/*
 * A keyed collection of validation records that forms one level of the record tree. Add sets each
 * record's Parent to this collection. Combine merges two levels recursively, and ContainsValue
 * lets a child find its own key for naming and paths.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.IxnoTo.Api.Validation
{
    public class ValidationRecords : IEnumerable<KeyValuePair<string, ValidationRecord>>
    {
        private readonly Dictionary<string, ValidationRecord> records = new Dictionary<string, ValidationRecord>();

        internal ComplexValidationRecord Parent { get; set; }

        public ValidationRecord this[string key]
        {
            get { return records[key]; }
            set { records[key] = value; }
        }

        public IEnumerable<ValidationRecord> Values { get { return records.Values; } }

        /// <summary>
        /// The duplicate check comes before Parent is set, so a rejected record keeps its old
        /// parent.
        /// </summary>
        public void Add(string key, ValidationRecord validationRecord)
        {
            CheckForDuplicateKey(key);
            validationRecord.Parent = this;
            records.Add(key, validationRecord);
        }

        /// <summary>
        /// A complex record is keyed by its item's Id.
        /// </summary>
        public void Add(ComplexValidationRecord validationRecord)
        {
            Add(validationRecord.Item.Id, validationRecord);
        }

        public IEnumerator<KeyValuePair<string, ValidationRecord>> GetEnumerator()
        {
            return records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// If either side is empty, the other instance itself is returned and no copy is made.
        /// Otherwise the records go into a new collection, and Add re-parents each one to it. For
        /// example, left {a, b} and right {b, c} give a and c as they are, and b is merged or taken
        /// from the left.
        /// </summary>
        internal ValidationRecords Combine(ValidationRecords other)
        {
            if (records.Count == 0)
                return other;
            if (other.records.Count == 0)
                return this;

            var result = new ValidationRecords();

            foreach (var record in this.Where(e => !other.ContainsKey(e.Key)).Concat(other.Where(e => !this.ContainsKey(e.Key))))
                result.Add(record.Key, record.Value);

            foreach (var key in this.records.Keys.Intersect(other.records.Keys))
            {
                // Shared keys holding complex records are merged; otherwise the left record is kept.
                var leftRecord = this[key] as ComplexValidationRecord;
                var rightRecord = other[key] as ComplexValidationRecord;
                if (leftRecord == null || rightRecord == null)
                {
                    result.Add(key, this[key]);
                    continue;
                }
                // The merged record takes the left item, and its children are combined
                // recursively. The original complex records are not reused.
                var record = new ComplexValidationRecord(leftRecord.Item, leftRecord.Properties.Combine(rightRecord.Properties));
                result.Add(key, record);
            }

            return result;
        }

        internal bool ContainsKey(string key)
        {
            return records.ContainsKey(key);
        }

        internal bool ContainsValue(ValidationRecord validationRecord, out string key)
        {
            // Matches by reference, not by equality, so an equal but distinct record is not found.
            var kvp = records.FirstOrDefault(kvp => (object)kvp.Value == validationRecord);

            // A match carries the non-null record, so it never equals the default pair.
            if (!kvp.Equals(default(KeyValuePair<string, ValidationRecord>)))
            {
                key = kvp.Key;
                return true;
            }
            else
            {
                key = null;
                return false;
            }
        }

        private void CheckForDuplicateKey(string key)
        {
            if (records.ContainsKey(key))
            {
                throw new System.Exception($"Record collection already contains key [{key}].");
            }
        }
    }
}
