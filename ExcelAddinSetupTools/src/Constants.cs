namespace PRIVIVAN.Accounting.ExcelAddinSetupTools
{
    /// <summary>
    /// Contains the Constants for the application.
    /// </summary>
    public static class Constants
    {
        // Identifies the Assembly within the registry.
        internal const string AssemblyId = "298d7308-2f74-43f2-b809-35b2ec630fd1";

        // The Assembly version (this constant exists because the AssemblyInfo is not accessible to a library project).
        internal const string AssemblyVersion = "1.0.0.0";
    }
}
