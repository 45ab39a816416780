/*
 * Declares transducer type, subtype and flag enums, plus an internal streaming mode; zero is each
 * enum's default value.
 */
namespace StudioAudiometerApi {
    public enum TransducerType {
        Undefined = 0,
        AC = 1,
        BC = 2,
        FF = 3,
    }
    public enum TransducerSubType {
        Undefined = 0,
        Inserts = 1,
        CircumAural = 2,
        SupraAural = 3,
    }
    /// <summary>
    /// Values are powers of two so they combine bitwise, e.g. IsMono | IsPowered gives 5.
    /// </summary>
    [System.Flags()]
    public enum TransducerFlags {
        None = 0,
        IsMono = 1,
        IsHighFrequency = 2,
        IsPowered = 4,
    }

    enum StreamingMode {
        Exclusive = 0,
        Shared = 1,
    }
}
