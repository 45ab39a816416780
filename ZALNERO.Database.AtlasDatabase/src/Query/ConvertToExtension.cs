using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ZALNERO.Atlas.Adapter.DataService;

namespace ZALNERO.Database.AtlasDatabase.Query
{
    using System.Data.Services.Client;

    /// <summary>
    /// Расширения для конвертации.
    /// </summary>
    internal static class ConvertToExtension
    {
        /// <summary>
        /// Обеспечивает синхронизацию в многопоточной среде.
        /// </summary>
        private static readonly object Key = new object();

        /// <summary>
        /// Converts an object's type.
        /// </summary>
        /// <typeparam name="T">
        /// The type to convert to.
        /// </typeparam>
        /// <param name="obj">
        /// Object for conversion.
        /// </param>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public static T To<T>(this IConvertible obj)
        {
            var targetType = typeof(T);
            // For Nullable<T>, the conversion targets T, because Convert.ChangeType cannot produce
            // a nullable type directly.
            var underlyingType = Nullable.GetUnderlyingType(targetType);

            if (underlyingType == null)
            {
                return (T)Convert.ChangeType(obj, targetType);
            }

            // A null source gives null for a nullable target; for a non-nullable target,
            // ChangeType decides what happens with null.
            return obj == null ? default(T) : (T)Convert.ChangeType(obj, underlyingType);
        }

        /// <summary>
        /// The exist.
        /// </summary>
        /// <param name="properties">
        /// The properties.
        /// </param>
        /// <param name="fieldName">
        /// The field name.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool Exist(this List<PropertyInfo> properties, string fieldName)
        {
            // The match ignores case, but callers then look up the property by this name, so it
            // must exist under that exact spelling.
            return properties.Exists(p => p.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Фильтрация query по условиям.
        /// </summary>
        /// <param name="query">
        /// Исходный query.
        /// </param>
        /// <param name="conditions">
        /// Правила по которым фильтровать запрос.
        /// </param>
        /// <param name="parameterName">
        /// Имя параметра.
        /// </param>
        /// <typeparam name="T">
        /// Тип запроса.
        /// </typeparam>
        /// <returns>
        /// Отфильтрованный query.
        /// </returns>
        public static IQueryable<T> Where<T>(this IQueryable<T> query, Expression conditions, string parameterName = "p")
        {
            ////параметры функции
            ParameterExpression sfParameter = Expression.Parameter(typeof(T), parameterName);

            // With no conditions the query is returned unchanged, so a null condition chain means
            // no filtering.
            if (conditions == null)
            {
                return query;
            }

            // The conditions must be built against a parameter of type T with the same name,
            // because every such parameter in the chain is replaced by this new parameter expression
            // before the lambda is built.
            var where = Expression.Lambda(new ParameterRebinder(sfParameter).Visit(conditions), sfParameter);

            //основной вызов "Where" из класса Queryable
            MethodCallExpression methodCall = Expression.Call(
                typeof(Queryable),
                "Where",
                new Type[] {query.ElementType },
                query.Expression,
                where);

            query = query.Provider.CreateQuery<T>(methodCall);

            return query;
        }

        /// <summary>
        /// Сортировка query по ordering в порядке ascending.
        /// </summary>
        /// <param name="source">
        /// Исходный query.
        /// </param>
        /// <param name="ordering">
        /// Поле по которому сортировать.
        /// </param>
        /// <param name="ascending">
        /// В прямом порядке.
        /// </param>
        /// <param name="parameterName">
        /// Имя параметра.
        /// </param>
        /// <typeparam name="T">
        /// Тип запроса.
        /// </typeparam>
        /// <returns>
        /// Отсортированый по ordering query.
        /// </returns>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string ordering, bool ascending = true, string parameterName = "p")
        {
            ////параметры функции
            Type type = typeof(T);
            // The exact, case-sensitive property name is required; an unknown name returns the
            // source unsorted instead of throwing.
            PropertyInfo property = type.GetProperty(ordering);
            ParameterExpression parameter = Expression.Parameter(type, parameterName);

            if (property == null)
            {
                return source;
            }

            ////лямбда для selector параметра
            var lambda = Expression.Lambda(
                Expression.MakeMemberAccess(parameter, property),
                parameter);

            //основной вызов "OrderBy" из класса Queryable
            MethodCallExpression methodCall = Expression.Call(
                typeof(Queryable),
                ascending ? "OrderBy" : "OrderByDescending",
                new[] { type, property.PropertyType },
                source.Expression,
                Expression.Quote(lambda));

            return source.Provider.CreateQuery<T>(methodCall);
        }

        /// <summary>
        /// Получить выражение.
        /// </summary>
        /// <param name="conditionChain">
        /// Цепочка условий для WHERE.
        /// </param>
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
        public static Expression GetCondition(this Expression conditionChain, string propertyName, string criteria, string parameterName = "p")
        {
            // Conditions are always built over Patient, so the resulting chain only fits queries
            // whose element type is Patient.
            var properties = new List<PropertyInfo> (typeof(Patient).GetProperties());
            ParameterExpression sfParameter = Expression.Parameter(typeof(Patient), parameterName);

            if (!properties.Exist(propertyName))
            {
                // An unknown property leaves the existing chain untouched.
                return conditionChain;
            }

            MemberExpression directoryMemberAccess = Expression.Property(sfParameter, propertyName);

            // If the criteria cannot be converted, GetTypeValue returns null and the chain is left
            // unchanged, as no filter.
            ConstantExpression filter = QueryTools.GetTypeValue(directoryMemberAccess, criteria);
            if (filter != null)
            {
                QueryTools.HandleFieldCriteria(filter, directoryMemberAccess, ref conditionChain);
            }

            return conditionChain;
        }

        /// <summary>
        /// Обеспечивает синхронно обновление контекста сервиса.
        /// </summary>
        /// <param name="context">
        /// Контекст сервиса.
        /// </param>
        /// <param name="action">
        /// Обновляемое действие.
        /// </param>
        /// <param name="mergeOption">
        /// Опция объединения для обновления.
        /// </param>
        public static void Refresh(this DataServiceContext context, Action action, MergeOption mergeOption = MergeOption.OverwriteChanges)
        {
            // The lock is shared by every context, so refreshes run one at a time and the
            // MergeOption swap is not seen by a concurrent refresh.
            lock (Key)
            {
                var option = context.MergeOption;
                context.MergeOption = mergeOption;
                try
                {
                    action();
                }
                finally
                {
                    // The previous merge option is restored even if the action throws.
                    context.MergeOption = option;
                }
            }
        }

        /// <summary>
        /// Заменяет параметры того же типа и имени на заданный параметр.
        /// </summary>
        private sealed class ParameterRebinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;

            public ParameterRebinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node.Type == this.parameter.Type && node.Name == this.parameter.Name)
                {
                    return this.parameter;
                }

                return base.VisitParameter(node);
            }
        }
    }
}
