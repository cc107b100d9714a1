/*
 * Implements the actions the setup program can run, each taking a parsed TreatArgsCommand whose
 * value count is checked before anything changes. Registry and Excel registration work goes to
 * ExcelAddinToolsHelper. The reference-count calls pass this assembly's id and version from
 * Constants. Directory commands use System.IO directly. A wrong value count or format raises
 * ArgumentException, which Program reports as a failing exit code.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using PRIVIVAN.Accounting.ExcelAddinSetupTools.Command;
using PRIVIVAN.Accounting.ExcelAddinTools;

namespace PRIVIVAN.Accounting.ExcelAddinSetupTools
{
    /// <summary>
    /// Provides methods that can be used by Installer when the Excel AddIn is installed/uninstalled.
    /// </summary>
    public static class ExcelAddInCommandLauncher
    {
        /// <summary>Updates the installation information within the Windows Registry.</summary>
        public static void InstallExcelAddInRegistryInfo(TreatArgsCommand command)
        {
            // Expects exactly two values: the add-in version and a second string passed unchanged
            // to the helper.
            if (command.Values.Count != 2)
            {
                throw new ArgumentException(string.Format("The command '{0}' requires 2 arguments.", command.Command));
            }

            // Ensure that the version has the correct format.
            string addinVersion = command.Values[0];
            Version version = null;
            if (!Version.TryParse(addinVersion, out version))
            {
                throw new ArgumentException(string.Format("The first command argument of '{0}' needs to be the addin version.", command.Command));
            }

            // The last flag is false here, whereas Uninstall passes true for it.
            ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(new Guid(Constants.AssemblyId),
                new Version(Constants.AssemblyVersion),
                version,
                command.Values[1],
                false);
        }

        /// <summary> Registers the AddIn within Excel. </summary>
        public static void RegisterExcelAddIn(TreatArgsCommand command)
        {
            if (command.Values.Count != 0)
            {
                throw new ArgumentException(string.Format("The command '{0}' doesn't require any argument", command.Command));
            }

            ExcelAddinToolsHelper.RegisterExcelAddIn(false);
        }

        /// <summary> Unregisters the AddIn within Excel. </summary>
        public static void UnregisterExcelAddIn(TreatArgsCommand command)
        {
            if (command.Values.Count != 0)
            {
                throw new ArgumentException(string.Format("The command '{0}' doesn't require any argument", command.Command));
            }

            // Differs from RegisterExcelAddIn only in passing true to the same helper.
            ExcelAddinToolsHelper.RegisterExcelAddIn(true);
        }

        /// <summary> Updates the number of references to this add-in within the registry. </summary>
        public static void UpdateExcelAddInCount(TreatArgsCommand command)
        {
            // Ignores any values and passes no add-in version and an empty string, unlike
            // InstallExcelAddInRegistryInfo.
            ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(new Guid(Constants.AssemblyId),
                new Version(Constants.AssemblyVersion),
                null,
                string.Empty,
                false);
        }

        public static void MoveDirectory(TreatArgsCommand command)
        {
            if (command.Values.Count != 2)
            {
                throw new ArgumentException(string.Format("The command '{0}' requires 2 argument", command.Command));
            }

            if (Directory.Exists(command.Values[0]))
            {
                // An existing destination is deleted recursively first, because Directory.Move
                // throws when the target already exists.
                if (Directory.Exists(command.Values[1]))
                {
                    Directory.Delete(command.Values[1], true);
                }
                
                Directory.Move(command.Values[0], command.Values[1]);
            }
            else
            {
                throw new ArgumentException(string.Format("The source folder '{0}' doesn't exist", command.Values[0]));
            }
        }

        public static void DeleteDirectory(TreatArgsCommand command)
        {
            if (command.Values.Count != 1)
            {
                throw new ArgumentException(string.Format("The command '{0}' requires only 1 argument", command.Command));
            }

            // Deletes recursively. A missing directory throws DirectoryNotFoundException, an
            // IOException that Program catches.
            Directory.Delete(command.Values[0], true);
        }

        /// <summary>
        /// This method is called when the installer is uninstalling this add-in.
        /// </summary>
        public static void Uninstall()
        {
            // Passes true for the last flag and gets back a nullable count.
            int? installReferenceNumber = ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(
                new Guid(Constants.AssemblyId),
                new Version(Constants.AssemblyVersion),
                null,
                string.Empty,
                true);

            // The registry information is deleted only when the count is exactly zero; null or any
            // other count leaves it in place.
            if (installReferenceNumber != null && installReferenceNumber == 0)
            {
                ExcelAddinToolsHelper.DeleteAddInRegistryInfo();
            }
        }
    }
}
