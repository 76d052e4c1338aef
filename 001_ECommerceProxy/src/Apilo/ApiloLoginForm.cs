/*
 * Modal dialog that asks for an Apilo authorization code. OK and Anuluj close it with
 * DialogResult.OK or Cancel, after which the caller reads AuthCode.
 */
using System.Windows.Forms;

namespace WeldeRia.MK.ECommerce.Apilo
{
    /// <summary>
    /// Pyta o kod autoryzacji wygenerowany w panelu Apilo
    /// </summary>
    public class ApiloLoginForm : Form
    {
        private readonly TextBox authCodeTextBox;

        public ApiloLoginForm(string login, string password)
        {
            Text = "Apilo - logowanie";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(420, 110);

            var label = new Label { Text = "Kod autoryzacji z panelu Apilo (aplikacja " + login + "):", Left = 12, Top = 12, Width = 396 };
            authCodeTextBox = new TextBox { Left = 12, Top = 36, Width = 396 };
            // Setting DialogResult on the buttons makes a click close a dialog shown with
            // ShowDialog and return that result.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 252, Top = 72, Width = 75 };
            var cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Left = 333, Top = 72, Width = 75 };
            Controls.AddRange(new Control[] { label, authCodeTextBox, ok, cancel });
            // Enter presses OK and Escape presses Anuluj.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Trimmed, so spaces picked up while pasting do not reach the caller; an empty box gives
        /// "".
        /// </summary>
        public string AuthCode => authCodeTextBox.Text.Trim();
    }
}
