/*
 * Keyed registry of actions with parameters; Add either returns a key or takes one, and Exists and
 * Remove use that key.
 */
using System;

namespace Seldavex.MvvmTools.Services.Interfaces
{
    public interface IOnApplicationExitExecutor
    {
        object Add(Action<object> action, object param = null);
        void Add(object key, Action<object> action, object param = null);
        bool Exists(object key);
        bool Remove(object key);
    }
}
