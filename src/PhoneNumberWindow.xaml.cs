/*
 * Modal prompt for a phone number; Enter in the box and the button both run Confirm, and callers
 * read PhoneNumber only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace POS.Desktop
{
    public partial class PhoneNumberWindow : Window
    {
        public string PhoneNumber { get; private set; } = string.Empty;

        public PhoneNumberWindow()
        {
            InitializeComponent();
            PhoneTextBox.Focus();
        }

        private void PhoneTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Confirm();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e) => Confirm();

        private void Confirm()
        {
            // Blank or whitespace input leaves the dialog open with no message, so a true result
            // always comes with non-empty trimmed text.
            if (string.IsNullOrWhiteSpace(PhoneTextBox.Text)) return;
            PhoneNumber = PhoneTextBox.Text.Trim();
            DialogResult = true;
            Close();
        }
    }
}
