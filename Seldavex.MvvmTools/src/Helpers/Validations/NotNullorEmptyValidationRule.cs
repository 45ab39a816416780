using System.Globalization;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Validations
{
    public class NotNullorEmptyValidationRule : ValidationRule
    {
        /// <summary>
        /// Set this to true when field is required
        /// </summary>
        protected bool m_isRequired;

        public bool IsRequired
        {
            set { m_isRequired = value; }
        }

        public string Message
        {
            set { m_message = value; }
        }

        /// <summary>
        /// Per instance, so setting Message on one instance does not change others.
        /// </summary>
        protected string m_message = "Invalid input";

        #region ValidationRule Members
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null or empty text fails only when IsRequired is set; any other text passes.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return new ValidationResult(!m_isRequired, m_message);

            return new ValidationResult(true, m_message);
        }
        #endregion // ValidationRule Members
    }
}
