using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Общие части форм библиотеки: кнопки OK/Отмена внизу формы и таблица только для чтения.
    /// </summary>
    internal static class FormParts
    {
        /// <summary>
        /// Подготовка формы-диалога: заголовок, размер, по центру родителя.
        /// </summary>
        public static void Init(Form form, string title, int width, int height)
        {
            form.Text = title;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = new System.Drawing.Size(width, height);
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
        }


        /// <summary>
        /// Панель кнопок внизу формы. okText = null - только кнопка закрытия (Отмена).
        /// </summary>
        /// <returns>кнопка OK (null, если ее нет)</returns>
        public static Button AddButtons(Form form, string okText, string cancelText = "Отмена")
        {
            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 36,
                Padding = new Padding(4)
            };
            Button cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel, Width = 90 };
            panel.Controls.Add(cancel);
            form.CancelButton = cancel;
            Button ok = null;
            if (okText != null)
            {
                ok = new Button { Text = okText, DialogResult = DialogResult.OK, Width = 90 };
                panel.Controls.Add(ok);
                form.AcceptButton = ok;
            }
            // Немодальная форма по кнопке с DialogResult сама не закрывается.
            foreach (Button b in new[] { ok, cancel })
                if (b != null)
                    b.Click += (s, e) =>
                    {
                        if (!form.Modal)
                            form.BeginInvoke(new System.Action(() => { if (form.DialogResult != DialogResult.None) form.Close(); }));
                    };
            form.Controls.Add(panel);
            return ok;
        }

        /// <summary>
        /// Таблица только для чтения на всю форму.
        /// </summary>
        public static DataGridView AddGrid(Control parent, DataTable table)
        {
            DataGridView grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                DataSource = table
            };
            parent.Controls.Add(grid);
            grid.BringToFront();
            return grid;
        }

        /// <summary>
        /// Строки запроса по одной через MSF.SelectColums в порядке ключа key (первый столбец строки).
        /// where - условие с параметрами :1, :2 ... (args), null - все строки.
        /// </summary>
        public static List<object[]> Rows(string table, string key, string columns, string where, params object[] args)
        {
            string sql = string.Format("select {0}, {1} from {2} where ({0} > :0 or :0 is null){3} order by {0} limit 1",
                key, columns, table, where == null ? "" : " and (" + where + ")");
            List<object[]> rows = new List<object[]>();
            object[] row;
            object last = null;
            while ((row = MSF.SelectColums(sql, new[] { last }.Concat(args).ToArray())) != null)
            {
                rows.Add(row);
                last = row[0];
            }
            return rows;
        }

        /// <summary>
        /// Строки таблицы справочника: столбец ID и столбцы columns (через запятую).
        /// </summary>
        public static DataTable Load(string table, string columns)
        {
            DataTable dt = new DataTable(table);
            dt.Columns.Add("ID", typeof(object)).ReadOnly = true;
            foreach (string c in columns.Split(','))
                dt.Columns.Add(c.Trim(), typeof(object));
            foreach (object[] row in Rows(table, "ID", columns, null))
                dt.Rows.Add(row);
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>
        /// Запись изменений справочника в БД: новые строки добавляются, измененные обновляются,
        /// удаленные удаляются (по ID).
        /// </summary>
        public static void Save(DataTable dt)
        {
            string[] cols = dt.Columns.Cast<DataColumn>().Skip(1).Select(c => c.ColumnName).ToArray();
            foreach (DataRow row in dt.Rows)
            {
                // Пустая новая строка таблицы формы не записывается.
                if (row.RowState == DataRowState.Added && cols.All(c => row[c] == null || row[c] is DBNull || row[c].ToString().Length == 0))
                    continue;
                object[] values = cols.Select(c => row.RowState == DataRowState.Deleted ? null : row[c]).ToArray();
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        MSF.SelectSeq(string.Format("insert into {0} ({1}) values ({2})", dt.TableName, string.Join(", ", cols),
                            string.Join(", ", cols.Select((c, i) => ":" + i))), values);
                        break;
                    case DataRowState.Modified:
                        MSF.ExecNonQuery(string.Format("update {0} set {1} where ID = :{2}", dt.TableName,
                            string.Join(", ", cols.Select((c, i) => c + " = :" + i)), cols.Length), values.Concat(new[] { row["ID"] }).ToArray());
                        break;
                    case DataRowState.Deleted:
                        MSF.ExecNonQuery(string.Format("delete from {0} where ID = :0", dt.TableName), row["ID", DataRowVersion.Original]);
                        break;
                }
            }
            dt.AcceptChanges();
        }
    }
}
