using System;
using System.Collections.Generic;
using System.Drawing;
using MainDll.general;

namespace AppComHelper
{
    /// <summary>
    /// Семантика объекта карты: тип и значение.
    /// </summary>
    public struct SEMANTIC
    {
        public SEMANTIC(SemanticType type, object value)
        {
            Type = type;
            Value = value;
        }

        public SemanticType Type { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Код семантики на карте: 9 для подписи, 0 для семантик, которые на карту не пишутся.
        /// </summary>
        public int Code
        {
            get
            {
                if (Type == SemanticType.NONE || Type == SemanticType.CADASTRAL_NUMBER_CODE)
                    return 9;
                return (int)Type > 0 ? (int)Type : 0;
            }
        }
    }

    /// <summary>
    /// Отрезок между двумя точками.
    /// </summary>
    public struct EDGE
    {
        public DOUBLEPOINT point1;
        public DOUBLEPOINT point2;

        public EDGE(DOUBLEPOINT p1, DOUBLEPOINT p2)
        {
            point1 = p1;
            point2 = p2;
        }

        /// <summary>
        /// Длина отрезка.
        /// </summary>
        public double Lenght
        {
            get
            {
                double dx = point2.X - point1.X;
                double dy = point2.Y - point1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        /// <summary>
        /// Точки отрезка как линия.
        /// </summary>
        public List<ClassPoint> Points
        {
            get { return new List<ClassPoint> { new ClassPoint(point1), new ClassPoint(point2) }; }
        }
    }

    /// <summary>
    /// Габаритная рамка на плоскости (метры): X1, Y1 — минимум, X2, Y2 — максимум.
    /// Пустая рамка (все нули) при объединении принимает другую рамку целиком.
    /// </summary>
    public struct DFrame
    {
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;

        public DFrame(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        /// <summary>
        /// Рамка нулевого размера в точке.
        /// </summary>
        public DFrame(DOUBLEPOINT p) : this(p.X, p.Y, p.X, p.Y)
        {
        }

        public bool Empty
        {
            get { return X1 == 0 && Y1 == 0 && X2 == 0 && Y2 == 0; }
        }

        /// <summary>
        /// Высота (по X, на север).
        /// </summary>
        public double Height
        {
            get { return X2 - X1; }
        }

        /// <summary>
        /// Ширина (по Y, на восток).
        /// </summary>
        public double Width
        {
            get { return Y2 - Y1; }
        }

        public DOUBLEPOINT Centre
        {
            get { return new DOUBLEPOINT((X1 + X2) / 2, (Y1 + Y2) / 2); }
        }

        /// <summary>
        /// Верхний левый (северо-западный) угол.
        /// </summary>
        public DOUBLEPOINT TopLeft()
        {
            return new DOUBLEPOINT(X2, Y1);
        }

        /// <summary>
        /// Расширяет рамку до охвата другой рамки.
        /// </summary>
        public void Unite(DFrame other)
        {
            if (other.Empty)
                return;
            if (Empty)
            {
                this = other;
                return;
            }
            X1 = Math.Min(X1, other.X1);
            Y1 = Math.Min(Y1, other.Y1);
            X2 = Math.Max(X2, other.X2);
            Y2 = Math.Max(Y2, other.Y2);
        }

        /// <summary>
        /// Рамка листа бумаги sheet (мм) в масштабе 1:scale с центром в центре этой рамки.
        /// </summary>
        public DFrame GetFrameFromSheet(Size sheet, int scale)
        {
            return Centre.GetFrameFromSheet(sheet, scale);
        }

        /// <summary>
        /// Рамка, расширенная на margin мм листа в масштабе 1:scale с каждой стороны.
        /// </summary>
        public DFrame Expand(int margin, int scale)
        {
            double d = margin * (double)scale / 1000;
            return new DFrame(X1 - d, Y1 - d, X2 + d, Y2 + d);
        }
    }
}
