/*
 * Maps a Noah action's data type code to the module that handles it and the ear it covers. It
 * builds a session only for a mapped module that is also enabled, and a journal only for journal
 * actions. Both return null otherwise.
 */
using Common.Interfaces.Enums;

namespace Noah.Converters;

using Action = Himsa.Noah.Modules.Action;
using global::Common.Data.Common;
using global::Common.Interfaces.Data;
using global::Common.Interfaces.Enums;
using NoahData;
using System;
using Noah.Common;
using Noah.Enums;

internal static class NoahFactory
{
	public static ModuleId GetSessionId(Action action, out Earside earside)
	{
		switch ((NoahDataTypeCode)action.DataType.Code)
		{
			case NoahDataTypeCode.Audiogram:
				earside = Earside.Both;
				return ModuleId.Aud;

			case NoahDataTypeCode.ImpLeft:
				earside = Earside.Left;
				return ModuleId.Imp;
			case NoahDataTypeCode.ImpRight:
				earside = Earside.Right;
				return ModuleId.Imp;

			case NoahDataTypeCode.RealEarLeft:
				earside = Earside.Left;
				return ModuleId.Rem;
			case NoahDataTypeCode.RealEarRight:
				earside = Earside.Right;
				return ModuleId.Rem;

			case NoahDataTypeCode.HitLeft:
				earside = Earside.Left;
				return ModuleId.Hit;
			case NoahDataTypeCode.HitRight:
				earside = Earside.Right;
				return ModuleId.Hit;

			case NoahDataTypeCode.VoLeft:
				earside = Earside.Left;
				return ModuleId.Vo;
			case NoahDataTypeCode.VoRight:
				earside = Earside.Right;
				return ModuleId.Vo;

			// Both codes map to the Tinnitus module. PopulateAction later uses the action's own
			// code to decide between legacy bytes and Tinnitus XML.
			case NoahDataTypeCode.OtherMeasurementRight:
				earside = Earside.Both;
				return ModuleId.Tinnitus;
			case NoahDataTypeCode.Tinnitus:
				earside = Earside.Both;
				return ModuleId.Tinnitus;

			// Any unmapped code gives Undefined with Earside.None, which CreateNoahSession
			// rejects.
			default:
				earside = Earside.None;
				return ModuleId.Undefined;
		}
	}
 
	public static NoahSession CreateNoahSession(Action action)
	{
		var moduleId = GetSessionId(action, out var earside);
		if (moduleId == ModuleId.Undefined)
		{
			return null;
		}

		// A null ModuleIds list applies no filter, so every mapped module is accepted.
		if (DatabaseManager.ModuleIds != null && !DatabaseManager.ModuleIds.Contains(moduleId))
		{
			return null;
		}

		return new NoahSession(action, moduleId, earside);
	}

	public static NoahJournal CreateNoahJournal(NoahClient client, Action action)
	{
		// Actions that are not journals give null rather than an exception, so callers can probe
		// any action.
		if (action.DataType.Code != (short)NoahDataTypeCode.Journal)
			return null;


		return new NoahJournal(client, action);
	}
}
