namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Valid rule for Social Security number
    /// </summary>
    public class SSNValidationRule : RegexpValidationRule
    {
        public SSNValidationRule()
#if DEBUG 
            : base(@"^\d{3}[- ]?\d{2}[- ]?\d{4}$")
#else 
            : base(@"^\d{3}[- ]?\d{2}[- ]?\d{4}$")
#endif 
        {
        }
    }
}
