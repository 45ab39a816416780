/*
 * Attribute that names a method or property on a settings object and uses reflection to turn a
 * value into display text. On its first call, Translate looks the member up once and caches it. It
 * uses the runtime type of the settings it receives, or the constructor's type when settings is
 * null. Later calls reuse that member. Errors raised while calling the member are swallowed, and
 * the method falls back to value.ToString().
 */
using System;
using System.Reflection;
using Common.Interfaces.Setup;

namespace Common.Config.Attributes
{
  public class ValueTranslatorAttribute : Attribute
  {
    private Type m_classType;
    private readonly string m_propName;
    private readonly bool m_isMethod;
    private MethodInfo m_methodInfo;
    private PropertyInfo m_propInfo;
    private bool m_initialized;

    public ValueTranslatorAttribute(string propName, bool isMethod = true)
    {
      // An empty name becomes null, which GetMethod and GetProperty reject with
      // ArgumentNullException during Initialize.
      m_propName = string.IsNullOrEmpty(propName) ? null : propName;
      m_isMethod = isMethod;
    }

    public ValueTranslatorAttribute(Type classType, string propName, bool isMethod = true)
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
          return m_methodInfo.Invoke(settings, new[] { value }) as string;
        }
        if (m_propInfo != null)
        {
          // The property must hold a Func<object, string>. Otherwise func is null, the call
          // throws, and the fallback below is used.
          var func = m_propInfo.GetValue(settings) as Func<object, string>;
          return func(value);
        }
      }
      catch (Exception)
      {
      }
      return value.ToString();
    }

    private void Initialize(object settings)
    {
      if (m_initialized) return;
      // The flag is set before the lookup, so a failed lookup is not retried. Later calls skip
      // straight to value.ToString().
      m_initialized = true;

      // The type seen on the first call is kept for all later calls, even for other settings
      // types.
      if (settings != null)
        m_classType = settings.GetType();

      if (m_isMethod)
      {
        m_methodInfo = m_classType.GetMethod(
          m_propName,
          BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
        if (m_methodInfo == null)
          throw new Exception("Method " + m_propName + " not found on object " + m_classType.Name);
      }
      else
      {
        m_propInfo = m_classType.GetProperty(
          m_propName,
          BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
        if (m_propInfo == null)
          throw new Exception("Property " + m_propName + " not found on object " + m_classType.Name);
      }
    }
  }
}
