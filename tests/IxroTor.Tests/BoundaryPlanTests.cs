/*
 * Drives the boundary-plan command the way the host does: start CMB_MP_U through the fixture, pick
 * a map object, and let a Dialogs instance record and cancel each modal dialog the pick opens.
 * Pick reads MSF.MP9 while the plan form is open, so a test can check the plan that form held. The
 * tests then compare that plan with the semantics written to the object and with the rows saved to
 * the database. The tests share one task fixture through the collection, so each one adds its own
 * object with its own number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppComHelper;
using MainDll.MP_v09;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The boundary plan as the host drives it: the command CMB_MP_U, then a click on a map object.
    /// </summary>
    [Collection("task")]
    public class BoundaryPlanTests
    {
        /// <summary>
        /// A format string: {0} becomes the last group of the number in semantic 9, so
        /// Format(Parcel, 901) gives "16:52:010101:901", which the reloaded plan carries as its
        /// Number. The five points close a ring 30 along X by 40 along Y.
        /// </summary>
        private const string Parcel = "object 0 1000000002 SQUARE IDDOUBLE2\nsem 9 16:52:010101:{0}\npoint 481200 1302000\npoint 481200 1302040\npoint 481170 1302040\npoint 481170 1302000\npoint 481200 1302000\n";
        private readonly TaskFixture fixture;

        public BoundaryPlanTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Picks the object in the boundary-plan action; the plan form is closed with Cancel and
        /// the plan open in it is returned through shown.
        /// </summary>
        private List<string> Pick(int key, out ClassMP_v09 shown, out int result)
        {
            Assert.NotEqual(0, fixture.Start(MyTask.CMB_MP_U));
            ClassMP_v09 mp = null;
            using (Dialogs d = new Dialogs(form =>
            {
                // MSF.MP9 is read only when the plan form shows, so mp stays null when the pick
                // opens nothing but a message box.
                if (form is FormMegPlan_v09) mp = MSF.MP9;
                return DialogResult.Cancel;
            }))
            {
                // The pick blocks while modal dialogs are open, and the timer of d answers them in
                // the meantime, so result and d.Seen are complete once it returns.
                result = fixture.Pick(key);
                shown = mp;
                return d.Seen;
            }
        }

        [Fact]
        public void ParcelPickedGetsANewSavedPlanThatTheNextPickLoads()
        {
            int key = fixture.AddObject(string.Format(Parcel, 901));
            ClassMP_v09 mp;
            int result;
            // Exactly one dialog is expected, the plan form, which the Cancel answer closes.
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, out mp, out result));
            Assert.Equal(1, result);
            Assert.NotNull(mp);
            // The new plan takes its engineer from the host helper: the same instance, and its
            // short SNILS as the plan's own.
            Assert.Equal(fixture.Task.PACH.Enginer.ShotSnils, mp.Engine_SNILS);
            Assert.Same(fixture.Task.PACH.Enginer, mp.Engine);
            ClassParcel_v09 parcel = Assert.Single(mp.Parcels);
            Assert.Same(mp, parcel.MP);
            Assert.Empty(parcel.SubParcels);
            // The plan and its parcel are written to the object, the plan to the database.
            Assert.Equal(mp.GUID.ToString(), fixture.Semantic(key, 34011));
            Assert.Equal(parcel.GUID.ToString(), fixture.Semantic(key, 34005));
            Assert.True(ClassSaveMPs_v09.Exists(mp.GUID));
            // The tmp9 row keyed by the plan's GUID string holds the same SNILS, which shows the
            // save reached the table.
            Assert.Equal(mp.Engine_SNILS, MSF.SelectObj("select SNILS from tmp9 where GUID = :0", mp.GUID.ToString()));

            // The same parcel again: the saved plan is loaded, named by the object's semantic 9.
            ClassMP_v09 again;
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, out again, out result));
            // The second pick builds a new instance from the saved plan: the object differs, but
            // the plan and parcel GUIDs match the first.
            Assert.NotSame(mp, again);
            Assert.Equal(mp.GUID, again.GUID);
            Assert.Equal(parcel.GUID, Assert.Single(again.Parcels).GUID);
            Assert.Same(again, again.Parcels[0].MP);
            // The number comes from the object's semantic 9: Format(Parcel, 901) put
            // "16:52:010101:901" there.
            Assert.Equal("16:52:010101:901", again.Number);
            Assert.Equal(mp.GUID.ToString(), fixture.Semantic(key, 34011));
        }

        [Fact]
        public void PartPickedGetsAPlanWithOneParcelHoldingIt()
        {
            // Class 1000000012 with "/1" after the number, on a ring 30 by 10; the pick turns it
            // into a parcel holding one sub-parcel.
            int key = fixture.AddObject("object 0 1000000012 SQUARE IDDOUBLE2\nsem 9 16:52:010101:902/1\npoint 481200 1302000\npoint 481200 1302010\npoint 481170 1302010\npoint 481170 1302000\npoint 481200 1302000\n");
            ClassMP_v09 mp;
            int result;
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, out mp, out result));
            ClassParcel_v09 parcel = Assert.Single(mp.Parcels);
            ClassSubParcel_v09 sub = Assert.Single(parcel.SubParcels);
            Assert.Same(parcel, sub.Parcel);
            Assert.Equal(mp.GUID.ToString(), fixture.Semantic(key, 34011));
            Assert.Equal(parcel.GUID.ToString(), fixture.Semantic(key, 34005));
            // The sub-parcel's GUID goes to 34006, next to the plan GUID in 34011 and the parcel
            // GUID in 34005.
            Assert.Equal(sub.GUID.ToString(), fixture.Semantic(key, 34006));
            // The saved plan keeps the part under its parcel.
            ClassMP_v09 saved = ClassMP_v09.Create(mp.GUID, string.Empty);
            // Reloaded by GUID, so this checks the stored tree: one parcel, one sub-parcel, and
            // the back link restored.
            Assert.Equal(sub.GUID, Assert.Single(Assert.Single(saved.Parcels).SubParcels).GUID);
            Assert.Same(saved.Parcels[0], saved.Parcels[0].SubParcels[0].Parcel);
        }

        [Fact]
        public void AnotherEngineersPlanAndAnObjectOfAnotherLayerAreRefusedWithTheirMessages()
        {
            int key = fixture.AddObject(string.Format(Parcel, 903));
            ClassMP_v09 mp;
            int result;
            Pick(key, out mp, out result);
            // Data setup: the stored plan becomes another engineer's.
            ClassMP_v09 stored = ClassMP_v09.Create(mp.GUID, string.Empty);
            // Only the stored copy changes, so the next pick finds a SNILS that differs from the
            // host engineer's.
            stored.Engine_SNILS = "98765432100";
            stored.Save();

            // The refusal shows only a message box, returns 0 and leaves MSF.MP9 null; the stored
            // plan is still there afterwards.
            Assert.Equal(new[] { "MessageBox: Данный Межевой план выполнен другим Кадастровым Инженером" }, Pick(key, out mp, out result));
            Assert.Equal(0, result);
            Assert.Null(MSF.MP9);
            Assert.True(ClassSaveMPs_v09.Exists(stored.GUID));

            // Class 20000001 has a text in semantic 9 but is in neither accepted layer, so the
            // pick is refused and 34011 is never written.
            int building = fixture.AddObject("object 0 20000001 SQUARE IDDOUBLE2\nsem 9 Дом\npoint 481195 1302020\npoint 481195 1302030\npoint 481185 1302030\npoint 481185 1302020\npoint 481195 1302020\n");
            Assert.Equal(new[] { "MessageBox: Выберите объект слоя \"УЧАСТОК\" или \"ЧАСТИ_УЧАСТКА\"" }, Pick(building, out mp, out result));
            Assert.Equal(0, result);
            Assert.Null(MSF.MP9);
            Assert.Null(fixture.Semantic(building, 34011));
        }
    }
}
