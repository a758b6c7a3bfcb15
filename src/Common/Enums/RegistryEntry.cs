namespace Torritix.Services.PHome.Common.Enums
{
    /// <summary>
    /// The installation's folders that the plug-in's pages ask for
    /// </summary>
    public enum RegistryEntry
    {
        InstallDir,
        LogDir,
        OMEInstallDir,
        ReportsDir
    }
}
