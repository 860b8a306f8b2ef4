using System.Data;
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
            this.grid.AllowUserToAddRows = edit;
            this.grid.AllowUserToDeleteRows = edit;
            Button ok = FormParts.AddButtons(this, edit ? "OK" : null, edit ? "Отмена" : "Закрыть");
            this.grid.BringToFront();
            if (ok != null)
                ok.Click += (s, e) =>
                {
                    this.grid.EndEdit();
                    this.BindingContext[this.grid.DataSource].EndCurrentEdit();
                    FormParts.Save((DataTable)this.grid.DataSource);
                };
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
        }
    }
}
