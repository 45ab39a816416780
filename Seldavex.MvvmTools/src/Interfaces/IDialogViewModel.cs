/*
 * Contract for a dialog's view model. It covers title, icon, optional help command, and a button
 * list also exposed as left, right and center groups. It also holds a ButtonType result and
 * closing through Close, CloseCommand and a CanClose predicate. Key events reach it through
 * HandleKeyDown and HandleKeyUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Interfaces;

public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
{
    string                  Title       { get; set; }
    UIElement               Icon        { get; set; }

    ICommand                HelpCommand { get; set; }
    bool                    IsShown     { get; set; }

    IList<DialogButton>         Buttons         { get; set; }
    IEnumerable<DialogButton>   LeftButtons     { get; }
    IEnumerable<DialogButton>   RightButtons    { get; }
    IEnumerable<DialogButton>   CenterButtons   { get; }

    ButtonType    Result     { get; }
    /// <summary>
    /// Receives the ButtonType of a close request and returns a bool for it.
    /// </summary>
    Func<ButtonType, bool> CanClose   { get; }
    /// <summary>
    /// With no argument, the close is recorded as ButtonType.Close.
    /// </summary>
    void          Close(ButtonType buttonType = ButtonType.Close);

    ICommand       CloseCommand    { get; }

    bool DisableSystemClose { get; }

    bool               HandleKeyDown(Key key, bool repeat);
    bool               HandleKeyUp(  Key key);

    bool                     ScrollOnOverflow { get; }
    bool                     HideSeparator    { get; }

    void Update();

    IViewModel OwnerViewModel    { get; }
}
