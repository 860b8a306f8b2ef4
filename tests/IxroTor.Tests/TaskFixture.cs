using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace IxroTor.Tests
{
    /// <summary>
    /// The task as the host starts it: ExpTask.CreatePanTask on the stand-in's sample map, on a
    /// machine prepared by scripts/prepare.sh (database, settings, engineer certificate). ExpTask
    /// keeps its state in static fields, so one task serves every test of the collection.
    /// </summary>
    public sealed class TaskFixture
    {
        public readonly MyTask Task;
        public readonly int HMap;
        public readonly string MapFile;
        public readonly List<string> StartMessages;

        public TaskFixture()
        {
            // What the framework's installer writes on Windows, read by ExpTask.CheckFramework.
            foreach (string ndp in new[] { "v3.5", @"v4\Full" })
            {
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + ndp).SetValue("Install", 1);
            }
            // The engineer's certificate chosen once in the module's settings.
            X509Store store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>().First(c => c.HasPrivateKey);
            store.Close();
            ExpTask.SetSetting("ENGINE", cert.Subject);

            string dir = Path.Combine(Path.GetTempPath(), "ixrotor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "sample.map", "sample.rsc" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            }
            MapFile = Path.Combine(dir, "sample.map");
            HMap = MapAccess.OpenMap(MapFile);
            new MapWindow(HMap);

            TASKPARM parm = new TASKPARM();
            parm.Init();
            IntPtr ident;
            // The start shows the validity refusal of the account service in a message box.
            using (Dialogs dialogs = new Dialogs(form => DialogResult.OK))
            {
                ident = ExpTask.CreatePanTask((IntPtr)HMap, ref parm, MapFile);
                StartMessages = dialogs.Seen;
            }
            Assert.NotEqual(IntPtr.Zero, ident);
            Task = ExpTask.ListMyTask.Last();
            Task.CreateTaskPanel(1);
        }

        /// <summary>
        /// Puts one object on the map, given as a block of the stand-in's map format without its
        /// key ("object 0 EXCODE LOCAL KIND", then sem/point/subject lines); returns its key.
        /// </summary>
        public int AddObject(string block)
        {
            byte[] record = Encoding.UTF8.GetBytes(block);
            int hObj = MapAccess.mapPutObjectRecord(HMap, HMap, record, record.Length);
            Assert.NotEqual(0, hObj);
            int key = MapAccess.mapObjectKey(hObj);
            MapAccess.mapFreeObject(hObj);
            return key;
        }

        /// <summary>
        /// The value of the object's semantic with this code, or null when it has none.
        /// </summary>
        public string Semantic(int key, int code)
        {
            int hObj = MapAccess.mapCreateObject(HMap);
            try
            {
                Assert.NotEqual(0, MapAccess.mapSeekSiteObject(HMap, HMap, hObj, key));
                int n = MapAccess.mapSemanticNumber(hObj, code);
                return n == 0 ? null : MapAccess.netSemanticValue(hObj, n);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// A click on an item of a menu that the task builds (the database menu of CmDirect):
        /// the task's handler gets the item as sender.
        /// </summary>
        public void Click(string handler, string text = null)
        {
            typeof(MyTask).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Task, new object[] { new ToolStripMenuItem(text), EventArgs.Empty });
        }

        /// <summary>
        /// Runs a command that starts a map action and sets the action up, as the host does;
        /// returns what GetAction answered.
        /// </summary>
        public int Start(int command)
        {
            int result = Task.GetAction(command, 1);
            utsExpPanAction.utsSetup((HPANACTION)Task.MapWindow.Action);
            return result;
        }

        /// <summary>
        /// A click on the object with this key in the current map action, as the host passes it.
        /// </summary>
        public int Pick(int key)
        {
            int hObj = Task.MapWindow.PickObject(key);
            Assert.NotEqual(0, hObj);
            return utsExpPanAction.utsSelectObject((HPANACTION)Task.MapWindow.Action, hObj);
        }
    }

    [CollectionDefinition("task")]
    public class TaskCollection : ICollectionFixture<TaskFixture>
    {
    }
}
