using System.Windows.Forms;

namespace AppComHelper
{
    /// <summary>
    /// Выбор вида объекта капитального строительства для нового технического плана.
    /// </summary>
    public class FormGetObjectType : Form
    {
        /// <summary>Выбранный вид: OKS - здание, SOO - сооружение, OKN - объект незавершенного строительства</summary>
        public ObjType objType;

        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };
        private static readonly ObjType[] Types = { ObjType.OKS, ObjType.SOO, ObjType.OKN };

        /// <param name="preselected">вид, предложенный по коду объекта карты (Non - без выбора)</param>
        public FormGetObjectType(ObjType preselected)
        {
            FormParts.Init(this, "Вид объекта", 300, 140);
            this.list.Items.AddRange(new object[] { "Здание", "Сооружение", "Объект незавершенного строительства" });
            this.list.SelectedIndex = System.Array.IndexOf(Types, preselected);
            this.Controls.Add(this.list);
            Button ok = FormParts.AddButtons(this, "OK");
            this.list.BringToFront();
            ok.Click += (s, e) =>
            {
                if (this.list.SelectedIndex < 0)
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
                this.objType = Types[this.list.SelectedIndex];
            };
            this.list.DoubleClick += (s, e) => ok.PerformClick();
        }
    }
}
