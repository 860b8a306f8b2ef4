// Stand-in for the GIS host: the host program. It opens a map file, loads the task (IxroTor.dll) by
// path, shows the task's panels and passes typed commands from standard input to the task.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// MapHost.exe MAPFILE [--plugin PATH]: команды со стандартного ввода - press ID, select KEY…,
    /// pick KEY, right, save, quit; answer КНОПКА - нажать кнопку в открытом окне задачи.
    /// </summary>
    public static class Program
    {
        private static Assembly plugin;
        private static MapWindow window;
        private static HostForm form;

        [STAThread]
        public static int Main(string[] args)
        {
            string mapFile = null;
            string pluginPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IxroTor.dll");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--plugin" && i + 1 < args.Length) pluginPath = args[++i];
                else mapFile = args[i];
            }
            if (mapFile == null)
            {
                Console.Error.WriteLine("usage: MapHost.exe MAPFILE [--plugin PATH/IxroTor.dll]");
                return 2;
            }
            int hMap = MapAccess.OpenMap(mapFile);
            if (hMap == 0)
            {
                Console.Error.WriteLine("cannot open map " + mapFile);
                return 1;
            }
            window = new MapWindow(hMap);
            Console.WriteLine("map {0}: {1} objects", mapFile, MapAccess.VisibleDocs(hMap).Sum(d => d.Objects.Count));
            form = new HostForm(window, EnableAction);
            window.ActionChanged += (s, e) =>
            {
                if (window.Action != null) Call("IxroTor.utsExpPanAction", "utsSetup", window.Action);
            };
            string message = null;
            window.Changed += (s, e) =>
            {
                if (window.Message != message) Console.WriteLine("message: " + (message = window.Message));
            };
            // Задача создаётся, когда окно хоста уже показано; команды и ответы на её окна
            // читаются с этого момента.
            form.Shown += (s, e) =>
            {
                Run(() =>
                {
                    StartTask(pluginPath, hMap);
                    return "ready";
                });
                new Thread(ReadCommands) { IsBackground = true }.Start();
            };
            System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 300 };
            dialogs.Tick += (s, e) => ShowDialogState();
            dialogs.Start();
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Команда выполняется; сигнал - выполнена.
        /// </summary>
        private static ManualResetEvent running = new ManualResetEvent(true);
        /// <summary>
        /// Задача открыла окно, ждущее ответа пользователя.
        /// </summary>
        private static readonly AutoResetEvent dialogOpened = new AutoResetEvent(false);
        private static Form shownDialog;

        /// <summary>
        /// Выполнить команду в потоке окна; её строку результата напечатать, когда она закончится.
        /// </summary>
        private static void Run(Func<string> command)
        {
            ManualResetEvent done = running = new ManualResetEvent(false);
            form.BeginInvoke(new Action(() =>
            {
                try
                {
                    Console.WriteLine(command());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex);
                }
                finally
                {
                    form.ShowState(true);
                    done.Set();
                }
            }));
        }

        /// <summary>
        /// Открытое окно задачи (последнее, кроме окна хоста) или null.
        /// </summary>
        private static Form TopDialog()
        {
            Form[] forms = Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToArray();
            return forms.Length > 0 ? forms[forms.Length - 1] : null;
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c)) yield return child;
            }
        }

        /// <summary>
        /// Напечатать новое окно задачи: заголовок, текст и кнопки (для команды answer).
        /// </summary>
        private static void ShowDialogState()
        {
            Form dialog = TopDialog();
            if (dialog == shownDialog) return;
            shownDialog = dialog;
            if (dialog == null) return;
            FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string message = text != null ? text.GetValue(dialog) as string : string.Join(" ", AllControls(dialog).OfType<Label>().Select(l => l.Text));
            Console.WriteLine("dialog \"{0}\": {1} [{2}]", dialog.Text, (message ?? "").Replace("\n", " "),
                string.Join(", ", AllControls(dialog).OfType<ButtonBase>().Where(b => b.Visible).Select(b => b.Text.Replace("&", ""))));
            dialogOpened.Set();
        }

        /// <summary>
        /// Нажать в открытом окне задачи кнопку с текстом words[1…].
        /// </summary>
        private static string Answer(string[] words)
        {
            Form dialog = TopDialog();
            if (dialog == null) return "no dialog";
            string name = string.Join(" ", words.Skip(1));
            ButtonBase button = AllControls(dialog).OfType<ButtonBase>().FirstOrDefault(b => b.Visible && b.Text.Replace("&", "").Equals(name, StringComparison.OrdinalIgnoreCase));
            if (button == null) return "no button \"" + name + "\"";
            ((IButtonControl)button).PerformClick();
            return "answered " + name;
        }

        /// <summary>
        /// Загрузить задачу по пути и создать её на карте, как это делает хост.
        /// </summary>
        private static void StartTask(string pluginPath, int hMap)
        {
            if (!File.Exists(pluginPath))
            {
                Console.WriteLine("no task at " + pluginPath);
                return;
            }
            try
            {
                plugin = Assembly.LoadFrom(pluginPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("cannot load {0}: {1}", pluginPath, ex.Message);
                return;
            }
            Type parmType = plugin.GetType("IxroTor.TASKPARM", true);
            object parm = Activator.CreateInstance(parmType);
            object[] initArgs = { };
            MethodInfo init = parmType.GetMethod("Init");
            init.Invoke(parm, initArgs);
            object ident = Call("IxroTor.ExpTask", "CreatePanTask", (IntPtr)hMap, parm, pluginPath);
            Console.WriteLine("task {0}: {1}", Call("IxroTor.ExpTask", "userGetTaskName", 1), ident != null && (IntPtr)ident != IntPtr.Zero ? "created" : "not created");
            int panels = Convert.ToInt32(Call("IxroTor.ExpTask", "userGetPanelCount") ?? 0);
            for (int p = 1; p <= panels; p++)
            {
                int buttons = Convert.ToInt32(Call("IxroTor.ExpTask", "userGetPanelButtonCount", p) ?? 0);
                Console.WriteLine("panel {0} \"{1}\": {2}", p, Call("IxroTor.ExpTask", "userGetPanelName", p, 1), string.Join(", ",
                    Enumerable.Range(1, buttons).Select(n => Call("IxroTor.ExpTask", "userGetPanelButtonResID", n, p) + " " +
                        Call("IxroTor.ExpTask", "userGetPanelButtonName", n, p, 1))));
            }
            foreach (object task in Tasks())
            {
                task.GetType().GetMethod("CreateTaskPanel").Invoke(task, new object[] { 1 });
            }
        }

        /// <summary>
        /// Задачи, созданные ExpTask.
        /// </summary>
        private static IEnumerable Tasks()
        {
            FieldInfo list = plugin != null ? plugin.GetType("IxroTor.ExpTask").GetField("ListMyTask") : null;
            return (list != null ? list.GetValue(null) as IEnumerable : null) ?? new object[0];
        }

        /// <summary>
        /// Вызвать статический метод задачи; ошибку метода печатает и возвращает null.
        /// </summary>
        private static object Call(string typeName, string method, params object[] args)
        {
            if (plugin == null) return null;
            try
            {
                return plugin.GetType(typeName, true).GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("error in {0}: {1}", method, ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Состояние команды (доступна, текст) от задачи; null - команду не знает ни одна задача.
        /// </summary>
        private static Tuple<bool, string> EnableAction(int commandId)
        {
            if (plugin == null) return null;
            Type ceType = plugin.GetType("IxroTor.TCommandEnabler");
            foreach (object task in Tasks())
            {
                object[] args = { Activator.CreateInstance(ceType, commandId) };
                try
                {
                    if (Convert.ToInt32(task.GetType().GetMethod("EnableAction").Invoke(task, args)) == 0) continue;
                }
                catch (TargetInvocationException ex)
                {
                    Console.WriteLine("error in EnableAction: " + ex.InnerException.Message);
                    continue;
                }
                return Tuple.Create((bool)ceType.GetProperty("Enable").GetValue(args[0]), (string)ceType.GetProperty("Text").GetValue(args[0]));
            }
            return null;
        }

        /// <summary>
        /// Читать команды: следующая читается, когда предыдущая выполнена или задача открыла окно
        /// (тогда ответ на него - answer КНОПКА).
        /// </summary>
        private static void ReadCommands()
        {
            string line;
            WaitHandle.WaitAny(new WaitHandle[] { running, dialogOpened });
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "answer") Console.WriteLine((string)form.Invoke(new Func<string>(() => Answer(words))));
                else Run(() => Execute(words));
                if (words[0] == "quit") break;
                WaitHandle.WaitAny(new WaitHandle[] { running, dialogOpened });
            }
            running.WaitOne();
            form.BeginInvoke(new Action(form.Close));
        }

        /// <summary>
        /// Выполнить команду пользователя; возвращает строку результата.
        /// </summary>
        private static string Execute(string[] words)
        {
            int[] numbers = new int[words.Length - 1];
            for (int i = 1; i < words.Length; i++)
            {
                if (!int.TryParse(words[i], out numbers[i - 1])) return "not a number: " + words[i];
            }
            switch (words[0])
            {
                case "press":
                    if (numbers.Length != 1) return "usage: press ID";
                    int done = window.Command(numbers[0]);
                    return string.Format("press {0}: {1}", numbers[0], done != 0 ? "done" : "no such command");
                case "select":
                    return string.Format("selected {0} of {1}", window.Select(numbers), numbers.Length);
                case "pick":
                    if (numbers.Length != 1) return "usage: pick KEY";
                    int hObj = window.PickObject(numbers[0]);
                    if (hObj == 0) return "no object " + numbers[0];
                    if (window.Action == null) return "no action on the map";
                    return string.Format("pick {0}: {1}", numbers[0], Call("IxroTor.utsExpPanAction", "utsSelectObject", window.Action, hObj));
                case "right":
                    if (window.Action == null) return "no action on the map";
                    return "right: " + Call("IxroTor.utsExpPanAction", "utsRightDown", window.Action, 0u, Point.Empty);
                case "save":
                    return MapAccess.SaveMap(window.HMap) ? "saved" : "not saved";
                case "quit":
                    return "bye";
            }
            return "commands: press ID | select KEY... | pick KEY | right | save | quit | answer BUTTON";
        }
    }

    /// <summary>
    /// Окно хоста: панели задачи с кнопками, изображение карты и строка сообщений.
    /// </summary>
    public class HostForm : Form
    {
        private readonly MapWindow window;
        private readonly Func<int, Tuple<bool, string>> enableAction;
        private readonly FlowLayoutPanel panelsBox = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly Panel view = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly StatusStrip status = new StatusStrip();
        private readonly ToolStripStatusLabel message = new ToolStripStatusLabel();
        private string shownPanels;

        public HostForm(MapWindow window, Func<int, Tuple<bool, string>> enableAction)
        {
            this.window = window;
            this.enableAction = enableAction;
            Text = "MapHost - " + MapAccess.netGetListName(window.HMap, 1);
            Size = new Size(1000, 800);
            status.Items.Add(message);
            Controls.Add(view);
            Controls.Add(panelsBox);
            Controls.Add(status);
            typeof(Panel).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, true);
            view.Paint += (s, e) =>
            {
                MapPainter.Draw(e.Graphics, MapAccess.VisibleDocs(window.HMap), window.Centre, window.PixelsPerMetre, view.ClientSize, 0, window.Highlight, window.HighlightColor);
                MapDoc map = MapAccess.GetMap(window.HMap);
                MapPainter.Draw(e.Graphics, new MapDoc[0], window.Centre, window.PixelsPerMetre, view.ClientSize, 0, map.Selection.Select(map.Find), Color.Red);
                // Ключи объектов карты - для команды pick.
                foreach (MapObject obj in map.Objects.Where(o => o.Subjects[0].Count > 0))
                {
                    e.Graphics.DrawString(obj.Key.ToString(), Font, Brushes.Gray, window.ToScreen(obj.Subjects[0][0]));
                }
            };
            view.Resize += (s, e) => { window.ViewSize = view.ClientSize; view.Invalidate(); };
            window.Changed += (s, e) => ShowState(false);
        }

        /// <summary>
        /// Перерисовать карту и строку сообщений; panels - заново построить панели и кнопки.
        /// </summary>
        public void ShowState(bool panels)
        {
            message.Text = window.Message;
            view.Invalidate();
            if (!panels) return;
            panelsBox.SuspendLayout();
            panelsBox.Controls.Clear();
            StringBuilder summary = new StringBuilder();
            foreach (MapWindow.Panel panel in MapWindow.Panels.Where(p => p.Open))
            {
                FlowLayoutPanel box = new FlowLayoutPanel { AutoSize = true, BorderStyle = BorderStyle.FixedSingle };
                box.Controls.Add(new Label { Text = panel.Caption, AutoSize = true });
                summary.AppendFormat("panel \"{0}\":", panel.Caption);
                foreach (var button in panel.Buttons.Where(b => b.Key != 0))
                {
                    int id = button.Key;
                    Tuple<bool, string> state = enableAction(id);
                    summary.AppendFormat(" {0}{1}", id, state != null && !string.IsNullOrEmpty(state.Item2) ? " " + state.Item2 + ";" : ";");
                    Button b = new Button
                    {
                        Text = state != null && !string.IsNullOrEmpty(state.Item2) ? state.Item2 : id.ToString(),
                        Image = button.Value,
                        TextImageRelation = TextImageRelation.ImageAboveText,
                        AutoSize = true,
                        Enabled = state == null || state.Item1,
                        BackColor = window.IsButtonPressed(id) ? SystemColors.ControlDark : SystemColors.Control,
                        Tag = id
                    };
                    b.Click += (s, e) =>
                    {
                        Console.WriteLine("press {0}: {1}", id, window.Command(id) != 0 ? "done" : "no such command");
                        ShowState(true);
                    };
                    box.Controls.Add(b);
                }
                panelsBox.Controls.Add(box);
                summary.AppendLine();
            }
            panelsBox.ResumeLayout();
            if (summary.ToString() != shownPanels) Console.Write(shownPanels = summary.ToString());
        }
    }
}
