/*
 * Keeps a fixed, centered dialog on screen while a BackgroundWorker waits for the browser login.
 * Both the Anuluj button and any close of the window become a cancellation request to that worker.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace WeldeRia.MK.ECommerce.Allegro
{
    /// <summary>
    /// Widoczne, dopóki użytkownik nie potwierdzi logowania w przeglądarce; Anuluj przerywa oczekiwanie
    /// </summary>
    public class AllegroLoginForm : Form
    {
        public AllegroLoginForm(BackgroundWorker backgroundWorker)
        {
            Text = "Allegro - logowanie";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(420, 90);

            var label = new Label { Text = "Potwierdź logowanie do Allegro w otwartej przeglądarce.", Left = 12, Top = 12, Width = 396 };
            var cancel = new Button { Text = "Anuluj", Left = 333, Top = 52, Width = 75 };
            // CancelAsync throws InvalidOperationException unless the worker has
            // WorkerSupportsCancellation set to true, so the caller must enable it before showing
            // this form.
            cancel.Click += (sender, e) => backgroundWorker.CancelAsync();
            Controls.AddRange(new Control[] { label, cancel });
            CancelButton = cancel;
            // FormClosing also fires when code closes the form after the work has finished, so
            // cancellation is requested on every close, not only on user cancel.
            FormClosing += (sender, e) => backgroundWorker.CancelAsync();
        }
    }
}
