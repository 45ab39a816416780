/*
 * Defines the XML-serializable object model for a tinnitus measurement document at schema version
 * 500. The root holds notes, equipment details and four repeated test lists: pitch matches,
 * loudness matches, minimum masking levels and residual inhibition runs. Each test carries a
 * MeasurementConditions_Type for its stimulus and masking signals, plus a measurement point
 * holding frequencies and lists of intensities. Optional values are nullable fields paired with
 * ShouldSerialize methods, so XmlSerializer omits unset ones, and a few of these also drop zero.
 * The transducer members instead rely on constructor defaults that match their DefaultValue
 * attributes.
 */
namespace NoahData.XSD.Tinnitus
{
    #region Using Directives
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    #endregion
    #region Definition of class TinnitusMeasurementData
    /// <summary>
    /// XmlRoot sets no ElementName, so the root element takes the class name.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500", IsNullable = false )]
    [System.Xml.Serialization.XmlTypeAttribute( AnonymousType = true, Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TinnitusMeasurementData
    {
        #region Constants
        /// <summary>
        /// Must stay equal to the namespace in every XmlType attribute of this file, or code using
        /// this constant would name a different namespace than the one written.
        /// </summary>
        public const string c_Namespace = "http://www.himsa.com/measurement/Tinnitus/500";
        #endregion

        #region Private Field Declarations
        /// <summary>
        /// The array fields stay null until assigned, and a null array writes no elements of that
        /// kind.
        /// </summary>
        private TinnitusMeasurementNotes_Type tinnitusMeasurementNotesField;
        private MeasurementEquipment_Type tinnitusMeasurementEquipmentField;
        private TinnitusPitchMatch_Type[] tinnitusPitchMatchField;
        private TinnitusLoudnessMatch_Type[] tinnitusLoudnessMatchField;
        private MinimumMaskingLevel_Type[] minimumMaskingLevelField;
        private ResidualInhibition_Type[] residualInhibitionField;
        private string versionField;
        #endregion
        #region Constructor
        /// <summary>
        /// New documents carry version 500. A Version attribute read from XML replaces it after
        /// construction, and an input without the attribute keeps 500.
        /// </summary>
        public TinnitusMeasurementData()
        {
            versionField = "500";
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Notes and equipment are single optional elements, and a null reference writes nothing.
        /// </summary>
        public TinnitusMeasurementNotes_Type TinnitusMeasurementNotes
        {
            get
            {
                return tinnitusMeasurementNotesField;
            }
            set
            {
                tinnitusMeasurementNotesField = value;
            }
        }

        public MeasurementEquipment_Type TinnitusMeasurementEquipment
        {
            get
            {
                return tinnitusMeasurementEquipmentField;
            }
            set
            {
                tinnitusMeasurementEquipmentField = value;
            }
        }

        /// <summary>
        /// Each entry becomes its own TinnitusPitchMatch element directly under the root, with no
        /// wrapper element. The other three lists below follow the same rule under their own names.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "TinnitusPitchMatch" )]
        public TinnitusPitchMatch_Type[] TinnitusPitchMatch
        {
            get
            {
                return tinnitusPitchMatchField;
            }
            set
            {
                tinnitusPitchMatchField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute( "TinnitusLoudnessMatch" )]
        public TinnitusLoudnessMatch_Type[] TinnitusLoudnessMatch
        {
            get
            {
                return tinnitusLoudnessMatchField;
            }
            set
            {
                tinnitusLoudnessMatchField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute( "MinimumMaskingLevel" )]
        public MinimumMaskingLevel_Type[] MinimumMaskingLevel
        {
            get
            {
                return minimumMaskingLevelField;
            }
            set
            {
                minimumMaskingLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute( "ResidualInhibition" )]
        public ResidualInhibition_Type[] ResidualInhibition
        {
            get
            {
                return residualInhibitionField;
            }
            set
            {
                residualInhibitionField = value;
            }
        }

        /// <summary>
        /// Declared as the XML Schema integer type but held as a string, so the attribute text is
        /// stored as given and this class does no numeric conversion.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute( DataType = "integer" )]
        public string Version
        {
            get
            {
                return versionField;
            }
            set
            {
                versionField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class TinnitusMeasurementNotes_Type
    /// <summary>
    /// Free-text notes plus two optional enum descriptors; either enum left null is omitted from
    /// the XML.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TinnitusMeasurementNotes_Type
    {
        #region Private Field Declarations
        private TinnitusPerceptionLocation_Type? tinnitusPerceptionLocationField;
        private TinnitusTemporalCharacteristic_Type? tinnitusTemporalCharacteristicField;
        private string otherMeasurementNotesField;
        #endregion

        #region Public Properties
        public TinnitusPerceptionLocation_Type? TinnitusPerceptionLocation
        {
            get
            {
                return tinnitusPerceptionLocationField;
            }
            set
            {
                tinnitusPerceptionLocationField = value;
            }
        }

        /// <summary>
        /// XmlSerializer calls a public method named ShouldSerialize plus a property name before
        /// writing that property. Returning HasValue means a null location writes no element at
        /// all, not a nil element as a bare nullable would. When reading, an absent element leaves
        /// the property null.
        /// </summary>
        public bool ShouldSerializeTinnitusPerceptionLocation()
        {
            return this.TinnitusPerceptionLocation.HasValue;
        }

        public TinnitusTemporalCharacteristic_Type? TinnitusTemporalCharacteristic
        {
            get
            {
                return tinnitusTemporalCharacteristicField;
            }
            set
            {
                tinnitusTemporalCharacteristicField = value;
            }
        }

        /// <summary>
        /// Same rule: a null temporal characteristic writes no element.
        /// </summary>
        public bool ShouldSerializeTinnitusTemporalCharacteristic()
        {
            return this.TinnitusTemporalCharacteristic.HasValue;
        }

        /// <summary>
        /// A null string writes no element, while an empty string writes an empty element.
        /// </summary>
        public string OtherMeasurementNotes
        {
            get
            {
                return otherMeasurementNotesField;
            }
            set
            {
                otherMeasurementNotesField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class MeasurementEquipment_Type
    /// <summary>
    /// Make/model and serial number are plain strings that are written whenever non-null. The
    /// calibration date is the only member with a ShouldSerialize check.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MeasurementEquipment_Type
    {
        #region Private Field Declarations
        private string audiometerMakeModelField;
        private string audiometerSerialNumberField;
        private DateTime? audiometerLastCalibrationDateField;
        #endregion

        #region Public Properties
        public string AudiometerMakeModel
        {
            get
            {
                return audiometerMakeModelField;
            }
            set
            {
                audiometerMakeModelField = value;
            }
        }

        public string AudiometerSerialNumber
        {
            get
            {
                return audiometerSerialNumberField;
            }
            set
            {
                audiometerSerialNumberField = value;
            }
        }

        public DateTime? AudiometerLastCalibrationDate
        {
            get
            {
                return audiometerLastCalibrationDateField;
            }
            set
            {
                audiometerLastCalibrationDateField = value;
            }
        }

        /// <summary>
        /// An unknown calibration date is left out entirely instead of being written as a nil
        /// element.
        /// </summary>
        public bool ShouldSerializeAudiometerLastCalibrationDate()
        {
            return this.AudiometerLastCalibrationDate.HasValue;
        }
        #endregion
    }
    #endregion

    #region Definition of class TinnitusPitchMatch_Type
    /// <summary>
    /// A pitch-matching trial: the conditions it ran under, the frequency point reached and an
    /// optional success value. It differs from the loudness and masking tests only in its point
    /// type, which adds bandwidth and pulse duration.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TinnitusPitchMatch_Type
    {
        #region Private Field Declarations
        /// <summary>
        /// The conditions and point objects stay null until assigned and are then omitted from the
        /// XML. MatchingSuccess is nullable so it can be absent.
        /// </summary>
        private MeasurementConditions_Type measurementConditionsField;
        private MeasurementFrequencyPoint_Type measurementPointField;
        private TinnitusMatchSucess_Type? matchingSuccessField;
        #endregion

        #region Public Properties
        public MeasurementConditions_Type MeasurementConditions
        {
            get
            {
                return measurementConditionsField;
            }
            set
            {
                measurementConditionsField = value;
            }
        }

        public MeasurementFrequencyPoint_Type MeasurementPoint
        {
            get
            {
                return measurementPointField;
            }
            set
            {
                measurementPointField = value;
            }
        }

        public TinnitusMatchSucess_Type? MatchingSuccess
        {
            get
            {
                return matchingSuccessField;
            }
            set
            {
                matchingSuccessField = value;
            }
        }

        /// <summary>
        /// Leaves MatchingSuccess out when it was never set.
        /// </summary>
        public bool ShouldSerializeMatchingSuccess()
        {
            return this.MatchingSuccess.HasValue;
        }
        #endregion
    }
    #endregion

    #region Definition of class MeasurementConditions_Type
    /// <summary>
    /// Describes the stimulus and masking channels side by side: for each channel a signal, an
    /// output, a transducer with its description, and optional modulation amounts. Stimulus output
    /// is required, while masking output and masking unit are optional.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MeasurementConditions_Type
    {
        #region Private Field Declarations
        private Signal_Type stimulusSignalTypeField;
        /// <summary>
        /// This field is non-nullable, so the stimulus output is always written, using the enum's
        /// zero value if it was never assigned.
        /// </summary>
        private SignalOutput_Type stimulusSignalOutputField;
        private Signal_Type maskingSignalTypeField;
        private SignalUnit_Type? maskingUnitField;
        private SignalOutput_Type? maskingSignalOutputField;
        private Transducer_Type stimulusTransducerTypeField;
        private Transducer_Type maskingTransducerTypeField;
        private string stimulusTransducerDescriptionField;
        private string maskingTransducerDescriptionField;
        /// <summary>
        /// Every modulation amount starts null, so a new conditions object writes none of them.
        /// </summary>
        private decimal? stimulusAmplitudeModulationField;
        private decimal? maskingAmplitudeModulationField;
        private decimal? stimulusBandwidthModulationField;
        private decimal? maskingBandwidthModulationField;
        private decimal? stimulusFrequencyModulationField;
        private decimal? maskingFrequencyModulationField;
        #endregion
        #region Constructor
        /// <summary>
        /// Both transducers start at NoTransducer and both descriptions at an empty string, the
        /// same values their DefaultValue attributes declare. XmlSerializer skips a member whose
        /// value equals its DefaultValue, so untouched conditions write no transducer elements.
        /// Reading a document without those elements leaves these constructor values in place.
        /// </summary>
        public MeasurementConditions_Type()
        {
            this.stimulusTransducerTypeField = Transducer_Type.NoTransducer;
            this.maskingTransducerTypeField = Transducer_Type.NoTransducer;
            this.stimulusTransducerDescriptionField = string.Empty;
            this.maskingTransducerDescriptionField = string.Empty;
        }
        #endregion
        #region Public Properties
        public Signal_Type StimulusSignalType
        {
            get
            {
                return stimulusSignalTypeField;
            }
            set
            {
                stimulusSignalTypeField = value;
            }
        }

        public SignalOutput_Type StimulusSignalOutput
        {
            get
            {
                return stimulusSignalOutputField;
            }
            set
            {
                stimulusSignalOutputField = value;
            }
        }

        public Signal_Type MaskingSignalType
        {
            get
            {
                return maskingSignalTypeField;
            }
            set
            {
                maskingSignalTypeField = value;
            }
        }

        public SignalUnit_Type? MaskingUnit
        {
            get
            {
                return maskingUnitField;
            }
            set
            {
                maskingUnitField = value;
            }
        }

        /// <summary>
        /// Masking unit and masking output write no element when null, so both can be left unset.
        /// </summary>
        public bool ShouldSerializeMaskingUnit()
        {
            return this.MaskingUnit.HasValue;
        }

        public SignalOutput_Type? MaskingSignalOutput
        {
            get
            {
                return maskingSignalOutputField;
            }
            set
            {
                maskingSignalOutputField = value;
            }
        }

        public bool ShouldSerializeMaskingSignalOutput()
        {
            return this.MaskingSignalOutput.HasValue;
        }

        /// <summary>
        /// Because of this DefaultValue, assigning NoTransducer explicitly also writes nothing. The
        /// element appears only for another transducer type.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute( Transducer_Type.NoTransducer )]
        public Transducer_Type StimulusTransducerType
        {
            get
            {
                return stimulusTransducerTypeField;
            }
            set
            {
                stimulusTransducerTypeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute( Transducer_Type.NoTransducer )]
        public Transducer_Type MaskingTransducerType
        {
            get
            {
                return maskingTransducerTypeField;
            }
            set
            {
                maskingTransducerTypeField = value;
            }
        }

        /// <summary>
        /// An empty description equals the DefaultValue and is omitted, and a null description is
        /// not written either. Reading either case back yields the constructor's empty string.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute( "" )]
        public string StimulusTransducerDescription
        {
            get
            {
                return stimulusTransducerDescriptionField;
            }
            set
            {
                stimulusTransducerDescriptionField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute( "" )]
        public string MaskingTransducerDescription
        {
            get
            {
                return maskingTransducerDescriptionField;
            }
            set
            {
                maskingTransducerDescriptionField = value;
            }
        }

        /// <summary>
        /// The six modulation amounts are independent optional decimals. Each is written only when
        /// non-null, and because these checks test only HasValue, a value of 0 is still written.
        /// </summary>
        public decimal? StimulusAmplitudeModulation
        {
            get
            {
                return stimulusAmplitudeModulationField;
            }
            set
            {
                stimulusAmplitudeModulationField = value;
            }
        }

        public bool ShouldSerializeStimulusAmplitudeModulation()
        {
            return this.StimulusAmplitudeModulation.HasValue;
        }

        public decimal? MaskingAmplitudeModulation
        {
            get
            {
                return maskingAmplitudeModulationField;
            }
            set
            {
                maskingAmplitudeModulationField = value;
            }
        }

        public bool ShouldSerializeMaskingAmplitudeModulation()
        {
            return this.MaskingAmplitudeModulation.HasValue;
        }

        public decimal? StimulusBandwidthModulation
        {
            get
            {
                return stimulusBandwidthModulationField;
            }
            set
            {
                stimulusBandwidthModulationField = value;
            }
        }

        public bool ShouldSerializeStimulusBandwidthModulation()
        {
            return this.StimulusBandwidthModulation.HasValue;
        }

        public decimal? MaskingBandwidthModulation
        {
            get
            {
                return maskingBandwidthModulationField;
            }
            set
            {
                maskingBandwidthModulationField = value;
            }
        }

        public bool ShouldSerializeMaskingBandwidthModulation()
        {
            return this.MaskingBandwidthModulation.HasValue;
        }

        public decimal? StimulusFrequencyModulation
        {
            get
            {
                return stimulusFrequencyModulationField;
            }
            set
            {
                stimulusFrequencyModulationField = value;
            }
        }

        public bool ShouldSerializeStimulusFrequencyModulation()
        {
            return this.StimulusFrequencyModulation.HasValue;
        }

        public decimal? MaskingFrequencyModulation
        {
            get
            {
                return maskingFrequencyModulationField;
            }
            set
            {
                maskingFrequencyModulationField = value;
            }
        }

        public bool ShouldSerializeMaskingFrequencyModulation()
        {
            return this.MaskingFrequencyModulation.HasValue;
        }
        #endregion
    }
    #endregion

    #region Definition of class Signal_Type
    /// <summary>
    /// Pairs a Signal_Types value, which is always written, with a free-text specification that is
    /// omitted when null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Signal_Type
    {
        #region Private Field Declarations
        private Signal_Types signalTypeField;
        private string otherSignalSpecificationField;
        #endregion

        #region Public Properties
        public Signal_Types Signal_Types
        {
            get
            {
                return signalTypeField;
            }
            set
            {
                signalTypeField = value;
            }
        }

        public string OtherSignalSpecification
        {
            get
            {
                return otherSignalSpecificationField;
            }
            set
            {
                otherSignalSpecificationField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class MeasurementFrequencyPoint_Type
    /// <summary>
    /// StimulusFrequency is an int and is always written, so an unset frequency appears as 0.
    /// MaskingFrequency is nullable and is dropped when null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MeasurementFrequencyPoint_Type
    {
        #region Private Field Declarations
        private int stimulusFrequencyField;
        private Intensity_Type[] stimulusIntensityField;
        private Bandwidth_Type stimulusBandwidthField;
        private decimal? stimulusPulseDurationField;
        private int? maskingFrequencyField;
        private Intensity_Type[] maskingIntensityField;
        #endregion

        #region Public Properties
        /// <summary>
        /// No range is checked here, so zero or negative frequencies pass through as given.
        /// </summary>
        public int StimulusFrequency
        {
            get
            {
                return stimulusFrequencyField;
            }
            set
            {
                stimulusFrequencyField = value;
            }
        }

        /// <summary>
        /// Written as repeated StimulusIntensity elements with no wrapper. Each Intensity_Type
        /// pairs a number with its own unit, so one point can list the level in more than one unit.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "StimulusIntensity" )]
        public Intensity_Type[] StimulusIntensity
        {
            get
            {
                return stimulusIntensityField;
            }
            set
            {
                stimulusIntensityField = value;
            }
        }

        public Bandwidth_Type StimulusBandwidth
        {
            get
            {
                return stimulusBandwidthField;
            }
            set
            {
                stimulusBandwidthField = value;
            }
        }

        public decimal? StimulusPulseDuration
        {
            get
            {
                return stimulusPulseDurationField;
            }
            set
            {
                stimulusPulseDurationField = value;
            }
        }

        /// <summary>
        /// Unlike most checks in this file, zero is treated like null. A pulse duration of 0.5 is
        /// written and reads back as 0.5, but 0 is not written and reads back as null.
        /// </summary>
        public bool ShouldSerializeStimulusPulseDuration()
        {
            return this.StimulusPulseDuration.HasValue && this.StimulusPulseDuration.Value != 0M;
        }

        public int? MaskingFrequency
        {
            get
            {
                return maskingFrequencyField;
            }
            set
            {
                maskingFrequencyField = value;
            }
        }

        public bool ShouldSerializeMaskingFrequency()
        {
            return this.MaskingFrequency.HasValue;
        }

        [System.Xml.Serialization.XmlElementAttribute( "MaskingIntensity" )]
        public Intensity_Type[] MaskingIntensity
        {
            get
            {
                return maskingIntensityField;
            }
            set
            {
                maskingIntensityField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class Intensity_Type
    /// <summary>
    /// Both members are non-nullable, so every intensity entry writes a value and a unit, even if
    /// unset.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Intensity_Type
    {
        #region Private Field Declarations
        /// <summary>
        /// A decimal keeps fractional levels such as 22.5 exact through writing and reading.
        /// </summary>
        private decimal intensityField;
        private SignalUnit_Type unitField;
        #endregion

        #region Public Properties
        public decimal Intensity
        {
            get
            {
                return intensityField;
            }
            set
            {
                intensityField = value;
            }
        }

        public SignalUnit_Type Unit
        {
            get
            {
                return unitField;
            }
            set
            {
                unitField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class Bandwidth_Type
    /// <summary>
    /// Holds upper and lower limits, their slopes and a plateau slope. The two slopes are plain
    /// decimals and are always written; the limits and plateau slope are optional.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class Bandwidth_Type
    {
        #region Private Field Declarations
        private decimal? upperLimitField;
        private decimal upperSlopeField;
        private decimal? plateauSlopeField;
        private decimal? lowerLimitField;
        private decimal lowerSlopeField;
        #endregion

        #region Public Properties
        public decimal? UpperLimit
        {
            get
            {
                return upperLimitField;
            }
            set
            {
                upperLimitField = value;
            }
        }

        /// <summary>
        /// Treats 0 like a missing limit. UpperLimit = 8000 is written, while UpperLimit = 0 is
        /// omitted and reads back as null.
        /// </summary>
        public bool ShouldSerializeUpperLimit()
        {
            return this.UpperLimit.HasValue && this.UpperLimit.Value != 0M;
        }

        public decimal UpperSlope
        {
            get
            {
                return upperSlopeField;
            }
            set
            {
                upperSlopeField = value;
            }
        }

        public decimal? PlateauSlope
        {
            get
            {
                return plateauSlopeField;
            }
            set
            {
                plateauSlopeField = value;
            }
        }

        /// <summary>
        /// Same zero-or-null rule, so after a round trip a plateau slope of 0 cannot be told apart
        /// from none.
        /// </summary>
        public bool ShouldSerializePlateauSlope()
        {
            return this.PlateauSlope.HasValue && this.PlateauSlope.Value != 0M;
        }

        public decimal? LowerLimit
        {
            get
            {
                return lowerLimitField;
            }
            set
            {
                lowerLimitField = value;
            }
        }

        /// <summary>
        /// Same rule for the lower limit. The upper and lower slopes have no such check and always
        /// write, 0 included.
        /// </summary>
        public bool ShouldSerializeLowerLimit()
        {
            return this.LowerLimit.HasValue && this.LowerLimit.Value != 0M;
        }

        public decimal LowerSlope
        {
            get
            {
                return lowerSlopeField;
            }
            set
            {
                lowerSlopeField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class TinnitusLoudnessMatch_Type
    /// <summary>
    /// Same shape as a pitch match, but uses the intensity-point type, which has no bandwidth or
    /// pulse duration.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class TinnitusLoudnessMatch_Type
    {
        #region Private Field Declarations
        private MeasurementConditions_Type measurementConditionsField;
        private MeasurementIntensityPoint_Type measurementPointField;
        private TinnitusMatchSucess_Type? matchingSuccessField;
        #endregion

        #region Public Properties
        public MeasurementConditions_Type MeasurementConditions
        {
            get
            {
                return measurementConditionsField;
            }
            set
            {
                measurementConditionsField = value;
            }
        }

        public MeasurementIntensityPoint_Type MeasurementPoint
        {
            get
            {
                return measurementPointField;
            }
            set
            {
                measurementPointField = value;
            }
        }

        public TinnitusMatchSucess_Type? MatchingSuccess
        {
            get
            {
                return matchingSuccessField;
            }
            set
            {
                matchingSuccessField = value;
            }
        }

        /// <summary>
        /// Omits MatchingSuccess when null.
        /// </summary>
        public bool ShouldSerializeMatchingSuccess()
        {
            return this.MatchingSuccess.HasValue;
        }
        #endregion
    }
    #endregion

    #region Definition of class MeasurementIntensityPoint_Type
    /// <summary>
    /// Used by the loudness, minimum masking level and residual inhibition tests. It has the same
    /// frequency and intensity members as MeasurementFrequencyPoint_Type, without bandwidth or
    /// pulse duration.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MeasurementIntensityPoint_Type
    {
        #region Private Field Declarations
        private Intensity_Type[] stimulusIntensityField;
        private int stimulusFrequencyField;
        private int? maskingFrequencyField;
        private Intensity_Type[] maskingIntensityField;
        #endregion

        #region Public Properties
        /// <summary>
        /// Written as repeated StimulusIntensity elements without a wrapper, as on the frequency
        /// point.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute( "StimulusIntensity" )]
        public Intensity_Type[] StimulusIntensity
        {
            get
            {
                return stimulusIntensityField;
            }
            set
            {
                stimulusIntensityField = value;
            }
        }

        public int StimulusFrequency
        {
            get
            {
                return stimulusFrequencyField;
            }
            set
            {
                stimulusFrequencyField = value;
            }
        }

        public int? MaskingFrequency
        {
            get
            {
                return maskingFrequencyField;
            }
            set
            {
                maskingFrequencyField = value;
            }
        }

        /// <summary>
        /// MaskingFrequency is dropped when null. StimulusFrequency has no such check and writes 0
        /// if never set.
        /// </summary>
        public bool ShouldSerializeMaskingFrequency()
        {
            return this.MaskingFrequency.HasValue;
        }

        [System.Xml.Serialization.XmlElementAttribute( "MaskingIntensity" )]
        public Intensity_Type[] MaskingIntensity
        {
            get
            {
                return maskingIntensityField;
            }
            set
            {
                maskingIntensityField = value;
            }
        }
        #endregion
    }
    #endregion

    #region Definition of class MinimumMaskingLevel_Type
    /// <summary>
    /// Same members and serialization rules as the loudness match, under its own element name.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class MinimumMaskingLevel_Type
    {
        #region Private Field Declarations
        private MeasurementConditions_Type measurementConditionsField;
        private MeasurementIntensityPoint_Type measurementPointField;
        private TinnitusMatchSucess_Type? matchingSuccessField;
        #endregion

        #region Public Properties
        public MeasurementConditions_Type MeasurementConditions
        {
            get
            {
                return measurementConditionsField;
            }
            set
            {
                measurementConditionsField = value;
            }
        }

        public MeasurementIntensityPoint_Type MeasurementPoint
        {
            get
            {
                return measurementPointField;
            }
            set
            {
                measurementPointField = value;
            }
        }

        public TinnitusMatchSucess_Type? MatchingSuccess
        {
            get
            {
                return matchingSuccessField;
            }
            set
            {
                matchingSuccessField = value;
            }
        }

        public bool ShouldSerializeMatchingSuccess()
        {
            return this.MatchingSuccess.HasValue;
        }
        #endregion
    }
    #endregion

    #region Definition of class ResidualInhibition_Type
    /// <summary>
    /// A residual inhibition run: conditions, the signal point, four timing values, a cycle count,
    /// and optional outcome and location enums.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    public class ResidualInhibition_Type
    {
        #region Private Field Declarations
        private MeasurementConditions_Type measurementConditionsField;
        private MeasurementIntensityPoint_Type signalIntensityField;
        private decimal? stimulusExposureTimeField;
        private decimal? inhibitionTimeField;
        private decimal? pulseDurationField;
        private decimal? gapDurationField;
        /// <summary>
        /// NumberOfCycles is a plain int, so it is always written, as 0 if unset.
        /// </summary>
        private int numberOfCyclesField;
        private TinnitusInhibitionSucess_Type? inhibitionSuccessField;
        private TinnitusPerceptionLocation_Type? perceptionLocationField;
        #endregion

        #region Public Properties
        public MeasurementConditions_Type MeasurementConditions
        {
            get
            {
                return measurementConditionsField;
            }
            set
            {
                measurementConditionsField = value;
            }
        }

        /// <summary>
        /// Written under the element name SignalIntensity but built from the same intensity-point
        /// type as the other tests.
        /// </summary>
        public MeasurementIntensityPoint_Type SignalIntensity
        {
            get
            {
                return signalIntensityField;
            }
            set
            {
                signalIntensityField = value;
            }
        }

        public decimal? StimulusExposureTime
        {
            get
            {
                return stimulusExposureTimeField;
            }
            set
            {
                stimulusExposureTimeField = value;
            }
        }

        /// <summary>
        /// The four timing values are each written only when non-null. Unlike the frequency point's
        /// pulse duration, a 0 here is kept: PulseDuration = 0 survives a round trip as 0, while
        /// StimulusPulseDuration = 0 comes back as null.
        /// </summary>
        public bool ShouldSerializeStimulusExposureTime()
        {
            return this.StimulusExposureTime.HasValue;
        }

        public decimal? InhibitionTime
        {
            get
            {
                return inhibitionTimeField;
            }
            set
            {
                inhibitionTimeField = value;
            }
        }

        public bool ShouldSerializeInhibitionTime()
        {
            return this.InhibitionTime.HasValue;
        }

        public decimal? PulseDuration
        {
            get
            {
                return pulseDurationField;
            }
            set
            {
                pulseDurationField = value;
            }
        }

        public bool ShouldSerializePulseDuration()
        {
            return this.PulseDuration.HasValue;
        }

        public decimal? GapDuration
        {
            get
            {
                return gapDurationField;
            }
            set
            {
                gapDurationField = value;
            }
        }

        public bool ShouldSerializeGapDuration()
        {
            return this.GapDuration.HasValue;
        }

        public int NumberOfCycles
        {
            get
            {
                return numberOfCyclesField;
            }
            set
            {
                numberOfCyclesField = value;
            }
        }

        public TinnitusInhibitionSucess_Type? InhibitionSuccess
        {
            get
            {
                return inhibitionSuccessField;
            }
            set
            {
                inhibitionSuccessField = value;
            }
        }

        /// <summary>
        /// Omits InhibitionSuccess when null.
        /// </summary>
        public bool ShouldSerializeInhibitionSuccess()
        {
            return this.InhibitionSuccess.HasValue;
        }

        public TinnitusPerceptionLocation_Type? PerceptionLocation
        {
            get
            {
                return perceptionLocationField;
            }
            set
            {
                perceptionLocationField = value;
            }
        }

        /// <summary>
        /// Omits PerceptionLocation when null. This value is kept apart from the location on
        /// TinnitusMeasurementNotes_Type, and neither is filled from the other.
        /// </summary>
        public bool ShouldSerializePerceptionLocation()
        {
            return this.PerceptionLocation.HasValue;
        }
        #endregion
    }
    #endregion
}
