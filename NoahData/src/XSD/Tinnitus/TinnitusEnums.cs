// The enumerations of the tinnitus exchange schema that TinnitusMeasurementData.cs and the converters
// name, with the members they use.
namespace NoahData.XSD.Tinnitus
{
    /// <summary>
    /// Members are written by name, and an input value that names no member cannot be read into
    /// this type; the same holds for every enum in this file.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum Signal_Types
    {
        Tone,
        PinkNoise,
    }

    /// <summary>
    /// This type differs from the admittance SignalOutput_Type of the same name: it belongs to the
    /// tinnitus namespace and holds Left and Right rather than Ipsilateral and Contralateral.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum SignalOutput_Type
    {
        Left,
        Right,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum SignalUnit_Type
    {
        SPL,
        SL,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum Transducer_Type
    {
        /// <summary>
        /// NoTransducer is the only member, so it is also the default.
        /// </summary>
        NoTransducer,
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum TinnitusMatchSucess_Type
    {
        Complete,
        Partial,
        NoResponse,
    }

    /// <summary>
    /// Has no members, so the serializer has no name to read or write for any of its values; the
    /// same is true of the two enums below.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum TinnitusInhibitionSucess_Type
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum TinnitusPerceptionLocation_Type
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "http://www.himsa.com/measurement/Tinnitus/500" )]
    [System.SerializableAttribute()]
    public enum TinnitusTemporalCharacteristic_Type
    {
    }
}
