/*
 * Hooks the add-in into the .NET installer framework's uninstall step. RunInstaller(true) lets
 * install tooling find this class, and its Uninstall override runs the base uninstall before
 * dropping this add-in's registry reference through ExcelAddInCommandLauncher.Uninstall.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace PRIVIVAN.Accounting.ExcelAddinSetupTools
{
    [RunInstallerAttribute(true)]
    public class AddInInstaller : Installer
    {
        public AddInInstaller()
        {
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // Uninstall correctly the base installers.
                base.Uninstall(savedState);
                ExcelAddInCommandLauncher.Uninstall();
            }
            catch (System.Security.SecurityException exception)
            {
                Console.Error.WriteLine(exception.Message);
                // Rethrowing after logging lets the installer see the failure.
                throw;
            }
            catch (UnauthorizedAccessException exception)
            {
                Console.Error.WriteLine(exception.Message);
                throw;
            }
        }
    }
}
