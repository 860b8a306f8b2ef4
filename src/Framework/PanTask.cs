/*
 * Plugs a GIS task into the host's map window. The constructor attaches the task, handing
 * GetAction and PanelClosed to the window as callbacks, and keeps the returned ident that Quit and
 * Dispose later pass to DetachTask. Derived tasks override the virtual hooks, whose defaults
 * report no command, panel or name. CheckAction records the running action in FAction so Quit can
 * end it before detaching.
 */
using System;
using System.Drawing;

namespace IxroTor
{
    /// <summary>
    /// Задача ГИС: панели и кнопки, команды и действия на карте. Вызовы главного окна уходят в
    /// окно карты хоста (MapWindow).
    /// </summary>
    public abstract class PanTask : IDisposable
    {
        /// <summary>
        /// Текущее действие на карте.
        /// </summary>
        public PanAction FAction;
        /// <summary>
        /// Документ карты, переданный хостом.
        /// </summary>
        public IntPtr mapDoc;
        private IntPtr taskIdent;
        private bool disposed;

        protected PanTask(IntPtr mapDoc, TASKPARM parm, string pathName)
        {
            this.mapDoc = mapDoc;
            MapWindow = MapWindow.FromDoc(mapDoc);
            // The window must be resolved from mapDoc first, because attaching goes through it.
            taskIdent = MapWindow.AttachTask(GetAction, PanelClosed);
        }

        ~PanTask()
        {
            // Passes false, so the finalizer never calls DetachTask; only an explicit Dispose
            // detaches.
            Dispose(false);
        }

        public MapWindow MapWindow { get; private set; }

        public int HMap
        {
            get { return MapWindow.HMap; }
        }

        public IntPtr GetTaskIdent()
        {
            return taskIdent;
        }

        public virtual int CreateTaskPanel(int number)
        {
            return 0;
        }

        /// <summary>
        /// Выполнить команду (run &gt; 0) или узнать, есть ли она (run = 0); 0 - команды нет.
        /// </summary>
        public virtual int GetAction(int comid, int run = 1)
        {
            // Returning 0 tells the host the command is unknown, and derived tasks return nonzero
            // for the commands they handle.
            return 0;
        }

        public virtual int EnableAction(ref TCommandEnabler ce)
        {
            return 0;
        }

        public virtual void PanelClosed(int panelID)
        {
        }

        public virtual string Name()
        {
            return string.Empty;
        }

        public virtual int PanelIdent()
        {
            return 0;
        }

        protected int CreatePanel(IntPtr hwndParent, string caption, int number)
        {
            // hwndParent is not used; the window places the panel itself.
            return MapWindow.CreatePanel(caption, number);
        }

        /// <summary>
        /// Кнопка на панели; без картинки и команды - разделитель.
        /// </summary>
        public static void InsertButton(int panelId, Bitmap image, int commandId, int flags)
        {
            // Being static, this calls InsertButton on the MapWindow type rather than on a task's
            // own window.
            MapWindow.InsertButton(panelId, image, commandId, flags);
        }

        protected void MovePanel(int panelId, ref RECT rect, int dock, int flag)
        {
            // The rectangle is ignored, and any nonzero flag shows the panel.
            MapWindow.ShowPanel(panelId, dock, flag != 0);
        }

        protected IntPtr MainMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            return MapWindow.SendMessage(msg, wParam, lParam);
        }

        protected void SetButtonFace(int panelId, int commandId, Bitmap image)
        {
            MapWindow.SetButtonFace(panelId, commandId, image);
        }

        protected int CheckCommand(int run, Action command)
        {
            if (run > 0 && command != null)
            {
                command();
            }
            // Returns 1 even when nothing runs, so a query with run = 0 confirms the command
            // exists.
            return 1;
        }

        /// <summary>
        /// Запустить действие на карте (run &gt; 0); при run = 0 только подтверждает команду.
        /// </summary>
        protected int CheckAction(int run, PanAction action)
        {
            if (run > 0 && action != null)
            {
                // FAction is set first so that Quit can later end this action.
                FAction = action;
                MapWindow.SetAction(new HPANACTION { action = action });
            }
            return 1;
        }

        protected void RestartAction(int commandId)
        {
            // Runs the command again through the derived GetAction.
            GetAction(commandId, 1);
        }

        /// <summary>
        /// Закрыть задачу.
        /// </summary>
        public void Quit()
        {
            if (FAction != null)
            {
                FAction.Quit();
            }
            MapWindow.DetachTask(taskIdent);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (disposed) return;
            disposed = true;
            if (disposing && MapWindow != null)
            {
                MapWindow.DetachTask(taskIdent);
            }
        }
    }
}
