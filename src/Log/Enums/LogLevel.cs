/*
 * Severities written by name into each line of the log.
 */
namespace Torritix.Services.PHome.Log.Enums
{
    public enum LogLevel
    {
        Error,
        Info,
        Verbose
    }
}
