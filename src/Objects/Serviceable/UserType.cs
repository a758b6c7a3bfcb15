namespace Torritix.Services.PHome.Objects.Serviceable
{
    /// <summary>
    /// Which of a group's two contacts a contact is
    /// </summary>
    public enum UserType
    {
        Primary,
        Secondary
    }
}
