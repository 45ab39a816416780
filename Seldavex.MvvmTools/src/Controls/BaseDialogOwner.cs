using System;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
  public class BaseDialogOwner : IDialogOwner
  {
    protected DialogViewModel m_dialogViewModel;

    protected Func<IMessageBoxViewModel> m_createMessageBoxViewModel;
    protected Func<IInputBoxViewModel> m_createInputBoxViewModel;

    protected Func<BaseStyledWindow> m_createWindowFunc;

    public BaseDialogOwner(Func<IMessageBoxViewModel> createMessageBoxViewModel = null, Func<IInputBoxViewModel> createInputBoxViewModel = null, Func<BaseStyledWindow> createWindow = null)
    {
      m_createMessageBoxViewModel = createMessageBoxViewModel;
      m_createInputBoxViewModel = createInputBoxViewModel;
      m_createWindowFunc = createWindow;
    }

    /// <summary>
    /// This constructor leaves every factory null, so the Create methods return null unless a
    /// subclass overrides them.
    /// </summary>
    protected BaseDialogOwner()
    {}

    /// <summary>
    /// Each call returns a new, empty dialog stack.
    /// </summary>
    public virtual DialogViewModel CreateDialogViewModel()
    {
      return new DialogViewModel();
    }

    public virtual IMessageBoxViewModel CreateMessageBoxViewModel()
    {
      // Returns null when no factory was supplied, so callers must handle a missing message box.
      return m_createMessageBoxViewModel?.Invoke();
    }

    public virtual IInputBoxViewModel CreateInputBoxViewModel()
    {
      return m_createInputBoxViewModel?.Invoke();
    }

    public virtual BaseStyledWindow CreateDialogWindow()
    {
      return m_createWindowFunc?.Invoke();
    }
  }
}
