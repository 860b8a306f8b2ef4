using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace IxroTor.Tests
{
    /// <summary>
    /// Answers the modal dialogs that a job opens, as a user would: each dialog (a form or a
    /// message box) is recorded and closed with what the answer function returns for it.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public Dialogs(Func<Form, DialogResult> answer)
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !answered.Contains(f)).ToList())
                {
                    answered.Add(form);
                    Seen.Add(Describe(form));
                    form.DialogResult = answer(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The form's type name, or for a message box its text.
        /// </summary>
        public static string Describe(Form form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? "MessageBox: " + text.GetValue(form) : form.GetType().Name;
        }

        /// <summary>
        /// Answers a file dialog (on Mono a form whose owner is the dialog) as a user does: types
        /// the path and presses Open. Other dialogs get OK.
        /// </summary>
        public static DialogResult OpenFile(Form form, string path)
        {
            FileDialog dialog = Owner(form) as FileDialog;
            if (dialog != null)
            {
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Answers a folder dialog with this folder. Other dialogs get OK.
        /// </summary>
        public static DialogResult ChooseFolder(Form form, string path)
        {
            FolderBrowserDialog dialog = Owner(form) as FolderBrowserDialog;
            if (dialog != null) dialog.SelectedPath = path;
            return DialogResult.OK;
        }

        private static object Owner(Form form)
        {
            FieldInfo owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
            return owner != null ? owner.GetValue(form) : null;
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
