/*
 * Creates RSA-keyed X.509 v3 certificates with BouncyCastle and returns them as .NET
 * X509Certificate2 objects that carry their private key. The constructor sets defaults, the
 * setters adjust them, and Build reads the fields once to assemble, sign and convert the
 * certificate. Without an issuer key the certificate is signed with its own new key. When an
 * Issuer with a private key is set, that key signs and the issuer extensions are added, unless
 * CACert is set.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace PRIVIVAN.SetupPort.Application.HttpManagement
{
    public class X509Certificate2Builder
    {
        private string _subjectName;
        private X509Certificate2 _issuer;
        /// <summary>
        /// When null, Build uses the subject name as the issuer name.
        /// </summary>
        private string _issuerName;
        /// <summary>
        /// When null, Build signs with the subject's own new key pair.
        /// </summary>
        private AsymmetricAlgorithm _issuerPrivateKey;
        private int _keyStrength;
        private DateTime _notBefore;
        private DateTime _notAfter;
        private bool _caCert;

        /// <summary>
        /// Rejects null, empty or a bare "CN=", so passing an empty name to the constructor throws
        /// here.
        /// </summary>
        public string SubjectName { set { if (string.IsNullOrEmpty(value) || value == "CN=") throw new Exception("X509Certificate SubjectName must be specified"); this._subjectName = value; } }
        public string IssuerName { set { _issuerName = value; } }
        public AsymmetricAlgorithm IssuerPrivateKey { set { _issuerPrivateKey = value; } }
        public X509Certificate2 Issuer
        {
            set
            {
                _issuer = value;
                // Takes the issuer certificate's own issuer name. For a self-signed root, such as
                // the one Program builds, this equals its subject.
                _issuerName = value.IssuerName.Name;
                // Without a private key only the name is taken, and signing falls back to the
                // subject's key unless IssuerPrivateKey is set separately.
                if (value.HasPrivateKey)
                    _issuerPrivateKey = value.PrivateKey;
            }
        }
        public int KeyStrength { set { _keyStrength = value; } }
        public DateTime NotBefore { set { _notBefore = value; } }
        public DateTime NotAfter { set { _notAfter = value; } }
        public bool CACert { set { _caCert = value; } }

        public X509Certificate2Builder(string subjectName)
        {
            this.SubjectName = "CN=" + subjectName;
            // Defaults are a 2048-bit key and validity from 00:00 UTC today to 00:00 UTC on the
            // same date one year later.
            this.KeyStrength = 2048;
            this.NotBefore = DateTime.UtcNow.Date;
            this.NotAfter = DateTime.UtcNow.Date.AddYears(1);
            this.CACert = false;
        }

        public X509Certificate2 Build()
        {
            SecureRandom secureRandom = new SecureRandom(new CryptoApiRandomGenerator());

            var certificateGenerator = new X509V3CertificateGenerator();

            // The serial is random in the range 1 to Int64.MaxValue, so it is never zero or
            // negative.
            var serialNumber = BigIntegers.CreateRandomInRange(
                BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), secureRandom);
            certificateGenerator.SetSerialNumber(serialNumber);

            certificateGenerator.SetIssuerDN(new X509Name(_issuerName ?? _subjectName));
            certificateGenerator.SetSubjectDN(new X509Name(this._subjectName));

            // A CA certificate gets only a critical BasicConstraints extension. This branch takes
            // precedence, so a CA with an Issuer gets no issuer extensions, and a non-CA
            // certificate without an Issuer gets no extensions at all.
            if (_caCert)
            {
                certificateGenerator.AddExtension(
               X509Extensions.BasicConstraints.Id, true, new BasicConstraints(true));

            }
            else if (_issuer != null)
            {
                // Add Authority cert to CA
                var issuerKeyIdentifier = new AuthorityKeyIdentifierStructure(DotNetUtilities.FromX509Certificate(_issuer));
                // Ties this certificate to the issuer's key so a chain can be built to the signer.
                certificateGenerator.AddExtension(
                    X509Extensions.AuthorityKeyIdentifier.Id, false, issuerKeyIdentifier);

                // Add Usage: Encipherment, digital signature, client authentication & server authentication
                certificateGenerator.AddExtension(
                    X509Extensions.KeyUsage, false, new KeyUsage(KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment | KeyUsage.DigitalSignature));

                certificateGenerator.AddExtension(
                    X509Extensions.ExtendedKeyUsage, false,
                   new ExtendedKeyUsage(
                       new[] { KeyPurposeID.id_kp_clientAuth, KeyPurposeID.id_kp_serverAuth }));

                // The subject alternative name is fixed to the loopback address, which is the
                // address Program binds the certificate to.
                GeneralNames subjectAlternativeNames = new GeneralNames(new GeneralName(GeneralName.IPAddress, "127.0.0.1"));
                certificateGenerator.AddExtension(
                    X509Extensions.SubjectAlternativeName, false, subjectAlternativeNames);

            }

            certificateGenerator.SetNotBefore(this._notBefore);
            certificateGenerator.SetNotAfter(this._notAfter);

            KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(secureRandom, this._keyStrength);
            RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);

            AsymmetricCipherKeyPair subjectKeyPair = keyPairGenerator.GenerateKeyPair();

            // With no issuer key, the subject's own private key signs, giving a self-signed
            // certificate.
            AsymmetricCipherKeyPair issuerKeyPair = (_issuerPrivateKey == null)
                    ? subjectKeyPair
                    : DotNetUtilities.GetKeyPair(_issuerPrivateKey);

            certificateGenerator.SetPublicKey(subjectKeyPair.Public);

            Asn1SignatureFactory signatureFactory = new Asn1SignatureFactory("SHA256WithRSA", issuerKeyPair.Private, secureRandom);

            // Going through DER encoding yields a .NET certificate without a key, so the key is
            // attached next.
            X509Certificate2 bcCert = new X509Certificate2(certificateGenerator.Generate(signatureFactory).GetEncoded());
            // The cast holds because RsaKeyPairGenerator produces private keys in CRT form.
            var dotNetPrivateKey = ToDotNetKey((RsaPrivateCrtKeyParameters)subjectKeyPair.Private);
            bcCert.PrivateKey = dotNetPrivateKey;

            return bcCert;
        }

        /// <summary>
        /// Copies a BouncyCastle RSA private key into a new RSACryptoServiceProvider in the machine
        /// key store under a random GUID container name, so each call creates a separate container.
        /// </summary>
        public static AsymmetricAlgorithm ToDotNetKey(RsaPrivateCrtKeyParameters privateKey)
        {
            CspParameters cspParameters = new CspParameters
            {
                KeyContainerName = Guid.NewGuid().ToString(),
                KeyNumber = 1,
                Flags = CspProviderFlags.UseMachineKeyStore
            };
            // The 2048 only sizes the initial key. ImportParameters then replaces it with the
            // supplied key.
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(2048, cspParameters);
            // ToByteArrayUnsigned gives big-endian bytes with no sign byte, which is the form
            // RSAParameters expects.
            RSAParameters parameters = new RSAParameters
            {
                Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
                P = privateKey.P.ToByteArrayUnsigned(),
                Q = privateKey.Q.ToByteArrayUnsigned(),
                DP = privateKey.DP.ToByteArrayUnsigned(),
                DQ = privateKey.DQ.ToByteArrayUnsigned(),
                InverseQ = privateKey.QInv.ToByteArrayUnsigned(),
                D = privateKey.Exponent.ToByteArrayUnsigned(),
                Exponent = privateKey.PublicExponent.ToByteArrayUnsigned()
            };

            rsaProvider.ImportParameters(parameters);
            return rsaProvider;
        }
    }
}
