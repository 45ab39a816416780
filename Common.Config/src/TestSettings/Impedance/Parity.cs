using Common.Config.Attributes;

namespace Common.Config.TestSettings.Impedance
{
    /// <summary>
    /// Member names are stored as written; renaming one breaks values already saved.
    /// </summary>
    public enum Parity
    {
        // Undefined setting. Avoid usage.
        Undefined,
        // 8 bits, no parity
        Eight_Bits_No_Parity,
        // 7 bits, odd parity
        Seven_Bits_Odd_Parity,
        // 7 bits, even parity
        Seven_Bits_Eveb_Parity,
        // 7 bits, space parity       
        Seven_Bits_SPC_Parity,     
    }
}
