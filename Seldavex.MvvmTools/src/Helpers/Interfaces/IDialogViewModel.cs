/*
 * Contract for a dialog's view model: its title, icon, optional help command, buttons split into
 * left, right and center groups, result button, key handling and shown state. DialogViewModel sets
 * IsShown to show a dialog and watches for it turning false to close it. It also follows
 * DisableSystemClose through change notification and calls CanClose with ButtonType.Undefined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
    {
        string Title { get; set; }
        UIElement Icon { get; set; }
        ICommand HelpCommand { get; set; }
        bool IsShown { get; set; }
        IList<DialogButton> Buttons { get; set; }
        IEnumerable<DialogButton> LeftButtons { get; }
        IEnumerable<DialogButton> RightButtons { get; }
        IEnumerable<DialogButton> CenterButtons { get; }
        ButtonType Result { get; }
        Func<ButtonType, bool> CanClose { get; }
        void Close(ButtonType buttonType = ButtonType.Close);
        ICommand CloseCommand { get; }
        bool DisableSystemClose { get; }
        bool HandleKeyDown(Key key, bool repeat);
        bool HandleKeyUp(Key key);
        bool ScrollOnOverflow { get; }
        bool HideSeparator { get; }
        void Update();
    }
}
