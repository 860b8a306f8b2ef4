/*
 * Shows a small topmost "Подождите..." window with no control box and no taskbar button as soon as
 * an instance is constructed, and removes it on Dispose, so a caller can wrap a long operation in
 * a using block.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Окно «Подождите...» на время долгой операции; закрывается Dispose (повторный вызов безвреден).
    /// </summary>
    public class ClassWait : IDisposable
    {
        private Form form;

        public ClassWait()
        {
            form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true,
                ControlBox = false,
                Size = new Size(260, 80),
                Text = string.Empty
            };
            form.Controls.Add(new Label { Text = "Подождите...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            form.Show();
            // Refresh paints the label at once; without it the window may stay blank while the
            // caller's long work keeps the UI thread busy.
            form.Refresh();
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Dispose();
                form = null;
            }
        }
    }
}
