/*
 * Holds a list of WPF mouse actions, and the property hands out that one list instance so callers
 * fill it in place.
 */
using System.Collections.Generic;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace Seldavex.MvvmTools.Helpers.Implementations;

public class MouseActionCollection
{
    public List<MouseAction> Actions => m_actions;

    private readonly List<MouseAction> m_actions = new List<MouseAction>();
}
