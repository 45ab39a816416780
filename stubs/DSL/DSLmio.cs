// Stand-in for the DSL prescription engine (the native DSLmio class inside the fitting wrapper),
// outside code no registry serves. It is NOT the DSL method: it computes with its own simple rule,
// named here the "stand-in range-mapping rule":
//
//   All levels are SPL at the eardrum, per frequency of the air-conduction audiogram.
//   T  = threshold: HL + (insert earphones: RETSPL of the HA-2 coupler + RECD;
//                         earphone/sound field: free-field reference threshold + REUG)
//   Tn = normal threshold (0 dB HL in SPL), Un = Tn + 100 (normal upper limit)
//   U  = measured UCL in SPL, else predicted: 100 dB HL + 0.2 dB per dB of loss above 20 dB HL
//        (at least 5 dB above the threshold)
//   S  = unaided speech band level: LTASS at 65 dB, moved by (input level - 65), plus REUG;
//        female speech has 4 dB less below 500 Hz
//   digital aid: Out = T + (S - Tn) * (U - T) / (Un - Tn)   (normal range mapped onto T..U)
//   analog aid or Linear_Gain format: Out = T + (S - Tn)     (linear)
//   Out += 0.25 * air-bone gap; adult -5 dB, binaural -3 dB, noisy program -5 dB; Out <= U
//   formats: InSitu Out; Coupler Out - RECD + vent loss (- 3 dB above 2 kHz for in-the-ear styles);
//            Insertion_Gain Out - S; Added_Gain and Linear_Gain Out - (S - REUG)
// The tables are rounded textbook-style averages for the stand-in, not data of the DSL method.
using System;
using System.Runtime.InteropServices;

namespace DSL
{
    /// <summary>The engine instance, allocated in unmanaged memory like the native class.</summary>
    public unsafe struct DSLmio
    {
        private IntPtr m_engine; // handle of the managed state below

        /// <summary>The newer interface that adds the client's age; it overlays a DSLmio.</summary>
        public struct DSLmio_4_108
        {
            private DSLmio m_base;

            /// <summary>Age in months (300 for an adult): drives the predicted RECD.</summary>
            public void Setup_Client(ushort ageInMonths) { m_base.Engine.AgeInMonths = ageInMonths; }
        }

        /// <summary>operator new and the constructor.</summary>
        public static DSLmio* Create()
        {
            var p = (DSLmio*)Marshal.AllocHGlobal(sizeof(DSLmio));
            p->m_engine = GCHandle.ToIntPtr(GCHandle.Alloc(new Engine()));
            return p;
        }

        /// <summary>operator delete: frees the memory of a destructed instance.</summary>
        public static void Free(DSLmio* p) { Marshal.FreeHGlobal((IntPtr)p); }

        public void Destructor()
        {
            if (m_engine == IntPtr.Zero)
                return;
            GCHandle.FromIntPtr(m_engine).Free();
            m_engine = IntPtr.Zero;
        }

        private Engine Engine => (Engine)GCHandle.FromIntPtr(m_engine).Target;

        public void Setup_Client_Type(Client_Type type) { Engine.Client = type; }
        public void Setup_Program(Program_Type type) { Engine.Program = type; }

        public void Setup_Hearing_Aid(Hearing_Aid_Style style, Venting_Correction.STD_Venting_Size vent,
            Circuit_Type circuit, Binaural_Type binaural)
        {
            var e = Engine;
            e.Style = style; e.Vent = vent; e.Circuit = circuit; e.Binaural = binaural;
        }

        /// <summary>Air and bone conduction thresholds and UCLs (bc, ucl may be empty).</summary>
        public void Define_Thresholds(Transducer_Type transducer, DataContainer ac, DataContainer bc, DataContainer ucl)
        {
            var e = Engine;
            e.Transducer = transducer; e.Ac = ac; e.Bc = bc; e.Ucl = ucl;
        }

        /// <summary>A measured RECD (or REDD with Mag_Diff) or REUG, in dB.</summary>
        public void Define_Acoustic_Transform(Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure, DataContainer values)
        {
            Engine.DefineTransform(type, procedure, values);
        }

        /// <summary>The transform in use: measured where defined, else predicted.</summary>
        public DataContainer Report_Acoustic_Transform(Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure)
        {
            return Engine.ReportTransform(type, procedure);
        }

        public DataContainer Report_Threshold_SPL() { return Engine.ReportThresholds(false); }
        public DataContainer Report_UCL_SPL() { return Engine.ReportThresholds(true); }

        public DataContainer Report_Unaided_Speech(Speech_Band band, int inputLevel)
        {
            return Engine.ReportSpeech(band, inputLevel);
        }

        /// <summary>Empty when no air-conduction threshold is defined.</summary>
        public DataContainer Report_Target(Verification_Format format, Verification_Signal signal, int inputLevel)
        {
            return Engine.ReportTarget(format, signal, inputLevel);
        }
    }

    internal sealed class Engine
    {
        private static readonly int[] s_freqs = { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
        private static readonly double[] s_retsplHa2 = { 14.0, 5.5, 0.0, 3.0, 3.5, 5.5, 2.0, 0.0 };
        private static readonly double[] s_recdAdult = { 4, 6, 8, 11, 13, 15, 16, 16 };
        private static readonly double[] s_freeField = { 11.0, 4.0, 2.4, -1.3, -5.8, -5.4, 4.3, 12.6 };
        private static readonly double[] s_reugAdult = { 1, 2, 3, 12, 15, 14, 6, 2 };
        private static readonly double[] s_ltass65 = { 57, 56, 50, 45, 42, 41, 38, 35 };
        private static readonly double[][] s_ventLoss =
        {
            new double[] { 4, 1, 0, 0, 0, 0, 0, 0 },   // ACA_2_2
            new double[] { 8, 3, 1, 0, 0, 0, 0, 0 },   // ACA_3_5
            new double[] { 13, 7, 2, 0, 0, 0, 0, 0 },  // ACA_5_7
            new double[] { 17, 10, 4, 0, 0, 0, 0, 0 }, // ACA_7_0
        };

        public ushort AgeInMonths = 300;
        public Client_Type Client;
        public Program_Type Program;
        public Hearing_Aid_Style Style;
        public Venting_Correction.STD_Venting_Size Vent;
        public Circuit_Type Circuit;
        public Binaural_Type Binaural;
        public Transducer_Type Transducer;
        public DataContainer Ac, Bc, Ucl;
        private DataContainer m_recd, m_reug; // measured, as RECD and REUG in dB

        /// <summary>Linear interpolation over log frequency, held at the ends.</summary>
        private static double Interpolate(int f, int count, Func<int, int> freq, Func<int, double> value)
        {
            if (f <= freq(0)) return value(0);
            for (int i = 1; i < count; i++)
            {
                if (f > freq(i)) continue;
                double x = Math.Log(f / (double)freq(i - 1)) / Math.Log(freq(i) / (double)freq(i - 1));
                return value(i - 1) + x * (value(i) - value(i - 1));
            }
            return value(count - 1);
        }

        private static double Table(double[] table, int f) => Interpolate(f, s_freqs.Length, i => s_freqs[i], i => table[i]);
        private static double Curve(DataContainer c, int f) => Interpolate(f, c.Count, c.Frequency, c.Value);
        private static bool Has(DataContainer c) => c != null && c.Count > 0;

        private double PredictedRecd(int f) => Table(s_recdAdult, f) + 12.0 * Math.Max(0.0, 1.0 - AgeInMonths / 60.0);
        private double Recd(int f) => Has(m_recd) ? Curve(m_recd, f) : PredictedRecd(f);
        private double Reug(int f) => Has(m_reug) ? Curve(m_reug, f) : Table(s_reugAdult, f);

        private bool IsInsert => Transducer != Transducer_Type.Phone_Earphone && Transducer != Transducer_Type.FIO;

        /// <summary>SPL at the eardrum for 0 dB HL.</summary>
        private double HlToSpl(int f) => IsInsert ? Table(s_retsplHa2, f) + Recd(f) : Table(s_freeField, f) + Reug(f);

        private double ToSpl(DataContainer c, double value, int f)
        {
            switch (c.Unit)
            {
                case DataContainer.Units.HL: return value + HlToSpl(f);
                case DataContainer.Units.Sensation_Level:
                    if (!Has(Ac) || c == Ac) throw new InvalidOperationException("A sensation level needs an air-conduction threshold.");
                    return value + ToSpl(Ac, Curve(Ac, f), f);
                default: return value;
            }
        }

        private double ThresholdSpl(int f) => ToSpl(Ac, Curve(Ac, f), f);

        private double UclSpl(int f)
        {
            if (Has(Ucl)) return ToSpl(Ucl, Curve(Ucl, f), f);
            double t = ThresholdSpl(f), hl = t - HlToSpl(f);
            return Math.Max(100.0 + 0.2 * Math.Max(0.0, hl - 20.0) + HlToSpl(f), t + 5.0);
        }

        public void DefineTransform(Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure, DataContainer values)
        {
            if (type == Acoustic_Transform_Type.Unaided_AM_REUG) { m_reug = values; return; }
            if (procedure != Acoustic_Transform_Procedures.Mag_Diff) { m_recd = values; return; }
            m_recd = new DataContainer(values.Unit); // an REDD holds the coupler RETSPL too
            for (int i = 0; i < values.Count; i++)
                m_recd.Add(values.Frequency(i), values.Value(i) - Table(s_retsplHa2, values.Frequency(i)));
        }

        public DataContainer ReportTransform(Acoustic_Transform_Type type, Acoustic_Transform_Procedures procedure)
        {
            var result = new DataContainer(DataContainer.Units.SPL);
            foreach (int f in s_freqs)
            {
                if (type == Acoustic_Transform_Type.Unaided_AM_REUG) result.Add(f, Reug(f));
                else result.Add(f, Recd(f) + (procedure == Acoustic_Transform_Procedures.Mag_Diff ? Table(s_retsplHa2, f) : 0.0));
            }
            return result;
        }

        public DataContainer ReportThresholds(bool ucl)
        {
            var result = new DataContainer(DataContainer.Units.SPL);
            for (int i = 0; Has(Ac) && i < Ac.Count; i++)
                result.Add(Ac.Frequency(i), ucl ? UclSpl(Ac.Frequency(i)) : ThresholdSpl(Ac.Frequency(i)));
            return result;
        }

        private double Speech(int f, int inputLevel, Verification_Signal signal = Verification_Signal.Speech_Noise) =>
            Table(s_ltass65, f) + (inputLevel - 65) + Reug(f) - (signal == Verification_Signal.Female && f < 500 ? 4.0 : 0.0);

        public DataContainer ReportSpeech(Speech_Band band, int inputLevel)
        {
            double offset = band == Speech_Band.Peaks ? 12.0 : band == Speech_Band.Valleys ? -18.0 : 0.0;
            var result = new DataContainer(DataContainer.Units.SPL);
            foreach (int f in s_freqs)
                result.Add(f, Speech(f, inputLevel) + offset);
            return result;
        }

        public DataContainer ReportTarget(Verification_Format format, Verification_Signal signal, int inputLevel)
        {
            var result = new DataContainer(DataContainer.Units.SPL);
            for (int i = 0; Has(Ac) && i < Ac.Count; i++)
            {
                int f = Ac.Frequency(i);
                double t = ThresholdSpl(f), tn = HlToSpl(f), u = UclSpl(f), s = Speech(f, inputLevel, signal);
                bool linear = Circuit == Circuit_Type.Analog || format == Verification_Format.Linear_Gain;
                double output = linear ? t + (s - tn) : t + (s - tn) * (u - t) / 100.0;

                if (Has(Bc) && Bc.TryGetValue(f, out double bone))
                    output += 0.25 * Math.Max(0.0, Ac.Value(i) - bone);
                if (Client == Client_Type.Adult) output -= 5.0;
                if (Binaural == Binaural_Type.Yes) output -= 3.0;
                if (Program == Program_Type.Noisy) output -= 5.0;
                output = Math.Min(output, u);

                switch (format)
                {
                    case Verification_Format.Coupler:
                        output -= Recd(f);
                        int vent = (int)Vent - (int)Venting_Correction.STD_Venting_Size.ACA_2_2;
                        if (vent >= 0 && vent < s_ventLoss.Length) output += Table(s_ventLoss[vent], f);
                        if (f >= 2000 && Style >= Hearing_Aid_Style.ITE) output -= 3.0;
                        break;
                    case Verification_Format.Insertion_Gain:
                        output -= s;
                        break;
                    case Verification_Format.Added_Gain:
                    case Verification_Format.Linear_Gain:
                        output -= s - Reug(f);
                        break;
                }
                result.Add(f, output);
            }
            return result;
        }
    }
}
