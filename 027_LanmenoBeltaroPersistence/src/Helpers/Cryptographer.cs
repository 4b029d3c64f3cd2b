/*
 * Moves the values of secret settings out of Setting objects into a separate list of
 * SecretSettingValue rows keyed by setting id, and back again. A row counts as valid only when
 * decrypting it and summing its characters gives its stored checksum. Encrypt and Decrypt change
 * that shared list in place, and Dispose hands the final list to the callback, so it must come
 * after the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Lanmeno.Beltaro.Persistence.Model;

namespace Lanmeno.Beltaro.Persistence.Helpers
{
    // The previous major version's file rows, which share their names with the folder format's models.
    using Lanmeno.Beltaro.Persistence.Model.Beltaro5;

    internal class Cryptographer : IDisposable
    {
        private List<SecretSettingValue> secrets { get; } = new List<SecretSettingValue>();

        private Action<SecretSettingValue[]> secretAction;

        /// <summary>
        /// With this overload Dispose reports the updated secrets to secretAction; the other
        /// constructor leaves it null, so Dispose then does nothing.
        /// </summary>
        public Cryptographer(Action<SecretSettingValue[]> secretAction, IEnumerable<SecretSettingValue> secrets) : this(secrets)
        {
            this.secretAction = secretAction;
        }

        public Cryptographer(IEnumerable<SecretSettingValue> secrets)
        {
            this.secrets = secrets.ToList();
        }
        public Setting Encrypt(Setting setting)
        {
            if(setting.Secret == false)
            {
                // A setting that is no longer secret drops every stored row for its id and keeps
                // its plain value.
                secrets.RemoveAll(s => s.SettingId == setting.Id);
                return setting;
            }
            var encryptedString = EncryptionHelpers.EncryptString(setting.Value, setting.Id, DataProtectionScope.CurrentUser);
            var checkSum = GetCheckSum(setting.Value);

            // ToArray takes a snapshot so that a matching row can be removed inside the loop.
            foreach (var secret in secrets.Where(s => s.SettingId == setting.Id).ToArray())
            {
                var codeBasedDecryption = EncryptionHelpers.DecryptString(secret.Value, setting.Id, System.Security.Cryptography.DataProtectionScope.CurrentUser); 
                var recodeVerify = GetCheckSum(codeBasedDecryption);
                if(recodeVerify == secret.CheckSum) //This boy has already been encrypted with my encryption
                {
                    // A checksum of 0, as for an empty value, deletes the existing row instead of
                    // storing an encrypted empty string.
                    if (checkSum == 0)
                        secrets.Remove(secret);
                    else
                    {
                        secret.Value = encryptedString;
                        secret.CheckSum = checkSum;
                        setting.Value = string.Empty;
                    }
                    return setting;
                }
            }
            // No valid row was found: the value is cleared from the setting, and a new row is
            // added unless the checksum is 0.
            setting.Value = string.Empty;
            if (checkSum != 0)
            {
                secrets.Add(new SecretSettingValue()
                {
                    SettingId = setting.Id,
                    CheckSum = checkSum,
                    Value = encryptedString
                });
            }
            return setting;
        }

        public Setting Decrypt(Setting setting)
        {
            if (setting.Secret == true)
            {
                foreach (var secret in secrets.Where(s => s.SettingId == setting.Id))
                {
                    var codeBasedDecryption = EncryptionHelpers.DecryptString(secret.Value, setting.Id, DataProtectionScope.CurrentUser);
                    var recodeVerify = GetCheckSum(codeBasedDecryption);
                    if (recodeVerify == secret.CheckSum) //This boy has already been encrypted with my encryption
                    {
                        setting.Value = codeBasedDecryption;
                        break;
                    }
                }
            }
            return setting;
        }

        public void Dispose()
        {
            secretAction?.Invoke(secrets.ToArray());
        }

        /// <summary>
        /// Sums the character codes, e.g. "ab" gives 97 + 98 = 195.
        /// </summary>
        private static int GetCheckSum(string value) => value.ToCharArray().Select(c => (int)c).Sum();
    }
}
