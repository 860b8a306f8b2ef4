/*
 * Runs the map-side jobs of IAppComHelper against the fixture's live map. Each test builds a
 * document object in memory and gives it shapes, either placed on the map with Square or written
 * as site text into a ClassMap with Layer. It then runs the job inside Run, where a Choose-style
 * function answers every dialog. Build tests read the temp site the task opened through Site and
 * close it with Finish, which clicks Save or Cancel on the FrmDraftSave panel. Picture tests check
 * the returned "path|scale" entries and the painted image sizes, and rule tests check return
 * values, messages and which map sites stay open. The documents are held in static MSF fields and
 * the task holds one open layer site, so DropDocuments clears those statics before and after every
 * test and Dispose cancels a panel a failed test left open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// The map side's drawing layers, pictures and map jobs (the PanAppComHelper files of drafts,
    /// layers and pictures), tried through IAppComHelper as the library's document forms call them.
    /// </summary>
    [Collection("task")]
    public class MapSideDraftTests : IDisposable
    {
        /// <summary>
        /// Shared by every test of the "task" collection, which xUnit runs one at a time, so the
        /// single map handle (HMap) and the task's open layer site are never used by two tests at
        /// once.
        /// </summary>
        private readonly TaskFixture fixture;
        /// <summary>
        /// The same instance the library reads from MSF.ACH, so a test's calls and the library's
        /// internal calls go to one object.
        /// </summary>
        private readonly IAppComHelper ach;

        public MapSideDraftTests(TaskFixture fixture)
        {
            this.fixture = fixture;
            // The library reaches the map side through MSF.ACH, as the task's start command sets it.
            MSF.ACH = fixture.Task.PACH;
            // Read back from MSF.ACH rather than from the fixture, so ach is exactly what the
            // library will use.
            ach = MSF.ACH;
            // Documents that other tests left current would be the ones the start reopens.
            DropDocuments();
        }

        /// <summary>
        /// xUnit calls this after each test. Cancelling comes before dropping the documents, so the
        /// main map is shown and editable again before the statics are cleared.
        /// </summary>
        public void Dispose()
        {
            // A panel left open by a failed test is cancelled; the documents are dropped.
            if (Application.OpenForms.OfType<FrmDraftSave>().Any()) Finish(false);
            DropDocuments();
        }

        /// <summary>
        /// Clears the six static documents the jobs look up as current, so a job cannot pick up a
        /// plan, zone or easement made by an earlier test.
        /// </summary>
        private static void DropDocuments()
        {
            MSF.MP9 = null;
            MSF.TP7 = null;
            MSF.Zone = null;
            MSF.Zones = null;
            MSF.PublicEasement = null;
            MSF.ZoneAndTerritory = null;
        }

        #region Drawing layers of boundary plans

        [Fact]
        public void CreateRedistribution_CopiesTheDraftsLinesAndParcelTitles()
        {
            ClassMP_v09 mp = NewMP();
            mp.Draft = Layer("draft", "500_0_0", Line(40103001, 483000, 1304000, 483000, 1304020),
                Title(40105002, "ЗУ1", 483005, 1304010), Title(40104001, "н1", 483000, 1304000), Point(40102001, 483000, 1304000));

            // CreateRedistribution asks nothing here: seen stays empty even though Choose(0) would
            // answer a selection dialog if one appeared.
            List<string> seen = Run(() => Assert.True(ach.CreateRedistribution(mp)), Choose(0));
            Assert.Empty(seen);
            // Of the draft's four objects only the line and the 40105002 title reach the "other"
            // layer; the 40104001 title and the 40102001 point are left out.
            Assert.Equal(new[] { 40103001, 40105002 }, Site("other").Objects.Select(o => o.Excode).OrderBy(c => c));
            // The draft is copied straight into the new layer; no draft site is left in the temp
            // folder.
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));

            // After Save the task reopens the plan's start form, which Finish closes and reports
            // among the dialogs it saw.
            Assert.Contains("FormMegPlan_v09", Finish(true));
            Assert.False(mp.Redistribution.Empty);
            // Save writes the layer into the REDISTRIBUTION column of the plan's tmp9 row, found
            // by the GUID string.
            Assert.NotNull(MSF.SelectObj("select REDISTRIBUTION from tmp9 where GUID = :0", mp.GUID.ToString()));
        }

        [Fact]
        public void CreateSRZUonKPT_DrawsNewParcelsAndPartsWithTheirNumbers()
        {
            ClassMP_v09 mp = NewMP();
            mp.WT = WorkTypeMP.Form7;
            ClassParcel_v09 parcel = new ClassParcel_v09(mp, Guid.NewGuid())
            {
                Definition = ":ЗУ1", CadastralBlock = "16:52:010102", Border = Square(1000000002, 483100, 1304100, 30, 20)
            };
            // The part's border carries its own code, yet the assertion below finds it among the
            // squares with the parcel's code 1000000002, each with a value in semantic 32900.
            parcel.SubParcels.Add(new ClassSubParcel_v09(parcel, Guid.NewGuid()) { Definition = "чзу1", Border = Square(1000000012, 483100, 1304100, 10, 20) });
            mp.Parcels.Add(parcel);

            // The first operation builds the layer from the plan's parcels; no draft layer is
            // given.
            Run(() => Assert.True(ach.CreateSRZUonKPT(mp)), Choose(0));
            MapDoc site = Site("srzuonkpt");
            // Form 7 numbers the parcel with its block; its title shows the part after the block.
            Assert.Equal(new[] { ":ЗУ1/чзу1", "16:52:010102:ЗУ1" }, site.Objects.Where(o => o.Excode == 1000000002 && o.Local == OBJLOCAL.SQUARE)
                .Select(o => o.Semantics.Single(v => v.Key == 32900).Value).OrderBy(t => t));
            // Each drawn parcel and part also gets a 40105002 title holding its Definition as
            // written, without the block.
            Assert.Equal(new[] { ":ЗУ1", ":ЗУ1/чзу1" }, site.Objects.Where(o => o.Excode == 40105002).Select(o => o.Texts[0]).OrderBy(t => t));

            // Cancel reopens the start form but stores nothing, so the plan's SRZUonKPT stays null
            // and the temp site is removed.
            Assert.Contains("FormMegPlan_v09", Finish(false));
            Assert.Null(mp.SRZUonKPT);
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "srzuonkpt.sit")));
        }

        #endregion

        #region Drawing layers of technical plans

        [Fact]
        public void CreateDraftTP_DrawsThePlanAndSaveStoresIt()
        {
            ClassTP_v07 tp = NewTP(Square(20000001, 482000, 1303000, 12, 10));

            // Choose(0, 200) picks the first operation at 1:200 and leaves A4 portrait, so the
            // selection form is the only dialog seen.
            List<string> seen = Run(() => Assert.True(ach.CreateDraftTP(tp)), Choose(0, 200));
            Assert.Equal(new[] { "FrmSelectOp" }, seen);
            MapDoc site = Site("draft");
            // The sheet name is built from the answers. As the tests show, 1:200 on A4 portrait
            // gives "200_0_0", and CreateDraftTP_B gives "1000_1_1" for 1:1000 on A0 horizontal.
            Assert.Equal("200_0_0", site.Name);
            // Square writes five points with the last repeating the first, so the building's
            // border gives four points and four sides.
            Assert.Equal(4, site.Objects.Count(o => o.Local == OBJLOCAL.POINT));
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40103001));

            Assert.Contains("FormTP_v07", Finish(true));
            Assert.False(tp.Draft.Empty);
            // Save fills the DRAFT column of the plan's ttp_v07 row.
            Assert.NotNull(MSF.SelectObj("select DRAFT from ttp_v07 where GUID = :0", tp.GUID.ToString()));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));
        }

        [Fact]
        public void CreateSchemaTP_DrawsParentsAndCopiesTheDraft()
        {
            // A new plan with one building; the parent parcel below is a larger square around it.
            ClassTP_v07 tp = NewTP(Square(20000001, 482100, 1303100, 12, 10));
            tp.Parents.Add(new ClassCadastral(ParcelType.SingleContour, "16:52:010103:5", Square(72351001, 482090, 1303090, 40, 40)));
            tp.Draft = Layer("draft", "500_0_0", Line(40103001, 482100, 1303100, 482100, 1303110),
                Title(40105002, "16:52:010103:5", 482110, 1303110), Title(40104001, "н1", 482100, 1303100));

            // The first operation copies the given draft into a new schema layer.
            Run(() => Assert.True(ach.CreateSchemaTP(tp)), Choose(0));
            MapDoc site = Site("schema");
            // Of the draft's three objects, the line and the 40105002 title are copied and the
            // 40104001 title is not. A 40103009 object and a second 40105002 title are added
            // beside them.
            Assert.Equal(new[] { 40103001, 40103009, 40105002, 40105002 }, site.Objects.Select(o => o.Excode).OrderBy(c => c));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));

            Assert.Contains("FormTP_v07", Finish(true));
            Assert.False(tp.Schema.Empty);
            // Save fills the SCHEME column of the plan's ttp_v07 row.
            Assert.NotNull(MSF.SelectObj("select SCHEME from ttp_v07 where GUID = :0", tp.GUID.ToString()));
        }

        [Fact]
        public void CreateSchemaTP_ENK_DrawsTheParentsAndDraftsOfTheComplexObjects()
        {
            ClassTP_v07 child = NewTP(Square(20000001, 482200, 1303200, 12, 10));
            child.Parents.Add(new ClassCadastral(ParcelType.SingleContour, "16:52:010104:7", Square(72351001, 482190, 1303190, 40, 40)));
            child.Draft = Layer("draft", "500_0_0", Line(40103001, 482200, 1303200, 482200, 1303210), Title(40105002, "7", 482210, 1303210));
            // The child plan must be in the database before the job runs, because the complex
            // object refers to it only by TP_GUID.
            child.Save();
            // NewTP made the child current; clearing it means the job's result can only come from
            // the saved child.
            MSF.TP7 = null;
            ClassENK_v07 enk = new ClassENK_v07 { GUID = Guid.NewGuid() };
            enk.ObjectsENK.Add(new ClassENKObject { TP_GUID = child.GUID });
            // The plan being drawn has no building of its own, and its draft (set below) is empty.
            ClassTP_v07 tp = NewTP(null);
            tp.AddObject(enk);
            tp.Draft = Layer("draft", "500_0_0");

            Run(() => Assert.True(ach.CreateSchemaTP_ENK(tp)), Choose(0));
            MapDoc site = Site("schema");
            // The schema holds the same set of codes as a single plan's schema, all taken from the
            // saved child's parent and draft.
            Assert.Equal(new[] { 40103001, 40103009, 40105002, 40105002 }, site.Objects.Select(o => o.Excode).OrderBy(c => c));
            // One title holds the child's parent number in full.
            Assert.Contains(site.Objects, o => o.Excode == 40105002 && o.Texts[0] == "16:52:010104:7");

            Finish(false);
            // Cancel leaves the plan's Schema null.
            Assert.Null(tp.Schema);
        }

        [Fact]
        public void CreateGeodesicTP_DrawsTheNetworkAndTheDistancesToTheObject()
        {
            // Points are marked Projected, so the job measures a distance from the network to each
            // of them.
            ClassBorder border = Projected(Square(20000001, 482300, 1303300, 10, 10));
            ClassTP_v07 tp = NewTP(border);
            tp.Draft = Layer("draft", "500_0_0", Line(40103001, 482300, 1303300, 482300, 1303310));
            tp.Geodesics = new List<ClassGeodesic>
            {
                new ClassGeodesic { PName = "ОМЗ 15", Strong = true, Survey = true, OrdX = 482280, OrdY = 1303300 },
                new ClassGeodesic { PName = "т 2", Strong = false, OrdX = 482280, OrdY = 1303340 }
            };

            // With both geodesic points in the plan, the job draws the network and the distances
            // to the object.
            Run(() => Assert.True(ach.CreateGeodesicTP(tp)), Choose(0));
            MapDoc site = Site("geodesic");
            // The draft's line, both points with their names, the link between them, one measured
            // line to each projected point (four corners and the closing one) and the shortest length.
            Assert.Single(site.Objects, o => o.Excode == 40103001);
            Assert.Single(site.Objects, o => o.Excode == 40120);
            Assert.Single(site.Objects, o => o.Excode == 40110);
            Assert.Equal(2, site.Objects.Count(o => o.Excode == 40101003));
            Assert.Single(site.Objects, o => o.Excode == 40220);
            Assert.Equal(5, site.Objects.Count(o => o.Excode == 40230));
            // Worked: the first point (482280, 1303300) is 20 m from the corner (482300, 1303300).
            // The second point (482280, 1303340) is about 36.06 m from its nearest corner (482300,
            // 1303310), so 20 is the shortest. The expected text is formatted with "F2" in the
            // current culture, as the layer's text is.
            Assert.Equal(20.0.ToString("F2"), site.Objects.Single(o => o.Excode == 40105002).Texts[0]);

            Assert.Contains("FormTP_v07", Finish(true));
            // Save stores a non-empty Geodesic layer in the plan.
            Assert.False(tp.Geodesic.Empty);
        }

        [Fact]
        public void CreateDraftTP_B_DrawsTheObjectAndItsParentAtTheChosenSheet()
        {
            // The object sits inside its parent parcel, which NewOKS links by number both to the
            // parent plan and to the object.
            ClassOKSDraft b = NewOKS(Square(20000001, 482400, 1303400, 12, 10), Square(72351001, 482390, 1303390, 40, 40), "16:52:010105:9");

            // The sheet chosen here is 1:1000 on A0 horizontal, read back in the site name.
            Run(() => Assert.True(ach.CreateDraftTP_B(b)), Choose(0, 1000, CustomPaperSize.A0Paper, CustomPaperOrientation.Horizontal));
            MapDoc site = Site("draft");
            Assert.Equal("1000_1_1", site.Name);
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40103001));
            // The parent parcel is drawn once, as a 40103002 object, and its number becomes the
            // single 40105002 title.
            Assert.Single(site.Objects, o => o.Excode == 40103002);
            Assert.Equal("16:52:010105:9", site.Objects.Single(o => o.Excode == 40105002).Texts[0]);

            // Saved on the panel: the layer goes into the object and its plan's row.
            MSF.ExecNonQuery("insert into ttp_v06 (GUID) values (:0)", b.Parent.GUID.ToString());
            Finish(true);
            Assert.False(b.Draft.Empty);
            // BODY is deserialised from XML as ClassTP_v06, and its single object must carry the
            // saved draft.
            ClassTP_v06 saved = (ClassTP_v06)MSF.DeserializeXML2Obj(MSF.ConvertToBytes(MSF.SelectObj("select BODY from ttp_v06 where GUID = :0", b.Parent.GUID.ToString())), typeof(ClassTP_v06), false, false);
            Assert.False(Assert.Single(saved.Objects).Draft.Empty);
        }

        [Fact]
        public void CreateSchemaTP_B_DrawsTheParentsAndCopiesTheDraft()
        {
            ClassOKSDraft b = NewOKS(Square(20000001, 482500, 1303500, 12, 10), Square(72351001, 482490, 1303490, 40, 40), "16:52:010106:3");
            // As with the v07 schema, the draft's 40104001 title is the object that must not be
            // copied.
            b.Draft = Layer("draft", "500_0_0", Line(40103001, 482500, 1303500, 482500, 1303510),
                Title(40105002, "3", 482510, 1303510), Title(40104001, "н1", 482500, 1303500));

            Run(() => Assert.True(ach.CreateSchemaTP_B(b)), Choose(0));
            MapDoc site = Site("schema");
            // The same set of codes as CreateSchemaTP: the copied line and title, plus a 40103009
            // object and a title for the parent.
            Assert.Equal(new[] { 40103001, 40103009, 40105002, 40105002 }, site.Objects.Select(o => o.Excode).OrderBy(c => c));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));

            Finish(false);
            // Cancel leaves the object's Schema null.
            Assert.Null(b.Schema);
        }

        [Fact]
        public void CreateGeodesicTP_B_DrawsTheNetworkAndTheDistancesToTheObject()
        {
            // No parent parcel and no number: only the projected building and the network are
            // drawn.
            ClassOKSDraft b = NewOKS(Projected(Square(20000001, 482600, 1303600, 10, 10)), null, null);
            b.Draft = Layer("draft", "500_0_0", Line(40103001, 482600, 1303600, 482600, 1303610));
            b.Parent.Geodesics = new List<ClassGeodesic>
            {
                new ClassGeodesic { PName = "пп 4", Strong = true, Survey = true, OrdX = 482600, OrdY = 1303570 },
                new ClassGeodesic { PName = "ОМЗ 5", Strong = true, OrdX = 482640, OrdY = 1303570 }
            };

            Run(() => Assert.True(ach.CreateGeodesicTP_B(b)), Choose(0));
            MapDoc site = Site("geodesic");
            Assert.Single(site.Objects, o => o.Excode == 40103001);
            Assert.Single(site.Objects, o => o.Excode == 40130);
            Assert.Single(site.Objects, o => o.Excode == 40120);
            Assert.Single(site.Objects, o => o.Excode == 40220);
            Assert.Equal(5, site.Objects.Count(o => o.Excode == 40230));
            // Worked: the first point (482600, 1303570) is 30 m from the corner (482600, 1303600).
            // The second point (482640, 1303570) is about 42.43 m from its nearest corner (482610,
            // 1303600), so the shortest is 30.00.
            Assert.Equal(30.0.ToString("F2"), site.Objects.Single(o => o.Excode == 40105002).Texts[0]);

            Finish(false);
            Assert.Null(b.Geodesic);

            // Drawn schematically with no projected point to measure to: no edge and no flag.
            b.Border = Square(20000001, 482600, 1303600, 10, 10);
            // The setting is cleared in the finally block so that later tests do not draw
            // schematically.
            ExpTask.SetSetting("SCHEMA", "1");
            try
            {
                // Every dialog of the schematic run, the selection form included, is answered Yes
                // here.
                Run(() => Assert.True(ach.CreateGeodesicTP_B(b)), form => DialogResult.Yes);
            }
            finally
            {
                ExpTask.SetSetting("SCHEMA", null);
            }
            // Neither measured lines (40230) nor the 40063000 object appear when there is no
            // projected point.
            Assert.DoesNotContain(Site("geodesic").Objects, o => o.Excode == 40230 || o.Excode == 40063000);
            Finish(false);
        }

        #endregion

        #region Drawing layers of zones

        [Fact]
        public void CreateDraftZone_ZoneAndTerritory_DrawsTheBorderAndSaveStoresIt()
        {
            ClassZoneAndTerritory zone = new ClassZoneAndTerritory { CadDistrict = "16:52", Border = Square(41000000, 484000, 1305000, 20, 20) };
            // Set as the current zone document before its own form opens it.
            MSF.ZoneAndTerritory = zone;
            // A zone set picked before stays current; the form's "Чертеж" makes its own document current.
            MSF.Zones = new ClassZones { ID = NewId() };

            // Kept so that the layer's selection dialog, raised after the button click, still gets
            // the first operation.
            Func<Form, DialogResult> choose = Choose(0);
            // CallFrmZT(true) opens the zone form; the handler below sees that form first and any
            // other dialog afterwards.
            Run(() => Assert.True(fixture.Task.CallFrmZT(true)), form =>
            {
                FormZoneAndTerritory zt = form as FormZoneAndTerritory;
                if (zt == null) return choose(form);
                // Pressed once the answer has returned, so that the layer's own dialog is answered too.
                zt.BeginInvoke(new Action(() =>
                {
                    // The report tab is selected before the click so that its page is shown when
                    // the button is pressed.
                    zt.tabControl.SelectedTab = zt.tabPageReport;
                    // All walks nested controls, because the button sits inside a tab page rather
                    // than on the form itself.
                    All(zt).OfType<Button>().Single(b => b.Text == "Чертеж").PerformClick();
                }));
                return DialogResult.None;
            });
            MapDoc site = Site("draft");
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40102001));
            // Besides the four corner points, four 40101003 objects and four 40103002 sides are
            // drawn.
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40101003));
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40103002));
            // The zone's title text is its CadDistrict.
            Assert.Equal("16:52", site.Objects.Single(o => o.Excode == 40105004).Texts[0]);

            Assert.Contains("FormZoneAndTerritory", Finish(true));
            Assert.False(zone.Draft.Empty);
            // Save stores the zone in tkpdoc under KIND 'ZT', keyed by the zone's GUID.
            Assert.NotNull(MSF.SelectObj("select BODY from tkpdoc where GUID = :0 and KIND = 'ZT'", zone.GUID.ToString()));
        }

        [Fact]
        public void CreateDraftZone_PublicEasement_DrawsTheBorderAndSaveStoresIt()
        {
            ClassPublicEasement pe = new ClassPublicEasement { Border = Square(41100000, 484100, 1305100, 20, 20) };
            MSF.PublicEasement = pe;

            Run(() => Assert.True(ach.CreateDraftZone(pe, new ProgressBar())), Choose(0));
            MapDoc site = Site("draft");
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40102001));
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40103002));
            // An easement's title is "ПС" whatever its fields hold.
            Assert.Equal("ПС", site.Objects.Single(o => o.Excode == 40105004).Texts[0]);

            Finish(true);
            Assert.False(pe.Draft.Empty);
            // The easement is stored in tkpdoc under KIND 'PE'.
            Assert.NotNull(MSF.SelectObj("select BODY from tkpdoc where GUID = :0 and KIND = 'PE'", pe.GUID.ToString()));
        }

        [Fact]
        public void CreateDraftZone_ZoneOfASet_DrawsTheBorderAndCancelDropsIt()
        {
            ClassZones zones = new ClassZones { ID = NewId() };
            ClassZone zone = new ClassZone { Border = Square(41200000, 484200, 1305200, 20, 20) };
            zones.Zones.Add(zone);
            MSF.Zones = zones;

            Run(() => Assert.True(ach.CreateDraftZone(zone, new ProgressBar())), Choose(0));
            MapDoc site = Site("draft");
            Assert.Equal(4, site.Objects.Count(o => o.Excode == 40102001));
            // A zone drawn on its own is titled with its number in the set, counting from 1; it is
            // the set's only zone.
            Assert.Equal("1", site.Objects.Single(o => o.Excode == 40105004).Texts[0]);

            Finish(false);
            // Cancel leaves the zone's Draft null.
            Assert.Null(zone.Draft);
        }

        [Fact]
        public void CreateDraftZones_DrawsEveryZoneOfTheSetAndSaveStoresIt()
        {
            ClassZones zones = new ClassZones { ID = NewId() };
            zones.Zones.Add(new ClassZone { Border = Square(41200000, 484300, 1305300, 20, 20) });
            // The second zone is 40 m further along y, so the two squares do not overlap.
            zones.Zones.Add(new ClassZone { Border = Square(41200000, 484300, 1305340, 20, 20) });
            MSF.Zones = zones;

            Run(() => Assert.True(ach.CreateDraftZones(zones, new ProgressBar())), Choose(0));
            MapDoc site = Site("draft");
            // Four corner points per zone.
            Assert.Equal(8, site.Objects.Count(o => o.Excode == 40102001));
            // Zones are titled by position in the set: "1" and "2".
            Assert.Equal(new[] { "1", "2" }, site.Objects.Where(o => o.Excode == 40105004).Select(o => o.Texts[0]).OrderBy(t => t));

            Finish(true);
            Assert.False(zones.Draft.Empty);
            // A set's drawing is stored in tzonebody against the set's ID.
            Assert.NotNull(MSF.SelectObj("select BODY from tzonebody where ZONE_ID = :0", zones.ID));
        }

        #endregion

        #region Pictures

        [Fact]
        public void CreateDraftPicture_PaintsTheDraftOnTheSheetItWasBuiltFor()
        {
            ClassMap map = Layer("draft", "1000_0_1", Line(40103001, 485000, 1306000, 485000, 1306050));
            CustomPaperSize paper = CustomPaperSize.A0Paper;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;

            // The sheet name "1000_0_1" makes the job return A4 horizontal at 1:1000, replacing
            // the A0 portrait passed in by ref. No dialog is answered here, because none is shown.
            string[] pictures = ach.CreateDraftPicture(map, new DOUBLEPOINT(485000, 1306025), ref paper, ref orient);
            Assert.Equal(CustomPaperSize.A4, paper);
            Assert.Equal(CustomPaperOrientation.Horizontal, orient);
            // 1122 by 793 pixels is the horizontal A4 sheet; the portrait sheet in the next tests
            // is 793 by 1122.
            AssertPicture(Path.Combine(MSF.TempPath, "draft0.jpg") + "|1000", pictures.Single(), new Size(1122, 793));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "draft.sit")));
            // Painting leaves no site behind and turns the main map's view back on.
            Assert.Equal(1, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
        }

        [Fact]
        public void CreateSchemaPicture_BothOverloadsPaintTheSchemaAtTheChosenScale()
        {
            // NewTP makes tp the current plan; the first overload below is given no layer object,
            // and the picture it returns comes from tp's schema.
            ClassTP_v07 tp = NewTP(Square(20000001, 485100, 1306100, 12, 10));
            tp.Schema = Layer("schema", "schema", Line(40103001, 485100, 1306100, 485110, 1306100));
            CustomPaperSize paper = CustomPaperSize.A0Paper;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;

            string[] pictures = null;
            // Scale 250 is taken from the dialog; the paper comes back as A4 from Choose's
            // default.
            Run(() => pictures = ach.CreateSchemaPicture(VP.TP, "schema", ref paper, ref orient), Choose(0, 250));
            Assert.Equal(CustomPaperSize.A4, paper);
            AssertPicture(Path.Combine(MSF.TempPath, "schema0.jpg") + "|250", pictures.Single(), new Size(793, 1122));

            // The second overload gets the layer and frame directly; its dialog asks for 1:2000 on
            // horizontal A4.
            Run(() => pictures = ach.CreateSchemaPicture(tp.Schema, tp.Frame, "schema", ref paper, ref orient),
                Choose(0, 2000, CustomPaperSize.A4, CustomPaperOrientation.Horizontal));
            // Both overloads write schema0.jpg, so this entry is for the picture painted just now.
            AssertPicture(Path.Combine(MSF.TempPath, "schema0.jpg") + "|2000", pictures.Single(), new Size(1122, 793));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "schema.sit")));
        }

        [Fact]
        public void CreateGeodesicPicture_EachOverloadPaintsTheNetworkAsAnswered()
        {
            ClassMap geodesic = Layer("geodesic", "geodesic", Line(40220, 485200, 1306200, 485250, 1306250));
            ClassMP_v09 mp = NewMP();
            mp.Parcels.Add(new ClassParcel_v09(mp, Guid.NewGuid()) { Border = Square(1000000002, 485200, 1306200, 20, 20) });
            mp.Geodesic = geodesic;
            CustomPaperSize paper = CustomPaperSize.A0Paper;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;
            string[] pictures = null;

            // "No": one picture fitted to the whole network, entered at the scale it is painted at.
            List<string> seen = Run(() => pictures = ach.CreateGeodesicPicture(VP.MP, ref paper, ref orient), Choose(0, 500, other: DialogResult.No));
            Assert.Equal("FrmSelectOp", seen[0]);
            Assert.StartsWith("MessageBox: Создать СГП с врезкой?", seen[1]);
            AssertPicture(Path.Combine(MSF.TempPath, "geodesic0.jpg") + "|286", pictures.Single(), new Size(793, 1122));

            // "Yes": the network and the object's frame, each on half the sheet.
            ClassOKSDraft oks = new ClassOKSDraft { Border = Square(20000001, 485210, 1306210, 10, 10), Geodesic = geodesic };
            Run(() => pictures = ach.CreateGeodesicPicture(oks, ref paper, ref orient), Choose(0, 500, other: DialogResult.Yes));
            Assert.Equal(2, pictures.Length);
            // The frame's half is entered at 88.
            AssertPicture(Path.Combine(MSF.TempPath, "geodesic1.jpg") + "|88", pictures[1], new Size(793, 1122));
            // Each half is entered at the scale it is fitted and painted at.
            Run(() => pictures = ach.CreateGeodesicPicture(geodesic, oks.Frame, ref paper, ref orient), Choose(0, 500, other: DialogResult.Yes));
            // Called with the layer and frame directly, the network half is entered at 405 and the
            // frame's half again at 88.
            Assert.Equal(new[] { "geodesic0.jpg|405", "geodesic1.jpg|88" }, pictures.Select(Path.GetFileName));

            // "Cancel": nothing is painted.
            File.Delete(Path.Combine(MSF.TempPath, "geodesic0.jpg"));
            Run(() => pictures = ach.CreateGeodesicPicture(geodesic, oks.Frame, ref paper, ref orient), Choose(0, 500, other: DialogResult.Cancel));
            Assert.Null(pictures);
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "geodesic0.jpg")));
        }

        [Fact]
        public void CreateRedistributionPicture_BothOverloadsPaintOneSheet()
        {
            ClassMP_v09 mp = NewMP();
            mp.Parcels.Add(new ClassParcel_v09(mp, Guid.NewGuid()) { Border = Square(1000000002, 485300, 1306300, 20, 20) });
            mp.Redistribution = Layer("other", "other", Line(40103001, 485300, 1306300, 485320, 1306320));
            CustomPaperSize paper = CustomPaperSize.A0Paper;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;
            string[] pictures = null;

            // A4 without asking.
            List<string> seen = Run(() => pictures = ach.CreateRedistributionPicture(ref paper, ref orient, true), Choose(0));
            Assert.Empty(seen);
            Assert.Equal(CustomPaperSize.A4, paper);
            // This job writes other.jpg with scale 0 in its entry for both overloads.
            AssertPicture(Path.Combine(MSF.TempPath, "other.jpg") + "|0", pictures.Single(), new Size(1122, 793));

            // The sheet chosen in the dialog.
            Run(() => pictures = ach.CreateRedistributionPicture(mp.Redistribution, mp.Frame, ref paper, ref orient, false), Choose(0));
            AssertPicture(Path.Combine(MSF.TempPath, "other.jpg") + "|0", pictures.Single(), new Size(793, 1122));
            Assert.False(File.Exists(Path.Combine(MSF.TempPath, "other.sit")));
        }

        #endregion

        #region The other map jobs

        [Fact]
        public void ClearSelectedAndSelectPointOnPlan_WorkOnTheMapWindow()
        {
            // AddObject takes one object in site text and returns its key on the main map.
            int key = fixture.AddObject("object 0 20000001 SQUARE IDDOUBLE2\npoint 486000 1307000\npoint 486000 1307010\npoint 486010 1307010\npoint 486000 1307000\n");
            fixture.Task.MapWindow.Select(new[] { key });
            // The flag shows one object selected before the call.
            Assert.Equal(1, MapAccess.mapGetTotalSelectFlag(fixture.HMap));

            ach.ClearSelected();
            Assert.Equal(0, MapAccess.mapGetTotalSelectFlag(fixture.HMap));

            // The map window is centred on the given point.
            ach.SelectPointOnPlan(new DOUBLEPOINT(486005, 1307005));
            Assert.Equal(new DOUBLEPOINT(486005, 1307005), fixture.Task.MapWindow.Centre);
        }

        [Fact]
        public void AddGeoBasesFromMap_WritesTheSelectedControlPointsToTheDatabase()
        {
            // A random suffix keeps rows left by earlier runs from matching this name.
            string name = "ОМС " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A 40130 point with a type, an external sign, a survey flag and a name.
            int strong = fixture.AddObject(string.Format("object 0 40130 POINT IDDOUBLE2\nsem 34405 {0}\nsem 34401 2\nsem 34404 1\nsem 34406 ГГС\npoint 486100.004 1307100\n", name));
            // A point of another code whose name ends in "x"; it is selected too but must not be
            // written.
            int other = fixture.AddObject(string.Format("object 0 40110 POINT IDDOUBLE2\nsem 34405 {0}x\npoint 486110 1307100\n", name));
            fixture.Task.MapWindow.Select(new[] { strong, other });

            ach.AddGeoBasesFromMap();
            object[] row = MSF.SelectColums("select PTYPE, ORDX, ORDY, EXTERNALSIGN, CENTRE, STRONG, SURVEY from tgeodesic where PNAME = :0", name);
            // The stored row: the type text, the coordinate 486100.004 read back as 486100, the
            // external sign 2, CENTRE -1, and both flags set.
            Assert.Equal(new object[] { "ГГС", 486100m, 1307100m, 2, -1, true, true },
                new object[] { row[0], MSF.ConvertToDecimal(row[1]), MSF.ConvertToDecimal(row[2]), MSF.ConvertToInt32(row[3]), MSF.ConvertToInt32(row[4]), Convert.ToBoolean(row[5]), Convert.ToBoolean(row[6]) });
            Assert.Null(MSF.SelectObj("select ID from tgeodesic where PNAME = :0", name + "x"));
            // The selection is cleared so that later tests start with nothing selected.
            ach.ClearSelected();
        }

        [Fact]
        public void GetGeoBasesFromMap_ReadsTheControlAndSurveyPointsOfTheGeodesicLayer()
        {
            // A unique name in the temp folder, so parallel runs or leftovers do not collide.
            string file = Path.Combine(MSF.TempPath, "gb" + Guid.NewGuid().ToString("N") + ".sit");
            File.WriteAllText(file, "map gb\nrsc sample.rsc\nscale 500\n" +
                "object 1 40120 POINT IDDOUBLE2\nsem 34405 омс 12\nsem 34403 3\npoint 10 20\n" +
                "object 2 40110 POINT IDDOUBLE2\nsem 34405 т1\nsem 34404 1\npoint 30 40\n" +
                "object 3 40110 POINT IDDOUBLE2\nsem 34405 т2\npoint 50 60\n" +
                "object 4 40220 LINE IDDOUBLE2\npoint 10 20\npoint 30 40\n");

            // Of the four objects, the 40120 point and the first 40110 point come back. The 40110
            // point without semantic 34404 and the line are skipped.
            ClassGeodesic[] points = ach.GetGeoBasesFromMap(file);
            // Fields per point: name, type, strong, survey, mark and X. The 40120 point gets the
            // type "ГССН ОМС", is strong, and takes its mark 3 from semantic 34403. The other
            // point has an empty type, survey set from 34404 and mark -1.
            Assert.Equal(new[] { "омс 12|ГССН ОМС|True|False|3|10", "т1||False|True|-1|30" },
                points.Select(p => string.Join("|", p.PName, p.PType, p.Strong, p.Survey, p.Mark, p.OrdX)));
            // Reading the file leaves no site open on the map.
            Assert.Equal(0, MapAccess.mapGetSiteCount(fixture.HMap));
            // A missing file raises a plain Exception with this message.
            Exception missing = Assert.Throws<Exception>(() => ach.GetGeoBasesFromMap(file + ".none"));
            Assert.Equal("Ошибка \"Карты ГП\"", missing.Message);
        }

        [Fact]
        public void CreateObjectOnPlanAndCreateCadastralOnPlan_PutTheBordersOnTheMap()
        {
            ClassBorder border = Square(20000001, 486200, 1307200, 10, 10);
            // A two-contour border made from the first contour of two separate squares.
            ClassBorder two = new ClassBorder(new List<ClassContour>
            {
                Square(20000001, 486220, 1307220, 5, 5).Contours[0], Square(20000001, 486230, 1307230, 5, 5).Contours[0]
            });
            two.Contours[1].CadNumber = "16:52:010107:802";
            MapDoc map = MapAccess.GetMap(fixture.HMap);
            // Counted after the Square calls, which add their own rectangles to the map, so
            // Skip(before) sees only what the job adds.
            int before = map.Objects.Count;
            // The final true makes the job add the number's title as well, as the next assertion
            // shows.
            ach.CreateObjectOnPlan(border, new List<SEMANTIC>
            {
                new SEMANTIC(SemanticType.OBJECT_TYPE, ObjType.WORK_PLAN), new SEMANTIC(SemanticType.INVENTORY_NUMBER, "16:52:010107:801")
            }, true);
            // The object with its number, and the number's title at its centre.
            Assert.Equal(new[] { "40105002 TITLE :801", "43300000 SQUARE 16:52:010107:801" }, map.Objects.Skip(before)
                .Select(o => o.Excode + " " + o.Local + " " + (o.Local == OBJLOCAL.TITLE ? o.Texts[0] : o.Semantics.Single(v => v.Key == 32900).Value)));

            // The contours of a zone are numbered; a contour's own number goes with it.
            before = map.Objects.Count;
            // The map handle is passed for both the map and the site, so the objects go onto the
            // main map.
            ach.CreateCadastralOnPlan(fixture.HMap, fixture.HMap, two, new List<SEMANTIC> { new SEMANTIC(SemanticType.LAYER, ObjType.ZONE_PZZ) }, false);
            // Each contour gets its index from 1 in semantic 34002, and the second also carries
            // its CadNumber in 32900.
            Assert.Equal(new[] { "34002=1", "34002=2;32900=16:52:010107:802" }, map.Objects.Skip(before)
                .Select(o => string.Join(";", o.Semantics.Select(v => v.Key + "=" + v.Value))));
        }

        [Fact]
        public void InsertSGPMapAndSaveSGPMap_StoreAndRestoreTheGeodesicBaseMap()
        {
            // A unique name serves as both the folder and the tsgp NAME.
            string name = "sgp " + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(MSF.TempPath, name);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "base.sit");
            string text = "map base\nrsc sample.rsc\nscale 500\nobject 1 40120 POINT IDDOUBLE2\npoint 1 2\n";
            File.WriteAllText(file, text);
            // Without the classifier beside the site nothing is stored.
            Assert.False(ach.InsertSGPMap(0, name, file));
            Assert.Null(MSF.SelectObj("select ID from tsgp where NAME = :0", name));

            // The classifier comes from the main map's folder; the path returned there is used
            // with the file name appended directly.
            File.Copy(MapAccess.netGetMapPath(fixture.HMap) + "sample.rsc", Path.Combine(dir, "sample.rsc"));
            Assert.True(ach.InsertSGPMap(0, name, file));
            int id = MSF.ConvertToInt32(MSF.SelectObj("select ID from tsgp where NAME = :0", name));

            string saved = ach.SaveSGPMap(id);
            // The map is written to an SGP folder under the temp path with its own file name, and
            // its content matches what was inserted.
            Assert.Equal(Path.Combine(MSF.TempPath, "SGP", "base.sit"), saved);
            Assert.Equal(text, File.ReadAllText(saved));
            Assert.True(File.Exists(Path.Combine(MSF.TempPath, "SGP", "sample.rsc")));
            // An ID with no row gives an empty string, not an exception.
            Assert.Equal(string.Empty, ach.SaveSGPMap(-1));

            // A row of the old layout keeps the map in tmap: it is read from there and its BODY filled in.
            byte[] rsc = File.ReadAllBytes(Path.Combine(dir, "sample.rsc"));
            // SelectSeq returns the new row's ID; the three other columns get empty arrays.
            int mapId = MSF.SelectSeq("insert into tmap (sit, sda, shd, sse) values (:0, :1, :1, :1)", File.ReadAllBytes(file), new byte[0]);
            int old = MSF.SelectSeq("insert into tsgp (NAME, MAP_ID, MAP_NAME, RSC, RSC_NAME) values (:0, :1, :2, :3, :4)", name + " old", mapId, "oldbase", rsc, "sample.rsc");
            saved = ach.SaveSGPMap(old);
            // A row in the old layout is written out under its MAP_NAME, and the classifier stored
            // with it is used.
            Assert.Equal(Path.Combine(MSF.TempPath, "SGP", "oldbase.sit"), saved);
            Assert.Equal(text, File.ReadAllText(saved));
            // Reading the old row also fills its BODY.
            Assert.NotNull(MSF.SelectObj("select BODY from tsgp where ID = :0", old));
        }

        #endregion

        #region Rules and error paths

        [Fact]
        public void WithoutTheEngineersCertificateNothingIsBuiltOrPainted()
        {
            ClassTP_v07 tp = NewTP(Square(20000001, 487000, 1308000, 12, 10));
            tp.Schema = Layer("schema", "schema", Line(40103001, 487000, 1308000, 487000, 1308010));
            ClassMP_v09 mp = NewMP();
            mp.Draft = Layer("draft", "500_0_0", Line(40103001, 487000, 1308000, 487000, 1308010));
            CustomPaperSize paper = CustomPaperSize.A4;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;
            ClassOKSDraft b = NewOKS(Square(20000001, 487000, 1308000, 12, 10), null, null);
            // A user map open with the main one stays open.
            string other = Path.Combine(MSF.TempPath, "open" + Guid.NewGuid().ToString("N") + ".sit");
            File.WriteAllText(other, "map open\nrsc sample.rsc\nscale 500\n");
            // A user site opened beside the main one must still be the only extra site when the
            // blocked jobs return.
            MapAccess.mapOpenSiteForMap(fixture.HMap, other);
            // The certificate is cleared by reflection and restored in finally, so the rest of the
            // collection runs with it.
            PropertyInfo cert = typeof(ClassEngine).GetProperty("X509Cert");
            object saved = cert.GetValue(ach.Enginer);
            cert.SetValue(ach.Enginer, null);
            try
            {
                List<string> seen = Run(() =>
                {
                    Assert.False(ach.CreateDraftTP(tp));
                    Assert.False(ach.CreateRedistribution(mp));
                    Assert.False(ach.CreateSRZUonKPT(mp));
                    Assert.False(ach.CreateGeodesicTP(tp));
                    Assert.False(ach.CreateDraftTP_B(b));
                    Assert.False(ach.CreateGeodesicTP_B(b));
                    Assert.Null(ach.CreateDraftPicture(mp.Draft, new DOUBLEPOINT(487000, 1308005), ref paper, ref orient));
                    Assert.Null(ach.CreateSchemaPicture(VP.TP, "schema", ref paper, ref orient));
                }, Choose(0));
                // Across the eight calls only two selection dialogs appear, and every call returns
                // false or null.
                Assert.Equal(new[] { "FrmSelectOp", "FrmSelectOp" }, seen);
                // No layer site was opened.
                Assert.Equal(0, fixture.Task.HSite);
                // Only the user's site remains in the map's site list.
                Assert.Equal(new[] { other }, MapAccess.GetMap(fixture.HMap).Sites.Select(d => d.Path));
            }
            finally
            {
                cert.SetValue(ach.Enginer, saved);
                // Closes every site this test opened, the user one included.
                foreach (MapDoc d in MapAccess.GetMap(fixture.HMap).Sites.ToList()) MapAccess.mapCloseSiteForMap(fixture.HMap, d.Handle);
            }
        }

        [Fact]
        public void ACancelledChoiceBuildsNothingAndLeavesTheOpenSites()
        {
            ClassTP_v07 tp = NewTP(Square(20000001, 487100, 1308100, 12, 10));
            tp.Schema = Layer("schema", "schema");
            tp.Geodesic = Layer("geodesic", "geodesic");
            ClassZoneAndTerritory zone = new ClassZoneAndTerritory { Border = Square(41000000, 487100, 1308100, 20, 20) };
            string other = Path.Combine(MSF.TempPath, "open" + Guid.NewGuid().ToString("N") + ".sit");
            File.WriteAllText(other, "map open\nrsc sample.rsc\nscale 500\n");
            // The handle is kept to check the site is still open and to close it afterwards.
            int hOther = MapAccess.mapOpenSiteForMap(fixture.HMap, other);
            try
            {
                List<string> seen = Run(() =>
                {
                    Assert.False(ach.CreateDraftTP(tp));
                    Assert.False(ach.CreateSchemaTP(tp));
                    Assert.False(ach.CreateGeodesicTP(tp));
                    Assert.False(ach.CreateDraftZone(zone, new ProgressBar()));
                }, form => DialogResult.Cancel);
                // Each of the four jobs showed its selection form once and stopped when it was
                // cancelled.
                Assert.Equal(4, seen.Count(s => s == "FrmSelectOp"));
                // The user site is still the only extra site, and no layer was opened.
                Assert.Equal(1, MapAccess.mapGetSiteCount(fixture.HMap));
                Assert.Equal(hOther, MapAccess.mapGetSiteIdent(fixture.HMap, 1));
                Assert.Equal(0, fixture.Task.HSite);
            }
            finally
            {
                MapAccess.mapCloseSiteForMap(fixture.HMap, hOther);
            }
        }

        [Fact]
        public void TheOpenSitesAreSetAsideWhileALayerIsEditedAndComeBackAfter()
        {
            ClassMP_v09 mp = NewMP();
            mp.Draft = Layer("draft", "500_0_0", Line(40103001, 487400, 1308400, 487400, 1308410));
            List<int> open = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                string file = Path.Combine(MSF.TempPath, "open" + Guid.NewGuid().ToString("N") + ".sit");
                File.WriteAllText(file, "map open\nrsc sample.rsc\nscale 500\n");
                open.Add(MapAccess.mapOpenSiteForMap(fixture.HMap, file));
            }
            // The middle site is hidden so that its view flag, and not just its presence, must
            // come back after editing.
            MapAccess.mapSetSiteViewFlag(fixture.HMap, open[1], 0);
            // File names are taken before the job, since the sites are closed while the layer is
            // edited.
            string[] files = open.Select(h => MapAccess.netGetSiteFileName(fixture.HMap, h)).ToArray();
            try
            {
                Run(() => Assert.True(ach.CreateRedistribution(mp)), Choose(0));
                // While the layer is edited the map holds only the layer's site.
                Assert.Equal(1, MapAccess.mapGetSiteCount(fixture.HMap));
                Assert.Equal(fixture.Task.HSite, MapAccess.mapGetSiteIdent(fixture.HMap, 1));

                Finish(false);
                // After Cancel the same files are open again in the same order.
                Assert.Equal(files, MapAccess.GetMap(fixture.HMap).Sites.Select(d => d.Path));
                // The hidden middle site is still hidden.
                Assert.Equal(new[] { 1, 0, 1 }, MapAccess.GetMap(fixture.HMap).Sites.Select(d => d.View ? 1 : 0));
            }
            finally
            {
                foreach (MapDoc d in MapAccess.GetMap(fixture.HMap).Sites.ToList()) MapAccess.mapCloseSiteForMap(fixture.HMap, d.Handle);
            }
        }

        [Fact]
        public void ASavedLayerIsReopenedAsSavedOrRecalculatedWithoutALayer()
        {
            // Opening the saved schema brings it back as it was, not rebuilt from the draft.
            ClassTP_v07 tp = NewTP(Square(20000001, 487200, 1308200, 12, 10));
            // The saved schema holds only one title, so anything rebuilt from the building would
            // show as extra objects.
            tp.Schema = Layer("schema", "schema", Title(40105004, "saved", 487200, 1308200));
            // The second operation opens the saved layer.
            Run(() => Assert.True(ach.CreateSchemaTP(tp)), Choose(1));
            Assert.Equal(new[] { 40105004 }, Site("schema").Objects.Select(o => o.Excode));
            ClassMap saved = tp.Schema;
            Finish(false);
            // Cancel keeps the very same layer object, not a copy.
            Assert.Same(saved, tp.Schema);

            // A draft whose object has moved is offered for recalculation: the points are named and
            // the plan saved, and no layer is opened.
            tp.Draft = Layer("draft", "500_0_0");
            // The building moves 30 m along y, so the empty draft no longer matches it.
            tp.Objects[0].Border = Square(20000001, 487200, 1308230, 12, 10);
            int mode = -1;
            // The job returns false because no layer is opened.
            Run(() => Assert.False(ach.CreateDraftTP(tp)), form =>
            {
                // Counts the options on the selection form before answering it.
                mode = All(form).OfType<RadioButton>().Count();
                // Choose(2) selects the third option, which recalculates.
                return Choose(2)(form);
            });
            // Three options are offered when the draft no longer matches its object.
            Assert.Equal(3, mode);
            Assert.Equal(0, fixture.Task.HSite);
            // The border's five points repeat the first at the end, so Distinct leaves four names,
            // н1 to н4.
            Assert.Equal(new[] { "н1", "н2", "н3", "н4" }, tp.Objects[0].Border.Polys[0].Points.Select(p => p.Name).Distinct().OrderBy(n => n));
            // The plan was stored without any Save click.
            Assert.NotNull(MSF.SelectObj("select BODY from ttp_v07 where GUID = :0", tp.GUID.ToString()));

            // A zone of a set is recalculated through the set, which is saved.
            ClassZones zones = new ClassZones { ID = NewId() };
            ClassZone zone = new ClassZone { Border = Square(41200000, 487200, 1308300, 20, 20) };
            zones.Zones.Add(zone);
            MSF.Zones = zones;
            zone.Draft = Layer("draft", "500_0_0");
            zone.Border = Square(41200000, 487200, 1308330, 20, 20);
            // For a zone the same third option recalculates through the set.
            Run(() => Assert.False(ach.CreateDraftZone(zone, new ProgressBar())), Choose(2));
            Assert.Equal(0, fixture.Task.HSite);
            // Zone points are named by plain numbers.
            Assert.Equal(new[] { "1", "2", "3", "4" }, zone.Border.Polys[0].Points.Select(p => p.Name).Distinct().OrderBy(n => n));
            // The set's first zone is stored in tzoneitem at IDX 0.
            Assert.NotNull(MSF.SelectObj("select BODY from tzoneitem where ZONES_ID = :0 and IDX = 0", zones.ID));
        }

        [Fact]
        public void AMissingDraftIsReportedAndTheLayerIsNotLeftOpen()
        {
            ClassMP_v09 mp = NewMP();
            ClassTP_v07 tp = NewTP(Square(20000001, 487300, 1308300, 12, 10));
            tp.Draft = Layer("draft", "500_0_0");
            ClassENK_v07 enk = new ClassENK_v07 { GUID = Guid.NewGuid() };
            // NewTP makes the child current, which the call to set MSF.TP7 below undoes.
            ClassTP_v07 child = NewTP(Square(20000001, 487300, 1308300, 12, 10));
            child.Save();
            // The plan under test is made current again after the child was created and saved.
            MSF.TP7 = tp;
            enk.ObjectsENK.Add(new ClassENKObject { TP_GUID = child.GUID });
            tp.AddObject(enk);
            // The log's length before the jobs, so only the entries they add are read.
            long logged = new FileInfo(MSF.LogFile).Length;

            List<string> seen = Run(() =>
            {
                Assert.False(ach.CreateRedistribution(mp));
                Assert.False(ach.CreateSchemaTP_ENK(tp));
                // An object with no draft at all.
                Assert.False(ach.CreateSchemaTP_B(new ClassOKSDraft()));
            }, form => DialogResult.OK);
            // Each job shows one message, and the v6 job reports under the CreateSchemaTP name
            // too.
            Assert.Equal(new[] { "CreateRedistribution", "CreateSchemaTP", "CreateSchemaTP" }.Select(j => "MessageBox: Ошибка " + j + ": Ошибка файлов \"Чертежа\""), seen);
            // The error is also written to the log.
            Assert.Contains("Ошибка CreateSchemaTP: Ошибка файлов \"Чертежа\"", ReadFrom(MSF.LogFile, logged));
            // No site is left open on the map, and the task holds no layer.
            Assert.Equal(0, MapAccess.mapGetSiteCount(fixture.HMap));
            Assert.Equal(0, fixture.Task.HSite);
        }

        [Fact]
        public void InsetsOfALayerArePaintedAtTheirOwnScaleWhenTheUserAsks()
        {
            string line = Line(40103001, 487500, 1308500, 487500, 1308560);
            CustomPaperSize paper = CustomPaperSize.A4;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;
            string[] pictures = null;

            // An inset without a scale is painted at 1:500.
            ClassMap draft = Layer("draft", "1000_0_0", line, Inset(null, 487500, 1308500));
            // Only the inset question is asked; this sheet name needs no selection dialog.
            List<string> seen = Run(() => pictures = ach.CreateDraftPicture(draft, new DOUBLEPOINT(487500, 1308530), ref paper, ref orient), Choose(0, other: DialogResult.Yes));
            Assert.Equal(new[] { "MessageBox: На чертеже обнаружены врезки. Построить отчет по врезкам?\n" }, seen);
            // The main picture keeps the sheet's 1:1000 and the inset is painted at 1:500.
            Assert.Equal(new[] { "draft0.jpg|1000", "draft1.jpg|500" }, pictures.Select(Path.GetFileName));

            // A schema's inset gives "scale_angle"; answering No leaves the insets out.
            ClassMap schema = Layer("schema", "schema", line, Inset("2000_30", 487500, 1308550));
            Run(() => pictures = ach.CreateSchemaPicture(schema, new DFrame(487500, 1308500, 487510, 1308560), "schema", ref paper, ref orient), Choose(0, other: DialogResult.Yes));
            // The main picture is at 500 and the inset at its own 2000.
            Assert.Equal(new[] { "schema0.jpg|500", "schema1.jpg|2000" }, pictures.Select(Path.GetFileName));
            // The same call answered No gives only the main picture.
            Run(() => pictures = ach.CreateSchemaPicture(schema, new DFrame(487500, 1308500, 487510, 1308560), "schema", ref paper, ref orient), Choose(0, other: DialogResult.No));
            Assert.Equal(new[] { "schema0.jpg|500" }, pictures.Select(Path.GetFileName));

            // "1000_" has a scale and no angle; each overload paints the inset at it.
            NewTP(Square(20000001, 487500, 1308500, 10, 60)).Schema = Layer("schema", "schema", line, Inset("1000_", 487500, 1308550));
            Run(() => pictures = ach.CreateSchemaPicture(VP.TP, "schema", ref paper, ref orient), Choose(0, other: DialogResult.Yes));
            Assert.Equal(new[] { "schema0.jpg|500", "schema1.jpg|1000" }, pictures.Select(Path.GetFileName));
            // MSF.TP7.Schema is the layer just assigned, so both overloads paint the same layer.
            Run(() => pictures = ach.CreateSchemaPicture(MSF.TP7.Schema, new DFrame(487500, 1308500, 487510, 1308560), "schema", ref paper, ref orient), Choose(0, other: DialogResult.Yes));
            Assert.Equal(new[] { "schema0.jpg|500", "schema1.jpg|1000" }, pictures.Select(Path.GetFileName));

            // A geodesic plan's inset, after the overall picture, is entered at its own scale.
            Func<Form, DialogResult> insets = Choose(0, other: DialogResult.Yes);
            Run(() => pictures = ach.CreateGeodesicPicture(Layer("geodesic", "geodesic", line, Inset("1000", 487500, 1308550)), new DFrame(487500, 1308500, 487510, 1308560), ref paper, ref orient),
                form => Dialogs.Describe(form).Contains("с врезкой?") ? DialogResult.No : insets(form));
            // The inset is the second entry, named geodesic2.jpg, at 1:1000.
            Assert.Equal("geodesic2.jpg|1000", Path.GetFileName(pictures[1]));
        }

        [Fact]
        public void APictureOfAnEmptyLayerAsksForItFirst()
        {
            CustomPaperSize paper = CustomPaperSize.A4;
            CustomPaperOrientation orient = CustomPaperOrientation.Portrait;
            // An empty layer shows this message and gives null.
            List<string> seen = Run(() => Assert.Null(ach.CreateDraftPicture(new ClassMap(), new DOUBLEPOINT(), ref paper, ref orient)), Choose(0));
            Assert.Equal(new[] { "MessageBox: Постройте с начало Чертеж" }, seen);
            // A layer whose frame holds nothing gives no picture.
            Assert.Null(ach.CreateRedistributionPicture(Layer("other", "other"), new DFrame(0, 0, 10, 10), ref paper, ref orient, true));
            // The main map's view is on again afterwards.
            Assert.Equal(1, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
        }

        #endregion

        #region Helpers

        private static ClassMP_v09 NewMP()
        {
            // The engineer's SNILS is copied from the helper's engineer, and the plan is made
            // current in MSF.MP9.
            ClassMP_v09 mp = new ClassMP_v09 { Number = "mp", Engine_SNILS = MSF.ACH.Enginer.ShotSnils };
            MSF.MP9 = mp;
            return mp;
        }

        private static ClassTP_v07 NewTP(ClassBorder border)
        {
            ClassTP_v07 tp = new ClassTP_v07(Guid.NewGuid()) { Name = "tp", Engine_SNILS = MSF.ACH.Enginer.ShotSnils };
            // With a null border the plan has no building at all.
            if (border != null) tp.AddObject(new ClassBuilding_v07(Guid.NewGuid()) { Border = border });
            MSF.TP7 = tp;
            return tp;
        }

        /// <summary>
        /// An object of a technical plan v6 on its parent parcel (none when parent is null).
        /// </summary>
        private static ClassOKSDraft NewOKS(ClassBorder border, ClassBorder parent, string number)
        {
            // The parent is a new v6 plan with a fresh GUID, which the Save test inserts into
            // ttp_v06.
            ClassOKSDraft b = new ClassOKSDraft { Border = border, Parent = new ClassTP_v06 { GUID = Guid.NewGuid() } };
            if (parent != null)
            {
                b.Parent.Parents.Add(new ClassCadastral(ParcelType.SingleContour, number, parent));
                b.ParentCadastralNumbers.Add(number);
            }
            // The object is added to its parent's list, so saving the parent stores it as that
            // plan's single object.
            b.Parent.Objects.Add(b);
            return b;
        }

        private static int NewId()
        {
            // A random ID from 1000000 up to int.MaxValue - 1, as Next excludes its upper bound.
            return new Random().Next(1000000, int.MaxValue);
        }

        /// <summary>
        /// A closed rectangle put on the map with this code, read back as a document border.
        /// </summary>
        private ClassBorder Square(int excode, double x, double y, double w, double h)
        {
            // Points run from (x, y) to (x, y + h), (x + w, y + h), (x + w, y) and back to (x, y);
            // the invariant culture keeps decimal points in the site text.
            int key = fixture.AddObject(string.Format(CultureInfo.InvariantCulture,
                "object 0 {0} SQUARE IDDOUBLE2\npoint {1} {2}\npoint {1} {4}\npoint {3} {4}\npoint {3} {2}\npoint {1} {2}\n",
                excode, x, y, x + w, y + h));
            // A map object handle is needed to read the placed object back; it is freed in finally
            // even when the seek assertion fails.
            int hObj = MapAccess.mapCreateObject(fixture.HMap);
            try
            {
                // The object is found by key on the main map's own site; zero means it was not
                // found.
                Assert.NotEqual(0, MapAccess.mapSeekSiteObject(fixture.HMap, fixture.HMap, hObj, key));
                return MPLF.CreateMultiContour(hObj);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
        }

        private static ClassBorder Projected(ClassBorder border)
        {
            // Changes the given border in place and returns the same object.
            foreach (ClassPolygon poly in border.Polys)
                foreach (ClassPoint pt in poly.Points)
                    pt.Type = PointType.Projected;
            return border;
        }

        private static string Line(int excode, double x1, double y1, double x2, double y2)
        {
            // The key 0 is renumbered by Layer when the line goes into a layer.
            return string.Format(CultureInfo.InvariantCulture, "object 0 {0} LINE IDDOUBLE2\npoint {1} {2}\npoint {3} {4}\n", excode, x1, y1, x2, y2);
        }

        private static string Title(int excode, string text, double x, double y)
        {
            // The text is written both as semantic 9 and as the title's text, with anchor points
            // from (x, y) to (x, y + 1).
            return string.Format(CultureInfo.InvariantCulture, "object 0 {0} TITLE IDDOUBLE2\nsem 9 {1}\ntext 0 {1}\npoint {2} {3}\npoint {2} {4}\n", excode, text, x, y, y + 1);
        }

        /// <summary>
        /// An inset frame of 10 by 10 metres (semantic 9 is its scale).
        /// </summary>
        private static string Inset(string scale, double x, double y)
        {
            // With no scale the record goes straight to the points; otherwise semantic 9 holds the
            // scale text exactly as given.
            return string.Format(CultureInfo.InvariantCulture, "object 0 40106001 SQUARE IDDOUBLE2\n{0}point {1} {2}\npoint {1} {3}\npoint {4} {3}\npoint {4} {2}\npoint {1} {2}\n",
                scale == null ? "" : "sem 9 " + scale + "\n", x, y, y + 10, x + 10);
        }

        private static string Point(int excode, double x, double y)
        {
            // A single-point object with key 0, like the other helpers.
            return string.Format(CultureInfo.InvariantCulture, "object 0 {0} POINT IDDOUBLE2\npoint {1} {2}\n", excode, x, y);
        }

        /// <summary>
        /// A layer as a document keeps it: the site file (sheet name, objects) and its classifier.
        /// </summary>
        private ClassMap Layer(string type, string sheet, params string[] objects)
        {
            // The map name is the sheet name, which the job reads back, as in the assertion that
            // checks site.Name.
            string text = string.Format("map {0}\nrsc sample.rsc\nscale 500\n", sheet);
            // Each "object 0 " becomes the object's position from 1, so objects in one layer have
            // distinct keys.
            for (int i = 0; i < objects.Length; i++) text += objects[i].Replace("object 0 ", "object " + (i + 1) + " ");
            return new ClassMap
            {
                Type = type,
                Sit = System.Text.Encoding.UTF8.GetBytes(text),
                Rsc_Name = "sample.rsc",
                Rsc = File.ReadAllBytes(MapAccess.netGetMapPath(fixture.HMap) + "sample.rsc")
            };
        }

        /// <summary>
        /// The user's answer to FrmSelectOp (operation, scale, sheet; OK); any other dialog gets
        /// the answer other.
        /// </summary>
        private static Func<Form, DialogResult> Choose(int result, int scale = 500,
            CustomPaperSize paper = CustomPaperSize.A4, CustomPaperOrientation orient = CustomPaperOrientation.Portrait,
            DialogResult other = DialogResult.Cancel)
        {
            // The fields are set before OK is returned, so the job reads the chosen operation,
            // scale and sheet from the form.
            return form =>
            {
                FrmSelectOp op = form as FrmSelectOp;
                if (op == null) return other;
                op.result = result;
                op.scale = scale;
                op.paperSize = paper;
                op.paperOrientation = orient;
                return DialogResult.OK;
            };
        }

        /// <summary>
        /// Runs a job, answering its dialogs; returns the dialogs seen.
        /// </summary>
        private static List<string> Run(Action job, Func<Form, DialogResult> answer)
        {
            // Seen is taken before the handler is disposed.
            using (Dialogs d = new Dialogs(answer))
            {
                job();
                return d.Seen;
            }
        }

        /// <summary>
        /// The layer's site file in the temp folder, as the task keeps it open for editing.
        /// </summary>
        private MapDoc Site(string type)
        {
            // A layer's temp site is named after its type in the temp folder.
            string path = Path.Combine(MSF.TempPath, type + ".sit");
            Assert.True(File.Exists(path), path);
            Assert.Equal(type, fixture.Task.typemap);
            Assert.Equal(path, MapAccess.netGetSiteFileName(fixture.HMap, fixture.Task.HSite));
            // Only the layer is shown and edited; the task offers Save and Cancel only.
            Assert.Equal(0, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
            // The main map is neither shown nor editable while a layer is edited, and the main
            // panel is hidden.
            Assert.Equal(0, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));
            Assert.False(fixture.Task.VisibleMainPanel);
            // The site is read with the main map's classifier.
            return MapDoc.Read(path, MapAccess.GetMap(fixture.HMap).Classifier);
        }

        /// <summary>
        /// Save or Cancel on the open draft panel, as the user clicks it; the task then reopens
        /// the document's start form, which is closed. Returns the dialogs seen.
        /// </summary>
        private List<string> Finish(bool save)
        {
            // Exactly one draft panel must be open.
            FrmDraftSave panel = Application.OpenForms.OfType<FrmDraftSave>().Single();
            // The path is taken before the click, since HSite is zero afterwards.
            string layer = MapAccess.netGetSiteFileName(fixture.HMap, fixture.Task.HSite);
            List<string> seen = Run(() => panel.Controls.OfType<Button>().Single(b => b.Text == (save ? "Сохранить" : "Отмена")).PerformClick(),
                form => DialogResult.Cancel);
            Assert.Equal(0, fixture.Task.HSite);
            Assert.Empty(Application.OpenForms.OfType<FrmDraftSave>());
            Assert.DoesNotContain(MapAccess.GetMap(fixture.HMap).Sites, d => d.Path == layer);
            // The main map is shown and editable again, and the panel is visible.
            Assert.Equal(1, MapAccess.mapGetSiteViewFlag(fixture.HMap, fixture.HMap));
            Assert.Equal(1, MapAccess.mapGetSiteEditFlag(fixture.HMap, fixture.HMap));
            Assert.True(fixture.Task.VisibleMainPanel);
            // Neither Save nor Cancel may raise a message box.
            Assert.DoesNotContain(seen, m => m.StartsWith("MessageBox"));
            return seen;
        }

        private static void AssertPicture(string expected, string entry, Size size)
        {
            // The entry is compared whole, path and scale.
            Assert.Equal(expected, entry);
            // The image is disposed at once, because GDI+ keeps the file locked while the Image
            // lives and later calls write files with the same names.
            using (Image image = Image.FromFile(entry.Split('|')[0]))
            {
                Assert.Equal(size, image.Size);
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth first: each control comes before its children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        private static string ReadFrom(string file, long offset)
        {
            // The log may still be held open for writing, so it is opened with
            // FileShare.ReadWrite.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Skips what was there before the jobs ran.
                fs.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(fs).ReadToEnd();
            }
        }

        #endregion
    }
}
