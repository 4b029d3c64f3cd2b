/*
 * Finds the thumbprint of the SSL certificate the server should use, as an upper-case string. A
 * configured thumbprint must already be in the LocalMachine personal store. Without one, the
 * certificate whose subject equals the default subject is looked up. If it is absent, a CA root
 * and a server certificate signed by it are generated with BouncyCastle and installed, and the
 * lookup runs again. Each generated certificate gets its own random source and 2048-bit RSA key, a
 * generator and a SHA-256 signer. The CA private key exists only in memory, long enough to sign
 * the server certificate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Lanmeno.Beltaro.Server.Core.Web.SSLCertificateBinding;
using Lanmeno.Beltaro.Common.SDK.Logging;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Asn1.X509;

namespace Lanmeno.Beltaro.Server.Core.Web
{
    /// <summary>
    /// Class that helps find SSL certificates
    /// </summary>
    internal static class CertificateManager
    {
        private const string caSubjectName = "CN=Lanmeno.Beltaro5.CA";
        private const string selfSignedSubjectName = "CN=Lanmeno.Beltaro5";

        /// <summary>
        /// Finds the thumbprint of the configured or default SSL certificate for the Beltaro server.
        /// </summary>
        public static string GetServerCertificateThumbprint()
        {
            // A null or empty setting means no certificate is configured, so the default
            // certificate is used.
            var thumbprint = Beltaro.Server.Core.Configuration.CertificateThumbprint;

            if (!string.IsNullOrEmpty(thumbprint))
            {
                // The store lookup ignores case, and the result is upper-cased so callers always
                // get one form, e.g. "ab12" is returned as "AB12".
                if (CertificateExists(thumbprint))
                    return thumbprint.ToUpper();
                else
                    throw new Exception($"The certificate with thumbprint [{thumbprint}] was not found in the local store.");
            }
            else
                return GetDefaultCertificateThumbprint();
        }

        /// <summary>
        /// Checks whether a certificate with the specified thumbprint exists.
        /// </summary>
        private static bool CertificateExists(string certificateThumbprint)
        {
            // This is the same LocalMachine personal store the default certificate is searched in
            // and installed into.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Cast<X509Certificate2>()
                .Any(cert => cert.Thumbprint.Equals(certificateThumbprint, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Finds or creates the default SSL certificate.
        /// </summary>
        private static string GetDefaultCertificateThumbprint()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            // our default
            var currentCert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert => cert.Subject == selfSignedSubjectName);

            store.Close();

            // The subject must equal selfSignedSubjectName exactly, so a certificate with
            // additional subject attributes is not treated as the default.
            if (currentCert != null)
                return currentCert.Thumbprint.ToUpper();
            else
            {
                // A previous CA root with the CA subject is removed first, so the Root store holds
                // the CA that signs the newly generated server certificate.
                RemoveDefaultRootCertificate();
                // After installation, the recursive call finds the new server certificate by its
                // subject and returns its thumbprint.
                AddDefaultCertificates();

                // and return the newly installed cert
                return GetDefaultCertificateThumbprint();
            }
        }

        /// <summary>
        /// Remove any old root certificates from our store.
        /// </summary>
        private static void RemoveDefaultRootCertificate()
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);

            // Only the first certificate with the CA subject is removed.
            var certificate = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert => cert.Subject == caSubjectName);
            if (certificate != null)
                store.Remove(certificate);

            store.Close();
        }

        /// <summary>
        /// Add the default certificates (self-signed and CA) to the appropriate certificate store.
        /// </summary>
        private static void AddDefaultCertificates()
        {
            AsymmetricKeyParameter caKey;

            // The CA is self-signed, and its private key leaves this method only through caKey to
            // sign the server certificate. The CA goes into Root with its public part only.
            var caCertificate = GenerateCACertificate(caSubjectName, out caKey);
            AddCertificateToStore(caCertificate, StoreName.Root, StoreLocation.LocalMachine);

            // The issuer name is the CA subject and the signature uses the CA key, so the server
            // certificate chains to the root just installed.
            var serverCertificate = GenerateSelfSignedCertificate(selfSignedSubjectName, caSubjectName, caKey);
            // Exporting to PFX and re-importing with PersistKeySet keeps the attached private key
            // with the certificate once it is added to the machine store. Exportable lets that key
            // be exported again.
            AddCertificateToStore(new X509Certificate2(serverCertificate.Export(X509ContentType.Pfx)
                , (string)null
                , X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet), StoreName.My, StoreLocation.LocalMachine);
        }

        /// <summary>
        /// Generates a self-signed SSL certificate.
        /// </summary>
        private static X509Certificate2 GenerateSelfSignedCertificate(string subjectName, string issuerName, AsymmetricKeyParameter issuerPrivKey)
        {
            var random = GetRandom();

            var subjectKeyPair = GetSubjectKeyPair(random);

            var certificateGenerator = GetCertificateGenerator(subjectName, issuerName, subjectKeyPair, random);

            var signatureFactory = GetSignatureFactory(issuerPrivKey, random);

            var bouncyCert = certificateGenerator.Generate(signatureFactory);

            // The subject private key is wrapped as a PKCS#8 PrivateKeyInfo so its inner
            // RSAPrivateKey structure can be parsed out.
            var subjectKeyPair_PrivateKey = PrivateKeyInfoFactory.CreatePrivateKeyInfo(subjectKeyPair.Private);

            // A certificate built from the DER encoding carries the public key only, so the
            // private key is attached separately below.
            var x509 = new X509Certificate2(bouncyCert.GetEncoded());

            var seq = (Org.BouncyCastle.Asn1.Asn1Sequence)subjectKeyPair_PrivateKey.ParsePrivateKey();
            var privateKeyStruct = RsaPrivateKeyStructure.GetInstance(seq.GetDerEncoded());
            var bcPrivateKey = new RsaPrivateCrtKeyParameters(privateKeyStruct.Modulus, privateKeyStruct.PublicExponent, privateKeyStruct.PrivateExponent, privateKeyStruct.Prime1, privateKeyStruct.Prime2, privateKeyStruct.Exponent1, privateKeyStruct.Exponent2, privateKeyStruct.Coefficient);
            x509.PrivateKey = ToDotNetKey(bcPrivateKey);

            return x509;
        }

        /// <summary>
        /// Generates an SSL certificiate that will serve as the CA root
        /// </summary>
        private static X509Certificate2 GenerateCACertificate(string subjectName, out AsymmetricKeyParameter caPrivateKey)
        {
            var random = GetRandom();
            var subjectKeyPair = GetSubjectKeyPair(random);

            // Subject and issuer are the same name, and the signer below is the certificate's own
            // key, which makes it a self-signed root.
            var certificateGenerator = GetCertificateGenerator(subjectName, subjectName, subjectKeyPair, random);

            var signatureFactory = GetSignatureFactory(subjectKeyPair.Private, random);
            var bouncyCert = certificateGenerator.Generate(signatureFactory);

            var x509 = new X509Certificate2(bouncyCert.GetEncoded());

            caPrivateKey = subjectKeyPair.Private;
            return x509;
        }

        /// <summary>
        /// Add a certificate to a certificate store
        /// </summary>
        private static void AddCertificateToStore(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);

            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        #region BouncyCastle Helpers

        private static X509V3CertificateGenerator GetCertificateGenerator(string subjectName, string issuerName, AsymmetricCipherKeyPair subjectKeyPair, SecureRandom random)
        {
            var certificateGenerator = new X509V3CertificateGenerator();
            // The serial number is random, between 1 and Int64.MaxValue, so regenerated
            // certificates do not repeat serials in practice.
            var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);
            certificateGenerator.SetSerialNumber(serialNumber);

            var subjectDN = new X509Name(subjectName);
            var issuerDN = new X509Name(issuerName);
            certificateGenerator.SetIssuerDN(issuerDN);
            certificateGenerator.SetSubjectDN(subjectDN);

            // Validity starts at midnight UTC of the current day and lasts 20 years. A certificate
            // made at 15:30 on some day is valid from 00:00 that day until the same date 20 years
            // later.
            DateTime start = DateTime.UtcNow.Date;
            DateTime end = start.AddYears(20);

            certificateGenerator.SetNotBefore(start);
            certificateGenerator.SetNotAfter(end);
            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            return certificateGenerator;
        }

        private static SecureRandom GetRandom()
        {
            // CryptoApiRandomGenerator draws its bytes from the .NET cryptographic random number
            // generator.
            var random = new SecureRandom(new CryptoApiRandomGenerator());

            return random;
        }

        private static AsymmetricCipherKeyPair GetSubjectKeyPair(SecureRandom random)
        {
            // Each call creates a new 2048-bit RSA pair, so the CA and the server certificate
            // never share a key.
            var keyLength = 2048;

            KeyGenerationParameters kgp = new KeyGenerationParameters(random, keyLength);
            RsaKeyPairGenerator pGen = new RsaKeyPairGenerator();
            pGen.Init(kgp);

            return pGen.GenerateKeyPair();
        }

        private static Asn1SignatureFactory GetSignatureFactory(AsymmetricKeyParameter privateKey, SecureRandom random)
        {
            return new Asn1SignatureFactory("SHA256WithRSA", privateKey, random);
        }

        /// <summary>
        /// Converts a bouncy castle RsaPrivateKeyParameters to a .NET AsymmetricAlgorithm
        /// </summary>
        private static System.Security.Cryptography.AsymmetricAlgorithm ToDotNetKey(Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters privateKey)
        {
            var cspParams = new System.Security.Cryptography.CspParameters();
            // A new GUID per call gives every imported key its own container instead of
            // overwriting an existing one.
            cspParams.KeyContainerName = Guid.NewGuid().ToString();
            cspParams.KeyNumber = 1; // AT_KEYEXCHANGE
            // The key goes into the machine key store, to match the LocalMachine certificate store
            // the certificate is added to.
            cspParams.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;

            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(cspParams);

            var modulusBytes = privateKey.Modulus.ToByteArrayUnsigned();
            // RSAParameters needs P, Q, DP, DQ and InverseQ at half the modulus length, rounded
            // up. For a 2048-bit key the modulus is 256 bytes, so halfLength is 128; a 257-byte
            // modulus gives 129. AsUnsignedByteArray left-pads each value with zeros to that
            // length.
            var halfLength = (modulusBytes.Length + 1) / 2;

            // D is padded to the full modulus length. The Exponent property read through the
            // RsaKeyParameters cast is the private exponent, while PublicExponent supplies
            // Exponent.
            var p = new System.Security.Cryptography.RSAParameters
            {
                Modulus = modulusBytes,
                P = BigIntegers.AsUnsignedByteArray(halfLength, privateKey.P),
                Q = BigIntegers.AsUnsignedByteArray(halfLength, privateKey.Q),
                DP = BigIntegers.AsUnsignedByteArray(halfLength, privateKey.DP),
                DQ = BigIntegers.AsUnsignedByteArray(halfLength, privateKey.DQ),
                InverseQ = BigIntegers.AsUnsignedByteArray(halfLength, privateKey.QInv),
                D = BigIntegers.AsUnsignedByteArray(modulusBytes.Length, ((Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)privateKey).Exponent),
                Exponent = privateKey.PublicExponent.ToByteArrayUnsigned()
            };

            rsa.ImportParameters(p);

            return rsa;
        }
        #endregion
    }
}
