/*
 * Tests the ExcelAddinSetupTools command-line program by invoking its assembly's entry point
 * in-process with installer-style switches. It then reads what the program leaves under
 * HKEY_CURRENT_USER and in a temporary folder. The constructor calls Dispose, so each test starts
 * with neither registry key nor folder, and Dispose clears them again afterwards. Run returns the
 * Environment.ExitCode that Main sets. Recorded reads one value from the setup's record key, or
 * null when that key is absent.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using PRIVIVAN.Accounting.ExcelAddinSetupTools;
using PRIVIVAN.Accounting.ExcelAddinTools;
using Xunit;

namespace Security.Tests
{
    /// <summary>Runs ExcelAddinSetupTools' Main as the installer does, against the current user's registry.</summary>
    public class ExcelAddinSetupToolsTests : IDisposable
    {
        private const string SetupKey = @"Software\PRIVIVAN\Accounting\ExcelAddIn";
        /// <summary>
        /// The record key is SetupKey plus a GUID subkey, and the helper test below uses the same
        /// GUID.
        /// </summary>
        private const string RecordKey = SetupKey + @"\{298d7308-2f74-43f2-b809-35b2ec630fd1}";
        private const string ExcelKey = @"Software\Microsoft\Office\Excel\Addins\PRIVIVAN.Accounting.ExcelAddIn";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "addin" + Guid.NewGuid().ToString("N"));

        public ExcelAddinSetupToolsTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Passing false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(SetupKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(ExcelKey, false);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The exit code that Main sets; an exception escaping Main fails the test.</summary>
        private static int Run(params string[] args)
        {
            // The exit code is reset before the run, so a code left by earlier code is not read as
            // this run's, and it is reset after the run so the test host's own exit code is
            // untouched.
            Environment.ExitCode = 0;
            try
            {
                // Main receives the argument array wrapped as the single invocation argument. An
                // exception from Main arrives wrapped in TargetInvocationException and fails the
                // test.
                typeof(ExcelAddInCommandLauncher).Assembly.EntryPoint.Invoke(null, new object[] { args });
                return Environment.ExitCode;
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }

        private static object Recorded(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RecordKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        [Fact]
        public void InstallRecordsVersionReferenceAndCountsOne()
        {
            // A malformed version, or a value without the ";reference" part, gives a nonzero exit
            // and writes nothing.
            Assert.NotEqual(0, Run("/installExcelAddInRegistryInfo=1.x;REF"));
            Assert.NotEqual(0, Run("/installExcelAddInRegistryInfo=1.2.3.4"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RecordKey));

            Assert.Equal(0, Run("/installExcelAddInRegistryInfo=1.2.3.4;REF-A"));
            Assert.Equal("1.2.3.4", Recorded("AddInVersion"));
            Assert.Equal("REF-A", Recorded("SetupReference"));
            Assert.Equal("1.0.0.0", Recorded("SetupVersion"));
            // A fresh install starts the reference count at 1.
            Assert.Equal(1, Recorded("ReferenceCount"));
        }

        [Fact]
        public void UpdateCountAddsOneAndUninstallRemovesOneThenDeletesAtZero()
        {
            // Several switches run in one call. Install sets the count to 1 and
            // updateExcelAddInCount raises it to 2.
            Assert.Equal(0, Run("/installExcelAddInRegistryInfo=1.2.3.4;REF-A", "/registerExcelAddIn", "/updateExcelAddInCount"));
            Assert.Equal(2, Recorded("ReferenceCount"));

            // Each uninstall lowers the count by one. At zero, the setup key and Excel's add-in
            // key are both removed.
            Assert.Equal(0, Run("/uninstall"));
            Assert.Equal(1, Recorded("ReferenceCount"));
            Assert.Equal(0, Run("/uninstall"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(SetupKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExcelKey));
        }

        [Fact]
        public void RegisterWritesExcelsKeyAndUnregisterRemovesIt()
        {
            // A value on a switch that takes none is rejected before anything is registered.
            Assert.NotEqual(0, Run("/registerExcelAddIn=1"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExcelKey));

            Assert.Equal(0, Run("/registerExcelAddIn"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ExcelKey))
            {
                Assert.Equal(3, key.GetValue("LoadBehavior"));
                // The Manifest value must end with the .vsto file name followed by "|vstolocal".
                Assert.EndsWith("PRIVIVAN.Accounting.ExcelAddIn.vsto|vstolocal", (string)key.GetValue("Manifest"));
            }

            Assert.NotEqual(0, Run("/unregisterExcelAddIn=1"));
            Assert.Equal(0, Run("/unregisterExcelAddIn"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(ExcelKey));
        }

        [Fact]
        public void MoveDirectoryReplacesTheDestinationAndDeleteDirectoryRemovesIt()
        {
            string source = Path.Combine(folder, "new"), destination = Path.Combine(folder, "current");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(source, "addin.dll"), "new");
            File.WriteAllText(Path.Combine(destination, "old.dll"), "old");

            // The move replaces the destination's contents, so old.dll disappears and only
            // addin.dll remains.
            Assert.Equal(0, Run("/MoveDirectory=" + source + ";" + destination));
            Assert.Equal(new[] { Path.Combine(destination, "addin.dll") }, Directory.GetFiles(destination));
            // A second move fails with 1 because the source no longer exists, and a second delete
            // fails the same way.
            Assert.Equal(1, Run("/MoveDirectory=" + source + ";" + destination));

            Assert.Equal(0, Run("/DeleteDirectory=" + destination));
            Assert.False(Directory.Exists(destination));
            Assert.Equal(1, Run("/DeleteDirectory=" + destination));
        }

        [Fact]
        public void CommandsRunInOrderAndAnArgumentWithoutSlashRunsNone()
        {
            string source = Path.Combine(folder, "new"), destination = Path.Combine(folder, "current");
            Directory.CreateDirectory(source);

            // An argument without a leading slash makes the run exit with 1. The source is still
            // there afterwards, so the valid move before it did not run either.
            Assert.Equal(1, Run("/MoveDirectory=" + source + ";" + destination, "DeleteDirectory=" + destination));
            Assert.True(Directory.Exists(source));

            // Commands run in the order given, so the move happens first and the delete then
            // removes its result.
            Assert.Equal(0, Run("/MoveDirectory=" + source + ";" + destination, "/DeleteDirectory=" + destination));
            Assert.False(Directory.Exists(source) || Directory.Exists(destination));
        }

        [Fact]
        public void AddInInstallerUninstallCountsDownThenDeletesTheRecords()
        {
            // Two installs with different references bring the count to 2.
            Run("/installExcelAddInRegistryInfo=1.2.3.4;REF-A");
            Run("/installExcelAddInRegistryInfo=1.2.3.4;REF-B");

            // AddInInstaller.Uninstall lowers the count just as the /uninstall switch does, and
            // the second call deletes the records.
            new AddInInstaller().Uninstall(new Hashtable());
            Assert.Equal(1, Recorded("ReferenceCount"));
            new AddInInstaller().Uninstall(new Hashtable());
            Assert.Null(Registry.CurrentUser.OpenSubKey(SetupKey));
        }

        [Fact]
        public void HelperCountNeverGoesBelowZeroAndIsNullWhenNothingRecorded()
        {
            var id = new Guid("298d7308-2f74-43f2-b809-35b2ec630fd1");
            // With nothing recorded, the call with true returns null. The call with false then
            // gives 1, and two more calls with true give 0 and stay at 0.
            Assert.Null(ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(id, new Version(1, 0), null, "", true));
            Assert.Equal(1, ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(id, new Version(1, 0), null, "", false));
            Assert.Equal(0, ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(id, new Version(1, 0), null, "", true));
            Assert.Equal(0, ExcelAddinToolsHelper.UpdateAddInSetupReferencesRegistryInfo(id, new Version(1, 0), null, "", true));
        }
    }
}
