/*
 * Provides the reference-table forms; most derive from FormTable and pass a title, table name,
 * column list and a flag to its constructor. FrmGeoBases adds buttons that import geodetic points
 * from the current map or from a map file, then reloads the grid. FormSites and FormLibrary open
 * the selected row on double-click through the shared FormSites.Start. FormTPsToXML lists the
 * saved plans in ttp_v07 and exports the checked ones as XML files into a chosen folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MainDll.general;
using MainDll.TP_v07;

namespace AppComHelper
{
    /// <summary>
    /// Пункты геодезической сети (tgeodesic); пополняются выделенными на карте пунктами или
    /// пунктами из файла карты.
    /// </summary>
    public class FrmGeoBases : FormTable
    {
        public FrmGeoBases()
            : base("Пункты геодезической сети", "tgeodesic", "PNAME, PTYPE, PKIND, PKLASS, ORDX, ORDY", true)
        {
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            Button fromMap = new Button { Text = "С карты", AutoSize = true };
            Button fromFile = new Button { Text = "Из файла карты...", AutoSize = true };
            top.Controls.Add(fromMap);
            top.Controls.Add(fromFile);
            this.Controls.Add(top);
            fromMap.Click += (s, e) =>
            {
                // Without MSF.ACH there is nothing to import from, so the click does nothing.
                if (MSF.ACH == null) return;
                MSF.ACH.AddGeoBasesFromMap();
                // Reloads so points written by the import appear in the grid.
                this.Reload();
            };
            fromFile.Click += (s, e) =>
            {
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Карта (*.sit)|*.sit" })
                {
                    // Because of short-circuit evaluation, the file dialog is not even shown when
                    // MSF.ACH is null.
                    if (MSF.ACH == null || dlg.ShowDialog(this) != DialogResult.OK) return;
                    try
                    {
                        ClassGeodesic[] points = MSF.ACH.GetGeoBasesFromMap(dlg.FileName);
                        // A null result writes nothing; otherwise each point is stored
                        // individually through UpdateInBase.
                        if (points != null)
                            foreach (ClassGeodesic p in points) p.UpdateInBase();
                    }
                    catch (Exception ex)
                    {
                        // The third argument asks for the error to be shown to the user as well as
                        // logged.
                        MSF.WriteError("FrmGeoBases", ex, true);
                    }
                    // Reload runs on both success and failure, so points stored before an
                    // exception still appear.
                    this.Reload();
                }
            };
        }
    }

    /// <summary>
    /// Системы координат (tsystemcoord): название, регион, зона.
    /// </summary>
    public class FormSystemCoords : FormTable
    {
        public FormSystemCoords()
            : base("Системы координат", "tsystemcoord", "NAME, REGION, ZONE", true)
        {
        }
    }

    /// <summary>
    /// Комплекты геодезических приборов (tdevicekit): название и заводской номер.
    /// </summary>
    public class FormDeviceKits : FormTable
    {
        public FormDeviceKits()
            : base("Комплекты приборов", "tdevicekit", "NAME, NUMBER", true)
        {
        }
    }

    /// <summary>
    /// Новости модуля (tnews), только просмотр.
    /// </summary>
    public class FormNews : FormTable
    {
        public FormNews()
            : base("Новости", "tnews", "NEWSDATE, TEXT", false)
        {
        }
    }

    /// <summary>
    /// Полезные сайты (tsite); двойной щелчок открывает адрес.
    /// </summary>
    public class FormSites : FormTable
    {
        public FormSites()
            : base("Сайты", "tsite", "NAME, URL", true)
        {
            this.grid.CellDoubleClick += (s, e) =>
            {
                string url = Convert.ToString(this.Selected("URL"));
                // Skips empty URLs and double-clicks that start editing a cell, so editing the
                // address does not also launch it.
                if (!string.IsNullOrEmpty(url) && !this.grid.IsCurrentCellInEditMode)
                    Start(url);
            };
        }

        /// <param name="show">ошибку показать, а не только записать в журнал</param>
        internal static void Start(string target, bool show = true)
        {
            try
            {
                // Process.Start hands the target to the shell, so a URL or a file path opens in
                // its associated program.
                Process.Start(target);
            }
            catch (Exception ex)
            {
                // Every failure is caught and reported with the target in the message, so Start
                // never throws to its callers.
                MSF.WriteError("Открытие " + target, ex, show);
            }
        }
    }

    /// <summary>
    /// Библиотека: файлы, хранимые в БД (tfile); двойной щелчок открывает файл.
    /// </summary>
    public class FormLibrary : FormTable
    {
        public FormLibrary()
            : base("Библиотека", "tfile", "name", false)
        {
            this.grid.CellDoubleClick += (s, e) =>
            {
                string name = Convert.ToString(this.Selected("name"));
                // The file body is first written from the database into MSF.TempPath under its
                // stored name; an empty name or path opens nothing.
                string path = string.IsNullOrEmpty(name) ? null : MSF.SaveFileFromBD(MSF.TempPath, name);
                if (!string.IsNullOrEmpty(path))
                    FormSites.Start(path);
            };
        }
    }

    /// <summary>
    /// Выгрузка сохраненных технических планов в файлы XML.
    /// </summary>
    public class FormTPsToXML : Form
    {
        public FormTPsToXML()
        {
            FormParts.Init(this, "Технические планы в XML", 460, 320);
            ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, CheckBoxes = true };
            list.Columns.Add("Наименование", 240);
            list.Columns.Add("GUID", 200);
            // Each row holds GUID at index 0 and NAME at index 1; the item shows the name first,
            // so the GUID ends up in SubItems[1].
            foreach (object[] r in FormParts.Rows("ttp_v07", "GUID", "NAME", null))
                list.Items.Add(new ListViewItem(new[] { Convert.ToString(r[1]), Convert.ToString(r[0]) }));
            this.Controls.Add(list);
            Button ok = FormParts.AddButtons(this, "Выгрузить");
            // Docked controls are laid out from the back of the z-order, so bringing the Fill list
            // to the front makes it take only the space left by the buttons.
            list.BringToFront();
            ok.Click += (s, e) =>
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    if (list.CheckedItems.Count == 0 || dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        // Clearing DialogResult keeps the form open when nothing is checked or the
                        // folder choice is cancelled.
                        this.DialogResult = DialogResult.None;
                        return;
                    }
                    foreach (ListViewItem item in list.CheckedItems)
                    {
                        // Each checked plan is rebuilt from its GUID; plans that Create returns as
                        // null are skipped, and each exported file is named after the plan's GUID.
                        ClassTP_v07 tp = ClassTP_v07.Create(new Guid(item.SubItems[1].Text), null);
                        if (tp != null)
                            MSF.SaveFile(Path.Combine(dlg.SelectedPath, tp.GUID + ".xml"), MSF.SerializeObj2XML(tp, false, false));
                    }
                }
            };
        }
    }
}
