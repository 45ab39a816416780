namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for dec integer numbers (-1, 23)
    /// </summary>
    public class IntValidationRule : RegexpValidationRule
    {
        public IntValidationRule()
#if DEBUG 
            : base(@"^[-+]?\d+$")
#else 
            : base(@"^[-+]?\d+$")
#endif 
        {
        }
    }
}
