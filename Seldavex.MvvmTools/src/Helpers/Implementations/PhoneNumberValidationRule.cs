namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for phone number
    /// </summary>
    public class PhoneNumberValidationRule : RegexpValidationRule
    {
        public PhoneNumberValidationRule()
#if DEBUG 
            : base(@"^\s*(?:\+?(\d{1,3}))?[- (]*(\d{3})[- )]*(\d{3})[- ]*(\d{4})(?: *[x/#]{1}(\d+))?\s*$")
#else 
            : base(@"^\s*(?:\+?(\d{1,3}))?[- (]*(\d{3})[- )]*(\d{3})[- ]*(\d{4})(?: *[x/#]{1}(\d+))?\s*$")
#endif 
        {
        }
    }
}
