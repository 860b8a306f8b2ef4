// Stand-in for the GIS host's map window: not the real host. It keeps the panels and buttons
// that a task asks for, the task's current action and the map that the window shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Окно карты хоста: его документ (карта), панели задач с кнопками и текущее действие.
    /// </summary>
    public class MapWindow
    {
        /// <summary>
        /// Сообщения главному окну.
        /// </summary>
        public enum Messages
        {
            OWM_CLOSEPANEL = 0x590
        }

        /// <summary>
        /// Панель задачи и её кнопки (команда 0 - разделитель).
        /// </summary>
        public class Panel
        {
            public int Ident;
            public string Caption;
            public bool Open;
            public readonly List<KeyValuePair<int, Bitmap>> Buttons = new List<KeyValuePair<int, Bitmap>>();
        }

        private static readonly Dictionary<IntPtr, MapWindow> windows = new Dictionary<IntPtr, MapWindow>();
        private static readonly Dictionary<int, Panel> panels = new Dictionary<int, Panel>();
        private static int lastPanel = 1000;
        private static int lastTask;

        private readonly Dictionary<IntPtr, Func<int, int, int>> tasks = new Dictionary<IntPtr, Func<int, int, int>>();
        private readonly Dictionary<IntPtr, Action<int>> panelClosed = new Dictionary<IntPtr, Action<int>>();
        private readonly HashSet<int> pressed = new HashSet<int>();
        private int current;

        /// <summary>
        /// Окно для открытой карты hMap; документом окна служит сам дескриптор карты.
        /// </summary>
        public MapWindow(int hMap)
        {
            HMap = hMap;
            windows[(IntPtr)hMap] = this;
            ViewSize = new Size(800, 600);
            ViewScale = Math.Max(MapAccess.mapGetMapScale(hMap), 1);
            double x1 = double.MaxValue, y1 = double.MaxValue, x2 = double.MinValue, y2 = double.MinValue;
            foreach (MapDoc doc in MapAccess.VisibleDocs(hMap))
            {
                foreach (MapObject obj in doc.Objects)
                {
                    double ox1, oy1, ox2, oy2;
                    if (!obj.GetFrame(out ox1, out oy1, out ox2, out oy2)) continue;
                    x1 = Math.Min(x1, ox1); y1 = Math.Min(y1, oy1); x2 = Math.Max(x2, ox2); y2 = Math.Max(y2, oy2);
                }
            }
            if (x1 <= x2)
            {
                // Вся карта в окне, с полями.
                Centre = new DOUBLEPOINT((x1 + x2) / 2, (y1 + y2) / 2);
                double ppm = Math.Min(ViewSize.Width / Math.Max(y2 - y1, 1), ViewSize.Height / Math.Max(x2 - x1, 1)) * 0.9;
                ViewScale = 1000.0 * MapAccess.Dpi / 25.4 / ppm;
            }
        }

        /// <summary>
        /// Изменилось изображение карты, выделение или строка сообщений.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Размер окна карты в пикселях.
        /// </summary>
        public Size ViewSize { get; set; }

        /// <summary>
        /// Точка карты (метры) в центре окна.
        /// </summary>
        public DOUBLEPOINT Centre { get; set; }

        /// <summary>
        /// Масштаб изображения (знаменатель).
        /// </summary>
        public double ViewScale { get; set; }

        /// <summary>
        /// Пикселей окна на метр карты.
        /// </summary>
        public double PixelsPerMetre
        {
            get { return 1000.0 / ViewScale * MapAccess.Dpi / 25.4; }
        }

        /// <summary>
        /// Строка сообщений окна.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Объекты, показанные mapViewSelect, и их цвет.
        /// </summary>
        public List<MapObject> Highlight { get; private set; }
        public Color HighlightColor { get; private set; }

        /// <summary>
        /// Положение точки карты в окне (пиксели).
        /// </summary>
        public Point ToScreen(DOUBLEPOINT point)
        {
            return new Point((int)(ViewSize.Width / 2 + (point.Y - Centre.Y) * PixelsPerMetre),
                (int)(ViewSize.Height / 2 - (point.X - Centre.X) * PixelsPerMetre));
        }

        /// <summary>
        /// Точка карты (метры) в левом верхнем углу окна.
        /// </summary>
        public DOUBLEPOINT GetMapWindowPoint()
        {
            return new DOUBLEPOINT(Centre.X + ViewSize.Height / 2 / PixelsPerMetre, Centre.Y - ViewSize.Width / 2 / PixelsPerMetre);
        }

        public void UpdateWindow()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        public void SetMessage(string text)
        {
            Message = text;
            UpdateWindow();
        }

        public void ShowSelect(List<MapObject> objects, Color color)
        {
            Highlight = objects;
            HighlightColor = color;
            UpdateWindow();
        }

        /// <summary>
        /// Выделить на карте объекты с этими ключами; возвращает число выделенных.
        /// </summary>
        public int Select(IEnumerable<int> keys)
        {
            int count = MapAccess.SetSelection(HMap, keys);
            UpdateWindow();
            return count;
        }

        /// <summary>
        /// Снять выделение на карте.
        /// </summary>
        public void ClearSelect()
        {
            MapAccess.SetSelection(HMap, new int[0]);
            Highlight = null;
            UpdateWindow();
        }

        /// <summary>
        /// Текущий объект окна - первый выделенный на карте (его дескриптор); 0 - ничего не выделено.
        /// </summary>
        public int IsObjectSelected()
        {
            int key = 0;
            int hObj = MapAccess.mapCreateObject(HMap);
            try
            {
                if (MapAccess.mapTotalSeekObject(HMap, hObj, SEEKTYPE.FIRST) != 0) key = MapAccess.mapObjectKey(hObj);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
            }
            return key != 0 ? PickObject(key) : 0;
        }

        /// <summary>
        /// Сделать текущим объект карты с ключом key (щелчок по нему); возвращает дескриптор
        /// текущего объекта окна, 0 - нет такого объекта.
        /// </summary>
        public int PickObject(int key)
        {
            if (current == 0) current = MapAccess.mapCreateObject(HMap);
            return MapAccess.mapSeekSiteObject(HMap, HMap, current, key);
        }

        /// <summary>
        /// Окно документа, который хост передал задаче.
        /// </summary>
        public static MapWindow FromDoc(IntPtr mapDoc)
        {
            MapWindow window;
            if (!windows.TryGetValue(mapDoc, out window))
            {
                window = new MapWindow((int)mapDoc);
            }
            return window;
        }

        public int HMap { get; private set; }

        public IntPtr HMainWindow
        {
            get { return GetHandle(); }
        }

        public IntPtr GetHandle()
        {
            return (IntPtr)HMap;
        }

        /// <summary>
        /// Все панели, открытые задачами.
        /// </summary>
        public static IEnumerable<Panel> Panels
        {
            get { return panels.Values; }
        }

        /// <summary>
        /// Текущее действие задачи на карте (HPANACTION задачи) или null.
        /// </summary>
        public object Action { get; private set; }

        /// <summary>
        /// Вызывается, когда задача меняет действие; хост отдаёт ему события карты.
        /// </summary>
        public event EventHandler ActionChanged;

        public void SetAction(object hact)
        {
            Action = hact;
            if (ActionChanged != null) ActionChanged(this, EventArgs.Empty);
        }

        public IntPtr AttachTask(Func<int, int, int> getAction, Action<int> closed)
        {
            IntPtr ident = (IntPtr)(++lastTask);
            tasks[ident] = getAction;
            panelClosed[ident] = closed;
            return ident;
        }

        public void DetachTask(IntPtr ident)
        {
            tasks.Remove(ident);
            panelClosed.Remove(ident);
        }

        /// <summary>
        /// Нажатие кнопки или пункта меню: команда уходит задачам, пока одна её не выполнит.
        /// </summary>
        public int Command(int commandId)
        {
            foreach (Func<int, int, int> getAction in new List<Func<int, int, int>>(tasks.Values))
            {
                int result = getAction(commandId, 1);
                if (result != 0) return result;
            }
            return 0;
        }

        public int CreatePanel(string caption, int number)
        {
            Panel panel = new Panel { Ident = ++lastPanel, Caption = caption };
            panels[panel.Ident] = panel;
            return panel.Ident;
        }

        public static Panel GetPanel(int panelId)
        {
            Panel panel;
            return panels.TryGetValue(panelId, out panel) ? panel : null;
        }

        public static void InsertButton(int panelId, Bitmap image, int commandId, int flags)
        {
            Panel panel = GetPanel(panelId);
            if (panel != null) panel.Buttons.Add(new KeyValuePair<int, Bitmap>(commandId, image));
        }

        public void SetButtonFace(int panelId, int commandId, Bitmap image)
        {
            Panel panel = GetPanel(panelId);
            if (panel == null) return;
            int i = panel.Buttons.FindIndex(b => b.Key == commandId);
            if (i >= 0) panel.Buttons[i] = new KeyValuePair<int, Bitmap>(commandId, image);
        }

        public void ShowPanel(int panelId, int dock, bool open)
        {
            Panel panel = GetPanel(panelId);
            if (panel == null) return;
            panel.Open = open;
        }

        /// <summary>
        /// Ненулевое значение - панель открыта.
        /// </summary>
        public IntPtr GetPanelState(int panelId)
        {
            Panel panel = GetPanel(panelId);
            return panel != null && panel.Open ? (IntPtr)panelId : IntPtr.Zero;
        }

        public IntPtr SendMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == (int)Messages.OWM_CLOSEPANEL)
            {
                Panel panel = GetPanel((int)wParam);
                if (panel == null) return IntPtr.Zero;
                panels.Remove(panel.Ident);
                foreach (Action<int> closed in new List<Action<int>>(panelClosed.Values)) closed(panel.Ident);
                return (IntPtr)1;
            }
            return IntPtr.Zero;
        }

        public void PressButton(int commandId)
        {
            pressed.Add(commandId);
        }

        public void ReleaseButton(int commandId)
        {
            pressed.Remove(commandId);
        }

        public bool IsButtonPressed(int commandId)
        {
            return pressed.Contains(commandId);
        }
    }
}
