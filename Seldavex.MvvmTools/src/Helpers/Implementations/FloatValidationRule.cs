namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for dec floating numbers
    /// </summary>
    public class FloatValidationRule : RegexpValidationRule
    {
        public FloatValidationRule()
#if DEBUG 
            : base(@"^[+-]?((\d+(\.\d*)?)|(\.\d+))$")
#else 
            : base(@"^[+-]?((\d+(\.\d*)?)|(\.\d+))$")
#endif 
        {
        }
    }
}
