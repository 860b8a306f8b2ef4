/*
 * Runs menu commands of the running task through the shared "task" fixture and checks what they
 * leave in the database, the settings, the map panel and the file system. Each test installs a
 * Dialogs handler whose callback receives each modal form the command opens, works its controls
 * and returns the result that closes it. Dialogs.Seen then lists the forms and message boxes in
 * the order they appeared. All and Press find controls by type or caption by walking the whole
 * control tree, without touching form fields. Tests that change global state, such as the icon
 * size or the map selection, put it back in finally blocks because the fixture outlives each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AppComHelper;
using MainDll.MP_v09;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The search command and the items of the database menu (CmDirect): the module's settings,
    /// the engineer's card, the reference tables and the ODT to PDF conversion.
    /// </summary>
    [Collection("task")]
    public class MenuTests
    {
        /// <summary>
        /// Injected by xUnit for the "task" collection, so the task, its plan and its map carry
        /// over from one test to the next.
        /// </summary>
        private readonly TaskFixture fixture;

        public MenuTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Walks depth first and yields each control before its children, so buttons inside panels
        /// or group boxes are found as well.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>
        /// Single fails when no button or more than one has exactly this caption, so a renamed or
        /// doubled caption fails the test instead of clicking the wrong button.
        /// </summary>
        private static void Press(Form form, string text)
        {
            All(form).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void SearchFindsASavedPlanByItsNumberAndOpensItsForm()
        {
            // The number ends in a fresh GUID, so a search for it matches only this plan even if
            // earlier runs left plans in the database.
            ClassMP_v09 saved = new ClassMP_v09 { Number = "МП-" + Guid.NewGuid().ToString("N"), Engine_SNILS = fixture.Task.PACH.Enginer.ShotSnils };
            saved.Save();
            ClassMP_v09 shown = null;
            int found = 0;
            using (Dialogs d = new Dialogs(form =>
            {
                if (form is FrmSearch)
                {
                    // Substring(3) drops the three-character prefix "МП-", so the plan must be
                    // found by a part of its number and not only by an exact match.
                    All(form).OfType<TextBox>().Single().Text = saved.Number.Substring(3);
                    Press(form, "Найти");
                    ListView list = All(form).OfType<ListView>().Single();
                    // Recorded and asserted after the command returns; the unique number means
                    // exactly one hit is expected.
                    found = list.Items.Count;
                    list.Items[0].Selected = true;
                    Press(form, "Открыть");
                    // Yes lets the command go on to open the chosen plan, whose form is the next
                    // dialog the handler sees.
                    return DialogResult.Yes;
                }
                if (form is FormMegPlan_v09)
                    shown = MSF.MP9;
                return DialogResult.Cancel;
            }))
            {
                Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_SEARCH, 1));
                Assert.Equal(new[] { "FrmSearch", "FormMegPlan_v09" }, d.Seen);
            }
            Assert.Equal(1, found);
            Assert.NotNull(shown);
            // The GUID and the number together show that the form holds the saved plan and not a
            // new empty one.
            Assert.Equal(saved.GUID, shown.GUID);
            Assert.Equal(saved.Number, shown.Number);
        }

        [Fact]
        public void SettingsChangeTheIconSizeAndTheMainPanelsButtonFaces()
        {
            // Expected button widths indexed by the setting value: 0 gives 48, 1 gives 24, 2 gives
            // 36. The combo box index and the stored value are the same number.
            int[] sizes = { 48, 24, 36 };
            int old = MSF.ICO;
            MapWindow.Panel panel = MapWindow.GetPanel(fixture.Task.PanelIdent());
            Assert.NotEmpty(panel.Buttons);
            try
            {
                // Two passes: first to another size, then back. For example old = 2 gives (2 + 1)
                // % 3 = 0, then 2. This checks the change both ways and ends on the starting
                // value.
                foreach (int ico in new[] { (old + 1) % 3, old })
                {
                    using (Dialogs d = new Dialogs(form =>
                    {
                        // The combo box is picked out by its "24 x 24" item because the form may
                        // hold other combo boxes. The cast fails if AcceptButton is not a Button.
                        All(form).OfType<ComboBox>().Single(c => c.Items.Contains("24 x 24")).SelectedIndex = ico;
                        ((Button)form.AcceptButton).PerformClick();
                        return DialogResult.OK;
                    }))
                    {
                        fixture.Click("SettingMenuItem_Click", "Настройки модуля");
                        Assert.Equal(new[] { "FrmSettingModule" }, d.Seen);
                    }
                    // Checks the stored setting, the in-memory value and every button of the main
                    // panel, all updated by a single OK.
                    Assert.Equal(ico, MSF.ConvertToInt32(MSF.GetSetting("ICO")));
                    Assert.Equal(ico, MSF.ICO);
                    Assert.All(panel.Buttons, b => Assert.Equal(sizes[ico], b.Value.Width));
                }
            }
            finally
            {
                // Restores both the in-memory and the stored value even when an assertion fails,
                // so later tests see the old icon size.
                MSF.ICO = old;
                ExpTask.SetSetting("ICO", old);
            }
        }

        [Fact]
        public void EngineCardShowsTheCertificatesEngineer()
        {
            List<string> rows = null;
            using (Dialogs d = new Dialogs(form =>
            {
                // Each row becomes "first column: second column", so the asserts below can check
                // label and value pairs. Every item needs a second column.
                rows = All(form).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(i => i.Text + ": " + i.SubItems[1].Text).ToList();
                return DialogResult.Cancel;
            }))
            {
                fixture.Click("EngineMenuItem_Click", "Кадастровый инженер");
                Assert.Equal(new[] { "FormEngine" }, d.Seen);
            }
            Assert.Contains("Ф.И.О.: Иванов Иван Иванович", rows);
            Assert.Contains("Номер: 12345", rows);
            Assert.Contains("СНИЛС: 12345678901", rows);
        }

        [Fact]
        public void ClientTableStoresAddedChangedAndDeletedRows()
        {
            // The tag makes every name unique, so counts by name are not affected by rows from
            // earlier runs.
            string tag = Guid.NewGuid().ToString("N");
            // SelectSeq's result is used as the row's ID: it is matched against the grid's ID
            // column and the table's ID column below.
            int changed = MSF.SelectSeq("insert into tclient (NAME) values (:0)", "изменить " + tag);
            int deleted = MSF.SelectSeq("insert into tclient (NAME) values (:0)", "удалить " + tag);
            // Taken after both inserts. The form adds one named row and deletes one row, so the
            // final count must equal this one.
            int count = MSF.SelectInt32("select count(*) from tclient");
            string title = null;
            using (Dialogs d = new Dialogs(form =>
            {
                title = form.Text;
                DataGridView grid = All(form).OfType<DataGridView>().Single();
                DataTable table = (DataTable)grid.DataSource;
                // Single fails if the grid's table lacks the row, which also checks that the form
                // loaded the rows inserted above.
                Func<int, DataRow> row = id => table.Rows.Cast<DataRow>().Single(r => MSF.ConvertToInt32(r["ID"]) == id);
                // A name typed into an added row; a second added row stays empty and is not written.
                Press(form, "Добавить");
                // The editing control exists only because the first Добавить put the grid into
                // editing of the new row, so setting its Text types the name.
                grid.EditingControl.Text = "новый " + tag;
                Press(form, "Добавить");
                row(changed)["NAME"] = "изменен " + tag;
                // Delete only marks the row as deleted in the DataTable. Saving must turn that
                // mark into a delete in tclient.
                row(deleted).Delete();
                ((Button)form.AcceptButton).PerformClick();
                return DialogResult.OK;
            }))
            {
                fixture.Click("ClientMenuItem_Click", "Заказчики");
                Assert.Equal(new[] { "FormManual" }, d.Seen);
            }
            Assert.Equal("Заказчики", title);
            Assert.Equal(1, MSF.SelectInt32("select count(*) from tclient where NAME = :0", "новый " + tag));
            Assert.Equal("изменен " + tag, MSF.SelectObj("select NAME from tclient where ID = :0", changed));
            // SelectObj gives null when no row matches, which is how the deletion shows here.
            Assert.Null(MSF.SelectObj("select NAME from tclient where ID = :0", deleted));
            Assert.Equal(count, MSF.SelectInt32("select count(*) from tclient"));
        }

        [Fact]
        public void SGPMapsAreLoadedIntoTheTableAndWrittenBackToTheTempFolder()
        {
            // A folder of its own, so the classifier copied in later lies only beside this test's
            // map.
            string dir = Path.Combine(Path.GetTempPath(), "menu-sgp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string name = "sgp" + Guid.NewGuid().ToString("N") + ".sit", site = Path.Combine(dir, name);
            // A map that names sample.rsc as its classifier. The exported file is later compared
            // with this exact text.
            string text = "map sgp\nrsc sample.rsc\nscale 500\nobject 1 40120 POINT IDDOUBLE2\npoint 1 2\n";
            File.WriteAllText(site, text);
            // Where the export is expected: the SGP folder under MSF.TempPath, with the map's own
            // file name.
            string saved = Path.Combine(MSF.TempPath, "SGP", Path.GetFileNameWithoutExtension(name) + ".sit");
            // Starts at 0 rather than null, so Assert.Null passes only if the lookup really ran
            // and found no row.
            object stored = 0;
            // The menu's command is the first after the start: the map side is not handed on yet.
            MSF.ACH = null;
            using (Dialogs d = new Dialogs(form =>
            {
                // Any other dialog is the file-open dialog; both loads are answered with the same
                // .sit path.
                if (!(form is FormManual)) return Dialogs.OpenFile(form, site);
                // Pressed once the answer has returned, so that the dialogs they open are answered too.
                form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        DataGridView grid = All(form).OfType<DataGridView>().Single();
                        grid.CurrentCell = null;
                        Press(form, "Загрузить карту…");
                        // Read after the first load, which fails because no classifier lies beside
                        // the map, so no row with this name may exist yet.
                        stored = MSF.SelectObj("select ID from tsgp where NAME = :0", name);
                        // With sample.rsc beside the map, the second load must succeed and add the
                        // row.
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.rsc"), Path.Combine(dir, "sample.rsc"));
                        grid.CurrentCell = null;
                        Press(form, "Загрузить карту…");
                        // Makes the loaded map's NAME cell current, so Выгрузить exports that map.
                        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => name.Equals(r.Cells["NAME"].Value)).Cells["NAME"];
                        Press(form, "Выгрузить");
                    }
                    finally
                    {
                        // Set in finally so the form closes even when a step throws; otherwise the
                        // command under test would never return.
                        form.DialogResult = DialogResult.Cancel;
                    }
                }));
                // None leaves the form open for the queued presses; the queued code closes it by
                // setting DialogResult.
                return DialogResult.None;
            }))
            {
                fixture.Click("SGPMenuItem_Click", "Карты для СГП");
                // The first load's error names the full path of the map file.
                Assert.Contains("MessageBox: Ошибка Загрузить карту " + site + ": рядом с картой нет ее классификатора", d.Seen);
                Assert.Contains("MessageBox: " + saved, d.Seen);
            }
            Assert.Null(stored);
            Assert.NotNull(MSF.SelectObj("select BODY from tsgp where NAME = :0", name));
            // The exported map equals the loaded text, so the BODY stored in tsgp round-trips
            // unchanged.
            Assert.Equal(text, File.ReadAllText(saved));
            // The classifier is written to the SGP folder next to the exported map.
            Assert.True(File.Exists(Path.Combine(MSF.TempPath, "SGP", "sample.rsc")));
        }

        [Fact]
        public void GeoBasesFormAddsTheSelectedPointsOfTheMapAndListsThem()
        {
            string name = "ГГС " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The name goes in semantic 34405 and is expected back as PNAME in the form's table
            // and in tgeodesic.
            int key = fixture.AddObject(string.Format("object 0 40120 POINT IDDOUBLE2\nsem 34405 {0}\npoint 486200 1307200\n", name));
            // С карты reads the map's selection, so the new object must be selected before the
            // form opens.
            fixture.Task.MapWindow.Select(new[] { key });
            bool listed = false;
            try
            {
                using (Dialogs d = new Dialogs(form =>
                {
                    Press(form, "С карты");
                    DataTable table = (DataTable)All(form).OfType<DataGridView>().Single().DataSource;
                    // Checked while the form is still open, since its table is only reachable
                    // through the grid.
                    listed = table.Rows.Cast<DataRow>().Any(r => name.Equals(r["PNAME"]));
                    return DialogResult.Cancel;
                }))
                {
                    fixture.Click("GeoBasesMenuItem_Click", "Пункты геодезической сети");
                    Assert.Equal(new[] { "FrmGeoBases" }, d.Seen);
                }
            }
            finally
            {
                // Clears the selection even on failure, so later tests that select objects start
                // from an empty selection.
                fixture.Task.PACH.ClearSelected();
            }
            Assert.True(listed);
            // Exactly one row: the point was stored once by С карты, and the Cancel did not add
            // another.
            Assert.Equal(1, MSF.SelectInt32("select count(*) from tgeodesic where PNAME = :0", name));
        }

        [Fact]
        public void Test2ConvertsEveryOdtOfTheFolderToPdfBesideIt()
        {
            // The document goes into a subfolder while the command is given the parent folder, so
            // the conversion must search subfolders.
            string dir = Path.Combine(Path.GetTempPath(), "menu-odt-" + Guid.NewGuid().ToString("N"));
            string sub = Path.Combine(dir, "sub");
            Directory.CreateDirectory(sub);
            string txt = Path.Combine(sub, "plan.txt");
            File.WriteAllText(txt, "Межевой план");
            // The document to convert is made by LibreOffice itself from the text.
            ProcessStartInfo psi = new ProcessStartInfo("soffice",
                string.Format("-env:UserInstallation=file://{0}/profile --headless --convert-to odt --outdir \"{1}\" \"{2}\"", dir, sub, txt))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot block the child process.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            string odt = Path.Combine(sub, "plan.odt");
            // Precondition: without LibreOffice producing the .odt, the rest of the test has
            // nothing to convert.
            Assert.True(File.Exists(odt));

            // The only dialog is the folder chooser, answered with the top folder.
            using (Dialogs d = new Dialogs(form => Dialogs.ChooseFolder(form, dir)))
            {
                fixture.Click("Test2PathMenuItem_Click", "Тест2");
                Assert.Single(d.Seen);
            }
            // The PDF's name is the full .odt name plus ".pdf" (plan.odt.pdf), and the "%PDF"
            // header shows a real PDF was written.
            byte[] pdf = File.ReadAllBytes(odt + ".pdf");
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            // The .txt beside it is not converted: only .odt files are.
            Assert.False(File.Exists(txt + ".pdf"));
        }
    }
}
