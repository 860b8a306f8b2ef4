using AppComHelper;
using MainDll.general;
using MainDll.TP;

namespace MainDll.TP_v07
{
    /// <summary>
    /// Данные чертежа технического плана 7 версии: точки и линии контуров объектов и частей,
    /// исходные участки с подписями номеров.
    /// </summary>
    public class CreateDraftTP_v07 : CreateDraft
    {
        private readonly ClassTP_v07 tp;

        public CreateDraftTP_v07(ClassTP_v07 tp)
        {
            this.tp = tp;
        }

        /// <summary>
        /// Вычисляет данные чертежа для масштаба 1:scale.
        /// </summary>
        public void CreateDraftTP(int scale)
        {
            DraftTP.Clear(this);
            int number = 1;
            foreach (ClassBorder border in this.tp.ObjectBorders)
                DraftTP.AddBorder(this, border, EdgeType.applied, scale, ref number);
            foreach (ClassCadastral parent in this.tp.Parents)
                DraftTP.AddParent(this, parent, EdgeType.existParcel, ExistenceType.light, scale);
        }

        /// <summary>
        /// Записывает в точки границ объектов номера и типы, вычисленные для чертежа.
        /// </summary>
        public void SetPropertyPoint()
        {
            foreach (ClassBorder border in this.tp.ObjectBorders)
                DraftTP.SetPoints(border, this.PointNT);
        }
    }
}
