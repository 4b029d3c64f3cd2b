/*
 * Builds a tree of validation records. A ComplexValidationRecord wraps a domain item and owns a
 * ValidationRecords collection of children. Each child points back through Parent to that
 * collection, and the collection's Parent points to the owning complex record. Simple records hold
 * leaf messages, and their display name, owning item and unique path are found by walking these
 * back links upward. The links are set by ValidationRecords.Add and the ComplexValidationRecord
 * constructor, so a record must be added to a collection before these lookups give results.
 */
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.IxnoTo.Api.Validation
{
    public abstract class ValidationRecord
    {
        protected ValidationRecord(ValidationType validationType)
        {
            ValidationType = validationType;
        }

        public ValidationType ValidationType { get; }

        public abstract string DisplayName { get; }

        public abstract string Message { get; }

        internal ValidationRecords Parent { get; set; }

        /// <summary>
        /// A null record orders below any record, and two nulls compare false under both operators.
        /// Otherwise the ValidationType values decide.
        /// </summary>
        public static bool operator >=(ValidationRecord x, ValidationRecord y)
        {
            if (x == null && y == null)
                return false;
            if (x == null)
                return false;
            if (y == null)
                return true;
            return x.ValidationType >= y.ValidationType;
        }

        public static bool operator <=(ValidationRecord x, ValidationRecord y)
        {
            if (x == null && y == null)
                return false;
            if (x == null)
                return true;
            if (y == null)
                return false;
            return x.ValidationType <= y.ValidationType;
        }

        public T GetInstanceOfType<T>() where T : DomainItem
        {
            return GetInstanceOfType<T>(this);
        }

        /// <summary>
        /// Walks upward from the record, including the record itself, and returns the first complex
        /// record whose Item is a T. It returns null when the root is reached without a match.
        /// </summary>
        private static T GetInstanceOfType<T>(ValidationRecord record) where T : DomainItem
        {
            if (record is ComplexValidationRecord crvr)
            {
                if (crvr.Item is T t)
                    return t;
            }

            if (record.Parent != null)
                return GetInstanceOfType<T>(record.Parent);

            return default;
        }

        private static T GetInstanceOfType<T>(ValidationRecords records) where T : DomainItem
        {
            if (records.Parent != null)
                return GetInstanceOfType<T>(records.Parent);

            return default;
        }
    }

    public class SimpleValidationRecord : ValidationRecord
    {
        private string displayName;

        public SimpleValidationRecord(ValidationType validationType, string message)
            : this(validationType, null, message)
        {
        }

        public SimpleValidationRecord(ValidationType validationType, string displayName, string message)
            : base(validationType)
        {
            this.displayName = displayName;
            Message = message;
        }

        /// <summary>
        /// The owning item is two links up: the record's collection, then that collection's complex
        /// record. It is null while the record is detached.
        /// </summary>
        public DomainItem Item
        {
            get
            {
                if (Parent == null || Parent.Parent == null)
                    return null;

                return Parent.Parent.Item;
            }
        }

        public override string DisplayName
        {
            get
            {
                string displayName;

                // An explicit name wins. Otherwise the key under which the parent stores this
                // record is used and cached once found. Only a null result is looked up again on
                // later reads.
                return this.displayName ?? (this.displayName = Parent != null && Parent.ContainsValue(this, out displayName) ? displayName : null);
            }
        }

        public override string Message { get; }

        /// <summary>
        /// Prefixes the message with each key and each ancestor's QualifiedPath, walking to the
        /// root. For example, message "M" under key "K" in an item with path "P" gives "P &gt; K
        /// &gt; M".
        /// </summary>
        public string GetUniquePath()
        {
            string path = Message;

            RecursePath(Parent, this, ref path);

            return path;
        }

        private void RecursePath(ValidationRecords records, ValidationRecord record, ref string path)
        {
            if (records == null)
                return;
            // A record missing from the given collection stops the walk and leaves the path
            // partial.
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

    public class ComplexValidationRecord : ValidationRecord
    {
        private readonly string displayName;

        public ComplexValidationRecord(DomainItem item, ValidationRecords properties)
            : this(item, null, properties)
        {
        }

        /// <summary>
        /// Complex records always report OK themselves, and their children carry the real
        /// severities. Setting Properties.Parent here ties the collection to this record, so a
        /// collection should belong to one complex record only.
        /// </summary>
        public ComplexValidationRecord(DomainItem item, string displayName, ValidationRecords properties)
            : base(ValidationType.OK)
        {
            Item = item ?? throw new System.ArgumentNullException(nameof(item));
            this.displayName = displayName;
            Properties = properties ?? throw new System.ArgumentNullException(nameof(properties));
            Properties.Parent = this;
        }

        public DomainItem Item { get; }

        public ValidationRecords Properties { get; }

        public override string DisplayName
        {
            get
            {
                if (displayName != null)
                    return displayName;

                // No name is shown when the record sits under a key that
                // NamedItemUtilities.IsValidationCollectionTypeIdentifier accepts. Otherwise the
                // item's own Name is used.
                if (Parent != null && Parent.ContainsValue(this, out string key) && NamedItemUtilities.IsValidationCollectionTypeIdentifier(key))
                    return null;

                return Item.Name;
            }
        }

        public override string Message
        {
            get
            {
                var properties = Properties.Values;

                // A summary exists only when there are children and all of them are simple. For
                // example, children with messages "A" and "B" give "A, B".
                if (!properties.Any() || !properties.All(r => r is SimpleValidationRecord))
                    return null;

                return string.Join(", ", properties.Select(r => r.Message));
            }
        }
    }
}
