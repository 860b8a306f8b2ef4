using MainDll.general;

namespace AppComHelper
{
    /// <summary>
    /// Точка чертежа с подписью.
    /// </summary>
    public class PointDraft
    {
        public string Definition;
        public PointType Type;
        public DOUBLEPOINT Point;
        /// <summary>Положение подписи</summary>
        public DOUBLEPOINT DefPoint;
        public int Excode;
        public int DefExcode;
    }

    /// <summary>
    /// Часть границы на чертеже.
    /// </summary>
    public class EdgeDraft
    {
        public EdgeType Type;
        public EDGE Edge;
        public int Excode;
    }

    /// <summary>
    /// Подпись чертежа.
    /// </summary>
    public class TitleDraft
    {
        public TitleDraft()
        {
        }

        /// <summary>
        /// Подпись definition вдоль line; align — выравнивание текста хоста (FA), библиотеке
        /// не нужное: текст подписи выравнивает модуль ГИС.
        /// </summary>
        public TitleDraft(string definition, ExistenceType type, EDGE line, System.Enum align)
        {
            Definition = definition;
            TitleType = type;
            LineTitle = line;
        }

        public string Definition;
        public ExistenceType TitleType;
        public EDGE LineTitle;
        public int Excode;
    }

    /// <summary>
    /// Площадной объект чертежа (контур).
    /// </summary>
    public class SquareDraft
    {
        public ClassContour Contour;
        public EdgeType Type;
    }
}
