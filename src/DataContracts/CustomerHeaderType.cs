/*
 * Declares data contracts for a company's contact details: a header with the company, its country
 * code, two contacts and a shipping address, and the reply to an update. Each member is serialized
 * under its property name. Every value is a plain string except the nested contacts, the address
 * and the reply's integer Code, so no format is enforced here.
 */
using System.Runtime.Serialization;

namespace PhoneHomeCapability.DataContracts
{
    #region CustomerHeaderType
    /// <summary>
    /// The company and its contacts, as the contact pages and the Torritix server exchange them
    /// </summary>
    [DataContract]
    public class CustomerHeaderType
    {
        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string CountryCodeISO { get; set; }

        [DataMember]
        public ContactType PrimaryContact { get; set; }

        [DataMember]
        public ContactType SecondaryContact { get; set; }

        /// <summary>
        /// Holds only address parts, city, state, zip and country, not a person.
        /// </summary>
        [DataMember]
        public AddressType ShippingContact { get; set; }
    }
    #endregion

    #region ContactType
    /// <summary>
    /// One person's details; every field, including the preference and time zone fields, is an
    /// unchecked string.
    /// </summary>
    [DataContract]
    public class ContactType
    {
        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string PhoneNumber1 { get; set; }

        [DataMember]
        public string PhoneNumber2 { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string PreferLanguage { get; set; }

        [DataMember]
        public string PreferContactMethod { get; set; }

        [DataMember]
        public string PreferContactTimeframe { get; set; }

        [DataMember]
        public string TimeZone { get; set; }
    }
    #endregion

    #region AddressType
    /// <summary>
    /// Every part is optional; the data contract serializer writes a null member as a nil element.
    /// </summary>
    [DataContract]
    public class AddressType
    {
        [DataMember]
        public string AddressLine1 { get; set; }

        [DataMember]
        public string AddressLine2 { get; set; }

        [DataMember]
        public string AddressLine3 { get; set; }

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

    #region ReturnMessagingType
    /// <summary>
    /// The Torritix server's answer to a contact update: Code 0 means accepted
    /// </summary>
    [DataContract]
    public class ReturnMessagingType
    {
        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
    #endregion
}
