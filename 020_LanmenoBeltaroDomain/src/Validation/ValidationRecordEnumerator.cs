/*
 * Wraps a dictionary enumerator so that complex records stored under their generated hash key are
 * reported under their item's name; every other entry passes through unchanged.
 */
using System.Collections;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.Validation
{
    public class ValidationRecordEnumerator : IEnumerator<KeyValuePair<string, ValidationRecord>>
    {
        private readonly IEnumerator<KeyValuePair<string, ValidationRecord>> enumerator;

        public ValidationRecordEnumerator(Dictionary<string, ValidationRecord> records)
        {
            enumerator = records.GetEnumerator();
        }

        public KeyValuePair<string, ValidationRecord> Current {
            get
            {
                var current = enumerator.Current;
                if (current.Value is ComplexValidationRecord)
                {
                    var record = current.Value as ComplexValidationRecord;
                    // Renames only keys equal to the CreateKey output, so a complex record added
                    // under an explicit name keeps it. For example, key "12345" from an item's
                    // hash is reported as item.Name.
                    if (ValidationRecords.CreateKey(record) == current.Key)
                        return new KeyValuePair<string, ValidationRecord>(record.Item.Name, record);
                }

                return current;
            }
        }

        object IEnumerator.Current => Current;

        public void Dispose()
        {
            enumerator.Dispose();
        }

        /// <summary>
        /// Moving, resetting and disposing forward straight to the dictionary enumerator, so
        /// changes to the collection during enumeration behave as they do for Dictionary.
        /// </summary>
        public bool MoveNext()
        {
            return enumerator.MoveNext();
        }

        public void Reset()
        {
            enumerator.Reset();
        }
    }
}
