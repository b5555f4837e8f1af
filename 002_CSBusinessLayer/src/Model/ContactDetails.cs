/*
 * Holds four contact text fields serialised as attributes, with copying and value equality.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer.Model
{
    [Serializable]
    [DataContract]
    [XmlRoot]
    public class ContactDetails
    {
        [DataMember]
        [XmlAttribute]
        public string CompanyName { get; set; } = string.Empty;

        [DataMember]
        [XmlAttribute]
        public string ObjectName { get; set; } = string.Empty;

        [DataMember]
        [XmlAttribute]
        public string PhoneNumber { get; set; } = string.Empty;

        [DataMember]
        [XmlAttribute]
        public string PersonName { get; set; } = string.Empty;

        public ContactDetails() { }

        public ContactDetails(ContactDetails details)
        {
            CompanyName = details.CompanyName;
            ObjectName = details.ObjectName;
            PhoneNumber = details.PhoneNumber;
            PersonName = details.PersonName;
        }

        public override bool Equals(object obj)
        {
            if(!(obj is ContactDetails other)) return false;
            // Strings are compared by ordinal equality, so case and spacing count.
            return CompanyName.Equals(other.CompanyName)
                && ObjectName.Equals(other.ObjectName)
                && PhoneNumber.Equals(other.PhoneNumber)
                && PersonName.Equals(other.PersonName);
        }

        public override int GetHashCode()
        {
            // Summing the four hashes keeps equal objects on equal codes; swapping values between
            // fields gives the same code.
            return CompanyName.GetHashCode()
                + ObjectName.GetHashCode()
                + PhoneNumber.GetHashCode()
                + PersonName.GetHashCode();
        }
    }
}
