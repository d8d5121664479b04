// Part of the stand-in for Acumatica ERP: CR contacts, addresses and locations.
using System;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.CR
{
    /// <summary>
    /// Acumatica's Contact also has DisplayName, Phone1 and BAccountID.
    /// </summary>
    [Serializable]
    [PXCacheName("Contact")]
    public class Contact : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? ContactID { get; set; }
        public abstract class contactID : BqlInt.Field<contactID> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string FirstName { get; set; }
        public abstract class firstName : BqlString.Field<firstName> { }

        [PXDBString(100, IsUnicode = true)]
        public virtual string LastName { get; set; }
        public abstract class lastName : BqlString.Field<lastName> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Email")]
        public virtual string EMail { get; set; }
        public abstract class eMail : BqlString.Field<eMail> { }
    }

    /// <summary>
    /// Acumatica's Address also has AddressLine3 and BAccountID.
    /// </summary>
    [Serializable]
    [PXCacheName("Address")]
    public class Address : IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        public virtual int? AddressID { get; set; }
        public abstract class addressID : BqlInt.Field<addressID> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string AddressLine1 { get; set; }
        public abstract class addressLine1 : BqlString.Field<addressLine1> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string AddressLine2 { get; set; }
        public abstract class addressLine2 : BqlString.Field<addressLine2> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string City { get; set; }
        public abstract class city : BqlString.Field<city> { }

        [PXDBString(50, IsUnicode = true)]
        public virtual string State { get; set; }
        public abstract class state : BqlString.Field<state> { }

        [PXDBString(2, IsFixed = true)]
        public virtual string CountryID { get; set; }
        public abstract class countryID : BqlString.Field<countryID> { }

        [PXDBString(20, IsUnicode = true)]
        public virtual string PostalCode { get; set; }
        public abstract class postalCode : BqlString.Field<postalCode> { }
    }

    [Serializable]
    [PXCacheName("Location")]
    public class Location : IBqlTable
    {
        [PXDBInt(IsKey = true)]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : BqlInt.Field<bAccountID> { }

        [PXDBIdentity(IsKey = true)]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : BqlInt.Field<locationID> { }
    }
}
