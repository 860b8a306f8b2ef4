using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Таблица базы данных в таблице формы. При правке OK сохраняет добавленные, измененные
    /// и удаленные строки; без правки форма только показывает строки.
    /// </summary>
    public class FormTable : Form
    {
        /// <summary>Строки таблицы</summary>
        protected readonly DataGridView grid;
        private readonly string table, columns;

        /// <param name="title">заголовок</param>
        /// <param name="table">таблица БД (ключ ID)</param>
        /// <param name="columns">показываемые столбцы через запятую</param>
        /// <param name="edit">правка строк</param>
        public FormTable(string title, string table, string columns, bool edit)
        {
            this.table = table;
            this.columns = columns;
            FormParts.Init(this, title, 560, 380);
            DataTable dt = FormParts.Load(table, columns);
            this.grid = FormParts.AddGrid(this, dt);
            this.grid.ReadOnly = !edit;
            this.grid.AllowUserToDeleteRows = edit;
            Button ok = FormParts.AddButtons(this, edit ? "OK" : null, edit ? "Отмена" : "Закрыть");
            this.grid.BringToFront();
            if (ok != null)
            {
                // Строка добавляется кнопкой: строка новой записи таблицы формы не работает под Mono.
                this.AddButton("Добавить", () =>
                {
                    ((DataTable)this.grid.DataSource).Rows.Add();
                    this.grid.CurrentCell = this.grid.Rows[this.grid.Rows.Count - 1].Cells[1];
                    this.grid.BeginEdit(true);
                });
                ok.Click += (s, e) =>
                {
                    this.grid.EndEdit();
                    this.BindingContext[this.grid.DataSource].EndCurrentEdit();
                    FormParts.Save((DataTable)this.grid.DataSource);
                };
            }
        }

        /// <summary>Кнопка рядом с OK</summary>
        protected void AddButton(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            ((Control)this.AcceptButton).Parent.Controls.Add(b);
        }

        /// <summary>Перечитать строки из БД</summary>
        protected void Reload()
        {
            this.grid.DataSource = FormParts.Load(this.table, this.columns);
        }

        /// <summary>Значение столбца выбранной строки (null - строка не выбрана)</summary>
        protected object Selected(string column)
        {
            DataGridViewRow row = this.grid.CurrentRow;
            return row == null || row.IsNewRow ? null : row.Cells[column].Value;
        }
    }

    /// <summary>
    /// Справочник базы данных (наименования).
    /// </summary>
    public class FormManual : FormTable
    {
        /// <param name="title">заголовок (название справочника)</param>
        /// <param name="table">таблица БД (ID, NAME)</param>
        public FormManual(string title, string table)
            : this(title, table, 0)
        {
        }

        /// <param name="title">заголовок (название справочника)</param>
        /// <param name="table">таблица БД (ID, NAME)</param>
        /// <param name="mode">2 - только просмотр (строки пишут сами документы), иначе правка</param>
        public FormManual(string title, string table, int mode)
            : base(title, table, "NAME", mode != 2)
        {
            // Карты для СГП: файл карты (*.sit с классификатором рядом) загружается в выбранную
            // строку (нет строки - в новую) и выгружается во временную папку.
            if (table == "tsgp")
            {
                this.AddButton("Загрузить карту…", () =>
                {
                    using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Карта (*.sit)|*.sit" })
                    {
                        if (dlg.ShowDialog(this) != DialogResult.OK) return;
                        string name = Convert.ToString(this.Selected("NAME"));
                        if (!MSF.ACH.InsertSGPMap(MSF.ConvertToInt32(this.Selected("ID")), name.Length > 0 ? name : Path.GetFileName(dlg.FileName), dlg.FileName))
                            MSF.WriteError("Загрузить карту " + dlg.FileName, new FileNotFoundException("рядом с картой нет ее классификатора"), true);
                        this.Reload();
                    }
                });
                this.AddButton("Выгрузить", () =>
                {
                    string path = MSF.ACH.SaveSGPMap(MSF.ConvertToInt32(this.Selected("ID")));
                    if (string.IsNullOrEmpty(path))
                        MSF.WriteError("Выгрузить", new InvalidDataException("в строке нет карты"), true);
                    else
                        MessageBox.Show(path, this.Text);
                });
            }
        }
    }
}
