/*
 * Shows a cadastral engineer's details as a headerless two-column list. engine.Init() runs before
 * any value is read. Name, number and SNILS rows are always added; the certificate subject and
 * expiry rows are added only when X509Cert is set.
 */
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Карточка кадастрового инженера: сведения из его сертификата.
    /// </summary>
    public class FormEngine : Form
    {
        /// <param name="engine">инженер модуля</param>
        public FormEngine(ClassEngine engine)
        {
            FormParts.Init(this, "Кадастровый инженер", 460, 200);
            engine.Init();
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
            // The two column widths, 150 and 290, add up to 440 of the 460 client width.
            list.Columns.Add("", 150);
            list.Columns.Add("", 290);
            list.Items.Add(new ListViewItem(new[] { "Ф.И.О.", engine.FIO }));
            list.Items.Add(new ListViewItem(new[] { "Номер", engine.NUM }));
            list.Items.Add(new ListViewItem(new[] { "СНИЛС", engine.SNILS }));
            if (engine.X509Cert != null)
            {
                list.Items.Add(new ListViewItem(new[] { "Сертификат", engine.X509Cert.Subject }));
                list.Items.Add(new ListViewItem(new[] { "Действителен до", engine.X509Cert.NotAfter.ToShortDateString() }));
            }
            this.Controls.Add(list);
            // With a null OK text only the closing button is created, and it becomes the
            // CancelButton.
            FormParts.AddButtons(this, null, "Закрыть");
            // Bringing the fill-docked list to the front makes it dock last, so it takes only the
            // space left above the bottom button panel.
            list.BringToFront();
        }
    }
}
