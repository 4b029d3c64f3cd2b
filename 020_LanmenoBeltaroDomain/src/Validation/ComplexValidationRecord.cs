/*
 * Holds an error-level record for a domain item whose per-property records sit in a nested
 * collection, so records and collections form a tree that is linked upward.
 */
using System;

namespace Lanmeno.Beltaro.Domain.Validation
{
    public class ComplexValidationRecord : ValidationRecord
    {
        public ComplexValidationRecord(DomainItem item, ValidationRecords properties) : base(ValidationType.Error)
        {
            Item = item ?? throw new ArgumentNullException("item");
            Properties = properties ?? throw new ArgumentNullException("properties");
            // Linking the collection back to this record lets nested records reach Item and build
            // paths through their Parent chain.
            Properties.Parent = this;
        }

        public DomainItem Item { get; }
        public ValidationRecords Properties { get; }

        public override string ToString()
        {
            return "The child elements are not configured correctly.";
        }
    }
}
