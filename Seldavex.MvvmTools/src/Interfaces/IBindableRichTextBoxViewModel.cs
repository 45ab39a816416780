/*
 * View-model contract supplying a FlowDocument and a TextChanged callback for rich text.
 */
using System;
using System.Windows.Documents;

namespace Seldavex.MvvmTools.Interfaces;

public interface IBindableRichTextBoxViewModel
{
    FlowDocument Document { get; }
    Action       TextChanged { get; }
}
