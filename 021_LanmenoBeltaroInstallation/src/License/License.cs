/*
 * Verifies and reads signed licenses. A signed license is a base64 JSON payload, a '$', then a
 * base64 signature. IsValidLicense checks the signature over the decoded payload bytes with ECDSA
 * P-256 and SHA-256 against the embedded public key. Create verifies first, then deserializes the
 * JSON with Json.NET and keeps the original signed text for later comparison. Feature flags are
 * name/value string pairs that GetPropertyValue converts to the requested type when read. Two
 * licenses are equal when their Ids match.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Lanmeno.Beltaro.Installation.License
{
    public class License
    {
        public const string AllowCustomUpdatesPropertyName = "AllowCustomUpdates";
        public const string AllowDisableAnalyticsPropertyName = "AllowDisableAnalytics";

        const string PublicKeyBase64 = "RUNTMSAAAABt5zivnYUZv0CZU6B9BiEDloBbVbsG6KSe3bB5+4EKq+Y1Q+zPDfsFcP6PKQ2WxWPbrkPzZbx6HCsVBQE0jO31";
        static readonly byte[] PublicKey = Convert.FromBase64String(PublicKeyBase64);

        internal static bool IsValidLicense(string signedLicense)
        {
            // Base64 text never contains '$', so the first one is the separator. Example:
            // "AAAA$BBBB" splits into payload "AAAA" and signature "BBBB".
            var splitterIndex = signedLicense.IndexOf('$');
            if (splitterIndex == -1)
            {
                // A string with no separator is rejected without decoding anything.
                return false;
            }

            try
            {
                var licenseBytes = Convert.FromBase64String(signedLicense.Substring(0, splitterIndex));
                var signatureBytes = Convert.FromBase64String(signedLicense.Substring(splitterIndex + 1));

                // PublicKey is a CNG ECCPUBLICBLOB of a P-256 key: an 8-byte header, then X and Y,
                // 32 bytes each.
                using (var ecdsa = ECDsa.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, Q = new ECPoint { X = PublicKey[8..40], Y = PublicKey[40..72] } }))
                {
                    // The hash is computed over the decoded payload bytes, not over the base64
                    // text. This overload expects the signature as r followed by s, 32 bytes each.
                    return ecdsa.VerifyData(licenseBytes, signatureBytes, HashAlgorithmName.SHA256);
                }
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }

        internal static License Create(string signedLicense)
        {
            if (IsValidLicense(signedLicense))
            {
                // The payload is decoded again here; the validity check above guarantees the split
                // and the base64 are well formed.
                var licenseBytes = Convert.FromBase64String(signedLicense.Substring(0, signedLicense.IndexOf('$')));
                // Json.NET calls the JsonConstructor and matches the id, userName, companyName and
                // properties fields to its parameters. A missing field arrives as null.
                var licenseData = JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(licenseBytes));
                // The exact input text is kept so LicenseManager can tell whether a given string
                // is the license already in use.
                licenseData.SignedLicense = signedLicense;
                return licenseData;
            }
            else
            {
                throw new Exception("License is not valid.");
            }
        }

        [JsonConstructor]
        internal License(string id, string userName, string companyName, List<Property> properties)
        {
            Id = id;
            UserName = userName;
            CompanyName = companyName;
            // A license without properties gets an empty list, so property lookups return the
            // default instead of failing.
            Properties = properties ?? new List<Property>();
        }

        public string Id { get; private set; }

        public string UserName { get; private set; }

        public string CompanyName { get; private set; }

        public IReadOnlyList<Property> Properties { get; private set; }

        internal string SignedLicense { get; private set; }

        public override bool Equals(object obj)
        {
            // Equality uses only Id. Two licenses with the same Id but different properties
            // compare equal.
            return obj is License && ((License)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        internal T GetPropertyValue<T>(string propertyName, T defaultValue)
        {
            // The name match is case-sensitive, and SingleOrDefault throws if the license lists
            // the same name twice.
            var property = Properties.SingleOrDefault(p => p.Name == propertyName);
            if (property == null)
            {
                return defaultValue;
            }
            else
            {
                return ConvertToType<T>(property.Name, property.Value);
            }
        }

        private static T ConvertToType<T>(string name, string value)
        {
            try
            {
                // Example: value "true" with T = bool gives true, but "yes" fails to convert and
                // the catch below reports it.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                // The conversion error is replaced by a message naming the property, the value and
                // the target type.
                throw new Exception($"Cannot convert value [{value}] for property [{name}] to type [{typeof(T).Name}].");
            }
        }

        /// <summary>
        /// Built only through the deserializing constructors; GetObjectData throws, so Property
        /// supports reading but never writing.
        /// </summary>
        public class Property : ISerializable
        {
            /// <summary>
            /// Reads Name and Value as strings from the serialization data.
            /// </summary>
            private Property(SerializationInfo info, StreamingContext context)
            {
                Name = info.GetString("Name");
                Value = info.GetString("Value");
            }

            /// <summary>
            /// Json.NET on .NET Core does not build objects through the ISerializable constructor
            /// above, so it builds them through this one.
            /// </summary>
            [JsonConstructor]
            private Property(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }

            public string Value { get; private set; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                throw new NotSupportedException();
            }
        }
    }
}
