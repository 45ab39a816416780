namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Validation rule for email address
    /// </summary>
    public class EmailValidationRule : RegexpValidationRule
    {
        /// <summary>
        /// Requires an @ and a final dot followed by two or more characters.
        /// </summary>
        public EmailValidationRule()
            : base(@"^[A-Za-z0-9._%+-]*@[A-Za-z0-9.-]*\.[A-Za-z0-9-]{2,}$")
        {
        }
    }
}
