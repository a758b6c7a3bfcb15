namespace Torritix.Services.Ph.Ome.ConnectorManager
{
    /// <summary>
    /// What the console makes of a set of system credentials
    /// </summary>
    public enum SystemCredentialUserType
    {
        None,
        UnableToAccess,
        NonAdministrator,
        Administrator,
        OverridenAdministrator,
        OverridenByDomainAdministrator
    }
}
