using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using Seldavex.MvvmTools.Services;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Determines if a property is available based on the name and source of a different value.
    /// </summary>
    /// <remarks>Used independently, the 'propertyName' corresponds to another property on the same object</remarks>
    public class AvailableValuesPropertyAttribute : Attribute
    {
        public AvailableValuesPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the property to use when determining whether or not the decorated property is available.
        /// </summary>
        /// <remarks>Corresponding property will result in an Enum or IAvailableValues (containing the available values)</remarks>
        public string PropertyName { get; }
    }

    /// <summary>
    /// Use availability rules on a setting property based on the allowed string names for another property of the same type.
    /// </summary>
    public class AvailableValueNamesAttribute : Attribute
    {
        public AvailableValueNamesAttribute(params string[] values)
        {
            Values = values?.ToList();
        }

        /// <summary>
        /// Gets a list of names corresponding to the model 'property' (specified separately for this attribute) on the outer class.
        /// </summary>
        public IEnumerable<string> Values { get; }
    }

    /// <summary>
    /// Determines the source of a property's value(s) collection, resolved via reflection or from an
    /// implementation of IAvailableValues.
    /// </summary>
    public class AvailableValuesResolverAttribute : AvailableValuesListAttribute
    {
        /// <summary>
        /// When the type name is null, the type is taken from the settings object passed at resolve
        /// time.
        /// </summary>
        private readonly string m_typeName;
        private readonly string m_assembly;
        private readonly string m_propName;
        private readonly bool m_isMethod;

        /// <param name="propName">The property/method name on the specified object.</param>
        /// <param name="typeName">The fully qualified name of the object.</param>
        /// <param name="assembly">The filename of the assembly where the object can be found (including file extension).</param>
        /// <param name="isMethod">Optional bool to indicate if the propName is a method (parameter-less) or not.</param>
        /// <remarks>Optional calling params will generate a collection of values from the type name and property name, interpreting them
        /// via reflection.</remarks>
        public AvailableValuesResolverAttribute(string propName, string typeName, string assembly, bool isMethod = false)
        {
            m_typeName = typeName;
            m_propName = string.IsNullOrEmpty(propName) ? null : propName;
            m_assembly = string.IsNullOrEmpty(assembly) ? null : assembly;
            m_isMethod = isMethod;
        }

        /// <param name="propName">The property/method name on the specified type.</param>
        /// <param name="type">The Type of the object on which the property/method resides.</param>
        /// <param name="assembly">The filename of the assembly where the object can be found (including file extension).</param>
        /// <param name="isMethod">Optional bool to indicate if the propName is a method (parameter-less) or not.</param>
        /// <remarks>Optional calling params will generate a collection of values from the type name and property name, interpreting them
        /// via reflection.</remarks>
        public AvailableValuesResolverAttribute(string propName, Type type, string assembly, bool isMethod = false) : this(propName, type.FullName, assembly, isMethod) { }

        /// <param name="propName">The property/method name on the specified type.</param>
        /// <param name="type">The Type of the object on which the property/method resides.</param>
        /// <param name="isMethod">Optional bool to indicate if the propName is a method (parameter-less) or not.</param>
        /// <remarks>Gets the available values from an implementation of IAvailableValues registered with the ServiceProvider</remarks>
        public AvailableValuesResolverAttribute(string propName, Type type, bool isMethod = false) : this(propName, type.FullName, null, isMethod) { }

        /// <param name="propName">The property/method name on the specified type.</param>
        /// <param name="typeName">The fully qualified name of the object.</param>
        /// <param name="isMethod">Optional bool to indicate if the propName is a method (parameter-less) or not.</param>
        /// <remarks>Gets the available values from an implementation of IAvailableValues registered with the ServiceProvider</remarks>
        public AvailableValuesResolverAttribute(string propName, string typeName, bool isMethod = false) : this(propName, typeName, null, isMethod) { }

        /// <summary>
        /// Class for obtaining the enumerable values of a setting property.
        /// </summary>
        ///  <param name="propOrClassName">The name of a property or class containing the property.</param>
        public AvailableValuesResolverAttribute(string propOrClassName, bool isMethod = false)
        {
            m_propName = propOrClassName;
            // This constructor leaves the type name null, so the assembly is never loaded and the
            // property is looked up on the settings object's own type.
            m_assembly = "Settings.dll";
            m_isMethod = isMethod;
        }

        /// <summary>
        /// Values are resolved once and cached, so later calls ignore the settings argument,
        /// including a different settings instance.
        /// </summary>
        public override IEnumerable<object> GetValues(object settings = null)
        {
            return m_values ?? (m_values = GenerateValues(settings));
        }

        private IEnumerable<object> GenerateValues(Type type, object setting)
        {
            object values = null;

            if (type != null && m_propName != null)
            {
                if (m_isMethod)
                {
                    var m = type.GetMethod(m_propName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m == null)
                        throw new Exception("Method " + m_propName + " not found on object " + type.Name);
                    values = m.Invoke(setting, null);
                }
                else
                {
                    var pi = type.GetProperty(m_propName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                    if (pi == null)
                        throw new Exception("Property " + m_propName + " not found on object " + type.Name);


                    // An IAvailableValues property returns its Values directly without copying.
                    if (typeof(IAvailableValues).IsAssignableFrom(pi.PropertyType))
                        return ((IAvailableValues)pi.GetValue(setting)).Values;

                    // Only properties typed as IList<object> or derived from it are read; other
                    // collection types fall through to service resolution.
                    if (typeof(IList<object>).IsAssignableFrom(pi.PropertyType))
                        values = pi.GetValue(setting);
                }

                if (values != null)
                    return ((System.Collections.IEnumerable)values).Cast<object>().ToList();
            }

            // Failures are returned as a single message string, which the view then shows as if it
            // were a value.
            if (type == null)
                return new[] { "Could not find type: " + m_typeName };

            // The service provider is tried before creating a new instance, so a registered
            // instance's values take precedence.
            var instance = Seldavex.MvvmTools.Services.SeldavexServiceProvider.ResolveOrDefault(type, true) as IAvailableValues;
            
            if (instance != null)
                return instance.Values;

            // Needs a public parameterless constructor; without one Activator throws.
            var otherInstance = Activator.CreateInstance(type) as IAvailableValues;
            if (otherInstance != null)
                return otherInstance.Values;

            return new[]{"Could not find implementation of: " + m_typeName};
        }

        private IEnumerable<object> GenerateValues(object setting = null)
        {
            Type type;
            if (m_typeName != null)
            {
                // The assembly path is the base directory plus the file name; with no assembly
                // name and no settings object the load uses the base directory alone.
                var assembly = m_assembly == null && setting != null ? setting.GetType().Assembly : Assembly.LoadFile(AppDomain.CurrentDomain.BaseDirectory + m_assembly);
                type = assembly?.GetType(m_typeName);
            }
            else
            {
                type = setting?.GetType();
            }

            return GenerateValues(type, setting);
        }
       
    }

    /// <summary>
    /// Class for obtaining the enumerable values of a setting property.
    /// </summary>
    /// <remarks>Used when the decorated property has no available value source, and instead
    /// uses a static list of objects in the attribute.</remarks>
    public class AvailableValuesListAttribute : Attribute, IAvailableValues
    {
        protected IEnumerable<object> m_values;
        
        public AvailableValuesListAttribute()
        { }

        public AvailableValuesListAttribute(params object[] values)
        {
            // The params array is copied, so later changes to the passed array do not affect the
            // list.
            m_values = new List<object>(values);
        }

        public AvailableValuesListAttribute(IList<object> objects)
        {
            // The given list is kept by reference, so later changes to it show up in the values.
            m_values = objects;
        }

        public virtual IEnumerable<object> GetValues(object settings = null)
        {
            return m_values;
        }

        public IEnumerable<object> Values => m_values;
    }

    /// <summary>
    /// Class for obtaining the enumerable values of a setting property.
    /// </summary>
    /// <remarks>Used to provide a numerical range as the collection of possible
    /// values.</remarks>
    public class AvailableValuesRangeAttribute : Attribute
    {
        public AvailableValuesRangeAttribute() {}

        /// <summary>
        /// Bounds are inclusive; for example 0, 10, 5 yields 0, 5, 10. A step of zero or less never
        /// ends.
        /// </summary>
        public AvailableValuesRangeAttribute(int start, int stop, int step)
        {
            Type = typeof(int);
            Min = start;
            Max = stop;
            Step = step;
        }

        /// <summary>
        /// Doubles are converted to decimal so repeated addition does not drift; for example 0.1 to
        /// 0.3 by 0.1 gives exactly three values.
        /// </summary>
        public AvailableValuesRangeAttribute(double start, double stop, double step)
        {
            Type = typeof(double);
            Min = (decimal)start;
            Max = (decimal)stop;
            Step = (decimal)step;
        }

        public AvailableValuesRangeAttribute(decimal start, decimal stop, decimal step)
        {
            Type = typeof(decimal);
            Min = start;
            Max = stop;
            Step = step;
        }

        public virtual IEnumerable<object> GetValues(object settings = null)
        {
            return Values;
        }

        public IEnumerable<object> Values {
            get
            {
                // Values are produced on each enumeration, each boxed as the constructor's numeric
                // type; the parameterless constructor leaves the type null.
                for (var val = Min; val <= Max; val += Step)
                {
                    yield return Convert.ChangeType(val, Type);
                }
            }
        }

        public Type Type { get; }
        public decimal Min { get; }
        public decimal Max { get; }
        public decimal Step { get; }
    }
}
