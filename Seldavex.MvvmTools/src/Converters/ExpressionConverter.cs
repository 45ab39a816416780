/*
 * Both Convert methods send the bound values and the parameter text to a fresh Parser and return
 * its result, turned into a bool first for bool targets. The Parser reads the text once, left to
 * right, keeping its place in a position field. Each level method reads its operands from the next
 * tighter level, so precedence comes from the call chain, and repeated operators at one level
 * group from the left. Bad text throws an ExpressionConverterException, or a parse exception from
 * the framework.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Evaluates the expression given as parameter over the bound value(s): {0}, {1}, ... stand
    /// for the values (a single value is {0}); numbers, 'text', true, false and null are
    /// constants. Operators, loosest first: || (or), &amp;&amp; (and), == !=, &lt; &lt;= &gt; &gt;=,
    /// + -, * / %, and the unary ! (not) and -. Values that are both numbers compare as numbers,
    /// others by their text. A bool target gets the truth of the result.
    /// </summary>
    public class ExpressionConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A single binding is treated as a one-value multi-binding, so its value is {0}.
            return Convert(new[] { value }, targetType, parameter, culture);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string or null. A new Parser is made on each call, so no
            // state carries over between conversions.
            var result = new Parser((string)parameter, values).Parse();
            // Both bool and bool? targets get a plain bool. Any other target gets the raw result,
            // and the results of +, -, *, / and % on numbers are doubles.
            return targetType == typeof(bool) || targetType == typeof(bool?) ? BoolConverter.GetBooleanValue(result) : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        /// <summary>
        /// Recursive descent over the expression text, one method per precedence level.
        /// </summary>
        private class Parser
        {
            private readonly string m_text;
            private readonly object[] m_values;
            private int m_position;

            public Parser(string text, object[] values)
            {
                // A null parameter becomes empty text, which then fails in Primary with an
                // 'Unexpected text at 0' exception.
                m_text = text ?? string.Empty;
                m_values = values;
            }

            public object Parse()
            {
                var result = Or();
                SkipSpaces();
                // Leftover text means the expression ended early. For example, '{0} {1}' stops
                // after {0} and throws here.
                if (m_position < m_text.Length)
                    throw new ExpressionConverterException("Unexpected text at " + m_position + ": " + m_text);
                return result;
            }

            private object Or()
            {
                var left = And();
                // TakeWord also accepts or in any letter case. The right operand is always parsed,
                // even when the left is already true, so '{0} || {5}' with one value still throws.
                while (Take("||") || TakeWord("or"))
                {
                    var right = And();
                    left = Truth(left) || Truth(right);
                }
                return left;
            }

            private object And()
            {
                var left = Equality();
                while (Take("&&") || TakeWord("and"))
                {
                    var right = Equality();
                    left = Truth(left) && Truth(right);
                }
                return left;
            }

            private object Equality()
            {
                var left = Relation();
                while (true)
                {
                    // Chained tests group from the left. In '1 == 1 == true', the first test gives
                    // true, which is then compared with true as text, and the result is true.
                    if (Take("=="))
                        left = AreEqual(left, Relation());
                    else if (Take("!="))
                        left = !AreEqual(left, Relation());
                    else
                        return left;
                }
            }

            private object Relation()
            {
                var left = Sum();
                while (true)
                {
                    // The two-character operators are tried first, and Take also refuses a lone
                    // '<' or '>' when '=' follows, so '<=' is never read as '<' and then '='.
                    if (Take("<="))
                        left = Compare(left, Sum()) <= 0;
                    else if (Take(">="))
                        left = Compare(left, Sum()) >= 0;
                    else if (Take("<"))
                        left = Compare(left, Sum()) < 0;
                    else if (Take(">"))
                        left = Compare(left, Sum()) > 0;
                    else
                        return left;
                }
            }

            private object Sum()
            {
                var left = Product();
                while (true)
                {
                    if (Take("+"))
                    {
                        var right = Product();
                        // Plus adds only when both sides are numbers and otherwise joins their
                        // text. So '2 + 3' gives 5.0, while 'true + 1' gives 'True1', because a
                        // bool is not a number.
                        left = IsNumber(left) && IsNumber(right) ? Number(left) + Number(right) : (object)(left + "" + right);
                    }
                    else if (Take("-"))
                        left = Number(left) - Number(Product());
                    else
                        return left;
                }
            }

            private object Product()
            {
                var left = Unary();
                while (true)
                {
                    // These operators turn both sides into doubles, so '1 / 0' gives infinity
                    // rather than an exception, and a null operand counts as 0.
                    if (Take("*"))
                        left = Number(left) * Number(Unary());
                    else if (Take("/"))
                        left = Number(left) / Number(Unary());
                    else if (Take("%"))
                        left = Number(left) % Number(Unary());
                    else
                        return left;
                }
            }

            private object Unary()
            {
                // The recursion allows stacked prefixes such as '!!{0}' or '- -3'. A '!' is not
                // taken when '=' follows, which leaves '!=' to Equality.
                if (Take("!") || TakeWord("not"))
                    return !Truth(Unary());
                if (Take("-"))
                    return -Number(Unary());
                return Primary();
            }

            private object Primary()
            {
                SkipSpaces();
                if (Take("("))
                {
                    var inner = Or();
                    Expect(")");
                    return inner;
                }
                if (Take("{"))
                {
                    var start = m_position;
                    while (m_position < m_text.Length && char.IsDigit(m_text[m_position]))
                        m_position++;
                    // Only digits are read, so the index cannot be negative. Text such as '{}' or
                    // '{x}' makes int.Parse throw a FormatException.
                    var index = int.Parse(m_text.Substring(start, m_position - start), CultureInfo.InvariantCulture);
                    Expect("}");
                    if (index >= m_values.Length)
                        throw new ExpressionConverterException("No value {" + index + "} in " + m_text);
                    return m_values[index];
                }
                if (m_position < m_text.Length && (m_text[m_position] == '\'' || m_text[m_position] == '"'))
                {
                    var quote = m_text[m_position];
                    // Text runs to the next quote of the same kind, with no escapes. A double
                    // quote may sit inside single quotes, but another single quote may not.
                    var end = m_text.IndexOf(quote, m_position + 1);
                    if (end < 0)
                        throw new ExpressionConverterException("Unclosed text in " + m_text);
                    var literal = m_text.Substring(m_position + 1, end - m_position - 1);
                    m_position = end + 1;
                    return literal;
                }
                // Keywords match in any letter case, so TRUE and Null work too.
                if (TakeWord("true"))
                    return true;
                if (TakeWord("false"))
                    return false;
                if (TakeWord("null"))
                    return null;

                var numberStart = m_position;
                // A number is an unsigned run of digits and dots, read with the invariant culture.
                // For example, '.5' gives 0.5, while '1.2.3' makes double.Parse throw.
                while (m_position < m_text.Length && (char.IsDigit(m_text[m_position]) || m_text[m_position] == '.'))
                    m_position++;
                if (m_position == numberStart)
                    throw new ExpressionConverterException("Unexpected text at " + m_position + ": " + m_text);
                return double.Parse(m_text.Substring(numberStart, m_position - numberStart), CultureInfo.InvariantCulture);
            }

            private void SkipSpaces()
            {
                while (m_position < m_text.Length && char.IsWhiteSpace(m_text[m_position]))
                    m_position++;
            }

            private bool Take(string token)
            {
                SkipSpaces();
                if (string.CompareOrdinal(m_text, m_position, token, 0, token.Length) != 0)
                    return false;
                // "<" and ">" must not take the first half of "<=" and ">=", nor "!" of "!=".
                var next = m_position + token.Length;
                if (token.Length == 1 && "<>!".IndexOf(token[0]) >= 0 && next < m_text.Length && m_text[next] == '=')
                    return false;
                m_position = next;
                return true;
            }

            private bool TakeWord(string word)
            {
                SkipSpaces();
                var end = m_position + word.Length;
                // The word must not run on into a letter or digit, so 'order' is not read as the
                // word or followed by 'der'.
                if (end > m_text.Length || string.Compare(m_text, m_position, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0
                    || (end < m_text.Length && char.IsLetterOrDigit(m_text[end])))
                    return false;
                m_position = end;
                return true;
            }

            private void Expect(string token)
            {
                if (!Take(token))
                    throw new ExpressionConverterException("Expected '" + token + "' at " + m_position + ": " + m_text);
            }

            private static bool Truth(object value) => BoolConverter.GetBooleanValue(value);

            /// <summary>
            /// Bools, chars and strings are not numbers here, so they take the text paths of +, ==
            /// and the comparisons.
            /// </summary>
            private static bool IsNumber(object value) =>
                value is double || value is float || value is decimal || value is int || value is long || value is short
                || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;

            /// <summary>
            /// This throws for a value that cannot become a double, such as the text in 'abc' - 1.
            /// </summary>
            private static double Number(object value) => System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

            private static bool AreEqual(object left, object right)
            {
                // Mixed numeric types compare by value, so a bound int 1 equals the literal 1.
                if (IsNumber(left) && IsNumber(right))
                    return Number(left) == Number(right);
                if (left == null || right == null)
                    return left == null && right == null;
                // Other values compare by exact text, so 'True' == true holds but 'true' == true
                // does not.
                return string.Equals(left.ToString(), right.ToString(), StringComparison.Ordinal);
            }

            private static int Compare(object left, object right)
            {
                if (IsNumber(left) && IsNumber(right))
                    return Number(left).CompareTo(Number(right));
                // Unless both sides are numbers, the order is textual. So '10' < 9 is true,
                // because '1' sorts before '9', and null sorts before any text.
                return string.Compare(left?.ToString(), right?.ToString(), StringComparison.Ordinal);
            }
        }
    }
}
