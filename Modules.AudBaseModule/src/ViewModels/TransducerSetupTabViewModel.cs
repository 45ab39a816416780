using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.SettingsUi;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Setup page that picks, per output of the audiometer, the transducers to use: one checkbox
    /// list for each output that passes OutputsFilter, bound to that output's collection of
    /// selected transducers.
    /// </summary>
    abstract class TransducerSetupTabViewModel : BaseSetupTabViewModel
    {
        private readonly ITransducerSettings m_transducerSettings;
        private readonly IAudiometer m_audiometer;
        private readonly IDictionary<OutputType, IObservableCollection<ITransducer>> m_selectedTransducers;
        private IList<MultiTransducerSetupViewModel> m_outputs;

        protected TransducerSetupTabViewModel(ITransducerSettings transducerSettings, IAudiometer audiometer,
            IDictionary<OutputType, IObservableCollection<ITransducer>> selectedTransducers, string name, string helpTopic)
            : base(name, helpTopic)
        {
            m_transducerSettings = transducerSettings;
            m_audiometer = audiometer;
            m_selectedTransducers = selectedTransducers;
        }

        /// <summary>
        /// By default only the outputs in use are offered.
        /// </summary>
        protected virtual bool OutputsFilter(OutputType outputType)
        {
            return m_transducerSettings.UsedOutputs?.Contains(outputType) == true;
        }

        /// <summary>
        /// The audiometer's outputs in its order (all selectable outputs when there is no
        /// audiometer); made on first use.
        /// </summary>
        public IList<MultiTransducerSetupViewModel> Outputs
        {
            get
            {
                if (m_outputs == null)
                {
                    var transducerManager = SeldavexServiceProvider.ResolveOrDefault<IAudCore>()?.TransducerManager;
                    var outputTypes = (IEnumerable<OutputType>)m_audiometer?.Outputs ?? m_selectedTransducers.Keys;
                    m_outputs = transducerManager == null
                        ? new List<MultiTransducerSetupViewModel>()
                        : outputTypes.Distinct()
                                     .Where(o => m_selectedTransducers.ContainsKey(o) && OutputsFilter(o))
                                     .Select(o => new MultiTransducerSetupViewModel(o, m_selectedTransducers[o], transducerManager))
                                     .ToList();
                }
                return m_outputs;
            }
        }
    }
}
