/*
 * Checks the MSF-backed work of the task that TaskFixture started once for the whole "task"
 * collection, so every test shares one connection, one set of account data and one map. Menu
 * handlers run by name through fixture.Click, and map objects are made with fixture.AddObject.
 * Modal dialogs are answered by the function given to Dialogs, and the tests compare its Seen list
 * with form names and "MessageBox: " texts. Results are read back with MSF.SelectInt32 and
 * MSF.SelectObj using positional :0 parameters, and fresh GUIDs keep rows from earlier runs from
 * matching.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using AppComHelper;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The plug-in's jobs that rest on MSF: the start (settings, database, account checks), the
    /// ground ids in tground, parameter binding, signing and the stored templates.
    /// </summary>
    [Collection("task")]
    public class MsfTests
    {
        private readonly TaskFixture fixture;

        public MsfTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }


        [Fact]
        public void StartConnectsFromSettingsAndAccountServiceRefusesThePlanButtons()
        {
            Assert.True(ExpTask.TestConnection);
            Assert.False(MSF.GetCCSEmpty());
            Assert.True(MSF.IsConnect);
            Assert.NotNull(fixture.Task.PACH);
            // StartMessages was recorded while CreatePanTask ran, so the validity text must have
            // appeared in a message box during the start.
            Assert.Contains("MessageBox: " + MSF.GetDateValidity(), fixture.StartMessages);

            MapWindow.Panel panel = MapWindow.GetPanel(fixture.Task.PanelIdent());
            int[] buttons = panel.Buttons.Select(b => b.Key).ToArray();
            // The panel must hold MainButtonArray without its first three entries, in the same
            // order; the three checks below pin plan buttons that must be among the dropped ones.
            Assert.Equal(MyTask.MainButtonArray.Skip(3), buttons);
            Assert.DoesNotContain(MyTask.CMB_MP, buttons);
            Assert.DoesNotContain(MyTask.CMB_TP, buttons);
            Assert.DoesNotContain(MyTask.CMB_KP, buttons);
        }

        [Fact]
        public void GroundIdMissingRowLogsAndNewObjectGetsRowWithEngineerSnils()
        {
            // One million above the largest ID, or 1000000 on an empty table, so no row of tground
            // has it.
            int missing = MSF.SelectInt32("select coalesce(max(ID), 0) + 1000000 from tground");
            int stored = fixture.AddObject(string.Format("object 0 1000000002 SQUARE IDDOUBLE2\nsem 34011 {0}\npoint 490000 1310000\npoint 490000 1310010\npoint 489990 1310010\npoint 490000 1310000\n", missing));
            int fresh = fixture.AddObject("object 0 1000000002 SQUARE IDDOUBLE2\npoint 490100 1310000\npoint 490100 1310010\npoint 490090 1310010\npoint 490100 1310000\n");
            bool isNew = false, ver4 = false;
            string text = string.Format("Запись ID = {0} в БД отсутствует", missing);

            using (Dialogs d = new Dialogs(form => DialogResult.OK))
            {
                // The object's semantic 34011 names the absent row, so the ID is 0, isNew stays
                // false and the message is both shown and logged.
                Assert.Equal(0, fixture.Task.GetGroundID(fixture.Task.MapWindow.PickObject(stored), ref isNew, ref ver4));
                Assert.Contains("MessageBox: " + text, d.Seen);
            }
            Assert.False(isNew);
            Assert.Contains(text, File.ReadAllText(MSF.LogFile));

            // Without semantic 34011 a new row is made: the ID is positive, isNew is true, ver4 is
            // false, and the engineer's SNILS is stored in the row.
            int id = fixture.Task.GetGroundID(fixture.Task.MapWindow.PickObject(fresh), ref isNew, ref ver4);
            Assert.True(id > 0);
            Assert.True(isNew);
            Assert.False(ver4);
            Assert.Equal("12345678901", MSF.SelectObj("select SNILS from tground where ID = :0", id));
        }

        [Fact]
        public void PositionalParametersStoreQuotesAndColonsAsWritten()
        {
            string dir = Path.Combine(Path.GetTempPath(), "msf-sgp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.rsc"), Path.Combine(dir, "sample.rsc"));
            string site = Path.Combine(dir, "sgp.sit");
            File.WriteAllText(site, "map sgp\nrsc sample.rsc\nscale 500\n");
            string tag = Guid.NewGuid().ToString("N");
            // Quotes, a backslash, :1 and :0, a semicolon and a comment marker must be stored as
            // written, not read as placeholders or SQL; the GUID tag finds the row by its suffix.
            string name = "Карта 'СГП' \\' :1 :0; -- " + tag;

            Assert.True(fixture.Task.PACH.InsertSGPMap(0, name, site));

            Assert.Equal(name, MSF.SelectObj("select NAME from tsgp where NAME like concat('%', :0)", tag));
        }

        [Fact]
        public void SignFileMakesDetachedSignatureOfTheEngineer()
        {
            string file = Path.Combine(Path.GetTempPath(), "msf-sign-" + Guid.NewGuid().ToString("N") + ".xml");
            byte[] content = System.Text.Encoding.UTF8.GetBytes("<plan>подпись</plan>");
            File.WriteAllBytes(file, content);

            using (Dialogs d = new Dialogs(form => Dialogs.OpenFile(form, file)))
            {
                fixture.Click("SignFileMenuItem_Click");
                Assert.Equal("MessageBox: Операция успешно завершена", d.Seen.Last());
            }

            // Detached: the content is given separately and the signature comes from file +
            // ".sig"; CheckSignature(true) checks the signature alone, not the certificate chain.
            SignedCms cms = new SignedCms(new ContentInfo(content), true);
            cms.Decode(File.ReadAllBytes(file + ".sig"));
            cms.CheckSignature(true);
            Assert.Equal(fixture.Task.PACH.Enginer.X509Cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
            // Other content must fail verification, which shows that the signature covers the
            // file's bytes.
            SignedCms other = new SignedCms(new ContentInfo(new byte[] { 1 }), true);
            other.Decode(File.ReadAllBytes(file + ".sig"));
            Assert.ThrowsAny<CryptographicException>(() => other.CheckSignature(true));
        }

        [Fact]
        public void TemplateIsLoadedIntoTheDatabaseAndEditedBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "msf-" + Guid.NewGuid().ToString("N") + ".odt");
            byte[] loaded = Guid.NewGuid().ToByteArray(), edited = Guid.NewGuid().ToByteArray();
            File.WriteAllBytes(file, loaded);
            string temp = Path.Combine(MSF.TempPath, "symbolsMP.odt");

            using (new Dialogs(form => Dialogs.OpenFile(form, file)))
                fixture.Click("TempMPAddMenuItem_Click");
            // The row is named symbolsMP.odt whatever the chosen file is called, and exactly one
            // such row must exist.
            Assert.Equal(1, MSF.SelectInt32("select count(*) from tfile where name = :0", "symbolsMP.odt"));
            Assert.Equal(loaded, MSF.SelectObj("select body from tfile where name = :0", "symbolsMP.odt"));

            // The user changes the written-out copy and agrees to store it.
            using (Dialogs d = new Dialogs(form =>
            {
                // Runs while the confirmation is open, after the handler wrote the stored body to
                // temp and before it reads the file back.
                File.WriteAllBytes(temp, edited);
                return DialogResult.Yes;
            }))
            {
                fixture.Click("TempMPEditMenuItem_Click");
                Assert.Equal(new[] { "MessageBox: Сохранить изменения в БД?" }, d.Seen);
            }
            Assert.Equal(edited, MSF.SelectObj("select body from tfile where name = :0", "symbolsMP.odt"));
            // The written-out copy is removed once it is stored.
            Assert.False(File.Exists(temp));
        }
    }
}
