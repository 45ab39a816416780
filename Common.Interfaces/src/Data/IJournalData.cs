/*
 * Journal content held as bytes, set or appended as text. SelectModule takes a nullable ModuleId,
 * and GetItems returns the items keyed by module.
 */
namespace Common.Interfaces.Data
{
	using Common.Interfaces.Enums;
	using System;
	using System.Collections.Generic;
	using Seldavex.MvvmTools.Helpers.Interfaces;

	public interface IJournalData : IObservableData, IBindableRichTextBoxViewModel
	{
		DateTime CreateDate { get; set; }

		byte[] TextData { get; set; }

		DateTime? Group { get; set; }

		void SetText(string text);

		void AddText(string text);

		void SelectModule(ModuleId? moduleId);

		IDictionary<ModuleId, IJournalItem> GetItems();

		void EndEdit();

		void CopyTo(IJournalData journal);
	}
}
