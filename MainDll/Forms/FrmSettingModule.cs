/*
 * Shows the module settings in one dialog and writes them to the registry when OK is clicked. The
 * constructor reads each stored value through MSF, clamps or matches it to what its control can
 * show, and lays out label/control pairs in a two-column table. The OK handler writes every
 * control's value through SetSetting, which creates the settings key when needed. It then copies
 * the button-size choice into MSF.ICO.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AppComHelper
{
    /// <summary>
    /// Настройки модуля (HKLM\SOFTWARE\AS-KI): размер кнопок (ICO), вопрос о схематичном
    /// отображении СГП (SCHEMA), прореживание подписей точек (PASSPOINT) и сертификат
    /// инженера для следующего запуска (ENGINE).
    /// </summary>
    public class FrmSettingModule : Form
    {
        /// <summary>
        /// The position of each entry is what gets stored as ICO, so reordering this array changes
        /// the meaning of values already saved.
        /// </summary>
        private static readonly string[] IconSizes = { "48 x 48", "24 x 24", "36 x 36" };

        /// <param name="certs">сертификаты личного хранилища (null - нет)</param>
        public FrmSettingModule(X509Certificate2[] certs)
        {
            FormParts.Init(this, "Настройки модуля", 420, 10);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            TableLayoutPanel t = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            ComboBox ico = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            ico.Items.AddRange(IconSizes);
            // Out-of-range stored values fall back to the first size: ICO = 5 or -1 selects index
            // 0.
            ico.SelectedIndex = MSF.ICO >= 0 && MSF.ICO < IconSizes.Length ? MSF.ICO : 0;
            CheckBox schema = new CheckBox { Text = "Спрашивать о схематичном отображении", AutoSize = true, Checked = MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1 };
            // NumericUpDown rejects a Value outside Minimum..Maximum, so the stored number is
            // clamped first: 250 becomes 100 and -3 becomes 0.
            NumericUpDown pass = new NumericUpDown { Minimum = 0, Maximum = 100, Width = 80, Value = Math.Max(0, Math.Min(100, MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.PASSPOINT)))) };
            ComboBox engine = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            string current = Convert.ToString(MSF.GetSetting("ENGINE"));
            engine.Items.Add("(выбирать при запуске)");
            // The placeholder stays selected when certs is null or no subject equals the stored
            // ENGINE value.
            engine.SelectedIndex = 0;
            foreach (X509Certificate2 c in certs ?? new X509Certificate2[0])
            {
                engine.Items.Add(c.Subject);
                // Matching is by exact Subject text; if several certificates share it, the last
                // one is selected.
                if (c.Subject == current) engine.SelectedIndex = engine.Items.Count - 1;
            }
            t.Controls.Add(new Label { Text = "Размер кнопок", AutoSize = true }, 0, 0);
            t.Controls.Add(ico, 1, 0);
            t.Controls.Add(new Label { Text = "СГП", AutoSize = true }, 0, 1);
            t.Controls.Add(schema, 1, 1);
            t.Controls.Add(new Label { Text = "Подпись каждой N-й точки (0 - всех)", AutoSize = true }, 0, 2);
            t.Controls.Add(pass, 1, 2);
            t.Controls.Add(new Label { Text = "Сертификат инженера", AutoSize = true }, 0, 3);
            t.Controls.Add(engine, 1, 3);
            this.Controls.Add(t);
            Button ok = FormParts.AddButtons(this, "OK");
            ok.Click += (s, e) =>
            {
                SetSetting("ICO", ico.SelectedIndex);
                SetSetting("SCHEMA", schema.Checked ? 1 : 0);
                SetSetting(TYPESETTING.PASSPOINT, (int)pass.Value);
                // Choosing the placeholder (index 0) passes null, which deletes the ENGINE value
                // rather than storing an empty string.
                SetSetting("ENGINE", engine.SelectedIndex > 0 ? (string)engine.SelectedItem : null);
                // Keeps the in-memory value in step with the one just written, so this session
                // sees the new size without rereading the registry.
                MSF.ICO = ico.SelectedIndex;
            };
            // Sizes the dialog from the table's preferred size, with 40 extra pixels of height
            // below it.
            this.ClientSize = new System.Drawing.Size(t.PreferredSize.Width, t.PreferredSize.Height + 40);
        }

        /// <summary>
        /// Запись настройки в раздел, из которого ее читает MSF.GetSetting; null удаляет значение.
        /// </summary>
        private static void SetSetting(string name, object value)
        {
            // CreateSubKey opens the key if it exists or creates it otherwise; the using block
            // closes the handle after the single write.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MSF.SettingsKey))
            {
                // The false argument makes deleting an absent value a no-op instead of an
                // exception.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }
    }
}
