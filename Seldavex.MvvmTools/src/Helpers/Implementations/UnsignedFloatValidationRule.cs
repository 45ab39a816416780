namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for unsigned dec floating numbers
    /// </summary>
    public class UnsignedFloatValidationRule : RegexpValidationRule
    {
        public UnsignedFloatValidationRule()
#if DEBUG 
            : base(@"^((\d+(\.\d*)?)|(\.\d+))$")
#else 
            : base(@"^((\d+(\.\d*)?)|(\.\d+))$")
#endif 
        {
        }
    }
}
