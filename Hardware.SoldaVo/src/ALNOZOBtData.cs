/// <summary>
/// Holds two probe gain values, on-air and current, both starting at -1.
/// </summary>
internal class ALNOZOBtData
{
    public int m_onAirProbeGain = -1;
    public int m_currentProbeGain = -1;
}
