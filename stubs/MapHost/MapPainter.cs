// Stand-in for the GIS host: draws the maps' objects as lines (the window and PaintToBmp).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Рисование карт: площадные и линейные объекты - линиями, точечные - кружками, подписи - текстом.
    /// </summary>
    public static class MapPainter
    {
        /// <summary>
        /// Нарисовать объекты docs (затем highlight цветом color) так, что точка centre - в центре
        /// рисунка size, pixelsPerMetre пикселей на метр, с поворотом angle градусов. Возвращает
        /// число объектов, попавших в рисунок.
        /// </summary>
        public static int Draw(Graphics g, IEnumerable<MapDoc> docs, DOUBLEPOINT centre, double pixelsPerMetre, Size size,
            int angle, IEnumerable<MapObject> highlight, Color color)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TranslateTransform(size.Width / 2f, size.Height / 2f);
            g.RotateTransform(-angle);
            Func<DOUBLEPOINT, PointF> toImage = p => new PointF(
                (float)((p.Y - centre.Y) * pixelsPerMetre), (float)(-(p.X - centre.X) * pixelsPerMetre));
            RectangleF visible = new RectangleF(-size.Width / 2f, -size.Height / 2f, size.Width, size.Height);
            double radius = Math.Sqrt(size.Width * size.Width + size.Height * size.Height) / 2;
            visible.Inflate((float)radius - size.Width / 2f, (float)radius - size.Height / 2f);
            int drawn = 0;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                foreach (MapDoc doc in docs)
                {
                    Color ink = doc.Bright > 0 ? ControlPaint.Light(Color.Black, Math.Min(1f, doc.Bright / 10f)) : Color.Black;
                    foreach (MapObject obj in doc.Objects)
                    {
                        if (DrawObject(g, obj, toImage, ink, font, visible)) drawn++;
                    }
                }
                if (highlight != null)
                {
                    foreach (MapObject obj in highlight)
                    {
                        if (obj != null) DrawObject(g, obj, toImage, color, font, visible);
                    }
                }
            }
            g.ResetTransform();
            return drawn;
        }

        private static bool DrawObject(Graphics g, MapObject obj, Func<DOUBLEPOINT, PointF> toImage, Color color, Font font, RectangleF visible)
        {
            bool inside = false;
            using (Pen pen = new Pen(color, obj.Local == OBJLOCAL.SQUARE ? 2f : 1f))
            using (Brush brush = new SolidBrush(color))
            {
                for (int i = 0; i < obj.Subjects.Count; i++)
                {
                    PointF[] points = obj.Subjects[i].ConvertAll(p => toImage(p)).ToArray();
                    if (points.Length == 0) continue;
                    foreach (PointF p in points) inside |= visible.Contains(p);
                    if (obj.Local == OBJLOCAL.TITLE)
                    {
                        string text;
                        if (obj.Texts.TryGetValue(i, out text) || obj.Texts.TryGetValue(0, out text))
                        {
                            StringFormat format = new StringFormat();
                            if (obj.HAlign == FA.CENTER) format.Alignment = StringAlignment.Center;
                            if (obj.VAlign == FA.MIDDLE) format.LineAlignment = StringAlignment.Center;
                            g.DrawString(text, font, brush, points[0], format);
                        }
                    }
                    else if (points.Length == 1 || obj.Local == OBJLOCAL.POINT)
                    {
                        g.DrawEllipse(pen, points[0].X - 3, points[0].Y - 3, 6, 6);
                    }
                    else if (obj.Local == OBJLOCAL.SQUARE && points.Length > 2)
                    {
                        g.DrawPolygon(pen, points);
                    }
                    else
                    {
                        g.DrawLines(pen, points);
                    }
                }
            }
            return inside;
        }
    }
}
