/*
 * Loads an assembly from a file or takes a given one, can create an instance of a named type from
 * it, and then reaches that instance's methods, properties and events by name through reflection.
 * Loading runs from the file to Load(Assembly) to LoadClass, and each step reports failure as
 * false, rethrowing only when ThrowException is set. Assembly, ClassType and Class are the shared
 * state this chain fills in. The by-name helpers return null while ClassType or Class is missing.
 */
using System;
using System.IO;
using System.Reflection;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class DynamicAssembly
    {
        public Assembly Assembly { get; private set; }

        public Type ClassType { get; private set; }

        public Object Class { get; private set; }

        public DynamicAssembly()
        {
        }

        /// <summary>
        /// Exceptions here are never rethrown, since ThrowException can only be set after the
        /// constructor returns; check IsValid or Assembly afterwards instead.
        /// </summary>
        public DynamicAssembly(String filePath, String className = null)
        {
            Load(filePath, className, new Object[0]);
        }

        public DynamicAssembly(Assembly assembly, String className = null)
        {
            Load(assembly, className);
        }

        public static Exception LastException { get; protected set; }

        /// <summary>
        /// Returns null on a missing or unloadable file or any exception; if only the class fails
        /// to load, an instance is still returned, with IsValid false.
        /// </summary>
        public static DynamicAssembly Load(String filePath, String className = null)
        {
            try
            {
                Assembly assembly = Assembly.LoadFile(filePath);
                if (assembly != null)
                {
                    return new DynamicAssembly(assembly, className);
                }
            }
            catch
            {
            }
            return null;
        }

        public Boolean IsValid => Class != null;

        public Boolean Load(Assembly assembly, String className = null, params Object[] args)
        {
            if (assembly == null)
            {
                return false;
            }

            // The first assembly held wins: later calls return true without replacing it or
            // loading a class.
            if (Assembly != null)
            {
                return true;
            }

            try
            {
                Assembly = assembly;
                if (!String.IsNullOrEmpty(className))
                {
                    return LoadClass(className, args);
                }
                return true;
            }
            catch
            {
                if (ThrowException)
                {
                    throw;
                }
            }
            return false;
        }

        public Boolean ThrowException { get; set; }

        public Boolean Load(String filePath, String className = null, params Object[] args)
        {
            if (Assembly != null)
            {
                return true;
            }

            try
            {
                // A missing file returns false without throwing, even when ThrowException is set.
                if (!File.Exists(filePath))
                    return false;

                Assembly assembly = Assembly.LoadFile(filePath);
                return Load(assembly, className, args);
            }
            catch
            {
                if (ThrowException)
                {
                    throw;
                }
            }

            return false;
        }

        public Boolean LoadClass(String className, params Object[] args)
        {
            try
            {
                // With no assembly held, GetType throws, which ends as false unless ThrowException
                // is set. The args choose the constructor, so an empty array selects the
                // parameterless one.
                ClassType = Assembly.GetType(className);
                if (ClassType == null)
                {
                    return false;
                }
                Class = Activator.CreateInstance(ClassType, args);

                return (Class != null);
            }
            catch
            {
                if (ThrowException)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no type is loaded or it has no public method of that name.
        /// </summary>
        public Object Invoke(String methodName, params Object[] args)
        {
            return ClassType?.GetMethod(methodName)?.Invoke(Class, args);
        }

        public T Invoke<T>(String methodName, params Object[] args)
        {
            return (T)ClassType?.GetMethod(methodName)?.Invoke(Class, args);
        }

        public T GetProperty<T>(String propName)
        {
            return (T)ClassType?.GetProperty(propName)?.GetValue(Class);
        }

        public EventInfo GetEvent(String eventName)
        {
            return ClassType?.GetEvent(eventName);
        }

        /// <summary>
        /// The handler may be public or not, but it must be an instance method on target that fits
        /// the event's delegate type. The returned delegate is what UnsubscribeEvent needs to
        /// remove it, and any failure returns null.
        /// </summary>
        public Delegate SubscribeEvent(String eventName, Object target, String targetMethodName)
        {
            try
            {
                if (Class != null)
                {
                    EventInfo eventInfo = GetEvent(eventName);
                    MethodInfo methodInfo = target.GetType().GetMethod(targetMethodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    if (eventInfo != null && methodInfo != null)
                    {
                        Delegate eventhandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, target, methodInfo);
                        if (eventhandler != null)
                        {
                            eventInfo.AddEventHandler(Class, eventhandler);
                            return eventhandler;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public void UnsubscribeEvent(String eventName, Object target, Delegate handler)
        {
            EventInfo eventInfo = GetEvent(eventName);
            eventInfo?.RemoveEventHandler(Class, handler);
        }
    }
}
