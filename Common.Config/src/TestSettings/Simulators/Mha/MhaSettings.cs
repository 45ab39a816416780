/*
 * Holds the hearing aid simulator's mode and output, starting at Normal and AC1, each written
 * through SetProperty. It has the same shape as the hearing loss simulator's settings and names
 * the same PlaybackOutputs resolver of AvailableOutputsHelper for its output.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Simulators.Mha
{
    /// <summary>
    /// How strongly the hearing aid simulator works and where it plays.
    /// </summary>
    public class MhaSettings : Settings
    {
        private SimulationMode m_simulationMode = SimulationMode.Normal;
        private OutputType m_outputType = OutputType.AC1;

        [Label("SimulationMode")]
        public SimulationMode SimulationMode
        {
            get => m_simulationMode;
            set => SetProperty(value, ref m_simulationMode);
        }

        [Label("Output_Desc")]
        [AvailableValuesResolver("PlaybackOutputs", typeof(AvailableOutputsHelper), false)]
        public OutputType OutputType
        {
            get => m_outputType;
            set => SetProperty(value, ref m_outputType);
        }
    }
}
