/*
 * Client record types for hearing-instrument users. ClientData builds on the Address base and adds
 * identity, demographic and record-keeping fields. Each of its properties reads a protected
 * backing field and writes through the inherited SetProperty. SimpleClient extends ClientData with
 * the IClient members for session and journal collections, and those collections are kept out of
 * JSON serialization. A new ClientData starts with a fresh Guid, the local creation time and the
 * active flag set. Clone copies into a fresh ClientData while holding a lock on the source
 * instance.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Data;
using Common.Data.Shared;
using Common.Interfaces.Enums;
using System;

namespace Common.Data.Common;


/// <summary>
///     A hearing instrument user SimpleClient is anyone whose hearing needs to be assessed
///     or whose hearing aids need to be maintained.
/// </summary>
public class SimpleClient : ClientData, IClient
{

    public SimpleClient() : base()
    {


    }

    /// <summary>
    /// Excluded from Newtonsoft JSON output, so serialized clients carry neither sessions nor
    /// journals.
    /// </summary>
    [JsonIgnore]
    [CloneIgnore]
    public IObservableCollection<ISession> Sessions { get; }
    [JsonIgnore]
    [CloneIgnore]
    public IObservableCollection<IJournal> Journals { get; }
    
    public void Add(ISession session)
    {
    }
    public void Remove(ISession session)
    {
    }
    public void Add(IJournal journal)
    {
    }

    public void Remove(IJournal journal)
    {
    }

    public bool Save()
    {
        return false;
    }

    public bool Load()
    {
        return false;
    }

    public void RemoveFromDatabase()
    {
    }
}

/// <summary>
///     A hearing instrument user Client is anyone whose hearing needs to be assessed
///     or whose hearing aids need to be maintained.
/// </summary>
public class ClientData : Address, IClientData
{
    public ClientData() : base()
    {


    }

    /// <summary>
    /// Each instance draws a new random Guid when constructed, so two newly created clients differ
    /// until the Guid property is assigned.
    /// </summary>
    protected Guid m_guid = Guid.NewGuid();
    /// <summary>
    /// Protected so derived types can read and write state directly; writes that go to these fields
    /// rather than the properties skip SetProperty.
    /// </summary>
    protected string? m_firstName, m_lastName, m_middleName;
    protected Gender m_gender;
    protected DateTime? m_dateOfBirth;
    protected string? m_ssn;
    protected string? m_number;
    protected int? m_clientId;
    protected string? m_createdBy;
    /// <summary>
    /// Uses the local clock at construction, not UTC, so comparisons with UTC timestamps need a
    /// conversion.
    /// </summary>
    protected DateTime m_createdDate = DateTime.Now;
    /// <summary>
    /// A new client counts as active until IsActive is cleared.
    /// </summary>
    protected bool m_isActive = true;
    protected string? m_physician;
    protected string? m_comment;


    public Guid Guid
    {
        get => m_guid; set => SetProperty(value, ref m_guid);
    }

    public string? FirstName
    {
        get => m_firstName;
        set => SetProperty(value, ref m_firstName);
    }

    public string? LastName
    {
        get => m_lastName;
        set => SetProperty(value, ref m_lastName);
    }

    public string? MiddleName
    {
        get => m_middleName;
        set => SetProperty(value, ref m_middleName);
    }

    public Gender Gender
    {
        get => m_gender;
        set => SetProperty(value, ref m_gender);
    }

    public DateTime? DateOfBirth
    {
        get => m_dateOfBirth;
        set => SetProperty(value, ref m_dateOfBirth);
    }

    public string? Number
    {
        get => m_number;
        set => SetProperty(value, ref m_number);
    }

    public string? SSN
    {
        get => m_ssn;
        set => SetProperty(value, ref m_ssn);
    }

    public string? CreatedBy
    {
        get => m_createdBy;
        set => SetProperty(value, ref m_createdBy);
    }

    public DateTime CreatedDate
    {
        get => m_createdDate;
        set => SetProperty(value, ref m_createdDate);
    }
    public bool IsActive
    {
        get => m_isActive;
        set => SetProperty(value, ref m_isActive);
    }
    public string? Physician
    {
        get => m_physician;
        set => SetProperty(value, ref m_physician);
    }
    public string? Comment
    {
        get => m_comment;
        set => SetProperty(value, ref m_comment);
    }
    public int? ClientId
    {
        get => m_clientId;
        set
        {
            SetProperty(value, ref m_clientId);
        }
    }

    /// <summary>
    /// The result is always a plain ClientData, even when called on a SimpleClient, so it cannot
    /// hold subclass state. The lock on this instance only excludes other code that also locks on
    /// the same object during the copy.
    /// </summary>
    public IClientData Clone()
    {
        lock (this)
        {
            return this.Clone(new ClientData());
        }
    }

}
