/*
 * Builds the drawing data for a land survey plan at scale 1:scale. It first clears earlier
 * results, then adds each parcel's border and then the borders of that parcel's sub-parcels, all
 * numbered from one shared point counter. Each of these borders gets a title at the centre of its
 * frame. Last, it adds the existing lines and the number of each cadastral parcel that has a
 * border.
 */
using AppComHelper;
using MainDll.general;
using MainDll.TP;

namespace MainDll.MP_v09
{
    /// <summary>
    /// Данные чертежа межевого плана: точки и линии границ участков и их частей, границы
    /// кадастровых участков, подписи обозначений и номеров.
    /// </summary>
    public class CreateDraftMP_v09 : CreateDraft
    {
        private readonly ClassMP_v09 mp;

        public CreateDraftMP_v09(ClassMP_v09 mp)
        {
            this.mp = mp;
        }

        /// <summary>
        /// Вычисляет данные чертежа для масштаба 1:scale.
        /// </summary>
        public void CreateDraftMP(int scale)
        {
            DraftTP.Clear(this);
            // The counter is passed by ref to every AddBorder call, so the numbering AddBorder
            // assigns carries on from one border to the next instead of restarting for each parcel
            // or sub-parcel.
            int number = 1;
            foreach (ClassParcel_v09 p in this.mp.Parcels)
            {
                if (p.BorderSpecified)
                {
                    DraftTP.AddBorder(this, p.Border, EdgeType.New, scale, ref number);
                    this.AddTitle(p.Definition, ExistenceType.REMOVABLE, p.Border);
                }
                foreach (ClassSubParcel_v09 s in p.SubParcels)
                {
                    if (s.BorderSpecified)
                    {
                        DraftTP.AddBorder(this, s.Border, EdgeType.none, scale, ref number);
                        this.AddTitle(s.Definition, ExistenceType.TERRITORY, s.Border);
                    }
                }
            }
            // Кадастровые участки: только линии существующих границ и номер.
            foreach (ClassCadastral c in this.mp.Cadastrals)
            {
                if (c.Border == null || c.Border.Empty)
                    continue;
                // Each edge joins point i-1 to point i, so a polygon of 5 points gives 4 edges and
                // a polygon of one point gives none.
                foreach (ClassPolygon poly in c.Border.Polys)
                    for (int i = 1; i < poly.Points.Count; i++)
                        this.ListEdge.Add(new EdgeDraft { Type = EdgeType.UntoughtEdge, Edge = new EDGE(poly.Points[i - 1].Coord, poly.Points[i].Coord) });
                this.AddTitle(c.Number, ExistenceType.PERMANENT, c.Border);
            }
        }

        private void AddTitle(string text, ExistenceType type, ClassBorder border)
        {
            // A null or empty text adds no title, while the border drawn before the call stays in
            // place.
            if (string.IsNullOrEmpty(text))
                return;
            DOUBLEPOINT c = border.Frame.Centre;
            // The title line has zero length: both ends are the centre of the border's frame.
            this.ListTitle.Add(new TitleDraft { Definition = text, TitleType = type, LineTitle = new EDGE(c, c) });
        }
    }
}
