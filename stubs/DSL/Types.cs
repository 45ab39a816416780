// Stand-in for the DSL prescription engine's types, outside code no registry serves: only the names
// the fitting wrapper (CommonFitting) uses.
using System.Collections.Generic;

namespace DSL
{
    public enum Client_Type { Adult, Pediatric }
    public enum Program_Type { Aid_Quiet, Noisy }
    public enum Binaural_Type { No, Yes }
    public enum Circuit_Type { Digital, Analog }
    public enum Hearing_Aid_Style { BTE, RITE, Over_RITE, ITE, ITC, CIC }
    public enum Transducer_Type { Insert_Foam, Insert_Plastic, Phone_Earphone, Rded_10, Rded_13, FIO }
    public enum Verification_Signal { Speech_Noise, Male, Female }
    public enum Verification_Format { InSitu, Coupler, Insertion_Gain, Added_Gain, Linear_Gain }
    public enum Acoustic_Transform_Type { Aided_RECD, Unaided_AM_REUG }
    public enum Speech_Band { Average, Peaks, Valleys }

    public enum Acoustic_Transform_Procedures
    {
        HA_2_Coupler,
        HA2_TGA_2_Coupler,
        HA2_Sim_1,
        Mag_Diff,
        TDH39_REUG_to_ASPL,
        FIO_REUG_to_ASPL,
        Rded_13_REUG_to_ASPL
    }

    public static class Venting_Correction
    {
        public enum STD_Venting_Size { Not_Applicable, ACA_2_2, ACA_3_5, ACA_5_7, ACA_7_0, Custom }
    }

    /// <summary>Values per frequency (Hz) in one unit, kept sorted by frequency.</summary>
    public sealed class DataContainer
    {
        public enum Units { SPL, HL, Sensation_Level }

        private readonly SortedList<int, double> m_values = new SortedList<int, double>();

        public DataContainer(Units units) { Unit = units; }

        public Units Unit { get; }
        public int Count => m_values.Count;
        public int Frequency(int index) => m_values.Keys[index];
        public double Value(int index) => m_values.Values[index];
        public bool TryGetValue(int frequency, out double value) => m_values.TryGetValue(frequency, out value);

        public void Add(int frequency, double value) { m_values[frequency] = value; }
    }
}
