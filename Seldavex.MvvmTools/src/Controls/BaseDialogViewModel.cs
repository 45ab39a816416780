/*
 * Holds the state and lifecycle of one dialog: title, icon, buttons and the result button. Showing
 * goes through IsShown, which resets the result, runs OnInitDialog and then Activate or
 * Deactivate. Closing goes through Close(ButtonType): it checks CanClose, translates the type,
 * records it as Result and hides the dialog when OnOK accepts or on cancel. ButtonCommand sends
 * presses to Pressed, which runs a button's own command or closes with its type. HandleKeyDown
 * maps Escape, Enter and F1 to cancel, OK and help.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
  /// <summary>
  /// Base class for all dialog view models.
  /// </summary>
  public class BaseDialogViewModel : BaseViewModel, IDialogViewModel
  {
    private bool m_isShown;
    private bool m_hideSeparator;

    protected string m_title;
    protected UIElement m_icon;
    protected ButtonType m_resultButton;

    protected bool m_disableSystemClose;
    /// <summary>
    /// The default lets every button close the dialog, and Close treats a null delegate the same
    /// way.
    /// </summary>
    protected Func<ButtonType, bool> m_canClose = button => true;

    /// <summary>
    /// The default is one Close button in a plain List, which raises no CollectionChanged. Adds to
    /// it only reach bindings through ButtonsUpdated or by assigning an ObservableCollection to
    /// Buttons.
    /// </summary>
    protected IList<DialogButton> m_buttons = new List<DialogButton>(1) { new DialogButton(ButtonType.Close) };
    protected bool m_scrollOnOverflow = true;
    protected HorizontalAlignment m_buttonAlignment = HorizontalAlignment.Center;

    private object m_dataContext;

    #region Constructors

    public BaseDialogViewModel()
    {
      // CloseCommand goes straight to Close(DialogButton) and ignores the button's own Command,
      // while ButtonCommand honours it through Pressed.
      ButtonCommand = new GenericCommand<DialogButton>(Pressed);
      CloseCommand = new GenericCommand<DialogButton>(Close);
    }

    public BaseDialogViewModel(object dataContext, FrameworkElement view) : this()
    {
      m_dataContext = dataContext;
      // A view given here is cached in m_view, so BaseViewModel.View never generates one for this
      // dialog.
      m_view = view;
    }

    public BaseDialogViewModel(BaseViewModel viewModel) : this(viewModel, viewModel.View)
    { }

    #endregion

    #region Public Properties

    public object DataContext
    {
      // Falls back to the dialog itself, so bindings still get a context when none was supplied.
      get => m_dataContext ?? this;
      set => SetProperty(value, ref m_dataContext);
    }

    public string Title
    {
      get => m_title;
      set => SetProperty(value, ref m_title);
    }

    public virtual void Update()
    {
      foreach (DialogButton button in m_buttons)
        button.Update();
    }

    public UIElement Icon
    {
      get => m_icon;
      set => SetProperty(value, ref m_icon);
    }

    public bool DisableSystemClose
    {
      get => m_disableSystemClose;
      set => SetProperty(value, ref m_disableSystemClose);
    }

    public bool ScrollOnOverflow
    {
      get => m_scrollOnOverflow;
      set => SetProperty(value, ref m_scrollOnOverflow);
    }

    public HorizontalAlignment ButtonAlignment => m_buttonAlignment;

    #endregion

    #region Key handling

    public virtual bool HandleKeyDown(System.Windows.Input.Key key, bool repeat)
    {
      // Repeats are handled elsewhere (by the DialogHostAdorder - see PreviewKeyDown) 
      if (repeat)
        return false;

      // If the key is being pressed, do the default thing and return true. That prevents
      // key up doing anything
      switch (key)
      {
        case System.Windows.Input.Key.Escape:
          Close(ButtonType.Cancel);
          return true;
        case System.Windows.Input.Key.Enter:
          Close(ButtonType.OK);
          return true;
        case System.Windows.Input.Key.F1:
          if (HelpCommand != null)
          {
            HelpCommand.Execute(null);
            return true;
          }
          break;
      }

      return false;
    }

    /// <summary>
    /// Returns false, so key up is never consumed unless a subclass overrides this.
    /// </summary>
    public virtual bool HandleKeyUp(System.Windows.Input.Key key)
    {
      return false;
    }

    #endregion


    #region Show/Close

    public virtual bool IsShown
    {
      get => m_isShown;
      set
      {
        // Skipping equal values keeps OnInitDialog, Activate and Deactivate from running again on
        // a repeated set.
        if (value == m_isShown)
          return;

        m_isShown = value;

        if (m_isShown)
        {
          // The result is cleared before initialising, so Result only ever reports how this
          // showing ended.
          m_resultButton = ButtonType.Undefined;
          // A failed init puts the flag back to false, runs Deactivate and still raises the
          // change. DialogViewModel.Show then reads false and does not add the dialog.
          if (!OnInitDialog())
            m_isShown = false; // Fail
        }

        if (m_isShown)
          Activate();
        else
          Deactivate();

        OnPropertyChanged(nameof(IsShown));
      }
    }

    #endregion

    #region Buttons

    public DialogButton AddButton(ButtonType type, Func<bool> isEnabled = null, Func<bool> isVisible = null)
    {
      var button = new DialogButton(type, isEnabled, isVisible);
      Buttons.Add(button);
      return button;
    }
    public DialogButton AddButton(ButtonType type, ICommand command, object commandParameter = null, Func<bool> isVisible = null)
    {
      var button = new DialogButton(type, command, commandParameter, isVisible);
      Buttons.Add(button);
      return button;
    }

    public IList<DialogButton> Buttons
    {
      get => m_buttons;
      set
      {
        if (value == m_buttons)
          return;

        // The old observable collection is unhooked so its later changes stop raising
        // notifications here. Hooking the new one makes each add or remove refresh the alignment
        // lists.
        if (m_buttons is ObservableCollection<DialogButton> oldCollection)
          oldCollection.CollectionChanged -= OnButtonsCollectionChanged;

        m_buttons = value;

        if (m_buttons is ObservableCollection<DialogButton> newCollection)
          newCollection.CollectionChanged += OnButtonsCollectionChanged;

        ButtonsUpdated();
      }
    }

    /// <summary>
    /// These are filtered again on every read, so they always match the current buttons. A button
    /// with Stretch alignment appears in none of the three.
    /// </summary>
    public IEnumerable<DialogButton> LeftButtons => m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Left);
    public IEnumerable<DialogButton> RightButtons => m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Right);
    public IEnumerable<DialogButton> CenterButtons => m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Center);

    private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      ButtonsUpdated();
    }

    /// <summary>
    /// All four names are raised because the three alignment lists are derived from the same
    /// collection.
    /// </summary>
    public void ButtonsUpdated()
    {
      OnPropertyChanged(nameof(Buttons));
      OnPropertyChanged(nameof(LeftButtons));
      OnPropertyChanged(nameof(CenterButtons));
      OnPropertyChanged(nameof(RightButtons));
    }

    public DialogButton GetButton(ButtonType type)
    {
      // Returns the first button of that type, or null when there is none.
      return m_buttons.FirstOrDefault(x => x.ButtonType == type);
    }

    public ButtonType Result => m_resultButton;

    public bool HideSeparator
    {
      get => m_hideSeparator;
      set => SetProperty(value, ref m_hideSeparator);
    }

    public ICommand HelpCommand { get; set; }

    public ICommand ButtonCommand { get; }
    public ICommand CloseCommand { get; }

    public virtual void Pressed(DialogButton button)
    {
      if (button == null)
        throw new ArgumentException();

      if (button.Command != null)
        ExecuteCommand(button.Command, button.CommandParameter);
      else
        Close(button.ButtonType);
    }

    protected virtual void ExecuteCommand(ICommand command, object parameter)
    {
      // A command whose CanExecute is false is skipped silently and the dialog stays open.
      if (command.CanExecute(parameter))
        command.Execute(parameter);
    }

    protected virtual bool OnInitDialog()
    {
      return true;
    }

    protected virtual void Activate()
    { }
    protected virtual void Deactivate()
    { }

    #endregion

    #region Validation/Dialog now

    /// <summary>
    /// Returning false keeps the dialog shown after OK, because Close sets IsShown to the negation
    /// of this result.
    /// </summary>
    protected virtual bool OnOK()
    {
      return true;
    }

    protected virtual void OnCancel()
    { }

    public Func<ButtonType, bool> CanClose
    {
      get => m_canClose;
      set => m_canClose = value;
    }

    public void Close(bool Ok)
    {
      Close(Ok ? ButtonType.OK : ButtonType.Cancel);
    }

    protected virtual ButtonType TranslateButtonType(ButtonType buttonType)
    {
      return buttonType;
    }

    /// <summary>
    /// Trace: Close(OK) with CanClose true, then OnOK returns true, so IsShown becomes false,
    /// Deactivate runs and DialogViewModel removes the dialog. Result is set even when neither
    /// branch applies, and then the dialog stays shown.
    /// </summary>
    public virtual void Close(ButtonType buttonType = ButtonType.Close)
    {
      if (m_canClose == null || CanClose(buttonType))
      {
        buttonType = TranslateButtonType(buttonType);

        // Result is stored before OnOK runs, so an override can read which translated button is
        // closing it.
        m_resultButton = buttonType;
        if (buttonType.IsOK())
          IsShown = !OnOK();
        else if (buttonType.IsCancel())
        {
          OnCancel();
          IsShown = false;
        }
      }
    }

    /// <summary>
    /// Unlike Pressed, this never runs the button's Command. It closes with the button's type only.
    /// </summary>
    public void Close(DialogButton button)
    {
      if (button == null)
        throw new ArgumentException();

      Close(button.ButtonType);
    }

    #endregion

    #region IDialogResult imeplementation

    public IViewModel OwnerViewModel { get; set; }

    #endregion

  }
}
