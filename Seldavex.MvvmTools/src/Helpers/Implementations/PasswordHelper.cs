using System;
using System.Windows;
using System.Windows.Controls;

using Seldavex.MvvmTools.Extensions;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// A helper class that contains some useful password methods
    /// </summary>
    /// <remarks>
    /// https://www.wpf-tutorial.com/wpf-application/working-with-passwords/
    /// </remarks>
    public static class PasswordHelper
    {
        /// <summary>
        /// An attached dependency property which provides a safe accessor to the PasswordBoxes password.
        /// </summary>
        public static readonly DependencyProperty PasswordTextProperty =
            DependencyProperty.RegisterAttached("PasswordText",
                typeof(string),
                typeof(PasswordHelper),
                new PropertyMetadata(null, null, OnPasswordTextCoerceValueCallback));

        //Sets the attached property PasswordProperty which is used as a proxy for the real password in the PasswordBox.
        public static void SetPasswordText(DependencyObject element, string text)
        {
            element.SetValue(PasswordTextProperty, text);
        }


        //Gets the attached property PasswordProperty 
        //which is used as a proxy for the real password in the PasswordBox.
        public static string GetPasswordText(DependencyObject element)
        {
            return (string)element.GetValue(PasswordTextProperty);
        }

        //Pushes the coerced PasswordText value into the PasswordBox.
        private static object OnPasswordTextCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            // Setting PasswordText on a PasswordBox lazily attaches an InternalPasswordConsumer;
            // that attachment hooks the change events through the consumer callback.
            if (!(dependencyObject is PasswordBox passwordBox))
                return baseValue;

            if (!(GetPasswordConsumer(passwordBox) is InternalPasswordConsumer mvvmPassword))
            {
                SetPasswordConsumer(passwordBox, new InternalPasswordConsumer());
                // The new consumer's change callback has just set Password from its empty
                // InitialPassword, so the requested value is written again afterwards.
                passwordBox.Password = baseValue as string;
            }
            else if (!mvvmPassword.SuppressChanges)
            {
                passwordBox.Password = baseValue as string;
            }
            return baseValue;
        }

        //An attached dependency property which provides a way to hook into a IPasswordConsumer instance.
        public static readonly DependencyProperty PasswordConsumerProperty =
            DependencyProperty.RegisterAttached("PasswordConsumer",
                typeof(IPasswordConsumer),
                typeof(PasswordHelper),
                new PropertyMetadata(null, OnPasswordConsumerPropertyChangedCallback));

        //Provides static access to set the PasswordConsumer dependency property.
        public static void SetPasswordConsumer(DependencyObject element, IPasswordConsumer value)
        {
            element.SetValue(PasswordConsumerProperty, value);
        }

        //Provides static access to get the PasswordConsumer dependency property.
        public static IPasswordConsumer GetPasswordConsumer(DependencyObject element)
        {
            return (IPasswordConsumer)element.GetValue(PasswordConsumerProperty);
        }

        //Called when PasswordConsumerProperty property is changed on a PasswordBox.
        //Hooks or unhooks the getters/setters/actions using the IPasswordConsumer instance.
        static void OnPasswordConsumerPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null)
            {
                if (GetResetAction(passwordBox) == null)
                {
                    // The reset action is created once per box and stored, so the same delegate
                    // instance can later be unsubscribed from the consumer's event.
                    SetResetAction(passwordBox, () => passwordBox.Password = string.Empty);
                }

                // The old consumer is detached first, so handlers are never added twice and a
                // replaced view model no longer reads this box.
                if (args.OldValue is IPasswordConsumer oldPasswordConsumer)
                {
                    oldPasswordConsumer.GetPassword = null;
                    oldPasswordConsumer.ResetPassword -= GetResetAction(passwordBox);
                    passwordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;
                    passwordBox.PreviewKeyDown -= OnPreviewKeyDown;
                }

                IPasswordConsumer newMvvmPassword = args.NewValue as IPasswordConsumer;

                if (newMvvmPassword != null)
                {
                    newMvvmPassword.GetPassword = () => { return passwordBox.Password; };

                    // The initial password is shown fully selected, so the first keystroke
                    // replaces it.
                    passwordBox.Password = newMvvmPassword.InitialPassword;
                    passwordBox.SelectAll();

                    newMvvmPassword.ResetPassword += GetResetAction(passwordBox);

                    passwordBox.PasswordChanged += OnPasswordBoxPasswordChanged;
                    passwordBox.PreviewKeyDown += OnPreviewKeyDown;

                    // Initialized is set last, after the getter and handlers are in place.
                    newMvvmPassword.Initialized = true;
                }
            }
        }

        //Called when the user presses a key in the PasswordBox.
        static void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //We listen only for "typing" keys
            if (e.Key < System.Windows.Input.Key.Delete
                && e.Key != System.Windows.Input.Key.Back
                && e.Key != System.Windows.Input.Key.Space)
                return;

            char? c = KeyboardHelper.GetCharFromKey(e.Key);

            // Don't interfere with control characters
            if (c is null || char.IsControl(c.Value))
                return;

            if (!(sender is PasswordBox passwordBox))
                return;

            // The prefilled password is cleared only while the box still holds exactly that value,
            // so text typed later is never wiped.
            if (GetPasswordConsumer(passwordBox) is IPasswordConsumer item)
            {
                //Clear the initial password if the user starts typing
                if (!string.IsNullOrEmpty(item.InitialPassword))
                {
                    // GetPassword is null once the consumer is detached, and then the comparison
                    // fails and nothing is cleared.
                    if (item.GetPassword?.Invoke() == item.InitialPassword)
                    {
                        passwordBox.Password = string.Empty;
                    }
                }
            }
            else if (GetPasswordConsumer2(passwordBox) is IPasswordConsumer2 item2)
            {
                //Clear the initial password if the user starts typing
                if (!string.IsNullOrEmpty(item2.InitialPassword2))
                {
                    if (item2.GetPassword2?.Invoke() == item2.InitialPassword2)
                    {
                        passwordBox.Password = string.Empty;
                    }
                }
            }
        }

        //Called when PasswordConsumerProperty2 property is changed on a PasswordBox.
        //Hooks or unhooks the getters/setters/actions using the IPasswordConsumer2 instance.
        static void OnPaswordConsumer2PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null)
            {
                if (GetResetAction(passwordBox) == null)
                {
                    SetResetAction(passwordBox, () => passwordBox.Password = string.Empty);
                }

                if (args.OldValue is IPasswordConsumer2 oldPasswordConsumer)
                {
                    oldPasswordConsumer.GetPassword2 = null;
                    oldPasswordConsumer.ResetPassword2 -= GetResetAction(passwordBox);
                    passwordBox.PasswordChanged -= OnPasswordBoxPassword2Changed;
                    // PreviewKeyDown is shared with the first consumer, so detaching either
                    // consumer removes the single handler for both.
                    passwordBox.PreviewKeyDown -= OnPreviewKeyDown;
                }

                if (args.NewValue is IPasswordConsumer2 newMvvmPassword)
                {
                    newMvvmPassword.GetPassword2 = () => passwordBox.Password;

                    passwordBox.Password = newMvvmPassword.InitialPassword2;
                    passwordBox.SelectAll();

                    newMvvmPassword.ResetPassword2 += GetResetAction(passwordBox);

                    passwordBox.PasswordChanged += OnPasswordBoxPassword2Changed;
                    passwordBox.PreviewKeyDown += OnPreviewKeyDown;

                    newMvvmPassword.Initialized2 = true;
                }
            }
        }

        //Triggered when the PasswordBox password changes.
        //Either calls an assigned ICommand or sets a generic property.
        static void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs args)
        {
            if (!(sender is PasswordBox passwordBox))
                return;

            if (GetPasswordConsumer(passwordBox) is IPasswordConsumer consumer)
            {
                switch (consumer)
                {
                    // For the internal consumer the password flows back into PasswordText for
                    // binding; other consumers are only notified and read the value through
                    // GetPassword.
                    case InternalPasswordConsumer internalConsumer:
                        // SuppressChanges is reset after the write, so a throwing binding leaves
                        // it set and later PasswordText changes stop reaching the box.
                        internalConsumer.SuppressChanges = true;
                        SetPasswordText(passwordBox, passwordBox.Password);
                        internalConsumer.SuppressChanges = false;
                        break;

                    default:
                        consumer.PasswordChanged?.Invoke();
                        break;
                }
            }
        }

        /// Called when the password is changed and is inside the PasswordBox.
        private static void OnPasswordBoxPassword2Changed(object sender, RoutedEventArgs args)
        {
            if (sender is PasswordBox passwordBox)
            {
                if (GetPasswordConsumer2(passwordBox) is IPasswordConsumer2 consumer2)
                {
                    consumer2.PasswordChanged2?.Invoke();
                }
            }
        }

        /// <summary>
        /// An attached dependency property which provides a way to hook into a IPasswordConsumer2 instance.
        /// </summary>
        /// <remarks>
        /// PasswordConsumer2 doesn't use an AttachedProperty (though it is one) so that the internalPasswordConsumer
        /// instance techinques don't interfere with this techique. This technique is always used for hooking pass-
        /// words directly into a view model.
        /// 
        /// See PasswordConsumerProperty for more detailed information.
        /// </remarks>
        public static readonly DependencyProperty PasswordConsumerProperty2 =
            DependencyProperty.RegisterAttached(
                "PasswordConsumer2", typeof(IPasswordConsumer2), typeof(PasswordHelper),
                new PropertyMetadata(null, OnPaswordConsumer2PropertyChangedCallback));

        //Provides static access to set the PasswordConsumer2 dependency property.
        public static void SetPasswordConsumer2(DependencyObject element, IPasswordConsumer2 value)
        {
            element.SetValue(PasswordConsumerProperty2, value);
        }

        //Provides static access to get the PasswordConsumer2 dependency property.
        public static IPasswordConsumer2 GetPasswordConsumer2(DependencyObject element)
        {
            return (IPasswordConsumer2)element.GetValue(PasswordConsumerProperty2);
        }

        //Attached property helper.
        private static readonly DependencyProperty ResetActionProperty =
            DependencyProperty.RegisterAttached("ResetAction", typeof(Action), typeof(PasswordHelper), new PropertyMetadata(null));

        //Provides static access to set the ResetAction dependency property.
        public static void SetResetAction(DependencyObject element, Action value)
        {
            element.SetValue(ResetActionProperty, value);
        }

        //Provides static access to get the ResetAction dependency property.
        public static Action GetResetAction(DependencyObject element)
        {
            return (Action)element.GetValue(ResetActionProperty);
        }

        #region CornerRadius
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius",
            typeof(CornerRadius), typeof(PasswordHelper), new PropertyMetadata(new CornerRadius(), OnCornerRadiusPropertyChangedCallback));

        public static void SetCornerRadius(DependencyObject element, CornerRadius cr)
        {
            element.SetValue(CornerRadiusProperty, cr);
        }

        public static CornerRadius GetCornerRadius(DependencyObject element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        /// <summary>
        /// Applies the corner radius to the border of the <seealso cref="PasswordBox"/>.
        /// </summary>
        static void OnCornerRadiusPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is PasswordBox passwordBox))
                return;

            // Before loading, the template has not been applied and PART_Border is absent, so the
            // radius is applied on Loaded.
            if (!passwordBox.IsLoaded)
            {
                CornerRadius cr = (CornerRadius)args.NewValue;
                // Each change made before loading adds another Loaded handler; they all run in
                // order, so the last value wins.
                passwordBox.Loaded += (s, e) => ApplyCornerRadius(passwordBox, cr);
                return;
            }
            ApplyCornerRadius(passwordBox, (CornerRadius)args.NewValue);
        }

        /// <summary>
        /// A template without a Border named PART_Border leaves the corners unchanged, without
        /// raising an error.
        /// </summary>
        internal static void ApplyCornerRadius(PasswordBox pBox, CornerRadius radius) =>
            (pBox.Template?.FindName("PART_Border", pBox) as System.Windows.Controls.Border)?.With(s => s.CornerRadius = radius);
        #endregion
    }

    class InternalPasswordConsumer : IPasswordConsumer
    {
        /// <summary>
        /// Set only by the password-changed handler, while it pushes the box's text into
        /// PasswordText.
        /// </summary>
        internal bool SuppressChanges { get; set; }

        public Func<string> GetPassword { get; set; }
        public string InitialPassword { get; set; }
        public event Action ResetPassword;

        public Action PasswordChanged { get; set; }
        public bool Initialized { get; set; }
    }
}
