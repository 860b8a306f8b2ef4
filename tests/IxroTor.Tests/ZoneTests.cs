using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using AppComHelper;
using MainDll.KP;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// Zones as the host drives them: the command CMB_KP_Z and a click on an object of the layer
    /// ЗОНЫ; and the zones and territories built by the test menu from the selected zone objects.
    /// </summary>
    [Collection("task")]
    public class ZoneTests
    {
        private const string Zone = "object 0 41000000 SQUARE IDDOUBLE2\n{0}point 482{1}00 1302000\npoint 482{1}00 1302040\npoint 482{1}30 1302040\npoint 482{1}30 1302000\npoint 482{1}00 1302000\n";
        private readonly TaskFixture fixture;

        public ZoneTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Picks the object in the zones action: the type form is answered with ЗОУИТ, the zone
        /// set's form with OK (which saves it); the set shown is returned through shown.
        /// </summary>
        private List<string> Pick(int key, out ClassZones shown, out int result)
        {
            Assert.NotEqual(0, fixture.Start(MyTask.CMB_KP_Z));
            ClassZones zones = null;
            using (Dialogs d = new Dialogs(form =>
            {
                if (form is FormTypeZones) ((FormTypeZones)form).type = ZoneType.ЗОУИТ;
                if (form is FormZoneToGKN) zones = MSF.Zones;
                return DialogResult.OK;
            }))
            {
                result = fixture.Pick(key);
                shown = zones;
                return d.Seen;
            }
        }

        [Fact]
        public void ZoneObjectPickedGetsANewZoneSetThatTheNextPickLoads()
        {
            int key = fixture.AddObject(string.Format(Zone, "", 1));
            ClassZones zones;
            int result;
            Assert.Equal(new[] { "FormTypeZones", "FormZoneToGKN" }, Pick(key, out zones, out result));
            Assert.Equal(1, result);
            Assert.NotNull(zones);
            Assert.Equal(ZoneType.ЗОУИТ, zones.Type);
            Assert.Same(fixture.Task.PACH.Enginer, zones.Engine);
            // The tzone row stamped with the engineer's SNILS, its ID and group written to the object.
            Assert.Equal(fixture.Task.PACH.Enginer.ShotSnils, MSF.SelectObj("select SNILS from tzone where ID = :0", zones.ID));
            Assert.Equal(zones.ID.ToString(), fixture.Semantic(key, 34301));
            Assert.Equal("0", fixture.Semantic(key, 34001));
            Assert.Equal("0", fixture.Semantic(key, 34002));
            // The first zone is the object's contour, saved with the set.
            ClassZone zone = Assert.Single(zones.Zones);
            Assert.Equal(0, zone.Index);
            Assert.Equal(5, Assert.Single(Assert.Single(zone.Border.Contours).Polygons).PointCount);
            Assert.Equal(zone.GUID.ToString(), MSF.SelectObj("select GUID from tzoneitem where ZONES_ID = :0 and IDX = 0", zones.ID).ToString());

            // Picked again: no type is asked, the same set with its zone is loaded.
            ClassZones again;
            Assert.Equal(new[] { "FormZoneToGKN" }, Pick(key, out again, out result));
            Assert.Equal(zones.ID, again.ID);
            Assert.Equal(ZoneType.ЗОУИТ, again.Type);
            Assert.Equal(zone.GUID, Assert.Single(again.Zones).GUID);
            Assert.Equal(5, Assert.Single(again.Zones[0].Border.Contours).Polygons[0].PointCount);
        }

        [Fact]
        public void ZoneSetsThatCannotBeUsedAreDroppedWithTheirMessage()
        {
            // A zone set started by another engineer.
            int other = MSF.SelectSeq("insert into tzone (SNILS) values (:0)", "99999999999");
            Assert.NotEqual(0, other);
            int key = fixture.AddObject(string.Format(Zone, "sem 34301 " + other + "\nsem 34001 0\n", 2));
            ClassZones zones;
            int result;
            Assert.Equal(new[] { "MessageBox: Данный Карта(план) выполнен другим Кадастровым Инженером" }, Pick(key, out zones, out result));
            Assert.Equal(0, result);
            Assert.Null(MSF.Zones);

            // An ID without its tzone row.
            int missing = other + 1000000;
            key = fixture.AddObject(string.Format(Zone, "sem 34301 " + missing + "\n", 3));
            Assert.Equal(new[] { "MessageBox: Запись ID = " + missing + " в БД отсутствует" }, Pick(key, out zones, out result));
            Assert.Null(MSF.Zones);

            // A new zone whose type is not chosen: no tzone row, no semantics.
            key = fixture.AddObject(string.Format(Zone, "", 4));
            Assert.NotEqual(0, fixture.Start(MyTask.CMB_KP_Z));
            int last = MSF.SelectInt32("select max(ID) from tzone");
            using (Dialogs d = new Dialogs(form => DialogResult.Cancel))
            {
                Assert.Equal(0, fixture.Pick(key));
                Assert.Equal(new[] { "FormTypeZones" }, d.Seen);
            }
            Assert.Null(fixture.Semantic(key, 34301));
            Assert.Null(MSF.Zones);
            Assert.Equal(last, MSF.SelectInt32("select max(ID) from tzone"));

            // An object of another layer.
            key = fixture.AddObject("object 0 1000000002 SQUARE IDDOUBLE2\npoint 482500 1302000\npoint 482500 1302040\npoint 482530 1302040\npoint 482500 1302000\n");
            Assert.Equal(new[] { "MessageBox: Выберите объект слоя \"ЗОНЫ\"" }, Pick(key, out zones, out result));
            Assert.Null(MSF.Zones);
        }

        [Fact]
        public void ZoneObjectsOfOneAccountBecomeOneZoneWithNumberedPointsWrittenToXml()
        {
            string tag = new Random().Next(100000, 999999).ToString();
            string account = "16:52-" + tag + ".1", other = "16:52-" + tag + ".2";
            string vriDir = Path.Combine(Path.GetTempPath(), "vri-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(vriDir, "Ж-1"));
            File.WriteAllText(Path.Combine(vriDir, "Ж-1", "2.1.vri"), "Код=2.1\nВид=Основной\nНаименование=Малоэтажная жилая застройка\n");

            // The account's border with a zone code that has no folder and its zone code, then the zones: a square with a triangular
            // hole and a square of the account, a square of another account, one without an
            // account, a parcel, and a zone object after it that the scan no longer reaches.
            fixture.AddObject("object 0 2000000049 LINE IDDOUBLE2\nsem 32900 " + account + "\nsem 32905 Ж-2\nsem 32901 Ж-1\npoint 483000 1302000\npoint 483000 1302040\n");
            int[] keys =
            {
                fixture.AddObject("object 0 41000000 SQUARE IDDOUBLE2\nsem 32900 " + account + "\npoint 483000 1302000\npoint 483000 1302040\npoint 483030 1302040\npoint 483030 1302000\npoint 483000 1302000\n" +
                    "subject\npoint 483010 1302010\npoint 483020 1302010\npoint 483010 1302020\npoint 483010 1302010\n"),
                fixture.AddObject("object 0 41000000 SQUARE IDDOUBLE2\nsem 32900 " + account + "\npoint 483100 1302000\npoint 483100 1302040\npoint 483130 1302040\npoint 483130 1302000\npoint 483100 1302000\n"),
                fixture.AddObject("object 0 41000000 SQUARE IDDOUBLE2\nsem 32900 " + other + "\npoint 483200 1302000\npoint 483200 1302040\npoint 483230 1302040\npoint 483230 1302000\npoint 483200 1302000\n"),
                fixture.AddObject("object 0 41000000 SQUARE IDDOUBLE2\npoint 483300 1302000\npoint 483300 1302040\npoint 483330.17 1302040\npoint 483330 1302000\npoint 483300 1302000\n"),
                fixture.AddObject("object 0 1000000002 SQUARE IDDOUBLE2\npoint 483400 1302000\npoint 483400 1302040\npoint 483430 1302040\npoint 483400 1302000\n"),
                fixture.AddObject("object 0 41000000 SQUARE IDDOUBLE2\nsem 32900 16:52-" + tag + ".3\npoint 483500 1302000\npoint 483500 1302040\npoint 483530 1302040\npoint 483500 1302000\n"),
            };
            MapAccess.SetSelection(fixture.HMap, keys);
            int docs = MSF.SelectInt32("select count(*) from tkpdoc where KIND = 'ZT'");

            // The folder of permitted uses is chosen in the folder dialog.
            using (Dialogs d = new Dialogs(form => Dialogs.ChooseFolder(form, vriDir)))
            {
                fixture.Click("TestPathMenuItem_Click");
                Assert.Equal(new[] { "DialogForm", "Form", "MessageBox: Готово!" }, d.Seen);
            }
            MapAccess.SetSelection(fixture.HMap, new int[0]);

            // The zone without an account is saved; the zones with one are written to XML and kept.
            Assert.Equal(docs + 1, MSF.SelectInt32("select count(*) from tkpdoc where KIND = 'ZT'"));
            XElement zone = XElement.Parse(Encoding.UTF8.GetString(MSF.ConvertToBytes(MSF.SelectObj("select body from tfile where name = :0", account.Replace(':', '_') + ".xml"))).TrimStart('\uFEFF'));
            Assert.Equal(account, (string)zone.Attribute("Account"));
            Assert.Equal("16:52", (string)zone.Attribute("CadDistrict"));
            Assert.Equal("МСК-16", (string)zone.Element("CoordSystem").Attribute("Name"));
            Assert.Equal("2.1", (string)zone.Element("PermittedUses").Element("PermittedUse").Attribute("Code"));
            // Names run on through the contours and rings of the zone; a ring ends on its first name.
            Assert.Equal(new[] { "1,2,3,4,1", "5,6,7,5", "8,9,10,11,8" },
                zone.Descendants("Ring").Select(r => string.Join(",", r.Elements("Point").Select(p => (string)p.Attribute("Name")))));
            Assert.Equal(2, zone.Element("Contours").Elements("Contour").Count());
            Assert.All(zone.Descendants("Point"), p => Assert.Equal("692003000000", (string)p.Attribute("Opred")));
            // The other account's zone starts again at 1; the zone after the parcel is not reached.
            XElement second = XElement.Parse(Encoding.UTF8.GetString(MSF.ConvertToBytes(MSF.SelectObj("select body from tfile where name = :0", other.Replace(':', '_') + ".xml"))).TrimStart('\uFEFF'));
            Assert.Equal("1,2,3,4,1", string.Join(",", second.Descendants("Point").Select(p => (string)p.Attribute("Name"))));
            Assert.Null(MSF.SelectObj("select ID from tfile where name = :0", "16_52-" + tag + ".3.xml"));
            string log = File.ReadAllText(MSF.LogFile);
            Assert.Contains("TERZONES ERROR 3", log);
            Assert.Contains(other + ": нет видов разрешенного использования", log);
            Directory.Delete(vriDir, true);
        }
    }
}
