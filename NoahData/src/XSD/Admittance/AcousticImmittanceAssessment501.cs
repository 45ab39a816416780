/*
 * Defines the XML-serializable object model for an acoustic immittance assessment at schema
 * version 501, along with extension methods that translate its enums to and from the shared enums
 * in Common.Interfaces.Enums. The root holds repeated tympanogram and reflex tests,
 * Eustachian-tube tests, supplementary data and notes, and writes its version as an XML attribute.
 * Optional numbers on a tympanogram test are written only when non-null, through read-only
 * Specified flags. An admittance curve holds either calculated or measured points, chosen by the
 * runtime type of its single item.
 */
namespace NoahData.XSD.Admittance
{
    #region Using Directives
    using Common.Interfaces.Enums;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    #endregion
    #region Definition of class TypeConverter
    /// <summary>
    /// Each mapping has a method for both directions, and the two directions share one method name,
    /// told apart only by the receiver's type; for example, ToImpSignalType called on an
    /// ImpSignalType returns the schema enum.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Maps by member name, not by numeric value: ToString gives the name and Enum.TryParse
        /// looks it up case-sensitively in the target enum. A name the target lacks falls back to
        /// Undefined. A value with no name formats as digits, which TryParse also accepts, so that
        /// number is carried over unchanged.
        /// </summary>
        public static ImpSignalType ToImpSignalType( this SignalType_Type value )
        {
            if (Enum.TryParse( value.ToString() , out ImpSignalType enumValue ))
                return enumValue;
            return ImpSignalType.Undefined;
        }
        /// <summary>
        /// Same name lookup in the other direction, with any unmatched name becoming
        /// SignalType_Type.Undefined.
        /// </summary>
        public static SignalType_Type ToImpSignalType( this ImpSignalType value )
        {
            if (Enum.TryParse( value.ToString() , out SignalType_Type enumValue ))
                return enumValue;
            return SignalType_Type.Undefined;
        }
        /// <summary>
        /// Uses an explicit switch because the member names differ between the enums (Ipsilateral
        /// versus Ipsi), so a name parse would not match. Any other value, including an unnamed
        /// number, yields Undefined.
        /// </summary>
        public static ImpOutputType ToImpOutputType( this SignalOutput_Type value )
        {
            return value switch
            {
                SignalOutput_Type.Ipsilateral => ImpOutputType.Ipsi,
                SignalOutput_Type.Contralateral => ImpOutputType.Contra,
                SignalOutput_Type.Undefined => ImpOutputType.Undefined,
                _ => ImpOutputType.Undefined,
            };
        }
        public static SignalOutput_Type ToImpOutputType( this ImpOutputType value )
        {
            return value switch
            {
                ImpOutputType.Ipsi => SignalOutput_Type.Ipsilateral,
                ImpOutputType.Contra => SignalOutput_Type.Contralateral,
                ImpOutputType.Undefined => SignalOutput_Type.Undefined,
                _ => SignalOutput_Type.Undefined,
            };
        }
        /// <summary>
        /// A null input, meaning no Result was read, yields Undefined. Otherwise the nullable's
        /// ToString gives the member name, and the upper-case schema names AD and AS map to the
        /// members Ad and As. Any other name, the schema's own Undefined included, yields
        /// Undefined.
        /// </summary>
        public static TympResultType ToImpTympResultType( this TympanogramResult_Type? value )
        {
            if (value != null)
            {
                switch (value.ToString())
                {
                    case "A":
                        return TympResultType.A;
                    case "AD":
                        return TympResultType.Ad;
                    case "AS":
                        return TympResultType.As;
                    case "B":
                        return TympResultType.B;
                    case "C":
                        return TympResultType.C;
                    case "D":
                        return TympResultType.D;
                    case "E":
                        return TympResultType.E;
                    default:
                        return TympResultType.Undefined;
                }
            }
            else { return TympResultType.Undefined; }
        }
        /// <summary>
        /// The name Undefined returns null rather than the schema's Undefined member, so assigning
        /// the result to TympanogramTest_Type.Result leaves ResultSpecified false and writes no
        /// Result element. Names outside the listed cases return TympanogramResult_Type.Undefined,
        /// which is written.
        /// </summary>
        public static TympanogramResult_Type? ToImpTympResultType( this TympResultType value )
        {
            switch (value.ToString())
            {
                case "A":
                    return TympanogramResult_Type.A;
                case "AD":
                    return TympanogramResult_Type.AD;
                case "AS":
                    return TympanogramResult_Type.AS;
                case "B":
                    return TympanogramResult_Type.B;
                case "C":
                    return TympanogramResult_Type.C;
                case "D":
                    return TympanogramResult_Type.D;
                case "E":
                    return TympanogramResult_Type.E;
                case "Undefined":
                    return null;
                default:
                    return TympanogramResult_Type.Undefined;
            }
        }
    }
    #endregion
    [System.Xml.Serialization.XmlRootAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" , ElementName = "AcousticImmittanceAssessment" , IsNullable = true )]
    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AcousticImmittanceAssessment
    {
        public const string c_Namespace = "http://www.himsa.com/Measurement/Admittance/501";

        public AcousticImmittanceAssessment()
        {
            // New documents are therefore written with Version 501. When reading, a Version
            // attribute in the input replaces this value after construction, and an input without
            // the attribute keeps 501.
            this.Version = 501;
        }

        /// <summary>
        /// XmlElement on an array writes each test as a sibling TympanogramTest element with no
        /// wrapper, and a null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "TympanogramTest" )]
        public TympanogramTest_Type[] TympanogramTest
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute( "ReflexTest" )]
        public ReflexTest_Type[] ReflexTest
        {
            get;
            set;
        }

        public EustachianTubeFunctionIntactEarDrumTest EustachianTubeFunctionIntactEarDrumTest
        {
            get;
            set;
        }

        public EustachianTubeFunctionPerforatedEarDrumTest EustachianTubeFunctionPerforatedEarDrumTest
        {
            get;
            set;
        }

        public AcousticImmittanceAssessmentSupplementaryData SupplementaryData
        {
            get;
            set;
        }

        public MeasurementNotes_Type Notes
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Version
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TympanogramTest_Type
    {
        public TympanogramTest_Type()
        {
            // A new test always has a non-null MeasurementCondition, and reading XML that lacks
            // that element leaves this empty instance in place.
            this.MeasurementCondition = new TympanogramMeasurementConditions_Type();
        }

        public AdmittanceCurve_Type AdmittanceCurve
        {
            get;
            set;
        }

        public Admittance_Type MaximumAdmittance
        {
            get;
            set;
        }

        public Admittance_Type CanalVolume
        {
            get;
            set;
        }

        public Gradient_Type Gradient
        {
            get;
            set;
        }

        public int? Pressure
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer consults a bool member named after another member plus Specified to decide
        /// whether to write it. This flag is derived from Pressure and has no setter, so setting
        /// Pressure to null is the only way to omit the element; XmlIgnore keeps the flag itself
        /// out of the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool PressureSpecified
        {
            get
            {
                return this.Pressure != null;
            }
        }

        public int? ResonanceFrequency
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ResonanceFrequencySpecified
        {
            get
            {
                return this.ResonanceFrequency != null;
            }

        }

        public TympanogramResult_Type? Result
        {
            get;
            set;
        }

        /// <summary>
        /// The null that the enum converter returns for an undefined result relies on this flag to
        /// drop the element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool ResultSpecified
        {
            get
            {
                return this.Result != null;
            }
        }

        public TympanogramMeasurementConditions_Type MeasurementCondition
        {
            get;
            set;
        }

        public StaticAdmittance_Type StaticAdmittance
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceCurve_Type
    {
        /// <summary>
        /// A choice between two elements: the serializer writes Calculated or Measured according to
        /// the runtime type of Item and creates the matching type when reading. An Item of any
        /// other type cannot be serialized.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "Calculated" , typeof( AdmittanceCurve_TypeCalculated ) )]
        [System.Xml.Serialization.XmlElementAttribute( "Measured" , typeof( AdmittanceCurve_TypeMeasured ) )]
        public object Item
        {
            get;
            set;
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true , Namespace = "http://www.himsa.com/Measurement/Admittance/501" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class AdmittanceCurve_TypeCalculated
    {
        /// <summary>
        /// The points sit inside a CalculatedAdmittancePoints wrapper element, with one Pt child
        /// for each array entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute( "Pt" , IsNullable = false )]
        public AdmittanceValuePointCalculated_Type[] CalculatedAdmittancePoints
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
    public class AdmittanceValuePointCalculated_Type
    {
        /// <summary>
        /// Both members are non-nullable, so every point writes Pressure and Y, with 0 for any
        /// value never set.
        /// </summary>
        public int Pressure
        {
            get;
            set;
        }

        public decimal Y
        {
            get;
            set;
        }

    }
}
