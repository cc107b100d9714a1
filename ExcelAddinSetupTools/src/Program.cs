/*
 * Console entry point for the setup program. It parses every argument into a TreatArgsCommandList
 * first, then runs the commands in order through ExcelAddInCommandLauncher. Parsing errors and the
 * listed runtime exceptions go to standard error and set exit code 1; other exceptions are not
 * caught here. Because parsing finishes before any command runs, one malformed argument prevents
 * every command from running.
 */
using System;
using PRIVIVAN.Accounting.ExcelAddinSetupTools.Command;

namespace PRIVIVAN.Accounting.ExcelAddinSetupTools
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Stays null when parsing throws, which skips execution below.
            TreatArgsCommandList commandList = null;

            try
            {
                commandList = new TreatArgsCommandList(args);
            }
            catch (FormatException exception)
            {
                Console.Error.WriteLine(exception.Message);

                // Stop the installer.
                Environment.ExitCode = 1;
            }
            catch (ArgumentException exception)
            {
                Console.Error.WriteLine(exception.Message);
                
                // Stop the installer.
                Environment.ExitCode = 1;
            }

            if (commandList != null)
            {
                ExecuteCommand(commandList);
            }
        }

        private static void ExecuteCommand(TreatArgsCommandList commandList)
        {
            try
            {
                // The first caught exception ends the loop, so later commands are skipped while
                // earlier ones stay done.
                foreach (TreatArgsCommand command in commandList)
                {
                    // Names match exactly and case-sensitively, and an unknown name is silently
                    // ignored.
                    switch (command.Command)
                    {
                        case "installExcelAddInRegistryInfo":
                            ExcelAddInCommandLauncher.InstallExcelAddInRegistryInfo(command);
                            break;
                        case "registerExcelAddIn":
                            ExcelAddInCommandLauncher.RegisterExcelAddIn(command);
                            break;
                        case "unregisterExcelAddIn":
                            ExcelAddInCommandLauncher.UnregisterExcelAddIn(command);
                            break;
                        case "updateExcelAddInCount":
                            ExcelAddInCommandLauncher.UpdateExcelAddInCount(command);
                            break;
                        case "MoveDirectory":
                            ExcelAddInCommandLauncher.MoveDirectory(command);
                            break;
                        case "DeleteDirectory":
                            ExcelAddInCommandLauncher.DeleteDirectory(command);
                            break;
                        case "uninstall":
                            // Runs the same logic as AddInInstaller.Uninstall minus the base
                            // installer step, and ignores any values.
                            ExcelAddInCommandLauncher.Uninstall();
                            break;
                    }
                }
            }
            catch (System.Security.SecurityException exception)
            {
                Console.Error.WriteLine(exception.Message);

                // Stop the installer.
                Environment.ExitCode = 1;
            }
            catch (UnauthorizedAccessException exception)
            {
                Console.Error.WriteLine(exception.Message);

                // Stop the installer.
                Environment.ExitCode = 1;
            }
            catch (System.IO.IOException exception)
            {
                Console.Error.WriteLine(exception.Message);

                // Stop the installer.
                Environment.ExitCode = 1;
            }
            catch (ArgumentException exception)
            {
                // Also covers the count and format errors the launcher methods throw.
                Console.Error.WriteLine(exception.Message);

                // Stop the installer.
                Environment.ExitCode = 1;
            }
        }
    }
}
