/*
 * Shows the transducers for one output type as checkboxes. Every checkbox shares one
 * selected-transducers collection. The second constructor filters the manager's transducers to
 * those whose type matches the output type. When a subtype is given, it also keeps only that
 * subtype. It then hands the result to the first constructor. The access level members return
 * fixed values.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modules.AudBaseModule.ViewModels
{
	internal class MultiTransducerSetupViewModel : PropertyChangeHelper
	{
		private readonly List<ITransducer> m_availableValues;
		private readonly OutputType m_outputType;
		private readonly List<TransducerListCheckboxViewModel> m_values;

		public AccessLevel AccessLevel { get => AccessLevel.User; set { } }
		public IList<AccessLevel> AccessLevels => null;
		public IDictionary<object, string> AvailableValueNames => null;
		public List<ITransducer> AvailableValues { get => m_availableValues; }
		public string Name { get => m_outputType.ShortLocalizedString(); }
		public OutputType OutputType { get => m_outputType; }
		//The access is not needed here
		public bool ShowAccessLevel => false;
		public List<TransducerListCheckboxViewModel> Values { get => m_values; }
		public MultiTransducerSetupViewModel(OutputType outputType, IObservableCollection<ITransducer> selectedTransducers, IEnumerable<ITransducer> transducers)
		{
			m_availableValues = transducers.ToList();
			m_outputType = outputType;
			// All checkboxes are built over the same selectedTransducers collection, and each has
			// CanBeEmpty set to true.
			m_values = m_availableValues.Select(t => new TransducerListCheckboxViewModel(selectedTransducers, t) { CanBeEmpty = true }).ToList();
		}

		/// <summary>
		/// A null subType turns off subtype filtering, so only the transducer type is compared.
		/// </summary>
		public MultiTransducerSetupViewModel(OutputType outputType, IObservableCollection<ITransducer> selectedTransducers, ITransducerManager transducerManager, TransducerSubType? subType = null) : this(outputType, selectedTransducers, transducerManager.Transducers.Where(n => (n.Type == outputType.TransducerType()) && (subType == null || n.SubType == (TransducerSubType)subType)))
		{
		}
	}
}
