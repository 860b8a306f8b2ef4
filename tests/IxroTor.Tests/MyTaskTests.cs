/*
 * Drives MyTask's command dispatch directly, without the host: GetAction runs a command by its id,
 * EnableAction answers for a command enabler, and menu handlers run through fixture.Click. Every
 * test uses the shared fixture's task and map, so the map-setting test closes the two sites it
 * appends in a finally block and leaves the map as it found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IxroTor.Tests
{
    [Collection("task")]
    public class MyTaskTests
    {
        private readonly TaskFixture fixture;

        public MyTaskTests(TaskFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EveryPanelCommandIsKnownAndUnknownOnesAreNot()
        {
            // The buttons of the web requests to the register have no command in this task.
            int[] web = { MyTask.CMB_MP_WEB, MyTask.CMB_TP_WEB, MyTask.CMB_EXPORT_GKN, MyTask.CMB_EXPORT_WEB };
            int[] all = MyTask.MainButtonArray.Concat(MyTask.MPButtonArray).Concat(MyTask.TPButtonArray).Concat(MyTask.KPButtonArray)
                .Concat(MyTask.EditButtonArray).Concat(MyTask.ImpExpButtonArray).ToArray();
            foreach (int id in all)
            {
                // True when exactly one side holds: a command outside the web list must get a
                // nonzero answer from GetAction(id, 0), and a web command must get 0.
                Assert.True((fixture.Task.GetAction(id, 0) != 0) != web.Contains(id), "command " + id);
            }
            // Command 1 is expected to be unknown, and EnableAction must answer 0 for it.
            TCommandEnabler unknown = new TCommandEnabler(1);
            Assert.Equal(0, fixture.Task.EnableAction(ref unknown));
        }

        [Fact]
        public void SubPanelCommandsOpenTheirPanelAndCloseItOnTheSecondPress()
        {
            foreach (int[] panel in new[] { new[] { MyTask.CMB_EDIT, MyTask.CMB_EDIT_MERGE }, new[] { MyTask.CMB_MP, MyTask.CMB_MP_U }, new[] { MyTask.CMB_KP, MyTask.CMB_KP_Z } })
            {
                // The first press must open exactly one panel holding the paired button, and the
                // second press must remove that panel.
                fixture.Task.GetAction(panel[0]);
                MapWindow.Panel opened = MapWindow.Panels.SingleOrDefault(p => p.Open && p.Buttons.Any(b => b.Key == panel[1]));
                Assert.NotNull(opened);
                fixture.Task.GetAction(panel[0]);
                Assert.DoesNotContain(opened, MapWindow.Panels);
            }
        }

        [Fact]
        public void InfoCommandShowsTheAboutBox()
        {
            using (Dialogs dialogs = new Dialogs(form => DialogResult.OK))
            {
                fixture.Task.GetAction(MyTask.CMB_INFOTASK);
                Assert.Equal(new[] { "AboutBox1" }, dialogs.Seen);
            }
        }

        [Fact]
        public void MapSettingItemsBrightenTheMapsOfZone36AndResetAll()
        {
            string dir = Path.GetDirectoryName(fixture.MapFile);
            string rsc = Path.Combine(dir, "sample.rsc");
            CREATESITE parm = new CREATESITE { MapName = "site" };
            int zone36 = MapAccess.mapCreateAndAppendSite(fixture.HMap, Path.Combine(dir, "plan-36.sit"), rsc, ref parm);
            int other = MapAccess.mapCreateAndAppendSite(fixture.HMap, Path.Combine(dir, "plan-37.sit"), rsc, ref parm);
            try
            {
                MapDoc map = MapAccess.GetMap(fixture.HMap);
                // Looks a site up by the handle that mapCreateAndAppendSite returned.
                Func<int, MapDoc> site = h => map.Sites.Single(s => s.Handle == h);
                fixture.Click("MyToolStripMenuItem1_Click");
                // The first item sets brightness 6 and view order 0 on the plan-36 site only; the
                // second resets brightness to 0 and view order to 1 on both sites.
                Assert.Equal(new long[] { 6, 0 }, new[] { site(zone36).Bright, site(other).Bright });
                Assert.Equal(new[] { 0, 1 }, new[] { site(zone36).ViewOrder, site(other).ViewOrder });
                fixture.Click("MyToolStripMenuItem2_Click");
                Assert.Equal(new long[] { 0, 0 }, new[] { site(zone36).Bright, site(other).Bright });
                Assert.Equal(new[] { 1, 1 }, new[] { site(zone36).ViewOrder, site(other).ViewOrder });
            }
            finally
            {
                MapAccess.mapCloseSiteForMap(fixture.HMap, zone36);
                MapAccess.mapCloseSiteForMap(fixture.HMap, other);
            }
        }
    }
}
