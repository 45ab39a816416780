/*
 * Registry of Action<object> callbacks with optional parameters, keyed by object and queried or
 * removed through Exists and Remove.
 */
using System;

namespace Seldavex.MvvmTools.Interfaces;

public interface IOnApplicationExitExecutor
{
    /// <summary>
    /// The keyless overload returns an object, while the keyed overload takes the key from the
    /// caller.
    /// </summary>
    object    Add(     Action<object>               action,  object param = null);
    void      Add(     object        key, Action<object> action, object param = null);
    bool      Exists(  object        key);
    bool      Remove(  object        key);
}
