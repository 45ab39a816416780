// The types of the admittance (acoustic immittance) exchange schema that the converters name beside
// those in AcousticImmittanceAssessment501.cs: plain data holders for XmlSerializer.
namespace NoahData.XSD.Admittance
{
    /// <summary>
    /// Holds one reflex measurement: its curve, its outcome and its recording conditions, each as a
    /// child element. All three are null on a new instance, so nothing is written for them until
    /// they are set.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexTest_Type
    {
        public ReflexCurve_Type ReflexCurve
        {
            get;
            set;
        }

        public ResultOfReflexTest_Type ResultOfReflexTest
        {
            get;
            set;
        }

        public AdmittanceMeasurementCondition_Type AdmittanceMeasurementCondition
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexCurve_Type
    {
        /// <summary>
        /// XmlSerializer picks the element name from the runtime type of Item. It writes DeltaY for
        /// a ReflexCurve_TypeDeltaY and NumericDelta for a ReflexCurve_TypeNumericDelta, and maps
        /// each name back to its type when reading. Item must hold one of those two types, or be
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "DeltaY" , typeof( ReflexCurve_TypeDeltaY ) )]
        [System.Xml.Serialization.XmlElementAttribute( "NumericDelta" , typeof( ReflexCurve_TypeNumericDelta ) )]
        public object Item
        {
            get;
            set;
        }
    }

    /// <summary>
    /// AnonymousType marks this as the inline type of the DeltaY element rather than a named schema
    /// type; the same holds for every AnonymousType class here.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexCurve_TypeDeltaY
    {
        /// <summary>
        /// B0 and G0 are plain decimals, so they are always written, as 0 when never set.
        /// </summary>
        public decimal B0
        {
            get;
            set;
        }

        public decimal G0
        {
            get;
            set;
        }

        /// <summary>
        /// The array is written as a DeltaYPoints wrapper element with one Pt child per point, each
        /// holding DeltaG, DeltaB and Time.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute( "Pt" , IsNullable = false )]
        public ReflexValuePointMeasured_Type[] DeltaYPoints
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike in AdmittanceCurve_TypeMeasured, no constructor creates this unit, so it stays
        /// null until assigned.
        /// </summary>
        public AdmittanceUnitMeasured_Type MeasuredAdmittanceUnit
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexCurve_TypeNumericDelta
    {
        /// <summary>
        /// Uses the same wrapper-and-Pt layout as DeltaYPoints, but each point carries a single
        /// optional NumericDeltaY beside its Time.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute( "Pt" , IsNullable = false )]
        public ReflexValuePointCalculated_Type[] NumericDeltaYPoints
        {
            get;
            set;
        }

        public AdmittanceUnitCalculated_Type CalculatedAdmittanceUnit
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexValuePointMeasured_Type
    {
        public decimal DeltaG
        {
            get;
            set;
        }

        public decimal DeltaB
        {
            get;
            set;
        }

        public decimal Time
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ReflexValuePointCalculated_Type
    {
        /// <summary>
        /// This is nullable, so a point can carry a Time with no value. Time is not nullable and is
        /// written even when it is 0.
        /// </summary>
        public decimal? NumericDeltaY
        {
            get;
            set;
        }

        /// <summary>
        /// Computed from NumericDeltaY on each read rather than stored, and it has no setter.
        /// XmlIgnore keeps it from appearing as an element of its own. FrequencySpecified,
        /// PressureSpecified and SweepSpeedSpecified follow the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool NumericDeltaYSpecified
        {
            get
            {
                return this.NumericDeltaY != null;
            }
        }

        public decimal Time
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ResultOfReflexTest_Type
    {
        /// <summary>
        /// This choice is identified by ItemElementName rather than by type. The only listed
        /// element, ReflexDetected, carries a bool, so Item holds true or false boxed as an object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "ReflexDetected" , typeof( bool ) )]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute( "ItemElementName" )]
        public object Item
        {
            get;
            set;
        }

        /// <summary>
        /// Names which element Item stands for; XmlIgnore keeps it out of the XML, where the
        /// element name itself carries it. Its default value, 0, is ReflexDetected, the only
        /// member, so it is correct even when never set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName
        {
            get;
            set;
        }
    }

    /// <summary>
    /// IncludeInSchema=false leaves this enum out of any schema generated from these classes. It
    /// only drives the choice in ResultOfReflexTest_Type, so each member name must match an element
    /// name listed on Item.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( IncludeInSchema = false , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum ItemChoiceType
    {
        ReflexDetected,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceMeasurementCondition_Type
    {
        /// <summary>
        /// TestType is a non-nullable enum, so it is always written; a new instance holds Reflex,
        /// the member with value 0.
        /// </summary>
        public ReflexTestType_Type TestType
        {
            get;
            set;
        }

        /// <summary>
        /// Frequency and Pressure are optional, while ProbeFrequency below is a plain int that is
        /// always written, as 0 if never set.
        /// </summary>
        public int? Frequency
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool FrequencySpecified
        {
            get
            {
                return this.Frequency != null;
            }
        }

        public SignalType_Type SignalType
        {
            get;
            set;
        }

        public SignalOutput_Type SignalOutput
        {
            get;
            set;
        }

        public int? Pressure
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool PressureSpecified
        {
            get
            {
                return this.Pressure != null;
            }
        }

        public int ProbeFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// Canal volume reuses Admittance_Type, so it arrives either as Calculated, with a single
        /// Y, or as Measured, with G and B.
        /// </summary>
        public Admittance_Type CanalVolume
        {
            get;
            set;
        }

        /// <summary>
        /// SignalLevel_Type wraps its decimal in a child element rather than holding it directly.
        /// </summary>
        public SignalLevel_Type SignalLevel
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum ReflexTestType_Type
    {
        Reflex,
        Decay,
        Latency,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum SignalType_Type
    {
        Undefined,
        PureTone,
        MultiTone,
        NarrowBandNoise,
        LowPassNoise,
        HighPassNoise,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum SignalOutput_Type
    {
        Undefined,
        Ipsilateral,
        Contralateral,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class SignalLevel_Type
    {
        /// <summary>
        /// With a type but no element name, the element takes the member name, Item. The value is
        /// read back as a boxed decimal, so callers must cast it, as in (decimal)SignalLevel.Item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( typeof( decimal ) )]
        public object Item
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Admittance_Type
    {
        /// <summary>
        /// This is the same type-driven choice as ReflexCurve_Type.Item: Calculated maps to
        /// Admittance_TypeCalculated and Measured to Admittance_TypeMeasured.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "Calculated" , typeof( Admittance_TypeCalculated ) )]
        [System.Xml.Serialization.XmlElementAttribute( "Measured" , typeof( Admittance_TypeMeasured ) )]
        public object Item
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The Calculated branch holds one Y value with its unit. Neither member is created by default,
    /// so both are null on a new instance.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Admittance_TypeCalculated
    {
        public AdmittanceValueCalculated_Type AdmittanceValueCalculated
        {
            get;
            set;
        }

        public AdmittanceUnitCalculated_Type CalculatedAdmittanceUnit
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Admittance_TypeMeasured
    {
        /// <summary>
        /// Fills both members so that a new Measured branch has no null parts. Serialized as is, it
        /// writes G and B as 0, with GUnit and BUnit both DekaPascal, the Unit_Type member with
        /// value 0.
        /// </summary>
        public Admittance_TypeMeasured()
        {
            this.AdmittancePointMeasured = new AdmittanceValueMeasured_Type();
            this.AdmittanceUnitMeasured = new AdmittanceUnitMeasured_Type();
        }

        public AdmittanceValueMeasured_Type AdmittancePointMeasured
        {
            get;
            set;
        }

        public AdmittanceUnitMeasured_Type AdmittanceUnitMeasured
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Value choice used by Gradient_Type; its element names match those of Admittance_Type but map
    /// straight to the value types, without units.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceValue_Type
    {
        [System.Xml.Serialization.XmlElementAttribute( "Calculated" , typeof( AdmittanceValueCalculated_Type ) )]
        [System.Xml.Serialization.XmlElementAttribute( "Measured" , typeof( AdmittanceValueMeasured_Type ) )]
        public object Item
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceValueCalculated_Type
    {
        public decimal Y
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceValueMeasured_Type
    {
        public decimal G
        {
            get;
            set;
        }

        public decimal B
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceUnit_Type
    {
        [System.Xml.Serialization.XmlElementAttribute( "Calculated" , typeof( AdmittanceUnitCalculated_Type ) )]
        [System.Xml.Serialization.XmlElementAttribute( "Measured" , typeof( AdmittanceUnitMeasured_Type ) )]
        public object Item
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceUnitCalculated_Type
    {
        public Unit_Type YUnit
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceUnitMeasured_Type
    {
        public Unit_Type GUnit
        {
            get;
            set;
        }

        public Unit_Type BUnit
        {
            get;
            set;
        }
    }

    /// <summary>
    /// XmlSerializer writes these members by name, so renaming one changes the text in the XML, and
    /// input carrying the old name can no longer be read. A new value holds DekaPascal.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum Unit_Type
    {
        DekaPascal,
        CubicCentimeter,
        MilliLiter,
        MilliMho,
        Degree,
    }

    /// <summary>
    /// A measured curve: a list of points plus one unit pair that applies to all of them.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceCurve_TypeMeasured
    {
        /// <summary>
        /// Only the unit is created, so MeasuredAdmittancePoints stays null on a fresh instance and
        /// must be checked before it is enumerated.
        /// </summary>
        public AdmittanceCurve_TypeMeasured()
        {
            this.MeasuredAdmittanceUnit = new AdmittanceUnitMeasured_Type();
        }

        /// <summary>
        /// Each point is written as a Pt element with Pressure, G and B. Pressure is an int, so
        /// fractional pressures cannot be stored.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute( "Pt" , IsNullable = false )]
        public AdmittanceValuePointMeasured_Type[] MeasuredAdmittancePoints
        {
            get;
            set;
        }

        public AdmittanceUnitMeasured_Type MeasuredAdmittanceUnit
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceValuePointMeasured_Type
    {
        public int Pressure
        {
            get;
            set;
        }

        public decimal G
        {
            get;
            set;
        }

        public decimal B
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs a value choice with a unit choice. Nothing in this type makes both take the same
    /// branch, so a Calculated value may stand beside a Measured unit.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Gradient_Type
    {
        public AdmittanceValue_Type GradientValue
        {
            get;
            set;
        }

        public AdmittanceUnit_Type GradientUnit
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Undefined is the last member, so a new value defaults to A, not Undefined; code that means
    /// "no result" must set Undefined explicitly.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum TympanogramResult_Type
    {
        A,
        AD,
        AS,
        B,
        C,
        D,
        E,
        Undefined,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TympanogramMeasurementConditions_Type
    {
        public TympanogramMeasurementConditions_TypeProbeFrequency ProbeFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// SweepSpeed is optional through SweepSpeedSpecified, while RecordMode is always written
        /// and defaults to Compensated.
        /// </summary>
        public int? SweepSpeed
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool SweepSpeedSpecified
        {
            get
            {
                return this.SweepSpeed != null;
            }
        }

        public RecordingMode_Type RecordMode
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TympanogramMeasurementConditions_TypeProbeFrequency
    {
        /// <summary>
        /// As with SignalLevel_Type.Item, the int is written in an element named Item and read back
        /// boxed, so callers cast it to int.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( typeof( int ) )]
        public object Item
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    public enum RecordingMode_Type
    {
        Compensated,
        NonCompensated,
    }

    /// <summary>
    /// Carries no data: an instance is written as an empty element, and nothing inside a matching
    /// input element is kept. The empty classes below behave the same way.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class StaticAdmittance_Type
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MeasurementNotes_Type
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class EustachianTubeFunctionIntactEarDrumTest
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class EustachianTubeFunctionPerforatedEarDrumTest
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AcousticImmittanceAssessmentSupplementaryData
    {
    }
}
