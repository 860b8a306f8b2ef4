/*
 * Searches saved documents by a typed fragment and loads the chosen one into OBJ. Find fills a
 * three-column list of kind, shown name and key from five tables, queried through FormParts.Rows
 * with a LIKE pattern. Open reads the kind and key back from the selected row and builds the
 * document through a Create method or by deserialising a stored XML body. The open button closes
 * with Yes, and when nothing loads the dialog stays open.
 */
using System;
using System.Windows.Forms;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;

namespace AppComHelper
{
    /// <summary>
    /// Поиск сохраненного документа по наименованию (номеру). «Открыть» загружает выбранный
    /// документ в OBJ и закрывает форму с DialogResult.Yes.
    /// </summary>
    public class FrmSearch : Form
    {
        /// <summary>Найденный документ: ClassMP_v09, ClassTP_v07, ClassInspectionAct_v03, ClassZones, ClassPublicEasement или ClassZoneAndTerritory</summary>
        public object OBJ { get; private set; }

        private readonly TextBox text = new TextBox { Dock = DockStyle.Fill };
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public FrmSearch()
        {
            FormParts.Init(this, "Поиск документа", 560, 360);
            this.list.Columns.Add("Документ", 150);
            this.list.Columns.Add("Наименование (номер)", 200);
            this.list.Columns.Add("Ключ", 190);
            TableLayoutPanel top = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, Height = 30 };
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Button find = new Button { Text = "Найти" };
            top.Controls.Add(this.text, 0, 0);
            top.Controls.Add(find, 1, 0);
            this.Controls.Add(this.list);
            this.Controls.Add(top);
            Button open = FormParts.AddButtons(this, "Открыть");
            open.DialogResult = DialogResult.Yes;
            this.list.BringToFront();
            // AddButtons made the open button the AcceptButton; replacing it makes Enter run a
            // search instead.
            this.AcceptButton = find;
            find.Click += (s, e) => this.Find();
            open.Click += (s, e) => this.Open();
            this.list.DoubleClick += (s, e) => open.PerformClick();
        }

        private void Add(string kind, object name, object key)
        {
            // Convert.ToString turns a null name or key into an empty string.
            this.list.Items.Add(new ListViewItem(new[] { kind, Convert.ToString(name), Convert.ToString(key) }));
        }

        /// <summary>Документы, в наименовании (номере) которых есть введенный текст.</summary>
        private void Find()
        {
            // Each search replaces the previous results.
            this.list.Items.Clear();
            // The trimmed text is wrapped in %, so "12" becomes "%12%", and empty text matches
            // every row whose column is not null.
            string like = "%" + this.text.Text.Trim() + "%";
            // The condition uses :1 because :0 is the paging key inside Rows; r[0] is the key and
            // r[1] the name.
            foreach (object[] r in FormParts.Rows("tmp9", "GUID", "NAME", "NAME like :1", like))
                this.Add("Межевой план", r[1], r[0]);
            foreach (object[] r in FormParts.Rows("ttp_v07", "GUID", "NAME", "NAME like :1", like))
                this.Add("Технический план", r[1], r[0]);
            foreach (object[] r in FormParts.Rows("tia_v03", "GUID", "NUMBER", "NUMBER like :1", like))
                this.Add("Акт обследования", r[1], r[0]);
            // Zones are matched on their ID cast to text, and the ID fills both the name and key
            // columns; Open parses it back with int.Parse.
            foreach (object[] r in FormParts.Rows("tzone", "ID", "SNILS", "cast(ID as char) like :1", like))
                this.Add("Зоны", r[0], r[0]);
            // These rows are matched by GUID text, not by name. KIND "PE" marks a public easement,
            // and any other kind is listed as zone and territory.
            foreach (object[] r in FormParts.Rows("tkpdoc", "GUID", "KIND", "GUID like :1", like))
                this.Add(Convert.ToString(r[1]) == "PE" ? "Публичный сервитут" : "Зона и территория", r[0], r[0]);
        }

        /// <summary>Загрузка выбранного документа в OBJ.</summary>
        private void Open()
        {
            // OBJ is reset first so a failed open does not leave an earlier document in it.
            this.OBJ = null;
            if (this.list.SelectedItems.Count == 1)
            {
                ListViewItem item = this.list.SelectedItems[0];
                // The key is read from the third column and the name from the second, as Add wrote
                // them.
                string key = item.SubItems[2].Text;
                switch (item.Text)
                {
                    case "Межевой план":
                        this.OBJ = ClassMP_v09.Create(new Guid(key), item.SubItems[1].Text);
                        break;
                    case "Технический план":
                        this.OBJ = ClassTP_v07.Create(new Guid(key), item.SubItems[1].Text);
                        break;
                    case "Акт обследования":
                        this.OBJ = Body("tia_v03", key, typeof(ClassInspectionAct_v03));
                        break;
                    case "Зоны":
                        this.OBJ = ClassZones.Create(int.Parse(key), false, ZoneType.Non);
                        break;
                    case "Публичный сервитут":
                        this.OBJ = Body("tkpdoc", key, typeof(ClassPublicEasement));
                        break;
                    case "Зона и территория":
                        this.OBJ = Body("tkpdoc", key, typeof(ClassZoneAndTerritory));
                        break;
                }
            }
            // This covers no selection as well as a document that could not be built; None keeps
            // the dialog open.
            if (this.OBJ == null)
            {
                MessageBox.Show("Выберите найденный документ", this.Text);
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>Документ, сохраненный в table в XML (BODY) по GUID.</summary>
        private static object Body(string table, string guid, Type type)
        {
            // When the byte conversion yields null, Body returns null and Open shows the prompt.
            byte[] body = MSF.ConvertToBytes(MSF.SelectObj("select BODY from " + table + " where GUID = :0", guid));
            return body == null ? null : MSF.DeserializeXML2Obj(body, type, false, false);
        }
    }
}
