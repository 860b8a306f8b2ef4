/*
 * Shows a modal dialog that lists the given certificates in a details list (owner, expiry date,
 * issuer) and returns the chosen one through Cert. Rows are added in the order of the certs array,
 * so the selected row index maps straight back to its certificate. OK closes the dialog only when
 * a row is selected, and double-clicking a row acts as pressing OK.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// Выбор сертификата кадастрового инженера из личного хранилища. Показывается до загрузки
    /// библиотек модуля, поэтому использует только типы System и Windows Forms.
    /// </summary>
    public class FrmSelectCertEngine : Form
    {
        private readonly X509Certificate2[] certs;
        private readonly ListView list;

        /// <param name="certs">сертификаты с закрытым ключом</param>
        public FrmSelectCertEngine(X509Certificate2[] certs)
        {
            // A null array becomes an empty one, so the loop and Cert still work; the list is then
            // empty and OK cannot close the dialog.
            this.certs = certs ?? new X509Certificate2[0];
            this.Text = "Выбор сертификата кадастрового инженера";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(560, 260);
            this.MinimizeBox = false;
            this.list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            this.list.Columns.Add("Владелец", 300);
            this.list.Columns.Add("Действителен до", 110);
            this.list.Columns.Add("Издатель", 140);
            // Row i holds certs[i], and Cert depends on this match, so sorting or skipping rows
            // would return the wrong certificate. GetNameInfo with false reads the subject's name
            // and with true the issuer's.
            foreach (X509Certificate2 c in this.certs)
                this.list.Items.Add(new ListViewItem(new[] { c.GetNameInfo(X509NameType.SimpleName, false), c.NotAfter.ToShortDateString(), c.GetNameInfo(X509NameType.SimpleName, true) }));
            // Preselecting the first row lets Enter accept at once.
            if (this.list.Items.Count > 0) this.list.Items[0].Selected = true;

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            // Adding the list before the button panel lets the filling list take only the space
            // left above the bottom panel.
            this.Controls.Add(this.list);
            this.Controls.Add(buttons);
            // The OK button's DialogResult would close the form; resetting it to None keeps the
            // dialog open when nothing is selected.
            ok.Click += (s, e) => { if (this.Cert == null) this.DialogResult = DialogResult.None; };
            // Going through PerformClick makes a double-click pass the same no-selection check as
            // OK.
            this.list.DoubleClick += (s, e) => ok.PerformClick();
        }

        /// <summary>Выбранный сертификат (null - не выбран)</summary>
        public X509Certificate2 Cert
        {
            // MultiSelect is off, so the count is 0 or 1; with no selection the result is null.
            get { return this.list.SelectedIndices.Count == 1 ? this.certs[this.list.SelectedIndices[0]] : null; }
        }
    }
}
