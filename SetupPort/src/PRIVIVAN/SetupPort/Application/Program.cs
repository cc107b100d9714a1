using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PRIVIVAN.SetupPort.Application.HttpManagement;

namespace PRIVIVAN.SetupPort.Application
{
    class Program
    {
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("Kernel32")]
        private static extern IntPtr GetConsoleWindow();
        static int Main(string[] args)
        {

            // Hides the console window so nothing is shown while the commands run.
            IntPtr hWnd = GetConsoleWindow();
            ShowWindow(hWnd, SW_HIDE);

            // OPEN_PORT needs exactly 4 arguments and CONFIG_HTTPS exactly 10. Any other action
            // name passes this check, matches no branch and returns 0.
            if (args == null || args.Length < 1 || (args[0] == "OPEN_PORT" && args.Length != 4) || (args[0] == "CONFIG_HTTPS" && args.Length != 10))
                return 1;

            string command = null;
            int exitCode = 0;

            string action = args[0];
            string userName = null;
            string port = null;
            string subjectName;
            string rootSubjectName;
            string appidGuid;
            StoreName storeName;
            StoreName rootStoreName;
            StoreLocation storeLocation;
            if (action == "OPEN_PORT")
            {
                userName = args[1];
                port = args[2];
                // Only the exact string "true" selects https; any other value selects http.
                bool secure = (args[3] == "true");

                // The user name and port are inserted into netsh command lines, so they are
                // checked before any command is built.
                if (!IsSafeCommandInput(userName, port))
                    return 1;

                if (secure)
                {
                    command = String.Format("netsh http delete urlacl url=http://+:{0}/", port);
                    ExecuteExternalCommand(command);
                    command = String.Format("netsh http add urlacl url=https://+:{0}/ user=\"{1}\"", port, userName);
                }
                else
                {
                    command = String.Format("netsh http delete urlacl url=https://+:{0}/", port);
                    ExecuteExternalCommand(command);
                    command = String.Format("netsh http add urlacl url=http://+:{0}/ user=\"{1}\"", port, userName);
                }
                exitCode = ExecuteExternalCommand(command);
            }
            else if (action == "CONFIG_HTTPS")
            {
                userName = args[1];
                port = args[2];
                bool allowEKU = (args[3] == "true");
                rootSubjectName = args[4];
                subjectName = args[5];
                // An unknown store name makes Enum.Parse throw before any store is touched.
                rootStoreName = (StoreName)Enum.Parse(typeof(StoreName), args[6]);
                storeName = (StoreName)Enum.Parse(typeof(StoreName), args[7]);
                // One location serves both the root store and the leaf store.
                storeLocation = (StoreLocation)Enum.Parse(typeof(StoreLocation), args[8]);
                appidGuid = args[9];
                Guid parsedAppId;
                // The app id must parse as a GUID, because it is placed into the netsh sslcert
                // command.
                if (!IsSafeCommandInput(userName, port) || !Guid.TryParse(appidGuid, out parsedAppId))
                    return 1;
                X509Certificate2 cert = null;
                // find if there is a certificate with the root subject name specified
                X509Certificate2 rootCert = X509Certificate2Extension.FindCertInStoreBySubjectName(rootSubjectName, rootStoreName, storeLocation);
                // An expired root is deleted and replaced, while a root that is still valid is
                // reused as it is.
                if (rootCert != null)
                {
                    // root cert exists, check if root cert has valid meta data 
                    if (rootCert.NotAfter <= DateTime.UtcNow)
                    {
                        // root cert out of date
                        // delete it from the store
                        X509Certificate2Extension.DelCertFromStore(rootCert, rootStoreName, storeLocation);
                        rootCert = null;
                    }
                }
                if (rootCert == null)
                {
                    // root cert does not exist yet, create a new one
                    X509Certificate2Builder builder = new X509Certificate2Builder(rootSubjectName);
                    builder.CACert = true;
                    // Root and leaf certificates are valid for ten years instead of the builder's
                    // one-year default.
                    builder.NotAfter = DateTime.UtcNow.Date.AddYears(10);
                    rootCert = builder.Build();
                    // add it to the RootStoreName store
                    X509Certificate2Extension.AddCertToStore(rootCert, rootStoreName, storeLocation);
                }
                // find if there is a certificate with the subject name specified
                cert = X509Certificate2Extension.FindCertInStoreBySubjectName(subjectName, storeName, storeLocation);
                // A leaf that is still valid is reused, even when the root was just replaced.
                if (cert != null)
                {
                    // certificate exists, check if certificate has valid meta data 
                    if (cert.NotAfter <= DateTime.UtcNow)
                    {
                        // certificate out of date
                        // delete it from the store
                        X509Certificate2Extension.DelCertFromStore(cert, storeName, storeLocation);
                        cert = null;
                    }
                }
                if (cert == null)
                {
                    // certificate does not exist yet, create a new one signed by rootCert
                    X509Certificate2Builder builder = new X509Certificate2Builder(subjectName);
                    builder.CACert = false;
                    // If rootCert has no private key, Build signs the leaf with the leaf's own key
                    // instead.
                    builder.Issuer = rootCert;
                    builder.NotAfter = DateTime.UtcNow.Date.AddYears(10);
                    cert = builder.Build();
                    // add it to the StoreName store
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx),
                        (string)null,
                        (X509KeyStorageFlags.Exportable
                            | X509KeyStorageFlags.PersistKeySet
                            | (storeLocation == StoreLocation.LocalMachine ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.UserKeySet)));
                    X509Certificate2Extension.AddCertToStore(cert, storeName, storeLocation);
                }
                // delete previous assigned certificate for the https port if exists
                command = String.Format("netsh http delete sslcert ipport=127.0.0.1:{0}", port);
                ExecuteExternalCommand(command);
                // assign certificate to ssl https port
                command = String.Format("netsh http add sslcert ipport=127.0.0.1:{0} certstorename={1} certhash={2} appid={{{3}}}", port, storeName.ToString(), cert.Thumbprint, appidGuid);
                exitCode = ExecuteExternalCommand(command);

                // delete the http to the same port
                if (exitCode == 0)
                {
                    command = String.Format("netsh http delete urlacl url=http://+:{0}/", port);
                    ExecuteExternalCommand(command);

                    // assign https to the same port
                    command = String.Format("netsh http add urlacl url=https://+:{0}/ user=\"{1}\"", port, userName);
                    exitCode = ExecuteExternalCommand(command);
                }
            }
            return exitCode;
        }

        /// <summary>
        /// Returns true only for a non-null user name without double quotes, percent signs or line
        /// breaks, and a port that parses as 0 to 65535. For example, "8443" passes, while "70000"
        /// and "80 &amp; x" fail.
        /// </summary>
        private static bool IsSafeCommandInput(string userName, string port)
        {
            ushort portNumber;
            return userName != null
                && userName.IndexOfAny(new[] { '"', '%', '\r', '\n' }) < 0
                && ushort.TryParse(port, out portNumber);
        }

        /// <summary>
        /// Runs the text through cmd.exe /c, reading standard output line by line before waiting
        /// for exit. Returns 0 for a zero exit code and 2 for a non-zero one or for a
        /// SystemException while starting or reading.
        /// </summary>
        public static int ExecuteExternalCommand(string action)
        {
            StringBuilder consoleOutput = new StringBuilder();
            try
            {
                Process proc = new Process();
                proc.StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    CreateNoWindow = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.GetEncoding(850),
                    Arguments = "/c " + action
                };
                using (proc)
                {
                    proc.Start();
                    // Draining output before WaitForExit keeps the child process from blocking on
                    // a full output pipe.
                    while (!proc.StandardOutput.EndOfStream)
                        consoleOutput.AppendLine(proc.StandardOutput.ReadLine());
                    proc.WaitForExit();
                    if (proc.ExitCode != 0)
                        return 2;
                    return 0;
                }
            }
            catch (SystemException)
            {
                return 2;
            }
        }
    }
}
