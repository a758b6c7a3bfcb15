/*
 * Declares the stored records for groups and what hangs off them: group details, and mappers
 * joining a group to a device, to its contacts and to a device model's credentials, plus the
 * contact and shipping records. Mappers hold the joined records themselves rather than ids, and
 * PersistenceManager keeps those shared references when it saves.
 */
using System.Runtime.Serialization;
using Torritix.Services.PHome.Objects.Serviceable;

namespace Torritix.Services.PHome.Objects.Persistable
{
    #region GroupInformation
    /// <summary>
    /// A group of devices; group 1 is the default group
    /// </summary>
    [DataContract]
    public class GroupInformation
    {
        /// <summary>
        /// When zero, PersistenceManager.Update assigns one more than the highest stored id.
        /// </summary>
        [DataMember]
        public long GroupId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public long MyGroupId { get; set; }
    }
    #endregion

    #region GroupAssetMapper
    /// <summary>
    /// PersistenceManager keeps at most one mapper per device and moves it between groups instead
    /// of adding another.
    /// </summary>
    [DataContract]
    public class GroupAssetMapper
    {
        [DataMember]
        public GroupInformation Group { get; set; }

        [DataMember]
        public Asset Asset { get; set; }
    }
    #endregion

    #region GroupContactMapper
    [DataContract]
    public class GroupContactMapper
    {
        /// <summary>
        /// Holds the group record; lookups compare its GroupId with the wanted id.
        /// </summary>
        [DataMember]
        public GroupInformation GroupId { get; set; }

        [DataMember]
        public UserType UserType { get; set; }

        [DataMember]
        public ContactInformation ContactInformation { get; set; }

        /// <summary>
        /// Deleting a group's details removes this address and the contact along with the mapper.
        /// </summary>
        [DataMember]
        public ShippingAddressDetails ShippingAddress { get; set; }
    }
    #endregion

    #region GroupCredentialMapper
    /// <summary>
    /// A group's credentials for one device model
    /// </summary>
    [DataContract]
    public class GroupCredentialMapper
    {
        [DataMember]
        public GroupInformation GroupId { get; set; }

        /// <summary>
        /// Holds the device model; a group's credentials are found by this model's Name together
        /// with the group id.
        /// </summary>
        [DataMember]
        public DeviceModel Name { get; set; }

        [DataMember]
        public Credential Credential { get; set; }

        [DataMember]
        public DeviceProperties DeviceProperty { get; set; }
    }
    #endregion

    #region ContactInformation
    [DataContract]
    public class ContactInformation
    {
        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// EmailManager sends its notices to this address for the default group's primary contact.
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string AlternatePhoneNumber { get; set; }

        [DataMember]
        public string PreferredContactMethod { get; set; }

        [DataMember]
        public string PreferredContactTimeFrame { get; set; }

        [DataMember]
        public string PreferredContactTimeZone { get; set; }

        [DataMember]
        public bool IsAlias { get; set; }
    }
    #endregion

    #region ShippingAddressDetails
    [DataContract]
    public class ShippingAddressDetails
    {
        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string Address3 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }

        [DataMember]
        public string Country { get; set; }
    }
    #endregion
}
