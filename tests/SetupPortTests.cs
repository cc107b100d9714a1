/*
 * Runs the SetupPort program as a separate process through Stubs.Run, with NETSH_STATE naming a
 * temporary file. The programs in Stubs.Bin record the URL reservations and certificate bindings
 * they hold in that file. Entries reads the file back, so assertions compare the program's lasting
 * effect and not its console output. Dispose deletes the file. The HTTPS test creates self-signed
 * certificates with BouncyCastle and adds them to the current user's stores, where the program
 * looks them up by subject name.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PRIVIVAN.SetupPort.Application.HttpManagement;
using Xunit;

namespace Security.Tests
{
    public class SetupPortTests : IDisposable
    {
        private readonly string state = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(state);
        }

        private int SetupPort(params string[] args)
        {
            // The program run is the assembly that contains X509Certificate2Extension.
            return Stubs.Run(typeof(X509Certificate2Extension).Assembly.Location, "NETSH_STATE", state, args);
        }

        private string[] Entries()
        {
            return File.ReadAllLines(state);
        }

        [Fact]
        public void OpenPortMovesTheReservationToTheAskedScheme()
        {
            // Opening the port over http and then over https leaves only the https reservation.
            Assert.Equal(0, SetupPort("OPEN_PORT", "installer", "8081", "false"));
            Assert.Equal(0, SetupPort("OPEN_PORT", "installer", "8081", "true"));
            Assert.Equal(new[] { "urlacl url=https://+:8081/ user=installer" }, Entries());

            // Repeating the identical request exits with 2 instead of 0.
            Assert.Equal(2, SetupPort("OPEN_PORT", "installer", "8081", "true"));
        }

        [Fact]
        public void BadArgumentsRunNoCommand()
        {
            // The state file is deleted, so any command that ran would leave a file behind, and
            // the final assertion checks that none did.
            File.Delete(state);
            // The rejected cases are: no arguments, a missing fourth argument, CONFIG_HTTPS
            // without its certificate arguments, a quote or percent sign in the user name, port
            // 65536 (above 65535), and an app id that is not a GUID.
            Assert.Equal(1, SetupPort());
            Assert.Equal(1, SetupPort("OPEN_PORT", "installer", "8081"));
            Assert.Equal(1, SetupPort("CONFIG_HTTPS", "installer", "8443", "true"));
            Assert.Equal(1, SetupPort("OPEN_PORT", "in\"staller", "8081", "true"));
            Assert.Equal(1, SetupPort("OPEN_PORT", "in%staller", "8081", "true"));
            Assert.Equal(1, SetupPort("OPEN_PORT", "installer", "65536", "true"));
            Assert.Equal(1, SetupPort("CONFIG_HTTPS", "installer", "8443", "true", "Root", "Server", "Root", "My", "CurrentUser", "not-a-guid"));
            Assert.False(File.Exists(state));
        }

        [Fact]
        public void ConfigHttpsBindsTheServerCertificateFoundInTheStore()
        {
            string rootName = "Root" + Guid.NewGuid().ToString("N"), serverName = "Server" + Guid.NewGuid().ToString("N");
            X509Certificate2 root = NewCertificate(rootName), server = NewCertificate(serverName);
            root.AddCertToStore(StoreName.Root, StoreLocation.CurrentUser);
            server.AddCertToStore(StoreName.My, StoreLocation.CurrentUser);
            // The finally block removes both certificates from the stores even when an assertion
            // fails.
            try
            {
                string appId = Guid.NewGuid().ToString();
                Assert.Equal(0, SetupPort("CONFIG_HTTPS", "installer", "8443", "true", rootName, serverName, "Root", "My", "CurrentUser", appId));
                // The expected entries are the binding of the server certificate's thumbprint with
                // the app id in braces, then the https reservation for the user.
                Assert.Equal(new[]
                {
                    "sslcert ipport=127.0.0.1:8443 certstorename=My certhash=" + server.Thumbprint + " appid={" + appId + "}",
                    "urlacl url=https://+:8443/ user=installer"
                }, Entries());
            }
            finally
            {
                root.DelCertFromStore(StoreName.Root, StoreLocation.CurrentUser);
                server.DelCertFromStore(StoreName.My, StoreLocation.CurrentUser);
            }
        }

        private static X509Certificate2 NewCertificate(string subjectName)
        {
            var random = new SecureRandom();
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(random, 2048));
            var keyPair = keyPairGenerator.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            // Using the current tick count gives each certificate a distinct serial number.
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            // Issuer and subject are the same name, so each certificate is signed by its own key,
            // and the root does not sign the server certificate.
            generator.SetIssuerDN(new X509Name("CN=" + subjectName));
            generator.SetSubjectDN(new X509Name("CN=" + subjectName));
            // Starting validity a day earlier keeps the certificate valid despite time-zone or
            // clock differences.
            generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.Date.AddYears(1));
            generator.SetPublicKey(keyPair.Public);
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keyPair.Private, random)).GetEncoded());
        }
    }
}
