/*
 * Builds the drawing data for a version 6 technical plan object. Create first clears the draft's
 * point, edge, square and title collections. It then adds the object's border points and edges as
 * projected edges, followed by the contours and labels of each listed parent parcel that the
 * owning plan can resolve. SetPoints later copies the computed point names and types back into a
 * border by coordinate key. The point counter is passed by ref so unnamed points are numbered
 * consecutively across everything added in one Create call.
 */
using System.Collections.Generic;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP
{
    /// <summary>
    /// Данные чертежа объекта технического плана 6 версии: точки и линии контуров объекта,
    /// исходные участки с подписями номеров.
    /// </summary>
    public class CreateDraftTP_v06 : CreateDraft
    {
        private readonly ClassOKSDraft oks;

        public CreateDraftTP_v06(ClassOKSDraft oks)
        {
            this.oks = oks;
        }

        /// <summary>Объект, для которого строится чертеж.</summary>
        public ClassOKSDraft OKS
        {
            get { return this.oks; }
        }

        /// <summary>
        /// Вычисляет данные чертежа для масштаба 1:scale.
        /// </summary>
        public void Create(int scale)
        {
            // Clearing first lets Create run again, for example at another scale, without
            // duplicating points, edges or labels from the previous run.
            DraftTP.Clear(this);
            // Numbering restarts at 1 on every call. AddBorder increments it only for unnamed
            // points, so the first unnamed point becomes н1.
            int number = 1;
            if (this.oks.BorderSpecified)
                DraftTP.AddBorder(this, this.oks.Border, EdgeType.Projected, scale, ref number);
            // Parents are looked up through the owning plan. Without Parent, the listed numbers
            // are ignored.
            if (this.oks.ParentCadastralNumbersSpecified && this.oks.Parent != null)
            {
                foreach (string item in this.oks.ParentCadastralNumbers)
                {
                    ClassCadastral parent = this.oks.Parent.GetParentByNumber(item);
                    // Numbers that are not in the plan's Parents list are skipped without a
                    // contour or a label.
                    if (parent != null)
                        DraftTP.AddParent(this, parent, EdgeType.Exist, ExistenceType.Exist, scale);
                }
            }
        }
    }

    /// <summary>
    /// Общие шаги построения чертежей технических планов.
    /// </summary>
    internal static class DraftTP
    {
        /// <summary>Смещение подписи на чертеже, мм бумаги.</summary>
        private const double Offset = 2.0;

        internal static void Clear(CreateDraft draft)
        {
            draft.PointNT.Clear();
            draft.ListEdge.Clear();
            draft.ListSquare.Clear();
            draft.ListTitle.Clear();
        }

        /// <summary>
        /// Точки (с номерами н1, н2… для неименованных) и отрезки всех колец границы.
        /// </summary>
        internal static void AddBorder(CreateDraft draft, ClassBorder border, EdgeType edgeType, int scale, ref int number)
        {
            // Converts the paper offset in millimetres to ground units at 1:scale. For example, at
            // 1:500 this gives 2 * 500 / 1000 = 1.0.
            double d = Offset * scale / 1000.0;
            foreach (ClassPolygon poly in border.Polys)
            {
                for (int i = 0; i < poly.Points.Count; i++)
                {
                    ClassPoint pt = poly.Points[i];
                    // A coordinate repeated within a ring or shared by rings is added once and
                    // keeps its first name. The repeat does not consume a number.
                    if (!draft.PointNT.ContainsKey(pt.Coord))
                    {
                        draft.PointNT.Add(pt.Coord, new PointDraft
                        {
                            Definition = string.IsNullOrEmpty(pt.Name) ? "н" + number++ : pt.Name,
                            Type = pt.Type,
                            Point = pt.Coord,
                            DefPoint = pt.PointInc(d, d)
                        });
                    }
                    // Edges join consecutive points only. A ring is drawn closed only if its point
                    // list ends with its first point.
                    if (i > 0)
                        draft.ListEdge.Add(new EdgeDraft { Type = edgeType, Edge = new EDGE(poly.Points[i - 1].Coord, pt.Coord) });
                }
            }
        }

        /// <summary>
        /// Контуры исходного участка и подписи: номер участка в центре, у многоконтурного —
        /// обозначение каждого контура.
        /// </summary>
        internal static void AddParent(CreateDraft draft, ClassCadastral parent, EdgeType edgeType, ExistenceType titleType, int scale)
        {
            double d = Offset * scale / 1000.0;
            foreach (ClassContour contour in parent.Border.Contours)
            {
                draft.ListSquare.Add(new SquareDraft { Contour = contour, Type = edgeType });
                // A multi-contour parcel gets one label per contour at that contour's frame
                // centre. Otherwise it gets a single label with the parcel number at the centre of
                // the whole border frame.
                if (parent.IsMulty)
                    draft.ListTitle.Add(Title(contour.Definition, titleType, contour.Frame.Centre, d));
            }
            if (!parent.IsMulty)
                draft.ListTitle.Add(Title(parent.Number, titleType, parent.Border.Frame.Centre, d));
        }

        private static TitleDraft Title(string text, ExistenceType type, DOUBLEPOINT at, double d)
        {
            // The label line runs from the anchor to the point offset by d along the second
            // coordinate only.
            return new TitleDraft { Definition = text, TitleType = type, LineTitle = new EDGE(at, at.PointInc(0, d)) };
        }

        /// <summary>
        /// Переносит в точки границы номера и типы, вычисленные для чертежа.
        /// </summary>
        internal static void SetPoints(ClassBorder border, Dictionary<DOUBLEPOINT, PointDraft> pointNT)
        {
            foreach (ClassPolygon poly in border.Polys)
            {
                foreach (ClassPoint pt in poly.Points)
                {
                    PointDraft pd;
                    // Lookup uses the DOUBLEPOINT key as stored, with no rounding. Points without
                    // an entry keep their current name and type.
                    if (pointNT.TryGetValue(pt.Coord, out pd))
                    {
                        pt.Name = pd.Definition;
                        pt.Type = pd.Type;
                    }
                }
            }
        }
    }
}
