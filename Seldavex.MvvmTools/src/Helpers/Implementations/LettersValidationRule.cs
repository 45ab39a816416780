namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for strings containing a Unicode letter
    /// </summary>
    public class LettersValidationRule : RegexpValidationRule
    {
        public LettersValidationRule()
#if DEBUG 
            : base(@"\p{L}")
#else 
            : base(@"\p{L}")
#endif 
        {
        }
    }
}
