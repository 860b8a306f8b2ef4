using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Вершина контура: координата, имя точки, способ определения и тип на чертеже.
    /// </summary>
    public class ClassPoint
    {
        public ClassPoint()
        {
        }

        public ClassPoint(DOUBLEPOINT coord)
        {
            Coord = coord;
        }

        public DOUBLEPOINT Coord { get; set; }

        /// <summary>Имя (номер) точки</summary>
        public string Name { get; set; }

        /// <summary>Код способа определения координат</summary>
        public string Opred { get; set; }

        /// <summary>Тип точки на чертеже</summary>
        public PointType Type { get; set; }

        /// <summary>
        /// Координата точки, смещенная на dx, dy.
        /// </summary>
        public DOUBLEPOINT PointInc(double dx, double dy)
        {
            return Coord.PointInc(dx, dy);
        }

        public static implicit operator ClassPoint(DOUBLEPOINT coord)
        {
            return new ClassPoint(coord);
        }
    }
}
