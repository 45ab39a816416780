namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for unsigned dec integer numbers
    /// </summary>
    public class UnsignedIntValidationRule : RegexpValidationRule
    {
        public UnsignedIntValidationRule()
#if DEBUG 
            : base(@"^\d+$")
#else 
            : base(@"^\d+$")
#endif 
        {
        }
    }
}
