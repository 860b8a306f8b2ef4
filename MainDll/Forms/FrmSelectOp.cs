using System;
using System.Drawing;
using System.Windows.Forms;
using MainDll;

namespace AppComHelper
{
    /// <summary>
    /// Выбор операции над слоем документа (чертеж, схема, СГП...): открыть сохраненный,
    /// пересчитать или построить заново; для чертежа и отчетов - масштаб и лист.
    /// </summary>
    public class FrmSelectOp : Form
    {
        /// <summary>
        /// Режимы формы для отчетов: только лист и масштаб.
        /// </summary>
        public enum OPERATION_MODE
        {
            SchemaReport = 3,
            GeodesicReport = 4
        }

        /// <summary>Выбор: 0 - построить заново, 1 - открыть сохраненный, 2 - пересчитать сохраненный</summary>
        public int result;
        /// <summary>Знаменатель масштаба</summary>
        public int scale = 500;
        /// <summary>Формат листа</summary>
        public CustomPaperSize paperSize = CustomPaperSize.A4;
        /// <summary>Ориентация листа</summary>
        public CustomPaperOrientation paperOrientation = CustomPaperOrientation.Portrait;

        private static readonly int[] Scales = { 100, 200, 250, 500, 1000, 2000, 5000, 10000, 25000 };
        private readonly Size frameSize;
        private readonly RadioButton rbNew, rbOpen, rbRecalc;
        private readonly ComboBox cbScale, cbPaper, cbOrient;

        /// <summary>
        /// Форма выбора операции.
        /// </summary>
        /// <param name="size">размер рамки документа, умноженный на 1200 (пустой - масштаб не подбирается)</param>
        /// <param name="mode">-1 - открыть сохраненный или построить заново; 0 - сохраненного нет;
        /// 1 - есть сохраненный; 2 - есть сохраненный, но данные изменились; 3, 4 - только лист и масштаб</param>
        /// <param name="title">что строится</param>
        public FrmSelectOp(Size size, int mode, string title)
        {
            this.frameSize = size;
            FormParts.Init(this, title, 320, 10);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8), AutoSize = true };
            this.rbOpen = new RadioButton { Text = "Открыть сохраненный", AutoSize = true };
            this.rbRecalc = new RadioButton { Text = "Пересчитать сохраненный", AutoSize = true };
            this.rbNew = new RadioButton { Text = "Построить заново", AutoSize = true };
            bool operations = mode < 3;
            if (operations)
            {
                if (mode != 0) flow.Controls.Add(this.rbOpen);
                if (mode == 2) flow.Controls.Add(this.rbRecalc);
                flow.Controls.Add(this.rbNew);
                // По умолчанию предлагается сохраненный слой, если он не устарел.
                (mode == -1 || mode == 1 ? this.rbOpen : this.rbNew).Checked = true;
            }
            this.cbScale = new ComboBox { Width = 120 };
            this.cbPaper = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            this.cbOrient = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            // Лист и масштаб нужны чертежу (0..2) и отчетам; при -1 выбирается только операция.
            if (mode >= 0)
            {
                foreach (int s in Scales) this.cbScale.Items.Add(s);
                foreach (object v in Enum.GetValues(typeof(CustomPaperSize))) this.cbPaper.Items.Add(v);
                foreach (object v in Enum.GetValues(typeof(CustomPaperOrientation))) this.cbOrient.Items.Add(v);
                this.cbPaper.SelectedItem = this.paperSize;
                this.cbOrient.SelectedItem = this.paperOrientation;
                flow.Controls.Add(new Label { Text = "Масштаб 1:", AutoSize = true });
                flow.Controls.Add(this.cbScale);
                flow.Controls.Add(new Label { Text = "Формат листа", AutoSize = true });
                flow.Controls.Add(this.cbPaper);
                flow.Controls.Add(new Label { Text = "Ориентация", AutoSize = true });
                flow.Controls.Add(this.cbOrient);
                this.cbPaper.SelectedIndexChanged += (s, e) => this.SuggestScale();
                this.cbOrient.SelectedIndexChanged += (s, e) => this.SuggestScale();
                this.Load += (s, e) =>
                {
                    // Вытянутая по ширине рамка - горизонтальный лист.
                    if (this.frameSize.Width > this.frameSize.Height)
                        this.cbOrient.SelectedItem = CustomPaperOrientation.Horizontal;
                    this.SuggestScale();
                };
            }
            this.Controls.Add(flow);
            Button ok = FormParts.AddButtons(this, "OK");
            ok.Click += this.OkClick;
            this.ClientSize = new Size(320, flow.PreferredSize.Height + 40);
        }

        /// <summary>
        /// Форма выбора листа и масштаба отчета.
        /// </summary>
        public FrmSelectOp(Size size, OPERATION_MODE mode, string title)
            : this(size, (int)mode, title)
        {
        }

        /// <summary>
        /// Наименьший масштаб из ряда, при котором рамка помещается на выбранный лист.
        /// </summary>
        private void SuggestScale()
        {
            if (this.frameSize.IsEmpty || this.cbPaper.SelectedItem == null || this.cbOrient.SelectedItem == null)
            {
                if (this.cbScale.Text == string.Empty) this.cbScale.Text = this.scale.ToString();
                return;
            }
            Size sheet = MSF.GetSize((CustomPaperSize)this.cbPaper.SelectedItem, (CustomPaperOrientation)this.cbOrient.SelectedItem);
            // Рамка в метрах; лист в мм; запас 1.2 на поля, как в MPLF.GetScale.
            double need = Math.Max(this.frameSize.Width / 1200.0 * 1000 * 1.2 / sheet.Width,
                                   this.frameSize.Height / 1200.0 * 1000 * 1.2 / sheet.Height);
            int s = Scales[Scales.Length - 1];
            foreach (int v in Scales)
                if (v >= need) { s = v; break; }
            this.cbScale.Text = s.ToString();
        }

        private void OkClick(object sender, EventArgs e)
        {
            int s;
            if (this.cbScale.Items.Count > 0)
            {
                if (!int.TryParse(this.cbScale.Text, out s) || s <= 0)
                {
                    MessageBox.Show("Укажите масштаб числом", this.Text);
                    this.DialogResult = DialogResult.None;
                    return;
                }
                this.scale = s;
                this.paperSize = (CustomPaperSize)this.cbPaper.SelectedItem;
                this.paperOrientation = (CustomPaperOrientation)this.cbOrient.SelectedItem;
            }
            this.result = this.rbOpen.Checked ? 1 : this.rbRecalc.Checked ? 2 : 0;
        }
    }
}
