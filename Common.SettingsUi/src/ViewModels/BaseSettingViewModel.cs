/*
 * Wraps one property of an ISettings object, found by reflection, as the view model of one row in
 * a settings editor. The constructor reads the property's attributes once, plus a class-level
 * GroupAttribute, to fix the display name, group, choices and their names, format, minimum size
 * and access level. It listens to the settings object and to an optional IAccessManager and turns
 * their change events into notifications for its own properties. Value reads and writes the
 * property through reflection, and View is built on first access by SettingViewFactory and bound
 * back to the settings object. Subclasses replace ValuePropertyName, Value, AvailableValues or
 * View to change one part of this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using System.Windows;
using System.Windows.Data;
using Common.Config.Attributes;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SettingsUi.Views;
using Seldavex.MvvmTools.Commands;

namespace Common.SettingsUi.ViewModels
{
    public class BaseSettingViewModel : PropertyChangeHelper, ISettingViewModel
    {
        /// <summary>
        /// The edited property; every read and write of the value goes through it against
        /// m_settings.
        /// </summary>
        protected readonly PropertyInfo m_propertyInfo;
        protected readonly ISettings m_settings;

        /// <summary>
        /// Cache for View, filled by CreateView on first access.
        /// </summary>
        private UIElement m_view;

        /// <summary>
        /// Sort position from IndexAttribute; stays 0 when the attribute is absent.
        /// </summary>
        protected int m_index;
        protected readonly string m_name;
        protected readonly string m_group;
        /// <summary>
        /// Group name as written in the attribute, before resource translation;
        /// ResetButtonSettingViewModel compares raw GroupAttribute names against it.
        /// </summary>
        protected readonly string m_globalGroup;
        /// <summary>
        /// Offered choices; stays null when no attribute supplies them and the property is not an
        /// enum.
        /// </summary>
        protected IEnumerable<object> m_availableValues;
        /// <summary>
        /// Display text per choice, keyed by the choice itself; null unless AvailableValueNames or
        /// ValueTranslator is present.
        /// </summary>
        protected IDictionary<object, string> m_availableValueNames;
        /// <summary>
        /// Settings property that supplies the choices; OnSettingsPropertyChanged reloads them when
        /// that property reports a change.
        /// </summary>
        protected string m_availableValuesPropertyName;
        /// <summary>
        /// Tried in list order by ResolveResource; the first non-empty string wins.
        /// </summary>
        protected readonly IList<ResourceManager> m_resourceManagers;
        protected AccessLevel m_accessLevel;
        /// <summary>
        /// When false, ShowAccessLevel is false whatever the access manager reports.
        /// </summary>
        protected readonly bool m_canShowLevels;

        protected double? m_minWidth;
        protected double? m_minHeight;


        /// <summary>
        /// Null when no IAccessManager can be resolved; ShowAccessLevel then reports false and
        /// AccessLevels null.
        /// </summary>
        protected readonly IAccessManager m_accessManager;
        /// <summary>
        /// Composite format used by FormattedValue; null means plain "{0}".
        /// </summary>
        protected string m_format;



        /// <summary>
        /// Looks up the named public instance property on the runtime type of the settings object
        /// and hands it to the main constructor.
        /// </summary>
        public BaseSettingViewModel(string propertyName, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
             : this(settings.GetType().GetProperty(propertyName), settings, resourceManagers, canShowLevels)
        {
        }

        public BaseSettingViewModel(PropertyInfo propertyInfo, ISettings settings, IList<ResourceManager> resourceManagers = null, bool canShowLevels = true)
        {
            m_propertyInfo = propertyInfo;
            m_settings = settings;
            m_canShowLevels = canShowLevels;
            m_resourceManagers = resourceManagers;
            // Changes of the edited property, or of the property named by AvailableValuesProperty,
            // are forwarded by OnSettingsPropertyChanged.
            m_settings.PropertyChanged += OnSettingsPropertyChanged;

            var description = GetAttribute<DescriptionAttribute>();
            if (description != null)
            {
                m_name = description.Description;
            }
            else
            {
                m_name = m_propertyInfo.Name;
            }

            // With resource managers, an untranslated name is passed through
            // SplitWordConverter.Split; with none, it stays as it is.
            ResolveResource(ref m_name);


            // Sources of choices are tried in a fixed order: a named property, then a resolver, a
            // list, a range, and last the enum members; only the first one present is used. A list
            // declared on an overriding property comes before the named property it inherits.
            var availableValuesPropertyAttr = m_propertyInfo.IsDefined(typeof(AvailableValuesListAttribute), false) ? null : GetAttribute<AvailableValuesPropertyAttribute>();
            if (availableValuesPropertyAttr != null)
            {
                m_availableValuesPropertyName = availableValuesPropertyAttr.PropertyName;
                // Reads the current list at once; if the named property is not an IList<object>,
                // m_availableValues stays null here.
                UpdateAvailableValuesFromProperty();
            }
            else
            {
                var availableValuesResolverAttr = GetAttribute<AvailableValuesResolverAttribute>();
                if (availableValuesResolverAttr != null)
                {
                    m_availableValues = availableValuesResolverAttr.GetValues(m_settings);
                }
                else
                {
                    var availableValuesListAttr = GetAttribute<AvailableValuesListAttribute>();
                    if (availableValuesListAttr != null)
                    {
                        m_availableValues = availableValuesListAttr.GetValues(m_settings);
                    }
                    else
                    {
                        var availableValuesRangeAttr = GetAttribute<AvailableValuesRangeAttribute>();
                        if (availableValuesRangeAttr != null)
                        {
                            m_availableValues = availableValuesRangeAttr.GetValues(m_settings);
                        }
                        else
                        {
                            // Enum members are copied into a List<object> so the exclusion step
                            // below can remove from it.
                            if (m_propertyInfo.PropertyType.IsEnum)
                            {
                                var enumValues = Enum.GetValues(m_propertyInfo.PropertyType);

                                var values = new List<object>();
                                m_availableValues = values;

                                foreach (var enumVal in enumValues)
                                {
                                    values.Add(enumVal);
                                }
                            }
                        }
                    }
                }
            }

            // Exclusion only runs when the choices are an IList<object>; Remove acts on that list
            // object itself, so a list read from a settings property loses the excluded items too.
            var availableValuesList = m_availableValues as IList<object>;
            if (availableValuesList != null)
            {
                var excludedValuesAttr = GetAttribute<ExcludedValuesAttribute>();

                if (excludedValuesAttr != null)
                {
                    var excl = excludedValuesAttr.GetValues(m_settings);
                    if (excl != null)
                    {
                        foreach (var v in excl)
                        {
                            availableValuesList.Remove(v);
                        }
                    }
                }
            }

            var availableValueNamesAttr = GetAttribute<AvailableValueNamesAttribute>();

            if (availableValueNamesAttr != null)
            {
                var values = availableValueNamesAttr.Values;

                // Names pair with choices by position and Zip stops at the shorter list: names
                // ["Low","High"] over choices [1,2,3] give {1:"Low", 2:"High"} and 3 gets no name.
                // Duplicate choices make ToDictionary throw.
                m_availableValueNames = values.Zip(m_availableValues, (name, avail) => (name, avail)).ToDictionary(x => x.avail, x => x.name);
            }

            var valueTranslatorAttr = GetAttribute<ValueTranslatorAttribute>();
            if (valueTranslatorAttr != null)
            {
                // Runs after the names attribute and replaces any names it built, calling
                // Translate once per choice.
                m_availableValueNames = m_availableValues.ToDictionary(v => v, v => valueTranslatorAttr.Translate(m_settings, v));
            }

            var indexAttr = GetAttribute<IndexAttribute>();

            if (indexAttr != null)
                m_index = indexAttr.Index;

            var groupAttr = GetAttribute<GroupAttribute>();
            if (groupAttr != null)
            {
                m_group = groupAttr.Name;

                // Kept before ResolveResource replaces m_group with translated text.
                m_globalGroup = m_group;
                ResolveResource(ref m_group);
            }
            else
            {
                // Falls back to a GroupAttribute on the settings class or its bases; with neither,
                // both group fields stay null.
                var globalGroup = m_settings.GetType().GetCustomAttribute<GroupAttribute>(true);

                if (globalGroup != null)
                {
                    m_group = globalGroup.Name;

                    m_globalGroup = m_group;
                    ResolveResource(ref m_group);

                }

            }
            if (propertyInfo.IsDefined(typeof(FormatAttribute), true))
            {
                var formatAttr = GetAttribute<FormatAttribute>();
                m_format = formatAttr?.Format;
            }

            var minWidthAttr = GetAttribute<MinWidthAttribute>();
            if (minWidthAttr != null)
            {
                m_minWidth = minWidthAttr.MinWidth;
            }

            var minHeightAttr = GetAttribute<MinHeightAttribute>();
            if (minHeightAttr != null)
            {
                m_minHeight = minHeightAttr.MinHeight;
            }

            var accessLevelAttr = GetAttribute<AccessLevelAttribute>();
            if (accessLevelAttr != null)
            {
                // A forced level is used as declared; otherwise the settings object decides, given
                // the declared level, or null when no attribute exists.
                if (accessLevelAttr.Forced)
                {
                    m_accessLevel = accessLevelAttr.Level;
                }
                else
                {
                    m_accessLevel = m_settings.GetAccessLevel(propertyInfo.Name, accessLevelAttr.Level);
                }
            }
            else
            {
                m_accessLevel = m_settings.GetAccessLevel(propertyInfo.Name, null);
            }

            m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
            if (m_accessManager != null)
            {
                m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
            }
        }

        /// <summary>
        /// Returns false when no property name is set or no such property exists; returns true when
        /// the property exists even if its type is not an IList&lt;object&gt; and the choices were
        /// left unchanged.
        /// </summary>
        private bool UpdateAvailableValuesFromProperty()
        {
            if (string.IsNullOrEmpty(m_availableValuesPropertyName))
                return false;

            var propertyInfo = m_settings.GetType().GetProperty(m_availableValuesPropertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

            if (propertyInfo == null)
                return false;

            if (typeof(IList<object>).IsAssignableFrom(propertyInfo.PropertyType))
            {
                m_availableValues = (IList<object>)propertyInfo.GetValue(m_settings, null);
            }

            return true;
        }

        /// <summary>
        /// Replaces name in place. The first resource manager that returns non-empty text wins and
        /// the method returns true; if none does, name becomes its SplitWordConverter.Split form
        /// and false is returned; with no managers, name is untouched.
        /// </summary>
        public bool ResolveResource(ref string name)
        {
            if (m_resourceManagers != null)
            {
                foreach (var resMgr in m_resourceManagers)
                {
                    var transName = resMgr.GetString(name);

                    if (!string.IsNullOrEmpty(transName))
                    {
                        name = transName;
                        return true;
                    }
                }

                name = SplitWordConverter.Split(name);
            }

            return false;
        }

        /// <summary>
        /// The view type comes from ViewAttribute.ViewType, else from the property type. Both
        /// bindings use the settings object as source and the attribute's Path.
        /// </summary>
        private UIElement CreateView()
        {
            UIElement element;

            var viewAttr = GetAttribute<ViewAttribute>();
            if (viewAttr != null)
            {
                element = SettingViewFactory.GetSettingsView(this, viewAttr.ViewType);

            }
            else
            {
                element = SettingViewFactory.GetSettingsView(this, m_propertyInfo.PropertyType);
            }

            var visibilityAttr = GetAttribute<VisibilityBindingAttribute>();
            if (visibilityAttr != null)
            {
                BindingOperations.SetBinding(element, UIElement.VisibilityProperty, new Binding(visibilityAttr.Path) { Converter = new VisibilityConverter(visibilityAttr.Inversed), Source = m_settings });

            }

            var enabledAttr = GetAttribute<EnabledBindingAttribute>();
            if (enabledAttr != null)
            {
                // One-way only; when Inversed is false no converter is set, so the bound path must
                // already yield a bool.
                BindingOperations.SetBinding(element, UIElement.IsEnabledProperty, new Binding(enabledAttr.Path) { Converter = enabledAttr.Inversed ? new BoolConverter(true) : null, Source = m_settings, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.OneWay});

            }

            return element;
        }

        /// <summary>
        /// Searches the property and the declarations it overrides; returns null when none carries
        /// TAttr.
        /// </summary>
        public TAttr GetAttribute<TAttr>() where TAttr : Attribute
        {
            var attr = m_propertyInfo.GetCustomAttribute<TAttr>(true);

            if (attr != null)
                return attr;

            return null;
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            // ValuePropertyName is raised rather than "Value" so subclasses that expose the value
            // under another name, such as NumberValue, get the notification.
            if (agrs.PropertyName == m_propertyInfo.Name)

            {
                OnPropertyChanged(ValuePropertyName);
                OnPropertyChanged(nameof(FormattedValue));
            }
            else
            {
                if (m_availableValuesPropertyName != null && agrs.PropertyName == m_availableValuesPropertyName)
                {
                    if (UpdateAvailableValuesFromProperty())
                    {
                        OnPropertyChanged(nameof(AvailableValues));
                    }
                }
            }
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new level list is announced together with AccessLevel so a bound selector
                // re-reads both.
                case nameof(IAccessManager.AvailableAccessLevels):
                    OnPropertyChanged(nameof(AccessLevels));
                    OnPropertyChanged(nameof(AccessLevel));
                    break;
                case nameof(IAccessManager.CanEditAccessLevels):
                    OnPropertyChanged(nameof(ShowAccessLevel));
                    break;
            }
        }

        public virtual string FormattedValue
        {
            get
            {
                // With format "{0:F2}" and Value 3.14159 this gives "3.14"; a null Value formats
                // as an empty string.
                return string.Format(m_format ?? "{0}", Value);
            }
        }

        protected virtual string ValuePropertyName => nameof(Value);

        public virtual IEnumerable<object> AvailableValues
        {
            get
            {
                return m_availableValues;
            }
        }

        public IDictionary<object, string> AvailableValueNames
        {
            get
            {
                return m_availableValueNames;
            }
        }

        public virtual object Value
        {
            get => m_propertyInfo.GetValue(m_settings); set
            {
                // Equal values skip the write; no notification is raised here, it arrives through
                // OnSettingsPropertyChanged when the settings object raises its own event.
                if (Equals(value, Value))
                    return;

                m_propertyInfo.SetValue(m_settings, value);
            }
        }

        public bool Contains(ISettings settings)
        {
            // Reference comparison, so only the exact instance passed to the constructor matches.
            return settings == m_settings;
        }
        
        public virtual int Index { get { return m_index;} }

        public virtual string Name { get { return m_name; } }

        public virtual UIElement View => m_view ?? (m_view = CreateView());

        public virtual string Group { get { return m_group; } }

        public double? MinWidth => m_minWidth;
        public double? MinHeight => m_minHeight;

        public ISettings Settings => m_settings;

        public virtual PropertyInfo PropertyInfo => m_propertyInfo;

        public virtual AccessLevel AccessLevel
        {
            get => m_accessLevel;
            set
            {
                // Unchanged levels neither write to the settings object nor notify.
                if (value == m_accessLevel)
                    return;

                m_accessLevel = value;
                m_settings.SetAccessLevel(m_propertyInfo.Name, m_accessLevel);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when levels may be shown, an access manager exists and it reports
        /// CanEditAccessLevels as true.
        /// </summary>
        public virtual bool ShowAccessLevel => m_canShowLevels ? m_accessManager?.CanEditAccessLevels == true : false;
        public virtual IList<AccessLevel> AccessLevels => m_accessManager?.AvailableAccessLevels;
    }
}
