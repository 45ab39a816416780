/*
 * Supplies a FlowDocument for binding, together with an action exposed as TextChanged.
 */
using System;
using System.Windows.Documents;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IBindableRichTextBoxViewModel
    {
        FlowDocument Document { get; }
        Action TextChanged { get; }
    }
}
