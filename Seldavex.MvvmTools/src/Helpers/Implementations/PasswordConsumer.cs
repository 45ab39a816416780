/*
 * Two matching contracts, the second with members suffixed 2, let one object serve two password
 * fields. Each has a getter delegate, an initial value, a reset event, a change callback and a
 * write-only Initialized flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public interface IPasswordConsumer
{
    Func<string>    GetPassword     { get; set; }
    string          InitialPassword { get; }
    event Action    ResetPassword;
    Action          PasswordChanged { get; }
    bool            Initialized     { set; }
}

public interface IPasswordConsumer2
{
    Func<string>    GetPassword2     { get; set; }
    string          InitialPassword2 { get; }
    event Action    ResetPassword2;
    Action          PasswordChanged2 { get; }
    bool            Initialized2     { set; }
}
