using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class CloneIgnoreAttribute : Attribute
    {
        public CloneIgnoreAttribute() : base() { }
    }

    public class ShallowCloneAttribute : Attribute
    {
        public ShallowCloneAttribute() : base() { }
    }

    public class CustomCloneAttribute : Attribute
    {
        public CustomCloneAttribute() : base() { }
    }

    public static class CloneHelper
    {
        [ThreadStatic]
        private static List<KeyValuePair<object, object>> _cloning;
        /// <summary>
        /// Returns default for a null source or for a type that cannot be constructed, so callers
        /// must handle a null result.
        /// </summary>
        public static T Clone<T>(T source) => (T)CloneObject(source);

        /// <summary>
        /// When target is null a new instance is created as in the single-argument overload;
        /// otherwise target is filled in place and returned.
        /// </summary>
        public static T Clone<T>(T source, T target) => (T)CloneObject(source, target);

        public static object CloneObject(object source)
        {
            object target = CreateTarget(source);
            if (target == null)
            {
                return null;
            }
            return CloneObject(source, target);
        }

        public static object CloneObject(object source, object target)
        {
            if (source == null)
                return null;

            if (target == null)
                target = CreateTarget(source);

            if (target == null)
                return null;

            PropertyInfo[] srcProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

            // Only properties declared as writable are visited; getter-only properties keep
            // whatever value the constructor gave the target.
            foreach (var destProperty in srcProperties.Where(item => item.CanWrite))
            {
                //If is indexer or property is marked as CloneIgnore
                if (destProperty.GetIndexParameters().Any() || destProperty.GetCustomAttribute<CloneIgnoreAttribute>(true) != null)
                    continue;

                //If property is marked as CustomClone, skips the cloning process.
                //At this point, the value setting is made by the class' Constructor as copy constructor.
                if (destProperty.GetCustomAttribute<CustomCloneAttribute>(true) != null)
                    continue;

                //If property is marked as ShallowClone
                if (destProperty.GetCustomAttribute<ShallowCloneAttribute>(true) != null)
                {
                    //We simply copy the value
                    destProperty.SetValue(target, destProperty.GetValue(source, null), null);
                    continue;
                }

                //If it is IClonable we use this interface
                if (typeof(ICloneable).IsAssignableFrom(destProperty.PropertyType))
                {
                    var cloneableItem = (ICloneable)destProperty.GetValue(source, null);
                    // ICloneable decides its own depth here, so whether the result is deep or
                    // shallow depends on that type.
                    destProperty.SetValue(target, cloneableItem == null ? null : cloneableItem.Clone(), null);
                    continue;
                }

                //If it's a simple type, we assign its value
                if (SetSimpleValue(destProperty, source, target))
                    continue;

                //Otherwise, if it's an indexer, we skip
                if (destProperty.GetIndexParameters().Length > 0)
                    continue;

                // Reference types that are neither cloneable nor simple are cloned recursively; a
                // reference back to an object still being cloned reuses that object's clone.
                object sourceValue = destProperty.GetValue(source, null);
                if (sourceValue == null)
                {
                    destProperty.SetValue(target, null, null);
                    continue;
                }

                // The runtime type is checked as well, so a property typed as object holding an
                // int or a string is copied directly instead of being cloned through its members.
                if (SetSimpleValue(destProperty, sourceValue.GetType(), source, target))
                    continue;

                //Otherwise, clone it
                if (_cloning == null)
                    _cloning = new List<KeyValuePair<object, object>>();
                _cloning.Add(new KeyValuePair<object, object>(source, target));
                try
                {
                    var visited = _cloning.FirstOrDefault(item => ReferenceEquals(item.Key, sourceValue));
                    destProperty.SetValue(target, visited.Key != null ? visited.Value : CloneObject(sourceValue), null);
                }
                finally
                {
                    _cloning.RemoveAt(_cloning.Count - 1);
                }
            }

            return target;
        }

        private static bool SetSimpleValue(PropertyInfo srcProp, object source, object target) => SetSimpleValue(srcProp, null, source, target);

        private static bool SetSimpleValue(PropertyInfo srcProp, Type type, object source, object target)
        {
            if (type is null)
                type = srcProp.PropertyType;

            // Enums are already value types, so the enum test never changes the outcome.
            if (type.IsValueType || type.IsEnum || type == typeof(string))
            {
                srcProp.SetValue(target, srcProp.GetValue(source, null), null);
                return true;
            }

            return false;
        }

        private static object CreateTarget(object source)
        {
            if (source == null)
                return null;

            Type type = source.GetType();
            object target = null;

            if (type.IsValueType)
                target = Activator.CreateInstance(type);
            else if (type == typeof(string))
                target = "";
            else
            {
                // A copy constructor takes priority, and its result is then still walked by
                // CloneObject, so properties it already set are overwritten unless marked
                // CustomClone.
                var constructor = type.GetConstructor(new Type[] { type });
                if (constructor != null)
                    return Activator.CreateInstance(type, source);

                // With neither a copy constructor nor a parameterless one the target stays null,
                // and callers return null instead of a clone.
                constructor = type.GetConstructor(Type.EmptyTypes);
                if (constructor != null)
                    target = Activator.CreateInstance(type);
            }

            return target;
        }

        /// <summary>
        /// Copy the public and private properties of a variable to another one
        /// </summary>
        public static T Copy<T>(T source, T target)
        {
            if (source == null)
                return default;

            // Properties come from the static type T, not the runtime type, so members that only a
            // derived type declares are not copied.
            IEnumerable<PropertyInfo> pis = GetProperties(typeof(T));
            foreach (var p in pis.Where(p => p.CanRead && p.CanWrite))
            {
                //If is marked as CloneIgnore
                if (p.GetCustomAttribute<CloneIgnoreAttribute>(true) != null)
                    continue;

                //If property is marked as CustomClone, skips the cloning process.
                //At this point, the value setting is made by the class' Constructor as copy constructor.
                if (p.GetCustomAttribute<CustomCloneAttribute>(true) != null)
                    continue;

                //If property is marked as ShallowClone
                if (p.GetCustomAttribute<ShallowCloneAttribute>(true) != null)
                {
                    //We simply copy the value
                    p.SetValue(target, p.GetValue(source, null), null);
                    continue;
                }

                //If it is IClonable we use this interface
                if (typeof(ICloneable).IsAssignableFrom(p.PropertyType))
                {
                    var item = (ICloneable)p.GetValue(source, null);
                    var value = item == null ? null : item.Clone();
                    p.SetValue(target, value, null);
                    continue;
                }

                //Otherwise, sets the property value
                p.SetValue(target, p.GetValue(source, null), null);
            }

            return target;
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            var flags = BindingFlags.Instance
                | BindingFlags.Public
                | BindingFlags.NonPublic;

            // Type.GetProperties on an interface leaves out inherited interfaces, so their
            // properties are gathered explicitly.
            if (type.IsInterface)
                return new[] { type }
                    .Concat(type.GetInterfaces())
                    .SelectMany(i => i.GetProperties(flags));

            return type.GetProperties(flags);
        }
    }
}
