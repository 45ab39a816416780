using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// validation rule that uses regular expressions (could be used when binding input fields to data)
    /// </summary>
    public class RegexpValidationRule : ValidationRule
    {
        #region Constructors

        /// <summary>
        /// default constructor, sets default condition to true
        /// </summary>
        public RegexpValidationRule()
        {
            m_condition = true;
        }

        /// <summary>
        /// constructor with parameters (string representation of regular expression)
        /// </summary>
        public RegexpValidationRule(string regEx, bool condition = true)
        {
            // A null or empty pattern leaves m_regEx null, which Validate treats as a match.
            if (!string.IsNullOrEmpty(regEx))
            {
                m_regEx = new Regex(regEx);
            }

            m_condition = condition;
        }

        /// <summary>
        /// constructor with parameters (regular expression)
        /// </summary>
        public RegexpValidationRule(Regex regEx, bool condition = true)
        {
            m_regEx = regEx;
            m_condition = condition;
        }

        #endregion

        #region Properties

        /// <summary>
        /// this property allows constructing an instance using the default constructor and later setting the Regular Expression
        /// </summary>
        public string RegexString
        {
            set
            {
                m_regEx = string.IsNullOrEmpty(value)
                              ? null
                              : new Regex(value);
            }
        }

        /// <summary>
        /// this property allows constructing an instance using the default constructor and later setting the Regular Expression
        /// </summary>
        public Regex Regex
        {
            set { m_regEx = value; }
        }

        /// <summary>
        /// set this parameter if validation should succeed if expression fails (ex. regEx.Match( ... ).Success == false)
        /// </summary>
        public bool Condition
        {
            set { m_condition = value; }
        }

        /// <summary>
        /// When true, null or empty input fails instead of passing.
        /// </summary>
        public bool NoEmpty
        {
            set { m_noEmpty = value; }
        }

        /// <summary>
        /// this property allows to set the failure (default) message
        /// </summary>
        public string Message
        {
            set { m_message = value; }
        }
        #endregion

        /// <summary>
        /// validation method
        /// </summary>
        /// <param name="value">value to validate</param>
        /// <param name="cultureInfo">current UI culture information</param>
        /// <returns>validation result</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null or empty input never reaches the regex. It passes unless NoEmpty is set, and
            // the message is returned either way.
            if (value == null ||
                string.IsNullOrEmpty(value.ToString()))
            {
                return new ValidationResult(!m_noEmpty, m_message);
            }

            // With no regex the match counts as true, so the rule then passes only when
            // m_condition is true. With Condition false, input is valid when the pattern does not
            // match.
            bool valid = (m_regEx?.IsMatch(value.ToString()) ?? true) == m_condition;

            return new ValidationResult(valid, m_message);
        }

        #region private members
        protected Regex m_regEx ;
        protected bool m_condition;
        protected bool m_noEmpty;
        protected string m_message = "Invalid input";
        #endregion
    }
}
