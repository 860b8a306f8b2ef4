using System;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Общая форма текущего документа (MSF.MP9, MSF.TP7, MSF.Zone...): вкладка сведений
    /// (несколько полей и объекты документа) и вкладка отчетов (слои документа на карте).
    /// OK сохраняет документ, Отмена закрывает форму без сохранения.
    /// </summary>
    public abstract class FormDocument : Form
    {
        /// <summary>Вкладки формы</summary>
        public TabControl tabControl;
        /// <summary>Вкладка отчетов: построение слоев документа на карте</summary>
        public TabPage tabPageReport;
        /// <summary>Ход построения слоя</summary>
        protected ProgressBar progressBar;

        private readonly ListView fields;
        private readonly FlowLayoutPanel reports;

        /// <param name="title">заголовок</param>
        /// <param name="isSave">true - OK сохраняет документ; false - документ только просматривается</param>
        protected FormDocument(string title, bool isSave)
        {
            FormParts.Init(this, title, 520, 420);
            this.tabControl = new TabControl { Dock = DockStyle.Fill };
            TabPage main = new TabPage("Сведения");
            this.fields = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            this.fields.Columns.Add("Поле", 180);
            this.fields.Columns.Add("Значение", 300);
            main.Controls.Add(this.fields);
            this.tabPageReport = new TabPage("Отчеты");
            this.reports = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            this.progressBar = new ProgressBar { Width = 300 };
            this.reports.Controls.Add(this.progressBar);
            this.tabPageReport.Controls.Add(this.reports);
            this.tabControl.TabPages.Add(main);
            this.tabControl.TabPages.Add(this.tabPageReport);
            this.Controls.Add(this.tabControl);
            Button ok = FormParts.AddButtons(this, isSave ? "Сохранить" : null, isSave ? "Отмена" : "Закрыть");
            this.tabControl.BringToFront();
            if (ok != null)
                ok.Click += (s, e) => this.Run("Сохранение", () => { this.SaveDocument(); return true; });
        }

        /// <summary>Сохранение документа (через его Save)</summary>
        protected abstract void SaveDocument();

        /// <summary>Строка вкладки сведений</summary>
        protected void AddField(string name, object value)
        {
            this.fields.Items.Add(new ListViewItem(new[] { name, Convert.ToString(value) }));
        }

        /// <summary>
        /// Кнопка слоя на вкладке отчетов. Если слой открыт на карте (create вернул true),
        /// форма закрывается: слой правится на карте и сохраняется панелью чертежа.
        /// </summary>
        protected void AddLayer(string text, Func<bool> create)
        {
            Button b = new Button { Text = text, Width = 300 };
            b.Click += (s, e) =>
            {
                if (MSF.ACH == null) return;
                if (this.Run(text, create))
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            };
            this.reports.Controls.Add(b);
        }

        private bool Run(string what, Func<bool> action)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                return action();
            }
            catch (Exception ex)
            {
                this.DialogResult = DialogResult.None;
                MSF.WriteError(what, ex, true);
                return false;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
    }
}
