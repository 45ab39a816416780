/*
 * Builds LINQ predicate bodies over Patient properties from a property name and a text criterion.
 * GetCondition checks the name against Patient's public properties and makes a member access on a
 * fresh parameter. GetTypeValue turns the text into a typed constant, and HandleFieldCriteria
 * wraps that constant into a predicate. An unknown name or unconvertible text yields null. Each
 * call creates its own parameter object, so the bodies only form a usable lambda after
 * ConvertToExtension.Where rebinds parameters by matching type and name; every part of a chain
 * must therefore use the same parameter name.
 */
namespace ZALNERO.Database.AtlasDatabase.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using ZALNERO.Atlas.Adapter.DataService;

    /// <summary>
    /// Инструменты для построения выражения.
    /// </summary>
    internal static class QueryTools
    {
        /// <summary>
        /// Получить выражение по типу.
        /// </summary>
        /// <param name="memberAccess">
        /// Обращение к свойству.
        /// </param>
        /// <param name="value">
        /// Значение свойства.
        /// </param>
        /// <returns>
        /// Выражение.
        /// </returns>
        public static ConstantExpression GetTypeValue(MemberExpression memberAccess, string value)
        {
            try
            {
                // Nullable properties are handled type by type; empty text gives no filter at all
                // rather than a comparison with null.
                if (memberAccess.Type.IsGenericType && memberAccess.Type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }

                    if (memberAccess.Type == typeof(bool?))
                    {
                        // Text containing "null" in any case, such as "NULL", becomes a null
                        // constant, so the predicate matches rows whose property is null.
                        // Otherwise text like "true" or "False" is parsed through To<bool?>, and
                        // any other text throws FormatException, which the catch below turns into
                        // null.
                        bool? val = value.IndexOf("Null", StringComparison.OrdinalIgnoreCase) < 0 ? value.To<bool?>() : null;
                        return Expression.Constant(val, typeof(bool?));
                    }

                    if (memberAccess.Type == typeof(int?))
                    {
                        return Expression.Constant(value.To<int?>(), typeof(int?));
                    }

                    if (memberAccess.Type == typeof(Guid?))
                    {
                        // Malformed text makes Guid.Parse throw FormatException, which the catch
                        // below turns into null; null text cannot reach here because of the
                        // emptiness check above.
                        return Expression.Constant(Guid.Parse(value), typeof(Guid?));
                    }

                    // Nullable types other than bool?, int? and Guid? cannot be filtered and give
                    // no constant.
                    return null;
                }

                // For a string property the text is kept as it is. For other types, text such as
                // "abc" on an int property makes ChangeType throw FormatException, and null text
                // for a value type throws InvalidCastException; both end as null below.
                return Expression.Constant(Convert.ChangeType(value, memberAccess.Type));
            }
            catch (Exception e)
            {
                // Only these conversion failures mean "no filter"; any other exception propagates
                // to the caller.
                if (e is InvalidCastException || e is OverflowException || e is ArgumentNullException || e is FormatException)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Получить выражение.
        /// </summary>
        /// <param name="memberAccess"> 
        /// Памаметры для конвертации.
        /// </param>
        /// <param name="filter">
        /// Фильтр.
        /// </param>
        /// <returns>
        /// Выражение.
        /// </returns>
        private static Expression GetExpression(MemberExpression memberAccess, ConstantExpression filter)
        {
            // Non-string constants are compared by equality; nullable constants were created with
            // the nullable type, so both sides of the comparison have the same type.
            if (filter.Type != typeof(string))
            {
                return Expression.Equal(
                    memberAccess,
                    filter
                    );
            }

            // String criteria match as a prefix: the member must be non-null and IndexOf must find
            // the text at position 0. For example, "ab" matches "abc" but not "cab".
            var expressionNotEqual = Expression.NotEqual(
                    memberAccess,
                    Expression.Constant(null, typeof(string))
                    );

            var expressionIndexOf = Expression.Equal(
                        Expression.Call(
                            memberAccess,
                            typeof(string).GetMethod("IndexOf", new[] { typeof(string) }),
                            new[] { filter }
                            ),
                        Expression.Constant(0, typeof(int))
                        );

            // AndAlso short-circuits, so IndexOf is not invoked on a null member when the
            // expression runs in memory.
            return Expression.AndAlso(expressionNotEqual, expressionIndexOf);
        }

        /// <summary>
        /// Обработать условие.
        /// </summary>
        /// <param name="filter">
        /// Фильтр.
        /// </param>
        /// <param name="memberAccess"> 
        /// Памаметры для конвертации.
        /// </param>
        /// <param name="resultCondition">
        /// Выражение.
        /// </param>
        public static void HandleFieldCriteria(ConstantExpression filter, MemberExpression memberAccess, ref Expression resultCondition)
        {
            Expression searchExpr = GetExpression(memberAccess, filter);

            // Repeated calls on the same chain accumulate a disjunction, e.g. two criteria A and B
            // give (A | B). Expression.Or on bool operands evaluates both sides.
            if (resultCondition != null)
            {
                resultCondition = Expression.Or(resultCondition, searchExpr);
                return;
            }

            resultCondition = searchExpr;
        }

        /// <summary>
        /// Получить выражение.
        /// </summary>
        /// <param name="propertyName">
        /// Свойство.
        /// </param>
        /// <param name="criteria">
        /// Значение для поиска.
        /// </param>
        /// <param name="parameterName">
        /// Имя параметра.
        /// </param>
        /// <returns>
        /// Выражение.
        /// </returns>
        public static Expression GetCondition(string propertyName, string criteria, string parameterName = "p")
        {
            // Exist matches the name case-insensitively against Patient's public properties.
            var properties = new List<System.Reflection.PropertyInfo>(typeof(Patient).GetProperties());
            Expression resultCondition = null;
            ParameterExpression sfParameter = Expression.Parameter(typeof(Patient), parameterName);

            if (!properties.Exist(propertyName))
            {
                return null;
            }

            MemberExpression directoryMemberAccess = Expression.Property(sfParameter, propertyName);

            ConstantExpression filter = GetTypeValue(directoryMemberAccess, criteria);
            // GetTypeValue returns null for empty text, unsupported nullable types and failed
            // conversions.
            if (filter == null)
            {
                // A criterion that gives no constant means no filtering.
                return null;
            }

            // Passing a null chain makes HandleFieldCriteria assign the single predicate without
            // any OR.
            QueryTools.HandleFieldCriteria(filter, directoryMemberAccess, ref resultCondition);
            return resultCondition;
        }
    }
}
