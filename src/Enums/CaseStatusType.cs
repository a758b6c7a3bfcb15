namespace Torritix.Services.Ph.Ome.PhomePluginWCFService.Enums
{
    /// <summary>
    /// Where a device's proactive case stands in the collection and upload of its logs
    /// </summary>
    public enum CaseStatusType
    {
        PROACTIVE,
        LOGS_COLLECTED,
        LOGS_UPLOADED
    }
}
