/*
 * Holds the process-wide current license, backed by a license file in the common application data
 * folder. CurrentLicense reads and verifies the file on first access and caches the result. A
 * failure goes to the optional logger and leaves the cache null, so the next read tries the file
 * again. UpdateLicense verifies the new text before writing it, then replaces the cache and raises
 * LicenseChanged. Property lookups fall back to the caller's default while no license is loaded.
 */
using System;
using System.IO;

namespace Lanmeno.Beltaro.Installation.License
{
    public class LicenseManager
    {
        static LicenseManager instance;

        Action<Exception> log;
        License currentLicense;

        public static bool IsValidLicense(string signedLicense)
        {
            return License.IsValidLicense(signedLicense);
        }

        public EventHandler LicenseChanged;

        public static LicenseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // The default path can be replaced through LicenseFilePath before the license
                    // is first read.
                    instance = new LicenseManager
                    {
                        LicenseFilePath = Path.Combine(Lanmeno.Beltaro.Installation.LocalResources.CommonAppDataPath, "Licenses.data")
                    };
                }
                return instance;
            }
        }

        public void SetLogger(Action<Exception> log)
        {
            this.log = log;
        }

        /// <summary>
        /// Changing this after a license has been cached has no effect until the process restarts,
        /// because CurrentLicense reads the file only while its cache is empty.
        /// </summary>
        public string LicenseFilePath { get; set; }

        public License CurrentLicense
        {
            get
            {
                if (currentLicense == null)
                {
                    if (File.Exists(LicenseFilePath))
                    {
                        try
                        {
                            using (var stream = File.Open(LicenseFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var readerStream = new StreamReader(stream))
                            {
                                var signedLicense = readerStream.ReadToEnd();
                                // Create throws for text that fails verification; the catch below
                                // then leaves the cache empty.
                                currentLicense = License.Create(signedLicense);
                            }
                        }
                        catch (Exception exc)
                        {
                            // With no logger set, the failure is dropped and callers just see no
                            // license.
                            log?.Invoke(exc);
                        }
                    }
                }
                return currentLicense;
            }
        }

        public bool IsCurrentLicense(string signedLicense)
        {
            // Comparison is on the full text, so a copy that differs only by a trailing newline
            // does not match.
            return CurrentLicense != null && CurrentLicense.SignedLicense == signedLicense;
        }

        public void UpdateLicense(string signedLicense)
        {
            // Verification comes before the write, so an invalid license throws and never replaces
            // the stored file.
            var license = License.Create(signedLicense);
            File.WriteAllText(LicenseFilePath, signedLicense);
            currentLicense = license;
            // The event fires only after both the file and the cache hold the new license.
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

        public T GetLicensePropertyValue<T>(string propertyName, T defaultValue)
        {
            if (CurrentLicense == null)
            {
                return defaultValue;
            }
            else
            {
                return CurrentLicense.GetPropertyValue<T>(propertyName, defaultValue);
            }
        }
    }
}
