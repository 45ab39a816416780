/*
 * Turns a setting value into display text by calling a named method, or a property holding a
 * delegate, on the settings object. Translate first calls Initialize. On its first call only,
 * Initialize looks up the member by name on the runtime type of the settings passed in, or on the
 * constructor's type when that is null, and caches it. Public, non-public, instance and static
 * members are all searched. Later calls reuse the cached member, even for other settings objects.
 * Any exception while invoking the member falls back to value.ToString().
 */
using System;
using System.Reflection;
using Common.Interfaces.Setup;

namespace Common.Config.Attributes
{
    public class ValueNameTranslatorAttribute : Attribute
    {
        private Type m_classType;
        private readonly string m_propName;
        private readonly bool m_isMethod;
        private MethodInfo m_methodInfo;
        private PropertyInfo m_propInfo;
        private bool m_initialized;

        public ValueNameTranslatorAttribute(string propName) : this(propName, true)
        {
        }

        public ValueNameTranslatorAttribute(string propName, bool isMethod)
        {
            m_propName = string.IsNullOrEmpty(propName) ? null : propName;
            m_isMethod = isMethod;
        }

        public ValueNameTranslatorAttribute(Type classType, string propName) : this(classType, propName, true)
        {
        }

        public ValueNameTranslatorAttribute(Type classType, string propName, bool isMethod)
        {
            m_classType = classType;
            m_propName = string.IsNullOrEmpty(propName) ? null : propName;
            m_isMethod = isMethod;
        }

        public string Translate(ISettings settings, object value)
        {
            Initialize(settings);
            try
            {
                if (m_methodInfo != null)
                {
                    // The method receives the value as its only argument, and a result that is not
                    // a string becomes null rather than text.
                    return m_methodInfo.Invoke(settings, new[] { value }) as string;
                }

                if (m_propInfo != null)
                {
                    // The property must hold a Func<object, string>. Any other value makes the
                    // cast null, so the call throws and ends in the fallback.
                    var func = m_propInfo.GetValue(settings, null) as Func<object, string>;
                    return func.Invoke(value);
                }
            }
            catch (Exception)
            {
                // Ignore
            }
            return value.ToString();
        }

        private void Initialize(object settings)
        {
            if (m_initialized)
            {
                return;
            }

            m_initialized = true;

            if (settings != null)
            {
                // When settings is given, its runtime type replaces any type passed to the
                // constructor.
                m_classType = settings.GetType();
            }

            if (m_isMethod)
            {
                m_methodInfo = m_classType.GetMethod(m_propName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (m_methodInfo == null)
                {
                    throw new Exception("Method " + m_propName + " not found on object " + m_classType.Name);
                }
            }
            else
            {
                m_propInfo = m_classType.GetProperty(m_propName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (m_propInfo == null)
                {
                    throw new Exception("Property " + m_propName + " not found on object " + m_classType.Name);
                }
            }
        }
    }
}
