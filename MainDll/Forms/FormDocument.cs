using System;
using System.Windows.Forms;
using MainDll.general;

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

        /// <summary>Форма открыта после выбора объектов на карте ее кнопкой "Выбрать на карте"</summary>
        protected readonly bool IsSelect;
        /// <summary>Форма закрыта для работы на карте (выбор, слой)</summary>
        protected bool ToMap { get; private set; }

        private static bool selecting;
        private readonly ListView fields;
        private readonly FlowLayoutPanel reports;

        /// <param name="title">заголовок</param>
        /// <param name="isSave">true - OK сохраняет документ; false - документ только просматривается</param>
        protected FormDocument(string title, bool isSave)
        {
            FormParts.Init(this, title, 520, 420);
            this.IsSelect = selecting;
            selecting = false;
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

        /// <summary>Строка вкладки сведений; tag - объект документа строки (для "Контуры с карты")</summary>
        protected void AddField(string name, object value, object tag = null)
        {
            this.fields.Items.Add(new ListViewItem(new[] { name, Convert.ToString(value) }) { Tag = tag });
        }

        /// <summary>
        /// Документ формы становится текущим для карты: закрываются документы, которые MSF.GetVP
        /// и открытие формы после выбора (CmStart) ставят впереди него.
        /// </summary>
        protected virtual void MakeCurrent()
        {
        }

        /// <summary>
        /// Кнопки вкладки сведений: "Выбрать на карте" (выделенные затем объекты карты забирает
        /// в документ форма, открытая после выбора) и "Контуры с карты" (контуры для объекта
        /// выбранной строки: contours дает по ее tag стартовую форму или null).
        /// Форма закрывается, выбор идет на карте, когда открывший форму вернется (CmStart
        /// заменяет стартовую форму, действие на карте закрывается после ее открытия).
        /// </summary>
        protected void AddMapButtons(Func<object, ClassStartForm> contours)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            Button select = new Button { Text = "Выбрать на карте", Width = 150 };
            select.Click += (s, e) => this.OnMap(() => { selecting = true; MSF.ACH.SelectObjectsOnMap(); });
            Button cont = new Button { Text = "Контуры с карты", Width = 150 };
            cont.Click += (s, e) =>
            {
                ClassStartForm sf = contours(this.fields.SelectedItems.Count > 0 ? this.fields.SelectedItems[0].Tag : null);
                if (sf == null)
                    MessageBox.Show("Выберите объект в списке");
                else
                    this.OnMap(() => MSF.ACH.SelectContoursOnMap(sf));
            };
            panel.Controls.Add(select);
            panel.Controls.Add(cont);
            this.tabControl.TabPages[0].Controls.Add(panel);
        }

        private void OnMap(Action start)
        {
            if (MSF.ACH == null) return;
            this.MakeCurrent();
            this.ToMap = true;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
            // Работа на карте - из цикла сообщений окна, когда открывший форму вернется.
            Timer wait = new Timer { Interval = 1 };
            wait.Tick += (s, e) =>
            {
                if (this.Modal && !this.IsDisposed) return;
                wait.Dispose();
                start();
            };
            wait.Start();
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
                this.MakeCurrent();
                if (this.Run(text, create))
                {
                    this.ToMap = true;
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
