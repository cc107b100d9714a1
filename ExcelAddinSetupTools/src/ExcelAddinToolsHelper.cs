using System;
using System.IO;
using Microsoft.Win32;

namespace PRIVIVAN.Accounting.ExcelAddinTools
{
    /// <summary>
    /// Keeps the add-in's setup records in the current user's registry and registers the add-in
    /// within Excel.
    /// </summary>
    public static class ExcelAddinToolsHelper
    {
        private const string AddInName = "PRIVIVAN.Accounting.ExcelAddIn";

        // The key under which every setup record of the add-in is kept, one subkey per setup id.
        private const string AddInRegistryKeyPath = @"Software\PRIVIVAN\Accounting\ExcelAddIn";

        // The key Excel reads at start to load the add-in.
        private const string ExcelAddInRegistryKeyPath = @"Software\Microsoft\Office\Excel\Addins\" + AddInName;

        /// <summary>
        /// Records the versions and the setup reference of the setup <paramref name="id"/> and counts
        /// its installations: one more, or one less (never below 0) when <paramref name="uninstall"/>
        /// is true. Returns the count now stored, or null when uninstalling a setup never recorded.
        /// </summary>
        public static int? UpdateAddInSetupReferencesRegistryInfo(Guid id, Version setupVersion, Version addInVersion, string setupReference, bool uninstall)
        {
            string keyPath = AddInRegistryKeyPath + @"\" + id.ToString("B");
            using (RegistryKey key = uninstall ? Registry.CurrentUser.OpenSubKey(keyPath, true) : Registry.CurrentUser.CreateSubKey(keyPath))
            {
                if (key == null)
                {
                    return null;
                }

                key.SetValue("SetupVersion", setupVersion.ToString());
                if (addInVersion != null)
                {
                    key.SetValue("AddInVersion", addInVersion.ToString());
                }
                if (!string.IsNullOrEmpty(setupReference))
                {
                    key.SetValue("SetupReference", setupReference);
                }

                int count = Math.Max(0, (int)key.GetValue("ReferenceCount", 0) + (uninstall ? -1 : 1));
                key.SetValue("ReferenceCount", count, RegistryValueKind.DWord);
                return count;
            }
        }

        /// <summary>
        /// Writes the key that makes Excel load the add-in at start, whose manifest stands beside
        /// this tool, or removes it when <paramref name="unregister"/> is true.
        /// </summary>
        public static void RegisterExcelAddIn(bool unregister)
        {
            if (unregister)
            {
                Registry.CurrentUser.DeleteSubKeyTree(ExcelAddInRegistryKeyPath, false);
                return;
            }

            string manifestPath = Path.Combine(Path.GetDirectoryName(typeof(ExcelAddinToolsHelper).Assembly.Location), AddInName + ".vsto");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ExcelAddInRegistryKeyPath))
            {
                key.SetValue("FriendlyName", "PRIVIVAN Accounting");
                key.SetValue("Description", "PRIVIVAN Accounting Excel add-in");
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                key.SetValue("Manifest", manifestPath + "|vstolocal");
            }
        }

        /// <summary>Removes the setup records and Excel's add-in key.</summary>
        public static void DeleteAddInRegistryInfo()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddInRegistryKeyPath, false);
            RegisterExcelAddIn(true);
        }
    }
}
