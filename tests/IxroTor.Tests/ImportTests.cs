/*
 * Imports a cadastral plan of territory from XML through the command CMB_EXPORT_XML. The test
 * writes the extract to a temp file, and Dialogs answers the command's file dialog by typing that
 * path and pressing Open. A good extract adds area objects with their numbers and title objects,
 * and centres the map window. Malformed input adds nothing and appends an error to MSF.LogFile
 * that names the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AppComHelper;
using Xunit;

namespace IxroTor.Tests
{
    [Collection("task")]
    public class ImportTests
    {
        /// <summary>
        /// Every cadastral number in the extract starts with this block; the titles drop it, so
        /// Block + ":1" is labelled ":1".
        /// </summary>
        private const string Block = "77:01:0999901";
        private readonly TaskFixture fixture;

        public ImportTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A closed rectangle as the extract's EntitySpatial (X north, Y east).</summary>
        private static string Spatial(double x1, double y1, double x2, double y2, string x1Text = null)
        {
            // The corners run (x1,y1), (x2,y1), (x2,y2), (x1,y2) and back to the first, five
            // points in all.
            double[][] points = { new[] { x1, y1 }, new[] { x2, y1 }, new[] { x2, y2 }, new[] { x1, y2 }, new[] { x1, y1 } };
            StringBuilder sb = new StringBuilder("<EntitySpatial EntSys=\"ID1\"><SpatialElement>");
            for (int i = 0; i < points.Length; i++)
            {
                // x1Text replaces only the first X, so a bad value lands in one ordinate while the
                // rest stays valid. The numbers use two decimals in the invariant culture, which
                // writes a dot as the separator in any locale.
                sb.AppendFormat("<SpelementUnit TypeUnit=\"Точка\" SuNmb=\"{0}\"><Ordinate X=\"{1}\" Y=\"{2}\" OrdNmb=\"{0}\" NumGeopoint=\"{0}\"/></SpelementUnit>",
                    i + 1, i == 0 && x1Text != null ? x1Text : points[i][0].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    points[i][1].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.Append("</SpatialElement></EntitySpatial>").ToString();
        }

        /// <summary>
        /// A cadastral plan of territory: parcel :1 with sub-parcel 1, parcel :2 and building :3 on
        /// parcel :1; secondX, if given, is written as the first X of parcel :2.
        /// </summary>
        private static string Extract(string secondX = null)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><KPT xmlns=\"urn://x-artefacts-rosreestr-ru/outgoing/kpt/10.0.1\">"
                + "<CadastralBlocks><CadastralBlock CadastralNumber=\"" + Block + "\"><Parcels>"
                + "<Parcel CadastralNumber=\"" + Block + ":1\">" + Spatial(500000, 1400000, 500100, 1400100)
                + "<SubParcels><SubParcel NumberRecord=\"1\">" + Spatial(500000, 1400000, 500020, 1400100) + "</SubParcel></SubParcels></Parcel>"
                + "<Parcel CadastralNumber=\"" + Block + ":2\">" + Spatial(500100, 1400000, 500150, 1400100, secondX) + "</Parcel>"
                + "</Parcels><ObjectsRealty><ObjectRealty><Building CadastralNumber=\"" + Block + ":3\">" + Spatial(500040, 1400040, 500060, 1400060)
                + "</Building></ObjectRealty></ObjectsRealty></CadastralBlock></CadastralBlocks>"
                + "<CertificationDoc><Date>2016-03-01</Date><Number>77/16-1</Number></CertificationDoc></KPT>";
        }

        /// <summary>
        /// Runs the command with this file typed into its open dialog and Open pressed; returns
        /// the dialogs seen.
        /// </summary>
        private List<string> Import(string xml)
        {
            // A new name for each import keeps a later import from reading an earlier file; the
            // "extract-" prefix is what the malformed-input test looks for in the log.
            string file = Path.Combine(Path.GetTempPath(), "extract-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            using (Dialogs d = new Dialogs(form => Dialogs.OpenFile(form, file)))
            {
                // This call blocks while the command's file dialog is open, and d's timer fills in
                // the path and presses Open meanwhile.
                fixture.Task.GetAction(MyTask.CMB_EXPORT_XML, 1);
                return d.Seen;
            }
        }

        [Fact]
        public void ImportDrawsParcelsSubParcelAndBuildingWithTheirNumbersAndCentresTheMap()
        {
            // Objects with a key above this value are taken as the ones the import added.
            int lastKey = MapAccess.GetMap(fixture.HMap).LastKey;

            Assert.Equal(new[] { "DialogForm" }, Import(Extract()));

            List<MapObject> added = MapAccess.GetMap(fixture.HMap).Objects.Where(o => o.Key > lastKey).ToList();
            // Each object is an area of the plan's class with its number and the extract's points.
            Dictionary<string, double[]> areas = added.Where(o => o.Excode == 72351001 && o.Local == OBJLOCAL.SQUARE).ToDictionary(
                o => o.Semantics.Single(s => s.Key == (int)SemanticType.INVENTORY_NUMBER).Value,
                o => o.Subjects.Single().SelectMany(p => new[] { p.X, p.Y }).ToArray());
            // Each ring lists X then Y for its five points in the order Spatial wrote them. For
            // example, parcel :2 runs from (500100,1400000) to (500150,1400100). The sub-parcel is
            // numbered with "/1" after its parcel.
            Assert.Equal(new Dictionary<string, double[]>
            {
                { Block + ":1", new double[] { 500000, 1400000, 500100, 1400000, 500100, 1400100, 500000, 1400100, 500000, 1400000 } },
                { Block + ":1/1", new double[] { 500000, 1400000, 500020, 1400000, 500020, 1400100, 500000, 1400100, 500000, 1400000 } },
                { Block + ":2", new double[] { 500100, 1400000, 500150, 1400000, 500150, 1400100, 500100, 1400100, 500100, 1400000 } },
                { Block + ":3", new double[] { 500040, 1400040, 500060, 1400040, 500060, 1400060, 500040, 1400060, 500040, 1400040 } },
            }, areas);
            // Their numbers are labelled by the part after the block's number.
            Assert.Equal(new[] { ":1", ":1/1", ":2", ":3" }, added.Where(o => o.Local == OBJLOCAL.TITLE).Select(o => o.Texts[0]).OrderBy(t => t));
            Assert.Equal(8, added.Count);

            // These values are the middle of the drawn extent: X from 500000 to 500150 gives
            // 500075, and Y from 1400000 to 1400100 gives 1400050.
            Assert.Equal(500075, fixture.Task.MapWindow.Centre.X);
            Assert.Equal(1400050, fixture.Task.MapWindow.Centre.Y);
        }

        [Fact]
        public void MalformedExtractIsLoggedAndNothingIsDrawn()
        {
            // Every case must leave the map's object count unchanged, including the second one,
            // whose first parcel is valid: one bad coordinate stops all drawing.
            foreach (string xml in new[]
            {
                Extract().Substring(0, 400),          // cut short: not XML
                Extract("50O100.00"),                 // a wrong coordinate in the second parcel
                "<Report><Parcels/></Report>",        // XML without parcels or buildings
            })
            {
                int count = MapAccess.GetMap(fixture.HMap).Objects.Count;
                // The log's length before the import, or 0 when no log exists yet, marks where
                // this import's lines begin.
                long logLength = File.Exists(MSF.LogFile) ? new FileInfo(MSF.LogFile).Length : 0;

                Assert.Equal(new[] { "DialogForm" }, Import(xml));

                Assert.Equal(count, MapAccess.GetMap(fixture.HMap).Objects.Count);
                byte[] bytes = File.ReadAllBytes(MSF.LogFile);
                // Only the bytes this import appended are decoded, so messages from earlier cases
                // cannot satisfy the asserts.
                string log = Encoding.UTF8.GetString(bytes, (int)logLength, bytes.Length - (int)logLength);
                Assert.Contains("Ошибка CmObjXML", log);
                Assert.Contains("extract-", log);
            }
        }
    }
}
