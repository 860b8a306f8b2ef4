using System;
using System.Collections.Generic;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Кольцо (или линия) точек. Площадное кольцо замкнуто: последняя точка равна первой.
    /// </summary>
    public class ClassPolygon
    {
        public ClassPolygon()
        {
        }

        public List<ClassPoint> Points { get; } = new List<ClassPoint>();

        public int PointCount
        {
            get { return Points.Count; }
        }

        /// <summary>Число вершин, записываемых на карту (все точки)</summary>
        public int VertexCount
        {
            get { return Points.Count; }
        }

        /// <summary>
        /// Удвоенная площадь со знаком по осям X (север), Y (восток): больше нуля при обходе
        /// по часовой стрелке на карте.
        /// </summary>
        internal double SignedArea2
        {
            get
            {
                double s = 0;
                for (int i = 0; i < Points.Count; i++)
                {
                    DOUBLEPOINT a = Points[i].Coord;
                    DOUBLEPOINT b = Points[(i + 1) % Points.Count].Coord;
                    s += a.X * b.Y - b.X * a.Y;
                }
                return s;
            }
        }

        /// <summary>Площадь кольца</summary>
        public double Area
        {
            get { return Math.Abs(SignedArea2) / 2; }
        }

        /// <summary>
        /// Переставляет точки в заданном направлении обхода (на карте: X вверх, Y вправо).
        /// </summary>
        public void SetDirection(DIRECTION dir)
        {
            double s = SignedArea2;
            if (s == 0)
                return;
            if ((dir == DIRECTION.CLOCKWISE) != (s > 0))
                Points.Reverse();
        }
    }
}
