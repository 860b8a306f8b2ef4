/*
 * Exercises the technical-plan commands: each test starts a command through fixture.Start, clicks
 * a map object through fixture.Pick and answers the forms with the Answer function, then checks
 * the object's semantics, the saved plan and MSF.TP7. Semantic 34010 carries the plan's GUID and
 * 34005 the object's GUID, so SemanticGuid reads them back and ClassTP_v07.Create(guid, null)
 * reloads the plan from the database. A click answers 1 when a plan opens and 0 when it is refused
 * or cancelled. The last tests open FormManual tables and the inspection-act form and check the
 * rows they write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;
using MainDll.TP;
using MainDll.TP_v07;
using Xunit;

namespace IxroTor.Tests
{
    [Collection("task")]
    public class TechnicalPlanTests
    {
        private readonly TaskFixture fixture;

        public TechnicalPlanTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        // A square object of the given class code on the map, with extra semantic lines; its ring
        // runs counter-clockwise, as borders keep an outer ring.
        private int AddBuilding(int code, string sems = "")
        {
            // Every call draws the same 10 by 12 ring at one place, so objects differ only by
            // class code and semantics; semantic 9 gives the name the plan takes, "Тест ТП".
            return fixture.AddObject("object 0 " + code + " SQUARE IDDOUBLE2\nsem 9 Тест ТП\n" + sems +
                "point 481200 1302200\npoint 481190 1302200\npoint 481190 1302212\npoint 481200 1302212\npoint 481200 1302200\n");
        }

        // The GUID kept in a semantic of the object, or Guid.Empty.
        private Guid SemanticGuid(int key, int code)
        {
            // Guid.Parse throws on a value that is not a GUID, so a malformed semantic fails the
            // test rather than reading as Empty.
            string value = fixture.Semantic(key, code);
            return value == null ? Guid.Empty : Guid.Parse(value);
        }

        // Starts the action of a technical-plan button as the host does, then clicks the object.
        private int PickIn(int command, int key)
        {
            // 1 means the action started; Pick returns the action's answer to the click.
            Assert.Equal(1, fixture.Start(command));
            return fixture.Pick(key);
        }

        // Answers FormGetObjectType with the type (Cancel when null) and the plan form with Cancel.
        private static Func<Form, DialogResult> Answer(ObjType? type)
        {
            return form =>
            {
                // The type dialog gets the chosen type with OK, or Cancel when no type is given;
                // the plan form is closed with Cancel, and any other form gets OK.
                FormGetObjectType got = form as FormGetObjectType;
                if (got != null)
                {
                    if (type == null)
                        return DialogResult.Cancel;
                    got.objType = type.Value;
                    return DialogResult.OK;
                }
                return form is FormTP_v07 ? DialogResult.Cancel : DialogResult.OK;
            };
        }

        [Fact]
        public void BuildingPickedWithTypeGetsNewSavedPlanThatLoadsWhenPickedAgain()
        {
            int key = AddBuilding(20000001);

            // Closing the type dialog without OK leaves the object and the database alone.
            using (Dialogs d = new Dialogs(Answer(null)))
            {
                // Cancelling the type dialog refuses the click: the answer is 0, only that dialog
                // is shown, and no plan GUID is written to the object.
                Assert.Equal(0, PickIn(MyTask.CMB_TP_B, key));
                Assert.Equal(new[] { "FormGetObjectType" }, d.Seen);
            }
            Assert.Equal(Guid.Empty, SemanticGuid(key, 34010));

            using (Dialogs d = new Dialogs(Answer(ObjType.OKS)))
            {
                // With a type, the plan form opens after the type dialog, and the plan is saved
                // and its GUIDs are written to the object even though the form is answered with
                // Cancel.
                Assert.Equal(1, PickIn(MyTask.CMB_TP_B, key));
                Assert.Equal(new[] { "FormGetObjectType", "FormTP_v07" }, d.Seen);
            }
            Guid tpGuid = SemanticGuid(key, 34010);
            Guid objGuid = SemanticGuid(key, 34005);
            Assert.NotEqual(Guid.Empty, tpGuid);
            Assert.NotEqual(Guid.Empty, objGuid);
            Assert.True(ClassSaveTPs_v07.Exists(tpGuid));

            ClassTP_v07 tp = ClassTP_v07.Create(tpGuid, null);
            Assert.Equal(ObjType.OKS, tp.Type);
            // The plan records the engineer's short SNILS from PACH.
            Assert.Equal(fixture.Task.PACH.Enginer.ShotSnils, tp.Engine_SNILS);
            ClassOKS_v07 obj = Assert.Single(tp.Objects);
            Assert.IsType<ClassBuilding_v07>(obj);
            Assert.Equal(objGuid, obj.GUID);
            int hObj = fixture.Task.MapWindow.PickObject(key);
            // Map point indices run from 1 to mapPointCount; the plan's polygon must repeat every
            // map point in the same order, closing point included.
            List<Tuple<double, double>> mapPoints = Enumerable.Range(1, MapAccess.mapPointCount(hObj, 0))
                .Select(i => Tuple.Create(MapAccess.mapXPlane(hObj, i), MapAccess.mapYPlane(hObj, i))).ToList();
            ClassPolygon poly = Assert.Single(obj.Border.Polys);
            Assert.Equal(mapPoints, poly.Points.Select(p => Tuple.Create(p.Coord.X, p.Coord.Y)).ToList());

            // Picked again, the saved plan is loaded: no type is asked and the form shows it.
            using (Dialogs d = new Dialogs(Answer(ObjType.SOO)))
            {
                Assert.Equal(1, PickIn(MyTask.CMB_TP_B, key));
                Assert.Equal(new[] { "FormTP_v07" }, d.Seen);
            }
            Assert.Equal(tpGuid, MSF.TP7.GUID);
            Assert.Equal("Тест ТП", MSF.TP7.Name);
            Assert.Equal(objGuid, Assert.Single(MSF.TP7.Objects).GUID);
        }

        [Fact]
        public void ConstructionAndUncompletedActionsTakeOnlyTheirObjects()
        {
            int building = AddBuilding(20000001);
            int construction = AddBuilding(20001001);
            int uncompleted = AddBuilding(20002001);
            int parcel = fixture.AddObject("object 0 1000000002 SQUARE IDDOUBLE2\nsem 9 16:52:010101:901\n" +
                "point 481300 1302300\npoint 481300 1302310\npoint 481290 1302310\npoint 481300 1302300\n");

            using (Dialogs d = new Dialogs(Answer(ObjType.OKS)))
            {
                // Each action refuses an object of another class: the building action refuses a
                // parcel, the construction action a building, and the uncompleted action a
                // construction; each answers 0 with a message naming the expected object.
                Assert.Equal(0, PickIn(MyTask.CMB_TP_B, parcel));
                Assert.Equal(0, PickIn(MyTask.CMB_TP_C, building));
                Assert.Equal(0, PickIn(MyTask.CMB_TP_U, construction));
                Assert.Equal(new[]
                {
                    "MessageBox: Выберите объект слоя \"ЗДАНИЯ, СООРУЖЕНИЯ\"",
                    "MessageBox: Выберите объект \"СООРУЖЕНИЕ\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"",
                    "MessageBox: Выберите объект \"НЕЗАВЕРШЕННОЕ_СТР\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"",
                }, d.Seen);
            }
            // None of the refused clicks leaves a plan loaded or a plan GUID on the building.
            Assert.Null(MSF.TP7);
            Assert.Equal(Guid.Empty, SemanticGuid(building, 34010));

            using (new Dialogs(Answer(ObjType.SOO)))
                Assert.Equal(1, PickIn(MyTask.CMB_TP_C, construction));
            // The construction's plan holds a single ClassConstruction_v07.
            ClassOKS_v07 obj = Assert.IsType<ClassConstruction_v07>(Assert.Single(ClassTP_v07.Create(SemanticGuid(construction, 34010), null).Objects));
            // Both kinds take their border from the map, as a building does.
            double[] xs = { 481200, 481190, 481190, 481200, 481200 };
            Assert.Equal(xs, Assert.Single(obj.Border.Polys).Points.Select(p => p.Coord.X));

            using (new Dialogs(Answer(ObjType.OKN)))
                Assert.Equal(1, PickIn(MyTask.CMB_TP_U, uncompleted));
            ClassTP_v07 tp = ClassTP_v07.Create(SemanticGuid(uncompleted, 34010), null);
            // The plan keeps the type chosen in the dialog, OKN.
            Assert.Equal(ObjType.OKN, tp.Type);
            obj = Assert.IsType<ClassUncompleted_v07>(Assert.Single(tp.Objects));
            Assert.Equal(xs, Assert.Single(obj.Border.Polys).Points.Select(p => p.Coord.X));
        }

        [Fact]
        public void PlansNotOwnedInVersion7AreReportedAndAnotherEngineersPlanIsDropped()
        {
            Guid v6 = Guid.NewGuid();
            // A version-6 plan is written straight to ttp_v06 as XML, with its GUID as the key.
            MSF.ExecNonQuery("insert into ttp_v06 (GUID, BODY) values (:0, :1)", v6.ToString(),
                MSF.SerializeObj2XML(new ClassTP_v06 { GUID = v6 }, false, false));
            Guid other = Guid.NewGuid();
            // A version-7 plan saved under a different SNILS than the engineer's.
            new ClassTP_v07(other) { Engine_SNILS = "00000000000", Type = ObjType.OKS }.Save();
            int v6Key = AddBuilding(20000001, "sem 34010 " + v6 + "\n");
            int missingKey = AddBuilding(20000001, "sem 34010 " + Guid.NewGuid() + "\n");
            int otherKey = AddBuilding(20000001, "sem 34010 " + other + "\n");
            // This is the log text before the clicks; the check below reads only what is appended
            // after it, and an absent log counts as empty.
            string log = File.Exists(MSF.LogFile) ? File.ReadAllText(MSF.LogFile) : string.Empty;

            using (Dialogs d = new Dialogs(Answer(ObjType.OKS)))
            {
                // The three clicks fail in turn on a version-6 plan, a GUID with no row and
                // another engineer's plan; each answers 0 and leaves MSF.TP7 null.
                Assert.Equal(0, PickIn(MyTask.CMB_TP_B, v6Key));
                Assert.Null(MSF.TP7);
                Assert.Equal(0, PickIn(MyTask.CMB_TP_B, missingKey));
                Assert.Equal(0, PickIn(MyTask.CMB_TP_B, otherKey));
                Assert.Null(MSF.TP7);
                Assert.Equal(new[]
                {
                    "MessageBox: Технический план 6 версии. Для перевода в 7 версию воспользуйтесь кнопкой Поиск",
                    "MessageBox: Технический план отсутствует в Базе данных",
                    "MessageBox: Данный Технический план выполнен другим Кадастровым Инженером",
                }, d.Seen);
            }
            Assert.Contains("Данный Технический план выполнен другим Кадастровым Инженером",
                File.ReadAllText(MSF.LogFile).Substring(log.Length));
            // The other engineer's plan stays in the database as it was.
            Assert.Equal("00000000000", ClassTP_v07.Create(other, null).Engine_SNILS);
        }

        [Fact]
        public void TechPlansAndBordersButtonsEditTheirTables()
        {
            string name = "ТП " + Guid.NewGuid();
            using (Dialogs d = new Dialogs(form =>
            {
                // The same callback answers both FormManual dialogs: it adds a row with no first
                // value and the name, then presses the form's accept button, so each table gets
                // that name once.
                DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                ((DataTable)grid.DataSource).Rows.Add(null, name);
                ((Button)form.AcceptButton).PerformClick();
                return DialogResult.OK;
            }))
            {
                // CMB_TP_P edits tproperty and CMB_KP_B edits tzone, as the counts below require.
                Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_TP_P, 1));
                Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_KP_B, 1));
                Assert.Equal(new[] { "FormManual", "FormManual" }, d.Seen);
            }
            Assert.Equal(1, MSF.SelectInt32("select count(*) from tproperty where NAME = :0", name));
            Assert.Equal(1, MSF.SelectInt32("select count(*) from tzone where NAME = :0", name));
        }

        [Fact]
        public void InspectionActsAreListedReadOnlyAndTheActFormSavesTheAct()
        {
            string name = "АО " + Guid.NewGuid();
            MSF.ExecNonQuery("insert into tproperty (NAME) values (:0)", name);
            bool listed = false, readOnly = false;
            using (Dialogs d = new Dialogs(form =>
            {
                DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                listed = ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Any(r => name.Equals(r["NAME"]));
                // Read-only means the grid refuses edits, offers no new-row line, and the form has
                // no accept button.
                readOnly = grid.ReadOnly && !grid.AllowUserToAddRows && form.AcceptButton == null;
                return DialogResult.Cancel;
            }))
            {
                Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_TP_IA, 1));
                Assert.Equal(new[] { "FormManual" }, d.Seen);
            }
            Assert.True(listed);
            Assert.True(readOnly);

            // An act found by the search opens in its form; Save writes it to the database.
            Guid act = Guid.NewGuid();
            // The act is put in MSF.IA3 for CallFormInspectionAct to open; the form's accept
            // button saves it under its GUID in tia_v03.
            MSF.IA3 = new ClassInspectionAct_v03 { GUID = act, Number = "1", Engine_SNILS = fixture.Task.PACH.Enginer.ShotSnils };
            using (Dialogs d = new Dialogs(form =>
            {
                ((Button)form.AcceptButton).PerformClick();
                return DialogResult.OK;
            }))
            {
                Assert.True(fixture.Task.CallFormInspectionAct());
                Assert.Equal(new[] { "FormInspectionAct_v03" }, d.Seen);
            }
            Assert.Equal("1", MSF.SelectObj("select NUMBER from tia_v03 where GUID = :0", act.ToString()));
        }
    }
}
