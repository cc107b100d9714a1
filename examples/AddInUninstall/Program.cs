using System.Collections;
using PRIVIVAN.Accounting.ExcelAddinSetupTools;

namespace AddInUninstall
{
    /// <summary>
    /// Example: the install tools' part when the add-in is removed, and no more: they create the
    /// installer marked RunInstaller and call its Uninstall (Mono's installutil /u calls Install).
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            new AddInInstaller().Uninstall(new Hashtable());
        }
    }
}
