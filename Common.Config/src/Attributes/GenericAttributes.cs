using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Attribute used to exclude a property on a settings object from being saved
    /// </summary>
    public class DoNotSaveAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="DoNotSaveAttribute"/> class.</summary>
        public DoNotSaveAttribute()
        { }
    }

    /// <summary>
    /// Attribute used to indicate that setting a specific property on a settings object from the UI might require restart of the application
    /// </summary>
    public class RestartRequiredAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="RestartRequiredAttribute"/> class.</summary>
        public RestartRequiredAttribute()
        { }
    }

    /// <summary>
    /// Attribute used to set a tooltip for a specific setting (property) on a setting object
    /// </summary>
    public class ToolTipAttribute : Attribute
    {
        public ToolTipAttribute(string text) : this(text, null, null) { }
        public ToolTipAttribute(string text, string propertyName) : this(text, propertyName, null) { }

        public ToolTipAttribute(string text, string propertyName, string methodName)
        {
            Text = text;
            PropertyName = propertyName;
            MethodName = methodName;
        }

        public string Text { get; set; }
        public string PropertyName { get; set; }
        public string MethodName { get; set; }
    }

    public class ToolTipMethodAttribute : ToolTipAttribute
    {
        public ToolTipMethodAttribute(string methodName) : base(null, null, methodName) { }
    }

    public class ToolTipPropertyAttribute : ToolTipAttribute
    {
        public ToolTipPropertyAttribute(string propertyName, string text = null) : base(text, propertyName) { }
        public ToolTipPropertyAttribute(string propertyName) : this(propertyName, null) { }
    }
    /// <summary>
    /// Attribute to add additional capabilities for setting on a setting object
    /// </summary>
    public class SettingFlagsAttribute : Attribute
    {
        /// <summary>
        /// Public fields, so flags can be changed after construction.
        /// </summary>
        public SettingFlags Flags;
        public ModuleId ModuleId;

        public SettingFlagsAttribute(SettingFlags flags)
        {
            Flags = flags;
        }

        public SettingFlagsAttribute(ModuleId moduleId) : this(moduleId, SettingFlags.None)
        { }

        public SettingFlagsAttribute(ModuleId moduleId, SettingFlags flags)
        {
            ModuleId = moduleId;
            Flags = flags;

            // Any module other than Common marks this setting module specific, whatever flags
            // were passed, so its module id is saved and exports can be filtered by it.
            if (moduleId != ModuleId.Common)
                Flags |= SettingFlags.Module;
        }
    }

    public class AccessLevelAttribute : Attribute
    {
        private readonly AccessLevel m_level;
        private readonly bool m_forced;
        public AccessLevelAttribute(AccessLevel level, bool forced = false)
        {
            m_level = level;
            m_forced = forced;
        }
        /// <summary>
        /// The integer is cast directly, so values outside the enum's defined members are kept as
        /// they are.
        /// </summary>
        public AccessLevelAttribute(int level, bool forced = false) : this((AccessLevel)level, forced) { }

        public AccessLevel Level => m_level;
        public bool Forced => m_forced;
    }

    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    internal class DefaultUserLevel : Attribute
    {
        public DefaultUserLevel(int userLevel)
        {
            UserLevel = userLevel;
        }

        public int UserLevel { get; }
    }

    /// <summary>
    /// Attribute for specifing a file name
    /// </summary>
    public class SettingsFileNameAttribute : Attribute
    {
        public SettingsFileNameAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// Attribute for dentifying the target class for setting settings
    /// </summary>
    public class TargetAttribute : Attribute
    {
        public TargetAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Attribute for adding a binding to control exklusive/inclusive user access to a setting
    /// </summary>
    public class EnabledBindingAttribute : Attribute
    {
        public EnabledBindingAttribute(string path) : this(path, false) { }

        public EnabledBindingAttribute(string path, bool inversed)
        {
            Path = path;
            Inversed = inversed;
        }

        /// <summary>
        /// With several paths, the last entry is the expression and the rest are binding paths;
        /// Path is then left null. With an empty array this throws on the length minus one
        /// allocation.
        /// </summary>
        public EnabledBindingAttribute(params string[] paths)
        {
            if (paths.Length == 1)
            {
                Path = paths[0];
                return;
            }

            Paths = new string[paths.Length - 1];
            for (var i = 0; i < Paths.Length; i++)
            {
                Paths[i] = paths[i];
            }

            Expression = paths[paths.Length - 1];
        }

        public string Path { get; }
        public bool Inversed { get; }

        public string[] Paths { get; }
        public string Expression { get; }
    }

    /// <summary>
    /// Attribute for adding specified string format to a setting
    /// </summary>
    public class FormatAttribute : Attribute
    {
        public FormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }

    /// <summary>
    /// Attribute for adding position index to a setting
    /// </summary>
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    /// <summary>
    /// Attribute for adding min width to a setting
    /// </summary>
    public class MinWidthAttribute : Attribute
    {
        public MinWidthAttribute(int minWidth)
        {
            MinWidth = minWidth;
        }

        public int MinWidth { get; }
    }

    /// <summary>
    /// Attribute for adding min height to a setting
    /// </summary>
    public class MinHeightAttribute : Attribute
    {
        public MinHeightAttribute(int minHeight)
        {
            MinHeight = minHeight;
        }

        public int MinHeight { get; }
    }

    /// <summary>
    /// Attribute for adding a check box per setting user in edit mode for custom setting user
    /// </summary>
    public class UserSpecificAttribute : Attribute
    {
        public UserSpecificAttribute()
        { }
    }

    /// <summary>
    /// Attribute for adding a property that should not be shown
    /// </summary>
    public class DoNotShowAttribute : Attribute
    {
        private readonly string m_propName;
        private readonly bool m_condition;

        public DoNotShowAttribute()
        {}

        public DoNotShowAttribute(string propertyName, bool condition = true)
        {
            m_propName = propertyName;
            m_condition = condition;
        }

        /// <summary>
        /// Returns true, meaning hide, when no condition property is named or no settings object is
        /// given.
        /// </summary>
        public bool DoNotShow(object settings)
        {
            if (settings == null || string.IsNullOrEmpty(m_propName))
                return true;

            var pi = settings.GetType().GetProperty(m_propName);
            // A missing property counts as false; an existing one must be bool, otherwise the cast
            // throws.
            var cond = pi != null && (bool) pi.GetValue(settings);
            return cond == m_condition;
        }

    }

    /// <summary>
    /// Attribute for adding description to property or field
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class LabelAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Shared cache of resource managers per resource type, filled while attributes are built;
        /// it has no locking.
        /// </summary>
        private static Dictionary<Type, ResourceManager> m_resources;

        public LabelAttribute(string description, string parameterName) : base(description)
        {
            ParameterName = parameterName;
        }

        public LabelAttribute(string description) : base(description)
        {
            ParameterName = null;
        }

        /// <summary>
        /// The label text is resolved once when the attribute is built, using the UI culture in
        /// effect at that moment.
        /// </summary>
        public LabelAttribute(string description, Type resourceType) : base(LoadLocalizedData(description, resourceType))
        {
            ParameterName = null;
        }

        public string ParameterName { get; }

        private static string LoadLocalizedData(string key, Type resourceType)
        {
            if (m_resources == null)
                m_resources = new Dictionary<Type, ResourceManager>();

            if (m_resources.TryGetValue(resourceType, out var resource))
                return resource.GetString(key);
            
            resource = new ResourceManager(resourceType);
            
            m_resources[resourceType] = resource;

            return resource.GetString(key);
        }
    }
    /// <summary>
    /// Attribute for grouping propertys
    /// </summary>
    public class GroupAttribute : Attribute
    {
        public GroupAttribute(string name)
        {
            Name = name;
            PropertyName = null;
        }

        public GroupAttribute(string name, string propName)
        {
            Name = name;
            PropertyName = propName;
        }

        public string Name { get; }

        public string PropertyName { get; }
    }

    public class GroupPropertyAttribute : GroupAttribute
    {
        public GroupPropertyAttribute(string propName) : base(null, propName)
        {
        }
    }

    /// <summary>
    /// Attribute for identifying what values a settable value must exist in
    /// </summary>
    public class RequiredValuesAttribute : Attribute
    {
        public RequiredValuesAttribute(params object[] values)
        {
            Values = new List<object>(values);
        }

        /// <summary>
        /// Bounds are inclusive; for example 0, 10, 5 gives 0, 5 and 10. A step of zero or less
        /// never ends.
        /// </summary>
        public RequiredValuesAttribute(int start, int stop, int stepSize)
        {
            Values = new List<object>();
            for (var index = start; index <= stop; index += stepSize)
            {
                Values.Add(index);
            }
        }

        public List<object> Values { get; }
    }

    /// <summary>
    /// View options for how a slider should appear 
    /// </summary>
    public class SliderViewSettings
    {
        /// <summary>
        /// Calls that give only min and max, or nothing, match both constructors and will not
        /// compile; they need a third argument to pick one.
        /// </summary>
        public SliderViewSettings(double min = 0, double max = 100, bool snapToTicks = true)
        {
            Min = min;
            Max = max;
            SnapToTicks = snapToTicks;
        }

        public SliderViewSettings(double min = 0, double max = 100, double? interval = null, bool snapToTicks = true)
        {
            Min = min;
            Max = max;
            Interval = interval;
            SnapToTicks = snapToTicks;
        }

        public double Min { get; }
        public double Max { get; }
        public double? Interval { get; }
        public bool SnapToTicks { get; }
    }

    /// <summary>
    /// Attribute for specifying values that are excluded.
    /// </summary>
    /// <remarks>Excluded values typically are settings that are redundant or
    /// obsolete.</remarks>
    public class ExcludedValuesAttribute : Attribute
    {
        private IList<object> m_values;
        private readonly string m_name;
        private readonly bool m_isMethod;

        public ExcludedValuesAttribute(string propName) : this(propName, false) { }

        public ExcludedValuesAttribute(string propName, bool isMethod)
        {
            m_name = propName;
            m_isMethod = isMethod;
        }

        /// <summary>
        /// A fixed list takes precedence; values derived from a property name are computed once and
        /// cached for all later settings objects.
        /// </summary>
        public ExcludedValuesAttribute(params object[] values)
        {
            m_values = values?.ToList();
        }

        private IList<object> GenerateValues(object setting)
        {
            if (m_name == null)
                return null;

            // Needs a settings object when a name is set; null here throws.
            var type = setting.GetType();

            object values = null;

            if (m_isMethod)
            {
                var m = type.GetMethod(m_name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null)
                    throw new Exception("Method " + m_name + " not found on object " + type.Name);
                values = m.Invoke(setting, null);
            }
            else
            {
                var prop = type.GetProperty(m_name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (prop == null)
                    throw new Exception("Property " + m_name + " not found on object " + type.Name);
                values = prop.GetValue(setting);
            }

            // The member must return an IEnumerable; any other non-null type throws on the cast.
            return values == null ? null : ((System.Collections.IEnumerable)values).Cast<object>().ToList();
        }

        public IList<object> GetValues(object setting)
        {
            return m_values ?? (m_values = GenerateValues(setting));
        }
    }
}
