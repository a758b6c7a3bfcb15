/*
 * Names the messages EmailManager can send; each needs its own case there.
 */
namespace Torritix.Services.PHome.EmailManager
{
    public enum EmailSetupTemplate
    {
        RestFailure
    }
}
