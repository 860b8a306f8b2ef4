using System;
using System.Collections.Generic;
using AppComHelper;
using Clipper2Lib;

namespace MainDll.general
{
    /// <summary>
    /// Операция отсечения многоугольников (порядок как в gpc.h).
    /// </summary>
    public enum GpcOperation
    {
        /// <summary>Разность</summary>
        GPC_DIFF = 0,
        /// <summary>Пересечение</summary>
        GPC_INT = 1,
        /// <summary>Исключающее ИЛИ</summary>
        GPC_XOR = 2,
        /// <summary>Объединение</summary>
        GPC_UNION = 3
    }

    /// <summary>
    /// Отсечение площадных границ (разность, пересечение, XOR, объединение) через Clipper2.
    /// </summary>
    public class GpcWrapper : IDisposable
    {
        /// <summary>Точность координат результата: знаков после запятой (сантиметры)</summary>
        private const int Precision = 2;

        /// <summary>
        /// Библиотека отсечения недоступна. Clipper2 входит в сборку, поэтому всегда false.
        /// </summary>
        public bool Empty
        {
            get { return false; }
        }

        /// <summary>
        /// Результат операции op над площадными границами subject и clip: каждый внешний полигон
        /// результата с его дырками — отдельный контур (внешний по часовой стрелке, дырки против,
        /// кольца замкнуты).
        /// </summary>
        public ClassBorder Clip(GpcOperation op, ClassBorder subject, ClassBorder clip)
        {
            ClipType type;
            switch (op)
            {
                case GpcOperation.GPC_DIFF: type = ClipType.Difference; break;
                case GpcOperation.GPC_INT: type = ClipType.Intersection; break;
                case GpcOperation.GPC_XOR: type = ClipType.Xor; break;
                default: type = ClipType.Union; break;
            }

            PolyTreeD tree = new PolyTreeD();
            Clipper.BooleanOp(type, ToPaths(subject), ToPaths(clip), tree, FillRule.EvenOdd, Precision);

            ClassBorder result = new ClassBorder();
            AddContours(tree, result);
            return result;
        }

        /// <summary>
        /// Кольца всех контуров границы (замыкающая точка не нужна).
        /// </summary>
        private static PathsD ToPaths(ClassBorder border)
        {
            PathsD paths = new PathsD();
            if (border == null)
                return paths;
            foreach (ClassPolygon polygon in border.Polys)
            {
                PathD path = new PathD(polygon.PointCount);
                foreach (ClassPoint point in polygon.Points)
                    path.Add(new PointD(point.Coord.X, point.Coord.Y));
                paths.Add(path);
            }
            return paths;
        }

        /// <summary>
        /// Внешние полигоны среди детей node — в контуры с их дырками; острова в дырках — дальше.
        /// </summary>
        private static void AddContours(PolyPathBase node, ClassBorder border)
        {
            foreach (PolyPathD outer in node)
            {
                ClassContour contour = new ClassContour(ToPolygon(outer.Polygon, DIRECTION.CLOCKWISE));
                foreach (PolyPathD hole in outer)
                {
                    contour.Polygons.Add(ToPolygon(hole.Polygon, DIRECTION.COUNTERCLOCKWISE));
                    AddContours(hole, border);
                }
                contour.Border = border;
                border.Contours.Add(contour);
            }
        }

        private static ClassPolygon ToPolygon(PathD path, DIRECTION dir)
        {
            ClassPolygon polygon = new ClassPolygon();
            foreach (PointD p in path)
                polygon.Points.Add(new ClassPoint(new DOUBLEPOINT(p.x, p.y)));
            if (path.Count > 0)
                polygon.Points.Add(new ClassPoint(new DOUBLEPOINT(path[0].x, path[0].y)));
            polygon.SetDirection(dir);
            return polygon;
        }

        public void Dispose()
        {
        }
    }
}
