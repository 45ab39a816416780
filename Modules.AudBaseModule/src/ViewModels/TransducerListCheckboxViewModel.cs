/*
 * A checkbox item that ties one transducer to a shared observable transducer collection; its
 * tooltip comes from the transducer's LongLocalName.
 */
using Common.Config.Attributes;
using Common.Interfaces.Core.Aud;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.AudBaseModule.ViewModels
{
	[ToolTipProperty("Value.LongLocalName")]
	internal class TransducerListCheckboxViewModel : ListCheckboxViewModel<IObservableCollection<ITransducer>, ITransducer>
	{
		public TransducerListCheckboxViewModel(IObservableCollection<ITransducer> list, ITransducer value, bool isRequired = false) : base(list, value, isRequired)
		{
		}
	}
}
