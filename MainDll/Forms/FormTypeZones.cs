/*
 * Offers every ZoneType value except Non in a list. OK stores the selected value in type, and with
 * nothing selected the dialog stays open; a double click acts as OK.
 */
using System;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Выбор типа новой зоны (границы).
    /// </summary>
    public class FormTypeZones : Form
    {
        /// <summary>Выбранный тип (Non - не выбран)</summary>
        public ZoneType type = ZoneType.Non;

        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public FormTypeZones()
        {
            FormParts.Init(this, "Тип зоны", 360, 220);
            // Enum.GetValues yields one entry per name, so the Contains check keeps a value that
            // has two names from appearing twice.
            foreach (ZoneType t in Enum.GetValues(typeof(ZoneType)))
                if (t != ZoneType.Non && !this.list.Items.Contains(t)) this.list.Items.Add(t);
            this.Controls.Add(this.list);
            Button ok = FormParts.AddButtons(this, "OK");
            this.list.BringToFront();
            ok.Click += (s, e) =>
            {
                if (this.list.SelectedItem == null)
                {
                    // Setting None cancels the close that the OK button's DialogResult would
                    // otherwise cause.
                    this.DialogResult = DialogResult.None;
                    return;
                }
                this.type = (ZoneType)this.list.SelectedItem;
            };
            this.list.DoubleClick += (s, e) => ok.PerformClick();
        }
    }
}
