/*
 * Base class for a map mode that the host drives. It keeps the owning PanTask and an ident, and
 * reads HMap and MapWindow through the task. It also gives default answers for the host callbacks,
 * so a derived mode overrides only the ones it handles. Quit detaches the mode from the task and
 * the window, then disposes it. HPANACTION and HDC wrap the action and the drawing handle that the
 * host passes in.
 */
using System;
using System.Drawing;

namespace IxroTor
{
    /// <summary>
    /// Действие (режим) на карте. Хост передаёт ему события через utsExpPanAction.
    /// </summary>
    public class PanAction : IDisposable
    {
        private readonly int ident;
        /// <summary>
        /// Set by Dispose(bool).
        /// </summary>
        private bool disposed;

        protected PanAction(PanTask task, int ident)
        {
            // HMap and MapWindow read through Task, so a null task makes them throw
            // NullReferenceException.
            Task = task;
            this.ident = ident;
        }

        public PanTask Task { get; private set; }

        public int HMap
        {
            get { return Task.HMap; }
        }

        public MapWindow MapWindow
        {
            get { return Task.MapWindow; }
        }

        public int Ident()
        {
            return ident;
        }

        /// <summary>
        /// Завершить действие: хост снимает его с карты, задача его забывает.
        /// </summary>
        public void Quit()
        {
            // The task's current action is cleared only if it is still this one, so quitting an
            // older mode does not drop a newer mode the task has already set.
            if (Task.FAction == this)
            {
                Task.FAction = null;
            }
            // Any action is removed from the window, then this object is disposed; it should not
            // be used after Quit.
            MapWindow.SetAction(null);
            Dispose();
        }

        /// <summary>
        /// Объект лежит в слое segmentName (если задан) или имеет один из кодов excodes (если заданы).
        /// </summary>
        public bool SearchObjectInSegment(int aObj, string segmentName, int[] excodes)
        {
            // Handle 0 means there is no object.
            if (aObj == 0) return false;
            if (segmentName != null)
            {
                string segment = MapAccess.netSegmentName(aObj);
                // The layer name is compared without case, and an empty name never matches. A
                // mismatch falls through to the code check.
                if (!string.IsNullOrEmpty(segment) && segment.Equals(segmentName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            if (excodes != null)
            {
                // If codes are given, the result is whether the object's code is among them; for
                // codes {10, 20}, an object with code 20 gives true.
                return Array.IndexOf(excodes, MapAccess.mapObjectExcode(aObj)) >= 0;
            }
            return false;
        }

        /// <summary>
        /// Defaults: GetSelectObjectType, CanClose, CanSelectObject, CanSelectThisObject and
        /// CanUnionGroupData return 1, and CanRestartByButton returns 0. Commit, Revert,
        /// SelectObject, the mouse, key, menu and paint handlers return 0, and the void methods do
        /// nothing.
        /// </summary>
        public virtual void Setup() { }
        public virtual void Comment() { }
        public virtual int GetSelectObjectType() { return 1; }
        public virtual void SetTaskAction() { }
        public virtual void ClearTaskAction() { }
        public virtual void CallHelp() { }
        public virtual int CanClose() { return 1; }
        public virtual int CanRestartByButton() { return 0; }
        public virtual void CancelNotify() { }
        public virtual int CanSelectObject() { return 1; }
        public virtual int CanSelectThisObject(int info) { return 1; }
        public virtual int CanUnionGroupData(int info) { return 1; }
        public virtual int Commit() { return 0; }
        public virtual int SelectObject(int info) { return 0; }
        public virtual int Revert() { return 0; }
        public virtual int KeyDown(uint key, uint repeatCount, uint flags) { return 0; }
        public virtual int LeftDown(uint modKeys, Point point) { return 0; }
        public virtual int LeftUp(uint modKeys, Point point) { return 0; }
        public virtual int Move(uint modKeys, Point point) { return 0; }
        /// <summary>
        /// The point is passed by ref, so an override can change the position the host receives.
        /// </summary>
        public virtual int RightDown(uint modKeys, ref Point point) { return 0; }
        public virtual int RightUp(uint modKeys, Point point) { return 0; }
        public virtual int CallPopupMenu(IntPtr hmenu) { return 0; }
        public virtual int Paint(HDC dc, int erase, ref RECT rect) { return 0; }
        public virtual void ResetMessage() { }
        public virtual void IdleAction(int count) { }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize skips a finalizer that a derived class declares, because cleanup
            // has already run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The base only records disposal; an override releases its own resources.
            disposed = true;
        }
    }

    /// <summary>
    /// Дескриптор действия, который хост передаёт в utsExpPanAction.
    /// </summary>
    public struct HPANACTION
    {
        public PanAction action;
    }

    /// <summary>
    /// Контекст рисования хоста.
    /// </summary>
    public struct HDC
    {
        public IntPtr Handle;
    }
}
