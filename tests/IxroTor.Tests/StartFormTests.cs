using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppComHelper;
using MainDll.MP_v09;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The boundary-plan form and the map: a new plan's parcel border read from the map, the
    /// selection brought into the plan ("Выбрать на карте") and contours added to a parcel
    /// ("Контуры с карты") from the form reopened by the start command, each through the task's
    /// select actions as the user drives them.
    /// </summary>
    [Collection("task")]
    public class StartFormTests : IDisposable
    {
        private static readonly Random random = new Random();
        private readonly TaskFixture fixture;

        public StartFormTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The plan and the selection stay with the test that made them.</summary>
        public void Dispose()
        {
            MSF.MP9 = null;
            fixture.Task.MapWindow.ClearSelect();
        }

        /// <summary>An area object with excode, the rectangle from (x, y) of w by h, and "CODE VALUE" semantics.</summary>
        private int Add(int excode, double x, double y, double w, double h, params string[] semantics)
        {
            string block = "object 0 " + excode + " SQUARE IDDOUBLE2\n" + string.Concat(semantics.Select(s => "sem " + s + "\n"));
            foreach (double[] p in new[] { new[] { x, y }, new[] { x, y + h }, new[] { x - w, y + h }, new[] { x - w, y }, new[] { x, y } })
                block += string.Format(CultureInfo.InvariantCulture, "point {0} {1}\n", p[0], p[1]);
            return fixture.AddObject(block);
        }

        private string Sem(int key, int code)
        {
            return MapAccess.GetMap(fixture.HMap).Find(key).Semantics.Where(s => s.Key == code).Select(s => s.Value).FirstOrDefault();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        private static void Press(Form form, string text)
        {
            All(form).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        /// <summary>The host's message loop goes on for a moment: the map work that a form left to it runs.</summary>
        private static void Loop()
        {
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }
        }

        private static ListView Fields(Form form)
        {
            return All(form).OfType<ListView>().Single();
        }

        /// <summary>The plan's command, then a click on the parcel; each dialog gets the answer.</summary>
        private List<string> Pick(int key, Func<Form, DialogResult> answer)
        {
            Assert.NotEqual(0, fixture.Start(MyTask.CMB_MP_U));
            using (Dialogs d = new Dialogs(answer))
            {
                fixture.Pick(key);
                return d.Seen;
            }
        }

        /// <summary>
        /// "Выполнить операцию" of the action's right-click menu; the plan form it reopens gets the
        /// answer (Cancel when none). The host's message loop then runs what the form left to it.
        /// </summary>
        private List<string> Execute(object action, Func<Form, DialogResult> answer = null)
        {
            using (Dialogs d = new Dialogs(answer ?? (form => DialogResult.Cancel)))
            {
                action.GetType().GetMethod("ExecuteMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(action, new object[] { null, EventArgs.Empty });
                Loop();
                return d.Seen;
            }
        }

        /// <summary>The start command (Стартовая) reopens the plan's form, which gets the answer; then the host's loop runs.</summary>
        private List<string> Restart(Func<Form, DialogResult> answer)
        {
            using (Dialogs d = new Dialogs(answer))
            {
                Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_START, 1));
                Loop();
                return d.Seen;
            }
        }

        [Fact]
        public void NewPlansParcelShowsItsBorderFromTheMapAndSavingWritesTheNumberToTheMap()
        {
            int key = Add(1000000002, 487000, 1309000, 30, 40, "9 16:52:010108:" + random.Next(1000, 9999));
            ClassMP_v09 mp = null;
            string line = null;
            string number = "МП-" + Guid.NewGuid().ToString("N");
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, form =>
            {
                mp = MSF.MP9;
                line = Fields(form).Items.Cast<ListViewItem>().Single(i => i.Text.StartsWith("Участок")).SubItems[1].Text;
                mp.Number = number;
                Press(form, "Сохранить");
                return DialogResult.OK;
            }));
            ClassParcel_v09 parcel = Assert.Single(mp.Parcels);
            Assert.Equal(1200, parcel.Area);
            Assert.Equal(5, Assert.Single(parcel.Border.Contours).Polygons[0].PointCount);
            Assert.Contains("1200 кв. м", line);
            // Saved: the plan keeps the border, the parcel's object carries the plan and its number.
            Assert.Equal(1200, Assert.Single(ClassMP_v09.Create(mp.GUID, string.Empty).Parcels).Area);
            Assert.Equal(mp.GUID.ToString(), Sem(key, 34010));
            Assert.Equal(number, Sem(key, 32905));
        }

        [Fact]
        public void SelectOnMapBringsTheSelectedParcelAndCadastralParcelIntoThePlan()
        {
            int key = Add(1000000002, 487200, 1309000, 30, 40);
            int second = Add(1000000002, 487300, 1309000, 10, 20);
            string number = "16:52:010109:" + random.Next(1000, 9999);
            int cad = Add(72351001, 487400, 1309000, 10, 10, "32900 " + number);
            ClassMP_v09 mp = null;
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, form =>
            {
                mp = MSF.MP9;
                return DialogResult.Cancel;
            }));
            Assert.Equal(new[] { "FormMegPlan_v09" }, Restart(form =>
            {
                Press(form, "Выбрать на карте");
                return DialogResult.Cancel;
            }));
            TMyActionSelectObjectsOnMap action = Assert.IsType<TMyActionSelectObjectsOnMap>(fixture.Task.FAction);
            utsExpPanAction.utsSetup((HPANACTION)fixture.Task.MapWindow.Action);
            fixture.Task.MapWindow.Select(new[] { second, cad });

            Assert.Equal(new[] { "FormMegPlan_v09" }, Execute(action));
            Assert.Same(mp, MSF.MP9);
            Assert.Equal(2, mp.Parcels.Count);
            ClassParcel_v09 added = mp.Parcels[1];
            Assert.Equal(200, added.Area);
            Assert.Equal(added.GUID.ToString(), Sem(second, 34005));
            Assert.Equal(mp.GUID.ToString(), Sem(second, 34011));
            Assert.Equal(mp.GUID.ToString(), Sem(second, 34010));
            Assert.Equal(number, Assert.Single(mp.Cadastrals).Number);
        }

        [Fact]
        public void ContoursFromTheMapAreAddedToTheParcelChosenInTheForm()
        {
            int key = Add(1000000002, 487600, 1309000, 30, 40);
            int c1 = Add(1000000002, 487700, 1309000, 10, 10);
            int c2 = Add(1000000002, 487800, 1309000, 10, 20);
            ClassMP_v09 mp = null;
            Assert.Equal(new[] { "FormMegPlan_v09" }, Pick(key, form =>
            {
                mp = MSF.MP9;
                return DialogResult.Cancel;
            }));
            Assert.Equal(new[] { "FormMegPlan_v09" }, Restart(form =>
            {
                Fields(form).Items.Cast<ListViewItem>().Single(i => i.Text.StartsWith("Участок")).Selected = true;
                Press(form, "Контуры с карты");
                return DialogResult.Cancel;
            }));
            ClassParcel_v09 parcel = Assert.Single(mp.Parcels);
            Assert.Equal(parcel.GUID, fixture.Task.StartForm.ObjGuid);
            TMyActionSelectContoursOnMap action = Assert.IsType<TMyActionSelectContoursOnMap>(fixture.Task.FAction);
            utsExpPanAction.utsSetup((HPANACTION)fixture.Task.MapWindow.Action);
            fixture.Pick(c1);
            fixture.Pick(c2);

            // A button of the form reopened after the execution starts its mode.
            Assert.Equal(new[] { "FormMegPlan_v09" }, Execute(action, form =>
            {
                Press(form, "Выбрать на карте");
                return DialogResult.Cancel;
            }));
            Assert.IsType<TMyActionSelectObjectsOnMap>(fixture.Task.FAction);
            Assert.Equal(3, parcel.Border.ContourCount);
            Assert.Equal(1500, parcel.Area);
            Assert.Equal(parcel.GUID.ToString(), Sem(c2, 34005));
            Assert.Equal(mp.GUID.ToString(), Sem(c2, 34011));
        }
    }
}
