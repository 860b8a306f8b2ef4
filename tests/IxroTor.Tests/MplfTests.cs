/*
 * Builds objects on the fixture's map from text blocks and checks how MPLF reads them into
 * ClassBorder contours and writes them back. It also checks the excode lookup, the rejection of
 * paths with too few points, and the merge, divide and clip commands. Handle opens an object
 * handle by key that must be freed with mapFreeObject. NewObjects takes every object whose key is
 * above the LastKey read before an operation as that operation's output. Paths are compared as
 * point sets, so start point, direction and the repeated closing point do not count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;
using MainDll.MP_v09;
using Xunit;

namespace IxroTor.Tests
{
    [Collection("task")]
    public class MplfTests
    {
        private readonly TaskFixture fixture;

        public MplfTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        private MapDoc Map
        {
            // Fetched through MapAccess.GetMap on each read, so the object lists are read after
            // the operation under test.
            get { return MapAccess.GetMap(fixture.HMap); }
        }

        /// <summary>A block of the stand-in's map format: one path per ring, "x y x y ...".</summary>
        private static string Block(int excode, string local, string sems, params double[][] rings)
        {
            // One header line with excode and localisation, the semantic lines, then each ring as
            // "point x y" lines, with rings separated by "subject". InvariantCulture keeps a
            // decimal point such as 482000.25 whatever the current culture is.
            return string.Format("object 0 {0} {1} IDDOUBLE2\n{2}", excode, local, sems) + string.Join("subject\n",
                rings.Select(r => string.Concat(Enumerable.Range(0, r.Length / 2).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture, "point {0} {1}\n", r[2 * i], r[2 * i + 1])))));
        }

        /// <summary>A closed rectangle x1..x2, y1..y2.</summary>
        private static double[] Rect(double x1, double y1, double x2, double y2)
        {
            // Five points: (x1,y1), (x1,y2), (x2,y2), (x2,y1) and back to (x1,y1). The closing
            // point repeats the first, so its Set has four points.
            return new[] { x1, y1, x1, y2, x2, y2, x2, y1, x1, y1 };
        }

        private static HashSet<DOUBLEPOINT> Set(IEnumerable<DOUBLEPOINT> points)
        {
            return new HashSet<DOUBLEPOINT>(points);
        }

        private static HashSet<DOUBLEPOINT> Set(double[] ring)
        {
            // Reads the array in x,y pairs; an odd trailing value is ignored.
            return Set(Enumerable.Range(0, ring.Length / 2).Select(i => new DOUBLEPOINT(ring[2 * i], ring[2 * i + 1])));
        }

        private int Handle(int key)
        {
            int hObj = MapAccess.mapCreateObject(fixture.HMap);
            // A zero result means the key was not found; failing here keeps callers from using an
            // unfilled handle. The caller must free the handle.
            Assert.NotEqual(0, MapAccess.mapSeekSiteObject(fixture.HMap, fixture.HMap, hObj, key));
            return hObj;
        }

        private List<MapObject> NewObjects(int lastKey)
        {
            // Relies on each new object getting a key above every earlier one.
            return Map.Objects.Where(o => o.Key > lastKey).ToList();
        }

        [Fact]
        public void MapObjectReadIntoBorderAndWrittenBackKeepsPointsSubjectsAndSemantics()
        {
            // Fractional coordinates check that reading and writing keep decimals and do not round
            // them.
            double[] outerA = Rect(482000.25, 1303000.5, 482020.25, 1303020.5);
            double[] hole = Rect(482005, 1303005, 482010, 1303010);
            double[] outerB = Rect(482000.25, 1303030, 482010, 1303040);
            // Three rings: outerA, a hole inside outerA, and a separate outerB. Two contours are
            // expected because the hole belongs to outerA.
            int key = fixture.AddObject(Block(1000000002, "SQUARE", "sem 9 :ЗУ7\nsem 32900 16:52:010101:777\n", outerA, hole, outerB));
            MapObject source = Map.Find(key);

            int hObj = Handle(key);
            ClassBorder border;
            try
            {
                // The handle is freed in finally, so a throwing read does not leave it open.
                border = MPLF.CreateMultiContour(hObj);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
            Assert.Equal(2, border.ContourCount);

            List<SEMANTIC> semantics = source.Semantics.Select(s => new SEMANTIC((SemanticType)s.Key, s.Value)).ToList();
            // Selects the code of the written objects. It is not written as an object semantic,
            // since the result's semantics equal the source's.
            semantics.Add(new SEMANTIC(SemanticType.OBJECT_TYPE, ObjType.PARCEL));
            int lastKey = Map.LastKey;
            MPLF.CreateObjectOnPlan(fixture.HMap, fixture.HMap, border, semantics, false);

            // One area object per contour, the parcel's internal-contour code, the source's semantics.
            List<MapObject> created = NewObjects(lastKey);
            Assert.Equal(2, created.Count);
            foreach (MapObject obj in created)
            {
                Assert.Equal(20001001, obj.Excode);
                Assert.Equal(OBJLOCAL.SQUARE, obj.Local);
                Assert.Equal(source.Semantics, obj.Semantics);
            }
            // The object with two subjects is outerA with its hole; the one with one subject is
            // outerB.
            MapObject a = created.Single(o => o.Subjects.Count == 2);
            MapObject b = created.Single(o => o.Subjects.Count == 1);
            Assert.Equal(Set(outerA), Set(a.Subjects[0]));
            Assert.Equal(Set(hole), Set(a.Subjects[1]));
            Assert.Equal(Set(outerB), Set(b.Subjects[0]));
            // Equal total point counts show that no point was dropped or added on the way through
            // ClassBorder.
            Assert.Equal(source.Subjects.Sum(s => s.Count), created.Sum(o => o.Subjects.Sum(s => s.Count)));

            // A copy of the object keeps every point of every path.
            lastKey = Map.LastKey;
            hObj = Handle(key);
            try
            {
                Assert.True(MPLF.CopyObject(fixture.HMap, fixture.HMap, fixture.HMap, hObj));
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
            // Subjects are compared in order and in full, which is stricter than the set
            // comparisons above.
            Assert.Equal(source.Subjects, Assert.Single(NewObjects(lastKey)).Subjects);
        }

        [Fact]
        public void GetExcodeGivesTheCodeOfEachObjectContourAndLandType()
        {
            Assert.Equal(40011000, MPLF.GetExcode(ObjType.CONTOURS_EL, ContourType.Internal, LandType.None));
            Assert.Equal(40021000, MPLF.GetExcode(ObjType.CONTOURS_LESH, ContourType.Internal, LandType.None));
            Assert.Equal(40071001, MPLF.GetExcode(ObjType.OTHER, ContourType.External, LandType.None));
            Assert.Equal(20000004, MPLF.GetExcode(ObjType.BOUNDARY, ContourType.Internal, LandType.Kind));
            Assert.Equal(20001004, MPLF.GetExcode(ObjType.PARCEL, ContourType.External, LandType.Type));
            // A LandType outside the enum still gives the KV internal code.
            Assert.Equal(20002001, MPLF.GetExcode(ObjType.KV, ContourType.Internal, (LandType)(-1)));
            Assert.Equal(41100000, MPLF.GetExcode(ObjType.SP_OMS, ContourType.Internal, LandType.None));
            Assert.Equal(1000000003, MPLF.GetExcode(ObjType.Non, ContourType.Single, LandType.None));
            // No entry for a single contour of a zone: 0.
            Assert.Equal(0, MPLF.GetExcode(ObjType.GP_OMS, ContourType.Single, LandType.None));

            // The last OBJECT_TYPE semantic wins; without one the object type is -1 (by contour type).
            List<SEMANTIC> semantics = new List<SEMANTIC>
            {
                new SEMANTIC(SemanticType.OBJECT_TYPE, ObjType.PARCEL),
                new SEMANTIC(SemanticType.INVENTORY_NUMBER, "16:52:010101:1"),
                new SEMANTIC(SemanticType.OBJECT_TYPE, ObjType.KV)
            };
            // The last OBJECT_TYPE is KV, so the result equals the direct KV and Internal lookup
            // above, and the earlier PARCEL is ignored.
            Assert.Equal(20002001, MPLF.GetExcode(semantics, ContourType.Internal));
            // GetRange(1, 1) keeps only the INVENTORY_NUMBER semantic, so there is no object type
            // and the external contour gives 1000000000.
            Assert.Equal(1000000000, MPLF.GetExcode(semantics.GetRange(1, 1), ContourType.External));
        }

        [Fact]
        public void PathWithTooFewPointsIsLeftOutAndLogged()
        {
            double[] square = Rect(482100, 1303100, 482110, 1303110);
            // The square's second path has three points but only two distinct ones, since the last
            // repeats the first; that path is expected to be dropped.
            int squareKey = fixture.AddObject(Block(1000000002, "SQUARE", "", square, new double[] { 482102, 1303102, 482104, 1303102, 482102, 1303102 }));
            // The line's first path has a single point and is dropped; its second path, with two
            // points, is kept.
            int lineKey = fixture.AddObject(Block(1000000000, "LINE", "", new double[] { 482120, 1303100 }, new double[] { 482120, 1303100, 482130, 1303100 }));

            List<string> seen;
            ClassBorder area, line;
            // Every message box is answered OK and recorded, so the read goes on past each error.
            using (Dialogs d = new Dialogs(form => DialogResult.OK))
            {
                int hSquare = Handle(squareKey), hLine = Handle(lineKey);
                area = MPLF.CreateMultiContour(hSquare);
                line = MPLF.CreateMultiContour(hLine);
                MapAccess.mapFreeObject(hSquare);
                MapAccess.mapFreeObject(hLine);
                seen = d.Seen;
            }

            // The bad path is left out, leaving only the square itself.
            Assert.Equal(1, area.PolyCount);
            Assert.Equal(Set(square), Set(area.Polys[0].Points.Select(p => p.Coord)));
            Assert.Equal(1, line.PolyCount);
            Assert.Equal(2, line.Polys[0].PointCount);
            string squareError = "Ошибка полигона 1: количество точек в площадном объекте не может быть меньше 3";
            string lineError = "Ошибка полигона 0: количество точек в линейном объекте не может быть меньше 2";
            // The square is read first, so its message comes first. The number in each message is
            // the index of the path within its object.
            Assert.Equal(new[] { "MessageBox: " + squareError, "MessageBox: " + lineError }, seen);
            // Each message is also written to the log file, not only shown.
            string log = File.ReadAllText(MSF.LogFile);
            Assert.Contains(squareError, log);
            Assert.Contains(lineError, log);
        }

        [Fact]
        public void MergeOfTheSelectionMakesOneCommonObjectOfAllContours()
        {
            double[] first = Rect(482200, 1303200, 482210, 1303210);
            double[] second = Rect(482200, 1303220, 482210, 1303230);
            int key1 = fixture.AddObject(Block(1000000002, "SQUARE", "", first));
            int key2 = fixture.AddObject(Block(1000000002, "SQUARE", "", second));
            fixture.Task.MapWindow.Select(new[] { key1, key2 });
            int lastKey = Map.LastKey;

            // "Cancel" to the tagging question, then a common object, deleting the single ones.
            try
            {
                using (Dialogs d = new Dialogs(form => Dialogs.Describe(form).Contains("Да") ? DialogResult.Cancel : DialogResult.Yes))
                {
                    Assert.Equal(1, fixture.Task.GetAction(MyTask.CMB_EDIT_MERGE, 1));
                    // Three dialogs: the tagging question answered Cancel, then the questions
                    // answered Yes.
                    Assert.Equal(3, d.Seen.Count);
                }
            }
            finally
            {
                fixture.Task.MapWindow.ClearSelect();
            }

            // Both originals are gone: an array of two nulls.
            Assert.Equal(new MapObject[2], new[] { Map.Find(key1), Map.Find(key2) });
            MapObject common = NewObjects(lastKey).Single();
            // The common object keeps the parts' excode and holds each part's ring as one subject.
            Assert.Equal(1000000002, common.Excode);
            Assert.Equal(OBJLOCAL.SQUARE, common.Local);
            Assert.Equal(2, common.Subjects.Count);
            Assert.Equal(Set(first), Set(common.Subjects[0]));
            Assert.Equal(Set(second), Set(common.Subjects[1]));
        }

        [Fact]
        public void DivideOfAPickedObjectMakesOneObjectPerContour()
        {
            double[] outerA = Rect(482300, 1303300, 482320, 1303320);
            double[] hole = Rect(482305, 1303305, 482310, 1303310);
            double[] outerB = Rect(482300, 1303330, 482310, 1303340);
            int key = fixture.AddObject(Block(1000000002, "SQUARE", "", outerA, hole, outerB));
            // Clears the selection, so the divide command waits for a picked object.
            fixture.Task.MapWindow.ClearSelect();
            int lastKey = Map.LastKey;

            Assert.NotEqual(0, fixture.Task.GetAction(MyTask.CMB_EDIT_DIVIDE, 1));
            // The action started by the command is set up here so that Pick goes through it; it is
            // deleted after the check.
            HPANACTION hact = (HPANACTION)fixture.Task.MapWindow.Action;
            utsExpPanAction.utsSetup(hact);
            using (Dialogs d = new Dialogs(form => DialogResult.Yes))
            {
                Assert.Equal(1, fixture.Pick(key));
                // Both questions are answered Yes, so the common object is split and then removed,
                // and Готово closes the command.
                Assert.Equal(new[] { "MessageBox: Разделить \"Общий\" объект?", "MessageBox: Удалить \"Общий\" объект?", "MessageBox: Готово" }, d.Seen);
            }
            utsExpPanAction.utsDeleteAction(hact);

            // The original is deleted, and its two contours become separate objects; the hole
            // stays with outerA.
            Assert.Null(Map.Find(key));
            List<MapObject> pieces = NewObjects(lastKey);
            Assert.Equal(2, pieces.Count);
            Assert.All(pieces, p => Assert.Equal(1000000002, p.Excode));
            MapObject a = pieces.Single(o => o.Subjects.Count == 2);
            MapObject b = pieces.Single(o => o.Subjects.Count == 1);
            Assert.Equal(Set(outerA), Set(a.Subjects[0]));
            Assert.Equal(Set(hole), Set(a.Subjects[1]));
            Assert.Equal(Set(outerB), Set(b.Subjects[0]));
        }

        [Fact]
        public void ClipBuildsDifferenceIntersectionUnionAndXorOfTwoParcels()
        {
            // Two 10 by 10 squares that overlap where y runs from 1303405 to 1303410.
            int key1 = fixture.AddObject(Block(1000000002, "SQUARE", "", Rect(482400, 1303400, 482410, 1303410)));
            int key2 = fixture.AddObject(Block(1000000002, "SQUARE", "", Rect(482400, 1303405, 482410, 1303415)));
            ClassMP_v09 mp = new ClassMP_v09();
            foreach (int key in new[] { key1, key2 })
            {
                int hObj = Handle(key);
                // Each parcel's border is read from its map object, so the clip works on the same
                // rings that are on the map.
                mp.Parcels.Add(new ClassParcel_v09(mp, System.Guid.NewGuid()) { Border = MPLF.CreateMultiContour(hObj) });
                MapAccess.mapFreeObject(hObj);
            }
            int lastKey = Map.LastKey;
            ClassMP_v09 saved = MSF.MP9;
            // The command works on MSF.MP9, so the plan is swapped in and restored in finally.
            MSF.MP9 = mp;
            try
            {
                using (Dialogs d = new Dialogs(form => DialogResult.OK))
                {
                    fixture.Click("ClipMenuItem_Click");
                    Assert.Empty(d.Seen);
                }
            }
            finally
            {
                MSF.MP9 = saved;
            }

            // Each result is a parcel area object tagged with its operation's name in 34007.
            List<MapObject> created = NewObjects(lastKey);
            Assert.All(created, o => Assert.Equal(20001001, o.Excode));
            Dictionary<string, List<HashSet<DOUBLEPOINT>>> results = created.GroupBy(o => o.Semantics.Single(s => s.Key == 34007).Value)
                .ToDictionary(g => g.Key, g => g.Select(o => Set(o.Subjects.Single())).ToList());
            // Difference is the first square minus the overlap: y from 1303400 to 1303405.
            Assert.Equal(new[] { Set(Rect(482400, 1303400, 482410, 1303405)) }, results["Difference"]);
            // Intersection is the overlap: y from 1303405 to 1303410.
            Assert.Equal(new[] { Set(Rect(482400, 1303405, 482410, 1303410)) }, results["Intersection"]);
            // The union may keep the vertices of the parcels that lie on its sides.
            Assert.Superset(Set(Rect(482400, 1303400, 482410, 1303415)), results["Union"].Single());
            // XOr gives two pieces, the lower part of the first square and the upper part of the
            // second, each as its own object.
            Assert.Equal(2, results["XOr"].Count);
            Assert.Contains(Set(Rect(482400, 1303400, 482410, 1303405)), results["XOr"]);
            Assert.Contains(Set(Rect(482400, 1303410, 482410, 1303415)), results["XOr"]);
        }
    }
}
