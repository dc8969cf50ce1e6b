// Stand-in for HandyControl.Controls.PasswordBox: wraps a System.Windows.Controls.PasswordBox and
// keeps its password and the Password property in step.
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class PasswordBox : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly System.Windows.Controls.PasswordBox box = new System.Windows.Controls.PasswordBox();

        public PasswordBox()
        {
            Content = box;
            box.PasswordChanged += (sender, e) =>
            {
                if (Password != box.Password)
                {
                    SetCurrentValue(PasswordProperty, box.Password);
                }
            };
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)d;
            string password = (string)e.NewValue ?? string.Empty;
            if (passwordBox.box.Password != password)
            {
                passwordBox.box.Password = password;
            }
        }
    }
}
