using System.Collections.Generic;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Данные чертежа документа: точки (по координате), части границ, площадные объекты и подписи.
    /// Наследники заполняют их для своего документа и масштаба.
    /// </summary>
    public abstract class CreateDraft
    {
        /// <summary>Точки чертежа по их координатам</summary>
        public Dictionary<DOUBLEPOINT, PointDraft> PointNT = new Dictionary<DOUBLEPOINT, PointDraft>();
        public List<EdgeDraft> ListEdge = new List<EdgeDraft>();
        public List<SquareDraft> ListSquare = new List<SquareDraft>();
        public List<TitleDraft> ListTitle = new List<TitleDraft>();
    }
}
