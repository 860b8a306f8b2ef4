using System;
using System.Drawing;

namespace AppComHelper
{
    /// <summary>
    /// Точка на плоскости (метры). X — северное направление (вверх), Y — восточное (вправо).
    /// </summary>
    public struct DOUBLEPOINT
    {
        public double X;
        public double Y;

        public DOUBLEPOINT(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Точка не задана (создана конструктором по умолчанию).
        /// </summary>
        public bool Empty
        {
            get { return X == 0 && Y == 0; }
        }

        /// <summary>
        /// Копия точки с координатами, округленными до digits знаков.
        /// </summary>
        public DOUBLEPOINT Round(int digits)
        {
            return new DOUBLEPOINT(Math.Round(X, digits), Math.Round(Y, digits));
        }

        /// <summary>
        /// Копия точки, смещенная на dx, dy.
        /// </summary>
        public DOUBLEPOINT PointInc(double dx, double dy)
        {
            return new DOUBLEPOINT(X + dx, Y + dy);
        }

        /// <summary>
        /// Рамка листа бумаги sheet (мм) в масштабе 1:scale с центром в этой точке.
        /// </summary>
        public DFrame GetFrameFromSheet(Size sheet, int scale)
        {
            double h = sheet.Height * (double)scale / 1000 / 2;
            double w = sheet.Width * (double)scale / 1000 / 2;
            return new DFrame(X - h, Y - w, X + h, Y + w);
        }

        public bool Equals(DOUBLEPOINT other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is DOUBLEPOINT && Equals((DOUBLEPOINT)obj);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 397 ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}; {1}", X, Y);
        }
    }
}
