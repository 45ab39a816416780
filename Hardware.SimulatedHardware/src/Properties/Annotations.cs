using System;
using JetBrains.Annotations;

namespace Hardware.SimulatedHardware.Properties
{
  /// <summary>
  /// Marks elements whose strings do or do not need localization. The parameterless form means
  /// required.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    public LocalizationRequiredAttribute() : this(true)
    {
    }

    public LocalizationRequiredAttribute(bool required)
    {
      Required = required;
    }

    [UsedImplicitly]
    public bool Required { get; private set; }

    #region Overrides of Attribute

    /// <summary>
    /// Equality depends only on Required, but the hash comes from the base attribute.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is LocalizationRequiredAttribute attribute && attribute.Required == Required;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #endregion
  }

  /// <summary>
  /// Indicates that the marked method builds string by format pattern and (optional) arguments.
  /// Parameter, which contains format string, should be given in constructor. The format string
  /// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
  /// </summary>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    public StringFormatMethodAttribute(string formatParameterName)
    {
      FormatParameterName = formatParameterName;
    }

    [UsedImplicitly]
    public string FormatParameterName { get; private set; }
  }

  /// <summary>
  /// Indicates that the function argument should be string literal and match one
  /// of the parameters of the caller function.
  /// For example, ReSharper annotates the parameter of <see cref="ArgumentNullException"/>
  /// </summary>
  /// <remarks>
  /// <example>
  /// void Foo(string param) {
  ///   if (param == null)
  ///     throw new ArgumentNullException("par");  // Warning: Cannot resolve symbol
  ///                                              // (because 'par' != 'param')
  /// }
  /// </example>
  /// </remarks>
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
  public sealed class InvokerParameterNameAttribute : Attribute
  {
  }

  /// <summary>
  /// Restricts where the marked attribute may be applied to types deriving from the given base
  /// type. It is applied to itself.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
  [BaseTypeRequired(typeof(Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    public BaseTypeRequiredAttribute(Type baseType)
    {
      // Only one base type can be supplied, so the array always has a single entry.
      BaseTypes = new[] { baseType };
    }

    public Type[] BaseTypes { get; private set; }
  }

  /// <summary>
  /// Indicates that the declaration is visible in public API.
  /// </summary>
  [MeansImplicitUse]
  public sealed class PublicAPIAttribute : Attribute
  {
    public PublicAPIAttribute()
    {
    }

    /// <summary>
    /// The comment argument is accepted but not stored.
    /// </summary>
    public PublicAPIAttribute(string comment)
    {
    }
  }

  /// <summary>
  /// Marks a parameter whose delegate or enumerable is used only during the call.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
  public sealed class InstantHandleAttribute : Attribute
  {
  }

  /// <summary>
  /// Marks a method as having no observable side effects, so an unused result can be flagged.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, Inherited = true)]
  public sealed class PureAttribute : Attribute
  {
  }
}
