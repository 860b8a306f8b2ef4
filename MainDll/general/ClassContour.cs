/*
 * Holds one contour as a list of polygons. Index 0 is the outer ring and any further polygons are
 * holes, which GeometryArea subtracts. TypeContour returns a type set through its setter, or
 * otherwise infers one from the first polygon's points, and GeometryArea returns 0 unless that
 * type is Internal. Frame and CentreMass read the point coordinates directly, and CentreMass falls
 * back to the frame centre when the ring has zero signed area. ClassBorder sums and unites these
 * values over all of its contours.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Контур: внешний полигон и его дырки (для линии или точки — их пути), с кадастровыми
    /// признаками контура.
    /// </summary>
    public class ClassContour
    {
        /// <summary>
        /// Stays null until the TypeContour setter runs; while it is null the type is inferred from
        /// geometry on every read.
        /// </summary>
        private ContourType? typeContour;

        /// <summary>
        /// Пустой контур с новым идентификатором.
        /// </summary>
        public ClassContour()
        {
            // The other constructors chain here, so every contour built in code gets a fresh GUID.
            // XmlSerializer runs this constructor and then overwrites GUID with the stored value.
            GUID = Guid.NewGuid();
        }

        public ClassContour(List<ClassPolygon> polygons) : this()
        {
            // Order is kept, so the first polygon passed becomes the outer ring.
            Polygons.AddRange(polygons);
        }

        public ClassContour(ClassPolygon polygon) : this()
        {
            Polygons.Add(polygon);
        }

        public Guid GUID { get; set; }

        public List<ClassPolygon> Polygons { get; } = new List<ClassPolygon>();

        public int PolyCount
        {
            get { return Polygons.Count; }
        }

        /// <summary>Категория/Тип/Вид землепользования</summary>
        public LandType LType { get; set; }

        public ContourStatus Status { get; set; }

        /// <summary>Обозначение (подпись) контура</summary>
        public string Definition { get; set; }

        /// <summary>Кадастровый номер контура</summary>
        public string CadNumber { get; set; }

        public bool CadNumberSpecified
        {
            get { return !string.IsNullOrEmpty(CadNumber); }
        }

        /// <summary>Учетный номер контура (номер в многоконтурном участке)</summary>
        public int IndexOrNumberRecord { get; set; }

        public bool NumberRecordSpecified
        {
            get { return IndexOrNumberRecord > 0; }
        }

        /// <summary>Площадь контура по сведениям документа</summary>
        public double Area { get; set; }

        /// <summary>Граница, которой принадлежит контур</summary>
        [XmlIgnore]
        public ClassBorder Border { get; set; }

        /// <summary>
        /// Тип контура; если не задан — по геометрии: замкнутое кольцо — площадь (Internal),
        /// одна точка — точка (Single), иначе линия (External).
        /// </summary>
        public ContourType TypeContour
        {
            get
            {
                if (typeContour.HasValue)
                    return typeContour.Value;
                // A contour with no points counts as Internal.
                if (Polygons.Count == 0 || Polygons[0].PointCount == 0)
                    return ContourType.Internal;
                List<ClassPoint> p = Polygons[0].Points;
                if (p.Count == 1)
                    return ContourType.Single;
                // A ring needs at least four points with the last equal to the first, e.g. A,B,C,A
                // for a triangle. The sequence A,B,A falls through to External.
                if (p.Count >= 4 && p[0].Coord.Equals(p[p.Count - 1].Coord))
                    return ContourType.Internal;
                return ContourType.External;
            }
            set { typeContour = value; }
        }

        /// <summary>Нет ни одной точки</summary>
        public bool Empty
        {
            get
            {
                foreach (ClassPolygon polygon in Polygons)
                    if (polygon.PointCount > 0)
                        return false;
                return true;
            }
        }

        /// <summary>Габаритная рамка точек контура</summary>
        public DFrame Frame
        {
            get
            {
                DFrame frame = new DFrame();
                bool first = true;
                foreach (ClassPolygon polygon in Polygons)
                    foreach (ClassPoint point in polygon.Points)
                    {
                        // The frame is seeded from the first point. If the contour has no points,
                        // the DFrame from the default constructor is returned unchanged.
                        if (first)
                        {
                            frame = new DFrame(point.Coord);
                            first = false;
                        }
                        else
                        {
                            frame.X1 = Math.Min(frame.X1, point.Coord.X);
                            frame.Y1 = Math.Min(frame.Y1, point.Coord.Y);
                            frame.X2 = Math.Max(frame.X2, point.Coord.X);
                            frame.Y2 = Math.Max(frame.Y2, point.Coord.Y);
                        }
                    }
                return frame;
            }
        }

        /// <summary>
        /// Площадь по геометрии: внешний полигон без дырок (для линии и точки — 0).
        /// </summary>
        public double GeometryArea
        {
            get
            {
                // Line and point contours, and contours without polygons, add nothing to
                // ClassBorder.Area.
                if (TypeContour != ContourType.Internal || Polygons.Count == 0)
                    return 0;
                double area = Polygons[0].Area;
                // Holes are subtracted from the outer ring. For example, an outer area of 100 with
                // holes of 10 and 5 gives 85.
                for (int i = 1; i < Polygons.Count; i++)
                    area -= Polygons[i].Area;
                return area;
            }
        }

        /// <summary>
        /// Центр масс внешнего полигона; для вырожденного — центр рамки.
        /// </summary>
        public DOUBLEPOINT CentreMass()
        {
            if (Polygons.Count > 0)
            {
                List<ClassPoint> p = Polygons[0].Points;
                double a = 0, cx = 0, cy = 0;
                // This is the shoelace sum over the outer ring. The modulo adds the closing edge
                // from the last point to the first. If the ring already repeats its first point,
                // that edge gives c = 0 and changes nothing.
                for (int i = 0; i < p.Count; i++)
                {
                    DOUBLEPOINT s = p[i].Coord;
                    DOUBLEPOINT t = p[(i + 1) % p.Count].Coord;
                    double c = s.X * t.Y - t.X * s.Y;
                    a += c;
                    cx += (s.X + t.X) * c;
                    cy += (s.Y + t.Y) * c;
                }
                // Here a is twice the signed area, so dividing by 3a is the centroid formula. For
                // the unit square (0,0),(1,0),(1,1),(0,1) the sums are a = 2, cx = 3 and cy = 3,
                // which gives (0.5, 0.5).
                if (a != 0)
                    return new DOUBLEPOINT(cx / (3 * a), cy / (3 * a));
            }
            // Collinear points, a single point or no polygons all fall back to the centre of the
            // frame.
            return Frame.Centre;
        }
    }
}
