using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// О модуле: название, версия и авторские права сборки.
    /// </summary>
    public class AboutBox1 : Form
    {
        /// <param name="title">заголовок сборки</param>
        /// <param name="copyright">авторские права сборки</param>
        public AboutBox1(string title, string copyright)
        {
            this.Text = "О модуле " + title;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new System.Drawing.Size(360, 130);
            Label info = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = title + "\r\nВерсия " + typeof(AboutBox1).Assembly.GetName().Version + "\r\n" + copyright
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            this.Controls.Add(info);
            this.Controls.Add(ok);
            // The same button is both accept and cancel button, so Enter and Escape both close the
            // dialog with DialogResult.OK when it is shown with ShowDialog.
            this.AcceptButton = ok;
            this.CancelButton = ok;
        }
    }
}
