/*
 * Exercises the host helper that the library's forms call, reached as Ach (the task's PACH),
 * against a live map. It reads and writes borders through plan, parcel, contour and multi-contour
 * ids held in object semantics. It turns selected objects into parcels, cadastral parcels, zones
 * and parts, and stamps plan numbers and GUIDs onto them. It builds, stores and closes the draft,
 * schema and geodesic layers of a saved plan. Each test adds its own objects at its own
 * coordinates, with ids from NewId, because the map is shared across the collection. The
 * constructor and Dispose together give every test a fresh temp folder and a cleared selection and
 * set of documents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using AppComHelper;
using MainDll;
using MainDll.general;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The map side of the library (PanAppComHelper.cs, .Selection, .BoundaryPlanLayers) as the library's forms reach it through
    /// IAppComHelper: borders, selections, semantics, cadastral parcels and the plan's layers.
    /// </summary>
    [Collection("task")]
    public class MapSideBorderTests : IDisposable
    {
        /// <summary>
        /// Classifier codes of the objects the tests add. Several tests rely on the helper telling
        /// these apart, for example a selected building that is never tagged for the plan.
        /// </summary>
        private const int Parcel = 1000000002, Part = 1000000012, Cadastral = 72351001, Building = 20000001, Zone = 41000000;
        /// <summary>
        /// One generator for the whole class, because Random instances made in quick succession can
        /// share a time-based seed and repeat their ids.
        /// </summary>
        private static readonly Random random = new Random();
        private readonly TaskFixture fixture;
        /// <summary>
        /// Captured before the constructor replaces MSF.TempPath, so that Dispose can put the
        /// original path back.
        /// </summary>
        private readonly string temp = MSF.TempPath;

        public MapSideBorderTests(TaskFixture fixture)
        {
            this.fixture = fixture;
            // The layers' files go to a temp folder of this test's own.
            MSF.TempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixrotor-layers-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        private IAppComHelper Ach
        {
            get { return fixture.Task.PACH; }
        }

        /// <summary>
        /// The documents, the selection and an open layer stay with the test that made them.
        /// </summary>
        public void Dispose()
        {
            // Closing a layer panel can open questions; each one gets Cancel, so Dispose is never
            // left waiting on a modal dialog.
            using (new Dialogs(form => DialogResult.Cancel))
            {
                // ToList copies the panels first, because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (FrmDraftSave panel in Application.OpenForms.OfType<FrmDraftSave>().ToList()) panel.Close();
            }
            MSF.MP9 = null;
            MSF.TP7 = null;
            MSF.Zones = null;
            // An empty key array clears the selection, so the next test's Select starts from
            // nothing.
            MapAccess.SetSelection(fixture.HMap, new int[0]);
            MSF.TempPath = temp;
        }

        private static int NewId()
        {
            // Ids from 100000000 upward have nine or ten digits, which makes a clash with another
            // test's id on the shared map unlikely.
            return random.Next(100000000, int.MaxValue);
        }

        /// <summary>Closed square ring of side size, from (x, y) towards smaller X and larger Y.</summary>
        private static ClassPolygon Ring(double x, double y, double size = 10, PointType type = PointType.Exist)
        {
            ClassPolygon ring = new ClassPolygon();
            // With x = 482000, y = 1303000 and size 10, the ring runs (482000,1303000),
            // (482000,1303010), (481990,1303010), (481990,1303000) and back. Its largest X is
            // therefore x, which the border tests check after a Shift.
            foreach (double[] p in new[] { new[] { x, y }, new[] { x, y + size }, new[] { x - size, y + size }, new[] { x - size, y }, new[] { x, y } })
            {
                ring.Points.Add(new ClassPoint(new DOUBLEPOINT(p[0], p[1])) { Type = type });
            }
            return ring;
        }

        /// <summary>An area object of the stand-in's map format with the ring at (x, y) and "CODE VALUE" semantics.</summary>
        private int Add(int excode, double x, double y, params string[] semantics)
        {
            // The text block fixture.AddObject reads: a header line with the class code, one "sem
            // CODE VALUE" line per semantic, then one "point" line for each of the ring's five
            // points.
            StringBuilder block = new StringBuilder("object 0 " + excode + " SQUARE IDDOUBLE2\n");
            foreach (string sem in semantics) block.Append("sem ").Append(sem).Append('\n');
            // The invariant culture writes the coordinates with a dot whatever the machine's
            // locale.
            foreach (ClassPoint p in Ring(x, y).Points) block.AppendFormat(CultureInfo.InvariantCulture, "point {0} {1}\n", p.Coord.X, p.Coord.Y);
            return fixture.AddObject(block.ToString());
        }

        private MapObject Obj(int key)
        {
            return MapAccess.GetMap(fixture.HMap).Find(key);
        }

        private static string Sem(MapObject obj, int code)
        {
            // Returns the first value under the code, or null when the object lacks it; the tests
            // use the null to assert that a semantic was not written.
            return obj.Semantics.Where(s => s.Key == code).Select(s => s.Value).FirstOrDefault();
        }

        private string Sem(int key, int code)
        {
            return Sem(Obj(key), code);
        }

        private void Select(params int[] keys)
        {
            // SetSelection returns how many objects it selected, so a smaller count means some key
            // was not found, and the test stops here.
            Assert.Equal(keys.Length, MapAccess.SetSelection(fixture.HMap, keys));
        }

        private static void Shift(ClassBorder border, double dx)
        {
            // PointInc(dx, 0) moves each point along X only, so a shift of 5 raises the largest X
            // from 482000 to 482005.
            foreach (ClassPolygon poly in border.Polys)
                foreach (ClassPoint p in poly.Points) p.Coord = p.Coord.PointInc(dx, 0);
        }

        private string Log()
        {
            // Returns an empty string when no log exists yet, so its Length still works as a
            // starting offset.
            return File.Exists(MSF.LogFile) ? File.ReadAllText(MSF.LogFile) : string.Empty;
        }

        /// <summary>A saved boundary plan, the current one, with parcel ":ЗУ1" of old points at (x, y).</summary>
        private ClassMP_v09 Plan(double x, double y)
        {
            // The number depends on x, so each test's plan differs; the SNILS matches the host
            // engineer's, as the boundary-plan pick requires.
            ClassMP_v09 mp = new ClassMP_v09 { Number = "МП " + x, Engine_SNILS = Ach.Enginer.ShotSnils };
            // The parcel's single contour is a ring of side 30 with OLD points; for x = 482700 it
            // spans X 482670 to 482700 and Y y to y + 30.
            mp.Parcels.Add(new ClassParcel_v09(mp, Guid.NewGuid())
            {
                Definition = ":ЗУ1",
                CadastralBlock = "16:52:010101",
                Border = new ClassBorder(new List<ClassContour> { new ClassContour(Ring(x, y, 30, PointType.OLD)) })
            });
            // Saved before it becomes current, so the asserts can reload it by GUID through
            // ClassMP_v09.Create and compare the stored layers.
            mp.Save();
            MSF.MP9 = mp;
            return mp;
        }

        /// <summary>
        /// Runs a layer job of the plan; FrmSelectOp is answered with choice (null: Cancel), the
        /// question "schematically?" with No. Returns the job's result; seen gets the dialogs.
        /// </summary>
        private bool Layer(Func<ClassMP_v09, bool> job, int? choice, List<string> seen = null)
        {
            using (Dialogs d = new Dialogs(form =>
            {
                FrmSelectOp op = form as FrmSelectOp;
                if (op == null) return DialogResult.No;
                if (choice == null) return DialogResult.Cancel;
                // op.result carries the choice the layer job reads (the tests use 0, 1 and 2), and
                // it is set together with a scale of 500 on A4 portrait paper.
                op.result = choice.Value;
                op.scale = 500;
                op.paperSize = CustomPaperSize.A4;
                op.paperOrientation = CustomPaperOrientation.Portrait;
                return DialogResult.OK;
            }))
            {
                // The job gets the current plan, so Plan must run before Layer.
                bool done = job(MSF.MP9);
                if (seen != null) seen.AddRange(d.Seen);
                return done;
            }
        }

        /// <summary>The layer's site file in the temp folder as the stand-in reads it.</summary>
        private MapDoc Site(string type)
        {
            // The path is TempPath plus the layer type plus ".sit", and the file is read with the
            // main map's classifier, so semantic 9 and the object classes can be checked.
            MapDoc site = MapDoc.Read(Path.Combine(MSF.TempPath, type + ".sit"), MapAccess.GetMap(fixture.HMap).Classifier);
            Assert.NotNull(site);
            return site;
        }

        /// <summary>Ends the open layer with a button of its panel as the user does; returns the dialogs of the restart.</summary>
        private List<string> EndLayer(string button)
        {
            // Single fails unless exactly one layer panel is open.
            FrmDraftSave panel = Application.OpenForms.OfType<FrmDraftSave>().Single();
            using (Dialogs d = new Dialogs(form => DialogResult.Cancel))
            {
                // The button is found by its text, so the captions passed in must match the
                // panel's labels exactly.
                panel.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                return d.Seen;
            }
        }

        private IEnumerable<string> Sites()
        {
            // Only file names are returned, in the map's own order, so a path under TempPath
            // compares as "draft.sit" or "user.sit".
            return MapAccess.GetMap(fixture.HMap).Sites.Select(site => Path.GetFileName(site.Path));
        }

        /// <summary>The layer's panel is gone, the main map editable again with only these user maps open.</summary>
        private void AssertLayerClosed(string type, params string[] sites)
        {
            Assert.Empty(Application.OpenForms.OfType<FrmDraftSave>());
            // HSite 0 and an empty typemap mean the task holds no current layer.
            Assert.Equal(0, fixture.Task.HSite);
            Assert.Equal(string.Empty, fixture.Task.typemap);
            // Both flags are back to 1 on the main map; while a layer is open, the tests see them
            // at 0.
            Assert.Equal(1, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));
            Assert.Equal(1, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
            Assert.Equal(sites, Sites());
            // Ending the layer must also delete its site file from the temp folder.
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, type + ".sit")));
        }

        [Fact]
        public void BorderIsReadByThePlanGuidAndWrittenBackByContourGuid()
        {
            Guid mp = Guid.NewGuid(), parcel = Guid.NewGuid(), contour = Guid.NewGuid();
            // key carries the plan, parcel and contour GUIDs, while copy shares only the contour
            // GUID. GetBorder by plan GUID reads only key, and after SetBorder, copy no longer
            // exists.
            int key = Add(Parcel, 482000, 1303000, "34011 " + mp, "34005 " + parcel, "34007 " + contour);
            int copy = Add(Parcel, 482100, 1303000, "34007 " + contour);

            ClassBorder border = Ach.GetBorder(ObjType.Parcel, mp, parcel, Guid.Empty);
            ClassContour read = Assert.Single(border.Contours);
            Assert.Equal(contour, read.GUID);
            // Five points, because the closed ring repeats its first point at the end.
            Assert.Equal(5, read.Polygons[0].PointCount);

            // The contour moved by 5 m, and a contour the map has no object for yet.
            Shift(border, 5);
            // A new contour whose GUID no map object holds yet, so SetBorder must create an object
            // for it.
            ClassContour added = new ClassContour(Ring(482200, 1303000));
            border.Contours.Add(added);
            Ach.SetBorder(ObjType.Parcel, mp, parcel, Guid.Empty, border);

            // The stored ring moved by 5, from a largest X of 482000 to 482005.
            Assert.Equal(482005, Obj(key).Subjects[0].Max(p => p.X));
            Assert.Null(Obj(copy));
            MapObject created = MapAccess.GetMap(fixture.HMap).Objects.Single(o => Sem(o, 34007) == added.GUID.ToString());
            Assert.Equal(parcel.ToString(), Sem(created, 34005));
            Assert.Equal(mp.ToString(), Sem(created, 34011));
            // The created object gets the parcel and plan GUIDs and the contour's five points.
            Assert.Equal(5, created.Subjects[0].Count);

            // By the parcel's id: a new contour gets the id in 34009, the plan's objects keep its GUID.
            ClassContour byId = new ClassContour(Ring(482300, 1303000));
            border.Contours.Add(byId);
            // The id string replaces the plan GUID here: only the new contour's object gets 34009,
            // and key keeps the plan GUID in 34011.
            Ach.SetBorder(ObjType.Parcel, "ЗУ-9", parcel, Guid.Empty, border);
            Assert.Equal("ЗУ-9", Sem(MapAccess.GetMap(fixture.HMap).Objects.Single(o => Sem(o, 34007) == byId.GUID.ToString()), 34009));
            Assert.Equal(mp.ToString(), Sem(key, 34011));
        }

        [Fact]
        public void BorderReadByIdGathersTheParcelsObjectsAndStampsTheIdOnThem()
        {
            Guid parcel = Guid.NewGuid();
            int a = Add(Parcel, 482000, 1303100, "34005 " + parcel);
            int b = Add(Parcel, 482050, 1303100, "34005 " + parcel);
            // This object also has 34006, which marks it as part of a sub-parcel, so the border
            // read by id leaves it out and does not stamp it.
            int part = Add(Parcel, 482100, 1303100, "34005 " + parcel, "34006 " + Guid.NewGuid());

            ClassBorder border = Ach.GetBorder(ObjType.Parcel, "ЗУ-7", parcel, Guid.Empty);

            // Two contours, from a and b; part is skipped and receives no id in 34009.
            Assert.Equal(2, border.ContourCount);
            Assert.Equal("ЗУ-7", Sem(a, 34009));
            Assert.Equal("ЗУ-7", Sem(b, 34009));
            Assert.Null(Sem(part, 34009));
        }

        [Fact]
        public void MultiContourIsReadAndWrittenByItsIdSemantic()
        {
            int id = NewId();
            // Semantic 34200 holds the multi-contour id that GetMultiContour looks up.
            int key = Add(Parcel, 482000, 1303200, "34200 " + id);
            ClassBorder border = Ach.GetMultiContour(id, ObjType.Parcel, -1);
            Assert.Equal(5, Assert.Single(border.Contours).Polygons[0].PointCount);
            Shift(border, 5);
            Ach.SetMultiContour(id, border, ObjType.Parcel, -1);
            Assert.Equal(482005, Obj(key).Subjects[0].Max(p => p.X));

            // Child objects: one map object per contour, by id, part index and contour position;
            // written again, the same objects are updated.
            ClassBorder child = new ClassBorder(new List<ClassContour> { new ClassContour(Ring(482100, 1303200)), new ClassContour(Ring(482150, 1303200)) });
            // Part index 3 is passed on both writes; the second write, made after the shift, must
            // update the objects the first one created.
            Ach.SetMultiContour(id, child, ObjType.ChildObjectParcel, 3);
            Shift(child, 5);
            Ach.SetMultiContour(id, child, ObjType.ChildObjectParcel, 3);
            List<MapObject> made = MapAccess.GetMap(fixture.HMap).Objects.Where(o => Sem(o, 34300) == id.ToString()).ToList();
            Assert.Equal(new[] { "0", "1" }, made.Select(o => Sem(o, 34002)));
            // 34001 holds the part index passed in, and 34002 holds each contour's position (0 and
            // 1).
            Assert.All(made, o => Assert.Equal("3", Sem(o, 34001)));
            // Each object moved by 5 in the second write: 482100 became 482105 and 482150 became
            // 482155, listed in contour order.
            Assert.Equal(new[] { 482105d, 482155d }, made.Select(o => o.Subjects[0].Max(p => p.X)));
        }

        [Fact]
        public void TwoObjectsWithOneIdAreLoggedAndGiveAnEmptyBorder()
        {
            int id = NewId();
            int a = Add(Parcel, 482000, 1303300, "34200 " + id);
            Add(Parcel, 482050, 1303300, "34200 " + id);
            // Two contours of one zone group.
            Add(Zone, 482100, 1303300, "34301 " + id, "34001 4");
            Add(Zone, 482150, 1303300, "34301 " + id, "34001 4");
            // Two objects share the id, so the read and the write each report the clash once. The
            // zone message comes from the child read with index 4, which matches "34001 4" on both
            // zones.
            string twice = string.Format("Ошибка объекта с ID = {0}: количество объектов на карте = 2", id);
            string group = string.Format("Ошибка у объекта Зона (ZONES = {0}, OBJECT = 4): может быть только 1 (один) контур.\nКонтуров на карте = 2", id);
            // OK closes each message box, and d.Seen keeps them in the order shown.
            using (Dialogs d = new Dialogs(form => DialogResult.OK))
            {
                Assert.True(Ach.GetMultiContour(id, ObjType.Parcel, -1).Empty);
                // This write is refused: a still has its largest X at 482000, as asserted below.
                Ach.SetMultiContour(id, new ClassBorder(new List<ClassContour> { new ClassContour(Ring(0, 0)) }), ObjType.Parcel, -1);
                Assert.True(Ach.GetMultiContour(id, ObjType.ChildObjectParcel, 4).Empty);
                Assert.Equal(new[] { "MessageBox: " + twice, "MessageBox: " + twice, "MessageBox: " + group }, d.Seen);
            }
            Assert.Equal(482000, Obj(a).Subjects[0].Max(p => p.X));
            // The same messages are also appended to the log.
            Assert.Contains(twice, Log());
            Assert.Contains(group, Log());
        }

        [Fact]
        public void SelectedParcelAndCadastralObjectsJoinTheCurrentPlan()
        {
            // A fresh plan is made current, so GetSelectObjects adds to it.
            ClassMP_v09 mp = new ClassMP_v09();
            MSF.MP9 = mp;
            string number = "16:52:0303:" + NewId();
            int parcel = Add(Parcel, 482000, 1303400);
            // The number goes in 32900 and the area 750 in 32902. The "/1" object is not selected,
            // yet it becomes sub-cadastral 1 of this cadastral parcel because it shares the
            // number.
            int cad = Add(Cadastral, 482100, 1303400, "32900 " + number, "32902 750");
            Add(Cadastral, 482100, 1303400, "32900 " + number + "/1");
            Select(parcel, cad);
            ProgressBar bar = new ProgressBar();

            Ach.GetSelectObjects(bar);
            // The bar ends at 2, the count of selected objects.
            Assert.Equal(2, bar.Value);
            ClassParcel_v09 p = Assert.Single(mp.Parcels);
            Assert.Equal(Sem(parcel, 34005), p.GUID.ToString());
            // The parcel object gets the new parcel's GUID in 34005 and the plan's GUID in 34011.
            Assert.Equal(mp.GUID.ToString(), Sem(parcel, 34011));
            ClassCadastral c = Assert.Single(mp.Cadastrals);
            Assert.Equal(number, c.Number);
            Assert.Equal(750, c.Area);
            Assert.Equal(ParcelType.SingleContour, c.Type);
            Assert.Single(c.Border.Contours);
            Assert.Equal(1, Assert.Single(c.SubCadastrals).Number);

            // Selected again: nothing is added twice.
            Ach.GetSelectObjects(bar);
            Assert.Single(mp.Parcels);
            Assert.Single(mp.Cadastrals);
        }

        [Fact]
        public void SelectedCadastralParcelsBecomeParentsOfEachTechnicalPlan()
        {
            string number = "16:52:0505:" + NewId();
            // Three objects with one number: plain, with " (2)" after it, and with "/1" after it.
            // Each plan type below still gets one single-contour parent with one contour.
            int whole = Add(Cadastral, 482000, 1303500, "32900 " + number);
            int second = Add(Cadastral, 482050, 1303500, "32900 " + number + " (2)");
            int part = Add(Cadastral, 482000, 1303500, "32900 " + number + "/1");
            Select(whole, second, part);
            ClassTP tp = new ClassTP();
            ClassTP_v06 tp6 = new ClassTP_v06();
            ClassTP_v07 tp7 = new ClassTP_v07();

            // The same selection goes through the ref overload for each of the three
            // technical-plan classes.
            Ach.GetSelectParents(ref tp);
            Ach.GetSelectParents(ref tp6);
            Ach.GetSelectParents(ref tp7);

            foreach (List<ClassCadastral> parents in new[] { tp.Parents, tp6.Parents, tp7.Parents })
            {
                ClassCadastral parent = Assert.Single(parents);
                Assert.Equal(number, parent.Number);
                Assert.Equal(ParcelType.SingleContour, parent.Type);
                Assert.Single(parent.Border.Contours);
            }
        }

        [Fact]
        public void SelectedContoursAreTaggedForThePlanAndReturned()
        {
            Guid mp = Guid.NewGuid(), parcel = Guid.NewGuid();
            // fresh carries only a part GUID in 34006, own already has this parcel's GUID in
            // 34005, and building belongs to another class.
            int fresh = Add(Parcel, 482000, 1303600, "34006 " + Guid.NewGuid());
            int own = Add(Parcel, 482050, 1303600, "34005 " + parcel);
            int building = Add(Building, 482100, 1303600);
            Select(fresh, own, building);

            // Only fresh is returned and tagged with contour, plan and parcel GUIDs, and its 34006
            // is removed. Neither own nor building gets 34011.
            ClassContour contour = Assert.Single(Ach.GetSelectContours(ObjType.Parcel, mp, parcel, Guid.Empty));

            Assert.Equal(contour.GUID.ToString(), Sem(fresh, 34007));
            Assert.Equal(mp.ToString(), Sem(fresh, 34011));
            Assert.Equal(parcel.ToString(), Sem(fresh, 34005));
            Assert.Null(Sem(fresh, 34006));
            Assert.Null(Sem(own, 34011));
            Assert.Null(Sem(building, 34011));
        }

        [Fact]
        public void ContourOfAnotherPlanIsTakenOnlyOnYesAndCancelChangesNothing()
        {
            Guid mp = Guid.NewGuid(), parcel = Guid.NewGuid(), other = Guid.NewGuid();
            // foreign belongs to another parcel, so taking it needs a question; fresh belongs to
            // none.
            int foreign = Add(Parcel, 482000, 1303700, "34005 " + other);
            int fresh = Add(Parcel, 482050, 1303700);
            Select(foreign, fresh);
            // The lambda reads answer at each tick, so changing it between calls changes the reply
            // to the next question.
            DialogResult answer = DialogResult.Cancel;
            using (Dialogs d = new Dialogs(form => answer))
            {
                // On Cancel the whole pick fails: it returns null and fresh is not tagged.
                Assert.Null(Ach.GetSelectContours(ObjType.Parcel, mp, parcel, Guid.Empty));
                Assert.Null(Sem(fresh, 34011));

                answer = DialogResult.No;
                // On No, foreign is skipped and keeps its own parcel, while fresh is taken.
                Assert.Single(Ach.GetSelectContours(ObjType.Parcel, mp, parcel, Guid.Empty));
                Assert.Equal(parcel.ToString(), Sem(fresh, 34005));
                Assert.Equal(other.ToString(), Sem(foreign, 34005));

                // On Yes, foreign is moved to this parcel.
                answer = DialogResult.Yes;
                Assert.Single(Ach.GetSelectContours(ObjType.Parcel, mp, parcel, Guid.Empty));
                Assert.Equal(parcel.ToString(), Sem(foreign, 34005));

                // One question per call, three calls in all, each naming foreign's key.
                Assert.Equal(3, d.Seen.Count);
                Assert.All(d.Seen, s => Assert.StartsWith("MessageBox: Объект с номером на карте " + foreign + "уже входит в состав другого Межевого плана", s));
            }
        }

        [Fact]
        public void ClearingAnObjectOrPartRemovesItsLinksFromTheMap()
        {
            Guid obj = Guid.NewGuid(), sub = Guid.NewGuid();
            // whole has object, plan and contour links. ofPart shares the object GUID but also has
            // a part GUID, and other belongs to another object.
            int whole = Add(Parcel, 482000, 1303800, "34005 " + obj, "34011 " + Guid.NewGuid(), "34007 " + Guid.NewGuid());
            int ofPart = Add(Parcel, 482050, 1303800, "34005 " + obj, "34006 " + sub);
            int other = Add(Parcel, 482100, 1303800, "34005 " + Guid.NewGuid());

            // Clearing by object GUID strips whole of every semantic, while ofPart keeps its part
            // link.
            Ach.CleareObject(obj, Guid.Empty, Guid.Empty);
            Assert.Empty(Obj(whole).Semantics);
            Assert.Equal(sub.ToString(), Sem(ofPart, 34006));

            // Clearing by part GUID strips ofPart entirely, and other keeps its link.
            Ach.CleareObject(Guid.Empty, sub, Guid.Empty);
            Assert.Empty(Obj(ofPart).Semantics);
            Assert.NotNull(Sem(other, 34005));
        }

        [Fact]
        public void SelectedZoneObjectsBecomeContoursOfTheZone()
        {
            MSF.Zones = new ClassZones { ID = NewId() };
            ClassZone zone = new ClassZone { Index = 2 };
            // a already holds a set id of 99, index 5 and position 7. b holds nothing, and other
            // is a parcel that the zone pick must ignore.
            int a = Add(Zone, 482000, 1303900, "34301 99", "34001 5", "34002 7");
            int b = Add(Zone, 482050, 1303900);
            int other = Add(Parcel, 482100, 1303900);
            Select(a, b, other);

            Ach.GetSelectObjects(ref zone);

            Assert.Equal(2, zone.Border.ContourCount);
            // Each code now holds a single value: the set's id, the zone index 2 and position 0.
            // The old values are replaced, not kept beside the new ones.
            Assert.Equal(new[] { MSF.Zones.ID.ToString() }, Obj(a).Semantics.Where(s => s.Key == 34301).Select(s => s.Value));
            Assert.Equal(new[] { "2" }, Obj(a).Semantics.Where(s => s.Key == 34001).Select(s => s.Value));
            Assert.Equal(new[] { "0" }, Obj(a).Semantics.Where(s => s.Key == 34002).Select(s => s.Value));
            Assert.Equal("1", Sem(b, 34002));
            Assert.Null(Sem(other, 34301));
        }

        [Fact]
        public void SelectedZoneObjectsBecomeZonesOfTheSetWithTheirBordersSaved()
        {
            int id = NewId();
            MSF.Zones = new ClassZones { ID = id };
            // The index 9 on a is replaced by its position in the set, 0.
            int a = Add(Zone, 482000, 1304000, "34001 9");
            int b = Add(Zone, 482050, 1304000);
            int parcel = Add(Parcel, 482100, 1304000);
            Select(a, b);

            Ach.GetSelectObjects();

            Assert.Equal(2, MSF.Zones.Zones.Count);
            int[] keys = { a, b };
            for (int i = 0; i < keys.Length; i++)
            {
                ClassZone zone = MSF.Zones.Zones[i];
                // Each zone's GUID is also written to its object's 34007, in selection order.
                Assert.Equal(Sem(keys[i], 34007), zone.GUID.ToString());
                Assert.Equal(new[] { i.ToString() }, Obj(keys[i]).Semantics.Where(s => s.Key == 34001).Select(s => s.Value));
                Assert.Equal(id.ToString(), Sem(keys[i], 34301));
                Assert.Single(zone.Border.Contours);
            }
            // Both zones are saved to tzoneitem under the set's id.
            Assert.Equal(2, MSF.SelectInt32("select count(*) from tzoneitem where ZONES_ID = :0", id));

            // An object outside the zone layer is refused.
            int hObj = MapAccess.mapCreateObject(fixture.HMap);
            try
            {
                MapAccess.mapSeekSiteObject(fixture.HMap, fixture.HMap, hObj, parcel);
                // A parcel is refused: the set still has two zones, and the parcel gets no 34301.
                Assert.False(Ach.ZoneAppendSemantic(Guid.NewGuid(), hObj));
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
            Assert.Equal(2, MSF.Zones.Zones.Count);
            Assert.Null(Sem(parcel, 34301));
        }

        [Fact]
        public void SelectedPartObjectsBecomePartsOfTheParcel()
        {
            ClassMP_v09 mp = new ClassMP_v09();
            ClassParcel_v09 parcel = new ClassParcel_v09(mp, Guid.NewGuid());
            int part = Add(Part, 482000, 1304100);
            int other = Add(Parcel, 482050, 1304100);
            Select(part, other);

            Ach.GetSelectSubObjects(ref parcel);
            // The second call with the same selection must not add the part twice.
            Ach.GetSelectSubObjects(ref parcel);

            ClassSubParcel_v09 sub = Assert.Single(parcel.SubParcels);
            Assert.Same(parcel, sub.Parcel);
            Assert.Equal(Sem(part, 34006), sub.GUID.ToString());
            Assert.Equal(parcel.GUID.ToString(), Sem(part, 34005));
            // The part's object gets the sub-parcel, parcel and plan GUIDs, while the parcel-class
            // object gets nothing.
            Assert.Equal(mp.GUID.ToString(), Sem(part, 34011));
            Assert.Null(Sem(other, 34006));
        }

        [Fact]
        public void SemanticsOfAnObjectAreWrittenToTheMap()
        {
            int key = Add(Parcel, 482000, 1304200);
            Guid guid = Guid.NewGuid(), obj = Guid.NewGuid(), sub = Guid.NewGuid(), contour = Guid.NewGuid();
            int hObj = MapAccess.mapCreateObject(fixture.HMap);
            try
            {
                MapAccess.mapSeekSiteObject(fixture.HMap, fixture.HMap, hObj, key);
                // The GUIDs go to 34010, 34005, 34006 and 34007 in the order of the arguments.
                Ach.SetSemantic(hObj, ObjType.PARCEL, guid, obj, sub, contour);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
            Assert.Equal(guid.ToString(), Sem(key, 34010));
            Assert.Equal(obj.ToString(), Sem(key, 34005));
            Assert.Equal(sub.ToString(), Sem(key, 34006));
            Assert.Equal(contour.ToString(), Sem(key, 34007));
        }

        [Fact]
        public void BoundaryPlanNumberAndGuidAreWrittenToItsParcelObjects()
        {
            ClassMP_v09 mp = new ClassMP_v09 { Number = "МП-1" };
            ClassParcel_v09 parcel = new ClassParcel_v09(mp, Guid.NewGuid());
            mp.Parcels.Add(parcel);
            int key = Add(Parcel, 482000, 1304300, "34005 " + parcel.GUID);

            // The plan's number goes to 32904 and its GUID to 34010 on every object holding one of
            // its parcels' GUIDs.
            Ach.UpdateMPGUID(mp);
            Assert.Equal("МП-1", Sem(key, 32904));
            Assert.Equal(mp.GUID.ToString(), Sem(key, 34010));

            mp.Number = "МП-2";
            // A rename writes the new number to 32905, while the technical plan below keeps its
            // name in 32904.
            Ach.UpdateMPName(mp);
            Assert.Equal("МП-2", Sem(key, 32905));
        }

        [Fact]
        public void TechnicalPlanNumberAndGuidAreWrittenToItsObjects()
        {
            Guid building = Guid.NewGuid();
            ClassTP_v07 tp = new ClassTP_v07(Guid.NewGuid()) { Number = "16:52:010101:1" };
            tp.AddObject(new ClassBuilding_v07(building));
            // The building's object is linked to the plan's object by its GUID in 34005.
            int key = Add(Building, 482000, 1304400, "34005 " + building);

            Ach.UpdateTPGUID(tp);
            Assert.Equal("16:52:010101:1", Sem(key, 32904));
            Assert.Equal(tp.GUID.ToString(), Sem(key, 34010));

            tp.Number = "16:52:010101:2";
            Ach.UpdateTPName(tp);
            Assert.Equal("16:52:010101:2", Sem(key, 32904));
        }

        [Fact]
        public void CadastralParcelIsGatheredFromItsNumberedContoursWithItsParts()
        {
            string number = "16:52:0404:" + NewId();
            // Numbers followed by "(1)" and "(2)" become two contours, and "/3" becomes part 3.
            Add(Cadastral, 482000, 1304500, "32900 " + number + "(1)");
            Add(Cadastral, 482050, 1304500, "32900 " + number + "(2)");
            Add(Cadastral, 482000, 1304500, "32900 " + number + "/3");

            // The call without _v06 returns null for this number; the _v06 call gathers the
            // parcel.
            Assert.Null(Ach.GetCadastarlMultyContour(number));
            ClassCadastral cad = Ach.GetCadastarlMultyContour_v06(number);
            Assert.Equal(number, cad.Number);
            Assert.Equal(ParcelType.MultiContour, cad.Type);
            Assert.Equal(2, cad.Border.ContourCount);
            ClassSubCadastral part = Assert.Single(cad.SubCadastrals);
            Assert.Equal(3, part.Number);
            Assert.Single(part.Border.Contours);

            // A plan that holds the number already gets nothing.
            MSF.MP9 = new ClassMP_v09();
            MSF.MP9.Cadastrals.Add(cad);
            Assert.Null(Ach.GetCadastarlMultyContour_v06(number));
        }

        [Fact]
        public void SelectingOnTheMapStartsTheTasksSelectActions()
        {
            // Starts the select action, marks the start form as selecting, and installs the action
            // in the map window.
            Ach.SelectObjectsOnMap();
            Assert.True(fixture.Task.StartForm.IsSelect);
            Assert.IsType<TMyActionSelectObjectsOnMap>(fixture.Task.FAction);
            Assert.Same(fixture.Task.FAction, ((HPANACTION)fixture.Task.MapWindow.Action).action);

            ClassStartForm sf = new ClassStartForm { ObjGuid = Guid.NewGuid() };
            // The start form passed in becomes the task's own, and the contour action replaces the
            // select action.
            Ach.SelectContoursOnMap(sf);
            Assert.Same(sf, fixture.Task.StartForm);
            Assert.IsType<TMyActionSelectContoursOnMap>(fixture.Task.FAction);
            Assert.Same(fixture.Task.FAction, ((HPANACTION)fixture.Task.MapWindow.Action).action);
        }

        [Fact]
        public void DraftIsBuiltOnItsSiteAndStoredInThePlanOnSave()
        {
            ClassMP_v09 mp = Plan(482500, 1305000);
            // A user map open with the main one is put aside while the layer is edited.
            CREATESITE parm = new CREATESITE { MapName = "user" };
            // A user map opened beside the main one: while the draft is open only draft.sit is
            // listed, and when the layer ends user.sit is back.
            int user = MapAccess.mapCreateAndAppendSite(fixture.HMap, Path.Combine(MSF.TempPath, "user.sit"), MapAccess.netGetMapPath(fixture.HMap) + "sample.rsc", ref parm);
            Assert.NotEqual(0, user);
            List<string> seen = new List<string>();
            // Choice 0 builds the draft; the only dialog is FrmSelectOp.
            Assert.True(Layer(Ach.CreateDraftMP, 0, seen));
            Assert.Equal(new[] { "FrmSelectOp" }, seen);
            Assert.Equal(new[] { "draft.sit" }, Sites());

            MapDoc draft = Site("draft");
            // The ring has four distinct corners; the draft holds four objects of class 40103001
            // and four point objects, plus a title ":ЗУ1".
            Assert.Equal(4, draft.Objects.Count(o => o.Excode == 40103001));
            Assert.Equal(4, draft.Objects.Count(o => o.Local == OBJLOCAL.POINT));
            Assert.Contains(draft.Objects, o => o.Local == OBJLOCAL.TITLE && Sem(o, 9) == ":ЗУ1");
            Assert.Equal("draft", fixture.Task.typemap);
            // The main map can be neither edited nor viewed while the layer is open.
            Assert.Equal(0, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));
            Assert.Equal(0, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
            // The file's bytes are read before Save, then compared with the plan in memory and
            // with the plan reloaded from storage.
            byte[] file = File.ReadAllBytes(Path.Combine(MSF.TempPath, "draft.sit"));

            // Save closes the layer and reopens the plan form, which Cancel closes.
            Assert.Equal(new[] { "FormMegPlan_v09" }, EndLayer("Сохранить"));
            Assert.Equal(file, mp.Draft.Sit);
            Assert.Equal(file, ClassMP_v09.Create(mp.GUID, string.Empty).Draft.Sit);
            AssertLayerClosed("draft", "user.sit");
            // The user map is closed so that it does not stay open for later tests.
            MapAccess.mapCloseSiteForMap(fixture.HMap, MapAccess.mapGetSiteIdent(fixture.HMap, 1));
        }

        [Fact]
        public void SchemaCopiesTheSavedDraftsLinesAndTitlesAndIsDroppedOnCancel()
        {
            ClassMP_v09 mp = Plan(482600, 1305000);
            // The schema is built from a saved draft, so the draft is made and saved first.
            Assert.True(Layer(Ach.CreateDraftMP, 0));
            EndLayer("Сохранить");

            List<string> seen = new List<string>();
            Assert.True(Layer(Ach.CreateSchemaMP, 0, seen));
            // Building the schema opens no dialog.
            Assert.Empty(seen);
            MapDoc schema = Site("schema");
            Assert.Equal(4, schema.Objects.Count(o => o.Excode == 40103001));
            Assert.Contains(schema.Objects, o => Sem(o, 9) == ":ЗУ1");
            // Titles for the parcel and for the block number are both copied.
            Assert.Contains(schema.Objects, o => Sem(o, 9) == "16:52:010101");
            // Neither point objects nor objects of class 40101003 reach the schema.
            Assert.DoesNotContain(schema.Objects, o => o.Local == OBJLOCAL.POINT || o.Excode == 40101003);
            // The draft's site file is not left in the temp folder while the schema is open.
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));
            Assert.Equal("schema", fixture.Task.typemap);
            Assert.Equal(0, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));

            Assert.Equal(new[] { "FormMegPlan_v09" }, EndLayer("Отмена"));
            // Cancel stores nothing, either in memory or in the saved plan.
            Assert.Null(mp.Schema);
            Assert.Null(ClassMP_v09.Create(mp.GUID, string.Empty).Schema);
            AssertLayerClosed("schema");
        }

        [Fact]
        public void GeodesicLayerDrawsTheNetworkAndTheShortestTieAndIsStoredOnSave()
        {
            ClassMP_v09 mp = Plan(482700, 1305000);
            // One strong survey point and one plain point, both 40 east of the ring's X edge.
            mp.Geodesics = new List<ClassGeodesic>
            {
                new ClassGeodesic { PName = "ОМЗ 1", Strong = true, Survey = true, OrdX = 482740, OrdY = 1305000 },
                new ClassGeodesic { PName = "т 2", OrdX = 482740, OrdY = 1305050 }
            };
            Assert.True(Layer(Ach.CreateDraftMP, 0));
            EndLayer("Сохранить");

            Assert.True(Layer(Ach.CreateGeodesicMP, 0));
            MapDoc geo = Site("geodesic");
            Assert.Single(geo.Objects, o => o.Excode == 40120);
            Assert.Single(geo.Objects, o => o.Excode == 40110);
            Assert.Single(geo.Objects, o => o.Excode == 40220);
            // A tie from the survey station to each boundary point, the draft copied in full.
            Assert.Equal(5, geo.Objects.Count(o => o.Excode == 40230));
            Assert.Equal(4, geo.Objects.Count(o => o.Excode == 40103001));
            // The shortest tie runs from the survey point (482740,1305000) to the corner
            // (482700,1305000), a distance of 40, labelled with F2 in the current culture.
            Assert.Contains(geo.Objects, o => o.Local == OBJLOCAL.TITLE && Sem(o, 9) == 40d.ToString("F2"));
            Assert.Equal(0, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));
            byte[] file = File.ReadAllBytes(Path.Combine(MSF.TempPath, "geodesic.sit"));

            Assert.Equal(new[] { "FormMegPlan_v09" }, EndLayer("Сохранить"));
            // The bytes read before Save are the ones stored as the plan's geodesic layer.
            Assert.Equal(file, ClassMP_v09.Create(mp.GUID, string.Empty).Geodesic.Sit);
            AssertLayerClosed("geodesic");
        }

        [Fact]
        public void SavedDraftIsReopenedAsStoredRebuiltOnRequestAndOnlyRecountedOnRecount()
        {
            ClassMP_v09 mp = Plan(482800, 1305000);
            Assert.True(Layer(Ach.CreateDraftMP, 0));
            EndLayer("Сохранить");
            // The border moves 100 along X after the save, while the stored draft keeps the old
            // coordinates.
            Shift(mp.Parcels[0].Border, 100);

            Assert.True(Layer(Ach.CreateDraftMP, 1));
            // Choice 1 reopens the stored draft, whose largest X is still 482800.
            Assert.Equal(482800, Site("draft").Objects.Where(o => o.Excode == 40103001).Max(o => o.Subjects[0].Max(p => p.X)));
            EndLayer("Отмена");

            Assert.True(Layer(Ach.CreateDraftMP, 0));
            // Choice 0 rebuilds from the moved border, so the largest X becomes 482900.
            Assert.Equal(482900, Site("draft").Objects.Where(o => o.Excode == 40103001).Max(o => o.Subjects[0].Max(p => p.X)));
            EndLayer("Отмена");

            // Choice 2 returns false and leaves no layer open.
            Assert.False(Layer(Ach.CreateDraftMP, 2));
            AssertLayerClosed("draft");
        }

        [Fact]
        public void LayersAreRefusedOnACancelledChoiceWithoutCertificateOrWithoutASavedDraft()
        {
            ClassMP_v09 mp = Plan(482900, 1305000);
            int logged = Log().Length;
            // A cancelled choice refuses the draft. The schema and the geodesic layer fail for
            // lack of a saved draft and log their errors.
            Assert.False(Layer(Ach.CreateDraftMP, null));
            Assert.False(Layer(Ach.CreateSchemaMP, 0));
            Assert.False(Layer(Ach.CreateGeodesicMP, 0));
            string log = Log().Substring(logged);
            Assert.Contains("Ошибка CreateSchemaMP: Ошибка файлов \"Чертежа\"", log);
            Assert.Contains("Ошибка CreateGeodesicMP: Ошибка файлов \"Чертежа\"", log);

            // Without a certificate nothing is built, and a user map open with the main one stays.
            CREATESITE parm = new CREATESITE { MapName = "user" };
            MapAccess.mapCreateAndAppendSite(fixture.HMap, Path.Combine(MSF.TempPath, "user.sit"), MapAccess.netGetMapPath(fixture.HMap) + "sample.rsc", ref parm);
            // The engineer's certificate is cleared through reflection and put back in finally, so
            // later tests keep it.
            PropertyInfo cert = typeof(ClassEngine).GetProperty("X509Cert");
            X509Certificate2 own = Ach.Enginer.X509Cert;
            cert.SetValue(Ach.Enginer, null);
            try
            {
                Assert.False(Layer(Ach.CreateDraftMP, 0));
                Assert.False(Layer(Ach.CreateSchemaMP, 0));
                Assert.False(Layer(Ach.CreateGeodesicMP, 0));
            }
            finally
            {
                cert.SetValue(Ach.Enginer, own);
            }
            // No refused job stores a draft.
            Assert.Null(mp.Draft);
            // Each layer type leaves no site file behind, and the user map stays open beside the
            // main one.
            AssertLayerClosed("draft", "user.sit");
            AssertLayerClosed("schema", "user.sit");
            AssertLayerClosed("geodesic", "user.sit");
            MapAccess.mapCloseSiteForMap(fixture.HMap, MapAccess.mapGetSiteIdent(fixture.HMap, 1));
        }
    }
}
