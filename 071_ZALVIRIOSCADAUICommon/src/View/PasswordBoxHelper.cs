/*
 * Attached properties that mirror a PasswordBox's password into a bindable Password property.
 * Values flow from the binding into the box through OnPasswordPropertyChanged. Values flow back
 * from the box through the PasswordChanged handler, which is hooked only while Attach is true. The
 * private IsUpdating flag marks writes that came from the box, so the change callback does not
 * copy them back.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// PasswordBox.Password不是依赖属性，用附加属性Password做双向绑定；Attach为true时跟随输入回写
    /// </summary>
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false, OnAttachChanged));

        /// <summary>
        /// Per-box reentrancy flag. It is private, so only PasswordChanged sets it.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached(
            "IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // While IsUpdating is true the new value came from the box itself, and writing it back
            // would raise PasswordChanged again.
            if (passwordBox == null || (bool)passwordBox.GetValue(IsUpdatingProperty))
            {
                return;
            }
            // The handler is removed before the assignment so the programmatic write does not echo
            // into the property. It is re-added only when Attach is on, so without Attach the
            // binding works one way, from source to box.
            passwordBox.PasswordChanged -= PasswordChanged;
            // A null source value becomes an empty password.
            passwordBox.Password = (string)e.NewValue ?? string.Empty;
            if (GetAttach(passwordBox))
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void OnAttachChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }
            // The old and new values are checked separately, so toggling Attach never leaves the
            // handler added twice.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            // IsUpdating brackets the write so OnPasswordPropertyChanged skips it. The flag is
            // reset right after SetPassword returns.
            passwordBox.SetValue(IsUpdatingProperty, true);
            SetPassword(passwordBox, passwordBox.Password);
            passwordBox.SetValue(IsUpdatingProperty, false);
        }
    }
}
