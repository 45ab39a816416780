namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for postal ZIP code
    /// </summary>
    public class ZipCodeValidationRule : RegexpValidationRule
    {
        public ZipCodeValidationRule()
#if DEBUG 
            : base(@"^[0-9]{5}(?:-[0-9]{4})?$")
#else 
            : base(@"^[0-9]{5}(?:-[0-9]{4})?$")
#endif 
        {
        }
    }
}
