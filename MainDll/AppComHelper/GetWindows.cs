using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Окна других программ и модуля ГИС.
    /// </summary>
    public static class GetWindows
    {
        /// <summary>Окно ещё открыто: это главное окно какого-либо процесса.</summary>
        public static bool IsWindowEnabled(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return false;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.MainWindowHandle == hwnd)
                        return true;
                }
                catch (Exception) { }
                finally { p.Dispose(); }
            }
            return false;
        }

        /// <summary>Вывести окно этой программы на передний план; false — окно не найдено.</summary>
        public static bool SetForegroundWindow(IntPtr hwnd)
        {
            Control control = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
            Form form = control == null ? null : control.FindForm();
            if (form == null)
                return false;
            form.Activate();
            return true;
        }
    }
}
