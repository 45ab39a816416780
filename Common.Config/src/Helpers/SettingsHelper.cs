using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Config.Attributes;

namespace Common.Config.Helpers
{
    /// <summary>
    /// Works out which values a named property of a settings object may take. A class-level list or
    /// range attribute on the object's type takes priority over everything else. Otherwise enum
    /// properties offer their distinct members minus any ExcludedValues, and all other cases give
    /// null, which disables filtering.
    /// </summary>
    public static class SettingsHelper
    {
        public static IEnumerable<object> AvailableValues(this object obj, string propName)
        {
            IEnumerable<object> availableValues = null;

            if (obj == null)
                return availableValues;
            
            var objectType = obj.GetType();

            // AvailableValuesResolverAttribute derives from the list attribute, so a resolver on
            // the class also matches here.
            if (objectType.GetCustomAttribute<AvailableValuesListAttribute>() is { } availables)
                return availables.GetValues(obj);
            
            if (objectType.GetCustomAttribute<AvailableValuesRangeAttribute>() is { } valuesRange)
                return valuesRange.GetValues(obj);

            var propInfo = objectType.GetProperty(propName);

            if (propInfo == null)
                return availableValues;  // Disable availability/filtering by default
            
            if (propInfo.PropertyType.IsEnum)
            {
                // Distinct drops repeats when enum members share a number.
                availableValues = Enum.GetValues(propInfo.PropertyType).Cast<object>().Distinct();
            }
            
            // Check for excluded values
            var excluded = propInfo.GetCustomAttribute<ExcludedValuesAttribute>()?.GetValues(obj);
            // For a non-enum property availableValues is still null, so exclusions have nothing to
            // filter and null is returned.
            if (excluded != null)
                return availableValues?.Where(v => !excluded.Contains(v));

            return availableValues;
        }
    }
}
