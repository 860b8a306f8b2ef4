using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Граница объекта: список контуров (многоконтурный объект).
    /// </summary>
    public class ClassBorder
    {
        public ClassBorder()
        {
        }

        public ClassBorder(List<ClassContour> contours)
        {
            foreach (ClassContour contour in contours)
            {
                contour.Border = this;
                Contours.Add(contour);
            }
        }

        public List<ClassContour> Contours { get; } = new List<ClassContour>();

        /// <summary>
        /// Отпечаток координат всех точек границ (до сантиметра): по нему документ видит, что
        /// границы изменились после сохранения чертежа.
        /// </summary>
        public static string Sign(IEnumerable<ClassBorder> borders)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ClassBorder border in borders)
                foreach (ClassPolygon poly in border.Polys)
                {
                    foreach (ClassPoint pt in poly.Points)
                        sb.Append(Math.Round(pt.Coord.X, 2).ToString(CultureInfo.InvariantCulture)).Append(' ')
                          .Append(Math.Round(pt.Coord.Y, 2).ToString(CultureInfo.InvariantCulture)).Append(';');
                    sb.Append('|');
                }
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        public int ContourCount
        {
            get { return Contours.Count; }
        }

        /// <summary>Граница изменена после сохранения чертежа</summary>
        public bool IsChange { get; set; }

        /// <summary>Нет контуров или в них нет точек</summary>
        public bool Empty
        {
            get { return Contours.All(c => c.Empty); }
        }

        /// <summary>Все полигоны всех контуров по порядку</summary>
        [XmlIgnore]
        public IList<ClassPolygon> Polys
        {
            get { return Contours.SelectMany(c => c.Polygons).ToList(); }
        }

        public int PolyCount
        {
            get { return Contours.Sum(c => c.PolyCount); }
        }

        /// <summary>Габаритная рамка всех контуров</summary>
        public DFrame Frame
        {
            get
            {
                DFrame frame = new DFrame();
                foreach (ClassContour contour in Contours)
                    if (!contour.Empty)
                        frame.Unite(contour.Frame);
                return frame;
            }
        }

        /// <summary>Площадь по геометрии (сумма площадей контуров)</summary>
        public double Area
        {
            get { return Contours.Sum(c => c.GeometryArea); }
        }

        /// <summary>
        /// Добавляет контуры другой границы.
        /// </summary>
        public void Merge(ClassBorder other)
        {
            if (other == null)
                return;
            foreach (ClassContour contour in other.Contours)
            {
                contour.Border = this;
                Contours.Add(contour);
            }
        }

        /// <summary>
        /// Контур с идентификатором guid или null.
        /// </summary>
        public ClassContour GetContourByGuid(Guid guid)
        {
            return Contours.Find(c => c.GUID == guid);
        }
    }
}
