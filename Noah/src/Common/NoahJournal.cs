namespace Noah.Common;

using global::Common.Data.Common;
using global::Common.Interfaces.Data;
using global::Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Linq;
using Action = Himsa.Noah.Modules.Action;

/// <summary>
/// A clinic note stored as a database action; it is editable only on the day it was created, by the
/// same user, and from this vendor's module.
/// </summary>
internal class NoahJournal : JournalData, IJournal
{
	private const short NoahJournalFormat = 100;
	private Action m_noahAction;
	private NoahClient m_client;
	private Guid m_guid = Guid.NewGuid();

	public NoahJournal()
	{
	}

	public NoahJournal(NoahClient client, Action action)
	{
		m_noahAction = action;
		m_client = client;

		TextData = action.GetPublicData();
		CreateDate = action.CreateDate;
		// A default date means no group was set.
		Group = action.ActionGroup == default ? null : action.ActionGroup;
		HasNewData = IsModified = false;

		IsReadOnly = m_createDate.Date != DateTime.Today || !NoahHelper.IsSameUser(m_noahAction);
	}

	public NoahJournal(NoahClient client = null)
	{
		m_client = client;
	}

	private NoahDatabase Database => m_client.NOAHDatabase;
	private NoahHelper NoahHelper => Database.NoahHelper;

	[Newtonsoft.Json.JsonIgnore]
	public override bool IsReadOnly
	{
		get
		{
			if (m_noahAction == null)
				return false;

			if (base.IsReadOnly)
				return true;

			// The upper 16 bits of ModuleId hold the vendor and the lower 16 bits the module;
			// notes written by a lower module number are read-only.
			if (m_noahAction.ModuleId >> 16 != NoahHelper.VendorId)
				return true;

			if ((m_noahAction.ModuleId & 0xFFFF) < NoahHelper.ModuleId)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Unsaved notes keep a local GUID until an action exists.
	/// </summary>
	public Guid Guid => m_noahAction?.ActionGUID ?? m_guid;

	[Newtonsoft.Json.JsonIgnore]
	[CloneIgnore]
    public IClient Client
    {
		get => m_client;
		set => m_client = (NoahClient)value;
    }
	[Newtonsoft.Json.JsonIgnore]
	public bool IsInDatabase => m_noahAction != null;
	[Newtonsoft.Json.JsonIgnore]
	public int ActionId => m_noahAction?.Id ?? -1;

	public void Save()
	{
		// A retry is made only when updating an existing action, which stops the recursive retry
		// from looping.
		var shouldRetry = m_noahAction != null;
		try
		{
			if (m_noahAction == null)
			{
				m_noahAction = new Action()
				{
					DataType = new Himsa.Noah.Modules.DataType
					{
						Code = (short)Noah.Enums.NoahDataTypeCode.Journal,
						Format = NoahJournalFormat,
						FormatExt = 0
					},
					Description = $"{"Journal".ResourceStringOrDefault()} ({SuiteProps.Configuration.ProgramTitle})",
					ActionGroup = Group ?? default
				};
				m_noahAction.SetPublicData(TextData);
				var actionId = Database.ModuleApi.CurrentSession.Actions.Add(m_noahAction);
				// not so efficient, but NOAH doesn't return us the success state, nor the new action id
				// we need the object because we don't know where the actions is (by index) in the patients track
				m_noahAction = Database.ModuleApi.CurrentSession.Actions.FirstOrDefault(n => n.Id == actionId);
			}
			else
			{
				m_noahAction.SetPublicData(TextData);
			}
		}
		catch (Exception ex)
		{
			// we can get an exception, if we want to save the journal at the same time as some one deletes the patient. Let's just cross our fingers and hope for the best
			if (ex.HResult == -2146233079 && shouldRetry)
			{
				// Clearing the action makes the retry save it as a new note.
				m_noahAction = null;
				Save();
				return;
			}
			else
			{
				ErrorLogger.Log(ErrorLogger.TimedName("NoahJournal_Save"), ex);
				SuiteProps.ErrorMessageBox(ex.Message);
				return;
			}
		}

		// The flags are cleared once saving succeeded.
		HasNewData = IsModified = false;
	}

}
