using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ServiceModel;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace StudioDataApi
  {
  /// <summary>
  /// Serializable snapshot of the selected client, copied from IClient so the service can return it
  /// over the pipe.
  /// </summary>
  [DataContract]
  public class ClientInfo
    {
    /// <summary>
    /// Internal, so instances are built only inside this assembly. A null client leaves every
    /// member at its default: strings null and BirthDate at DateTime.MinValue.
    /// </summary>
    internal ClientInfo (IClient client)
      {
      if (client == null)
        {
        return;
        }

      // MiddleName, AddressCountry, WorkPhone and Referral are not copied here and stay null
      // unless set later.
      FirstName = client.FirstName;
      LastName = client.LastName;
      Gender = client.Gender;
      // A missing birth date becomes DateTime.MinValue, so callers cannot tell it apart from a
      // stored minimum date.
      BirthDate = client.DateOfBirth ?? new DateTime ();
      // Address1 and Address2 map to AddressStreet and AddressStreet2, and ZipCode maps to
      // AddressZip.
      AddressStreet = client.Address1;
      AddressStreet2 = client.Address2;
      AddressCity = client.City;
      AddressState = client.State;
      AddressZip = client.ZipCode;
      HomePhone = client.HomePhone;
      MobilePhone = client.MobilePhone;
      Email = client.Email;
      Physician = client.Physician;
      }

    /// <summary>
    /// Gets or sets the <see cref="FirstName"/>
    /// </summary>
    [DataMember]
    public string FirstName
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="MiddleName"/>
    /// </summary>
    [DataMember]
    public string MiddleName
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="LastName"/>
    /// </summary>
    [DataMember]
    public string LastName
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="Gender"/>
    /// </summary>
    [DataMember]
    public Gender Gender
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="BirthDate"/>
    /// </summary>
    [DataMember]
    public DateTime BirthDate
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressStreet"/>
    /// </summary>
    [DataMember]
    public string AddressStreet
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressStreet2"/>
    /// </summary>
    [DataMember]
    public string AddressStreet2
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressCity"/>
    /// </summary>
    [DataMember]
    public string AddressCity
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressState"/>
    /// </summary>
    [DataMember]
    public string AddressState
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressZip"/>
    /// </summary>
    [DataMember]
    public string AddressZip
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="AddressCountry"/>
    /// </summary>
    [DataMember]
    public string AddressCountry
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="HomePhone"/>
    /// </summary>
    [DataMember]
    public string HomePhone
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="MobilePhone"/>
    /// </summary>
    [DataMember]
    public string MobilePhone
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="WorkPhone"/>
    /// </summary>
    [DataMember]
    public string WorkPhone
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="Email"/>
    /// </summary>
    [DataMember]
    public string Email
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="Physician"/>
    /// </summary>
    [DataMember]
    public string Physician
      {
      [OperationContract]
      get;
      set;
      }

    /// <summary>
    /// Gets or sets the <see cref="Referral"/>
    /// </summary>
    [DataMember]
    public string Referral
      {
      [OperationContract]
      get;
      set;
      }
    }
  }
