/*
 * Builds the drawing data for a zone document: the labelled points in PointNT, the boundary
 * segments in ListEdge and the contour titles in ListTitle. A constructor stores the document in
 * its field only when the border is not empty, and sets Border.IsChange from the saved drawing.
 * The matching CreateDraft method then clears earlier results, sets up the progress bar and passes
 * each border through AddBorder. Segments are kept unique through edgeKeys whichever way they run,
 * and pointNumber numbers points across every border of one build. A CreateDraft method whose
 * field is null leaves the collections empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll.KP
{
    /// <summary>
    /// Данные чертежа документа зон: точки границы с подписями, части границ и подписи зон.
    /// Документ, для которого строится чертеж, задан одним из полей Z_T, P_E, Zone, zones;
    /// поле остается null, если документа нет или его граница пуста.
    /// </summary>
    public class DraftKP : CreateDraft
    {
        /// <summary>Отступ подписи точки от точки на листе, мм.</summary>
        private const double LabelOffset = 3.0;

        /// <summary>
        /// Each constructor fills at most one of these fields, so only the CreateDraft method that
        /// matches that field draws anything.
        /// </summary>
        public ClassZoneAndTerritory Z_T;
        public ClassPublicEasement P_E;
        public ClassZone Zone;
        public ClassZones zones;

        /// <summary>
        /// Holds one key per undirected segment, with the smaller coordinate key first; it is
        /// shared by all AddEdges calls of one build.
        /// </summary>
        private readonly HashSet<string> edgeKeys = new HashSet<string>();
        /// <summary>
        /// Numbers unnamed points; it is not reset between zones, so CreateDraftZones keeps
        /// counting from one zone to the next.
        /// </summary>
        private int pointNumber;

        public DraftKP(ClassZoneAndTerritory zone)
        {
            if (zone != null && HasBorder(zone.Border))
            {
                this.Z_T = zone;
                // IsChange is true only when a non-empty drawing exists and its saved print
                // differs from the print of the current border.
                zone.Border.IsChange = KPCommon.IsChange(zone.Border, zone.Draft, zone.DraftSign);
            }
        }

        public DraftKP(ClassPublicEasement zone)
        {
            if (zone != null && HasBorder(zone.Border))
            {
                this.P_E = zone;
                zone.Border.IsChange = KPCommon.IsChange(zone.Border, zone.Draft, zone.DraftSign);
            }
        }

        public DraftKP(ClassZone zone)
        {
            if (zone != null && HasBorder(zone.Border))
            {
                this.Zone = zone;
                zone.Border.IsChange = KPCommon.IsChange(zone.Border, zone.Draft, zone.DraftSign);
            }
        }

        public DraftKP(ClassZones zones)
        {
            // The set is kept if any zone has a border; zones without one are skipped later in
            // CreateDraftZones.
            if (zones != null && zones.Zones.Any(z => HasBorder(z.Border)))
                this.zones = zones;
        }

        /// <summary>
        /// Чертеж зоны и территории: точки, общие с прежней границей, — существующие, прочие —
        /// новые; части прежней границы, не совпадающие с новой, рисуются отдельно.
        /// </summary>
        public void CreateDraftZoneAndTerritory(int scale, ProgressBar progressBar)
        {
            this.Clear();
            if (this.Z_T == null)
                return;
            // Rounded coordinate keys of the old border points; AddBorder marks a new point as
            // existing when its key is in this set.
            HashSet<string> old = new HashSet<string>();
            if (this.Z_T.OldBorder != null)
                foreach (ClassPolygon poly in this.Z_T.OldBorder.Polys)
                    foreach (ClassPoint pt in poly.Points)
                        old.Add(KPCommon.CoordKey(pt.Coord));
            string title = this.Z_T.AccountSpecified ? this.Z_T.Account : this.Z_T.CadDistrict;
            // Both borders are counted because AddBorder and AddEdges each step the bar once per
            // polygon.
            this.Start(progressBar, this.Z_T.Border, this.Z_T.OldBorder);
            this.AddBorder(this.Z_T.Border, title, scale, progressBar, old);
            // The old border is drawn after the new one, so an old segment that matches a new one
            // in either direction is already in edgeKeys and is skipped; only differing parts are
            // drawn as orBorder.
            if (this.Z_T.OldBorder != null)
                this.AddEdges(this.Z_T.OldBorder, EdgeType.orBorder, progressBar);
        }

        /// <summary>Чертеж публичного сервитута: все точки и части границы — новые.</summary>
        public void CreateDraftPublicEasement(int scale, ProgressBar progressBar)
        {
            this.Clear();
            if (this.P_E == null)
                return;
            this.Start(progressBar, this.P_E.Border);
            this.AddBorder(this.P_E.Border, "ПС", scale, progressBar, null);
        }

        /// <summary>Чертеж одной зоны набора; подпись — номер зоны в наборе.</summary>
        public void CreateDraftZone(int scale, ProgressBar progressBar)
        {
            this.Clear();
            if (this.Zone == null)
                return;
            this.Start(progressBar, this.Zone.Border);
            this.AddBorder(this.Zone.Border, (this.Zone.Index + 1).ToString(), scale, progressBar, null);
        }

        /// <summary>Чертеж всех зон набора; точки нумеруются сквозь все зоны.</summary>
        public void CreateDraftZones(int scale, ProgressBar progressBar)
        {
            this.Clear();
            if (this.zones == null)
                return;
            this.Start(progressBar, this.zones.Zones.Select(z => z.Border).ToArray());
            foreach (ClassZone zone in this.zones.Zones)
                if (HasBorder(zone.Border))
                    this.AddBorder(zone.Border, (zone.Index + 1).ToString(), scale, progressBar, null);
        }

        private static bool HasBorder(ClassBorder border)
        {
            return border != null && !border.Empty;
        }

        private void Clear()
        {
            // Clearing lets the same object be rebuilt without duplicates; ListSquare is emptied
            // here but never filled in this class.
            this.PointNT.Clear();
            this.ListEdge.Clear();
            this.ListSquare.Clear();
            this.ListTitle.Clear();
            this.edgeKeys.Clear();
            this.pointNumber = 0;
        }

        // Шаг индикатора — один полигон.
        private void Start(ProgressBar progressBar, params ClassBorder[] borders)
        {
            if (progressBar == null)
                return;
            progressBar.Minimum = 0;
            progressBar.Value = 0;
            // Math.Max keeps Maximum at 1 or more when the borders have no polygons.
            progressBar.Maximum = Math.Max(1, borders.Where(b => b != null).Sum(b => b.PolyCount));
        }

        private static void Step(ProgressBar progressBar)
        {
            // Setting Value above Maximum throws, so extra steps are ignored.
            if (progressBar != null && progressBar.Value < progressBar.Maximum)
                progressBar.Value++;
        }

        /// <summary>
        /// Точки (с подписью снаружи контура), части границы и подпись каждого контура.
        /// Точка, координата которой есть в old, — существующая, иначе новая. Имя точки — ее
        /// Name, а без него — очередной номер.
        /// </summary>
        private void AddBorder(ClassBorder border, string title, int scale, ProgressBar progressBar, HashSet<string> old)
        {
            // Converts 3 mm on the sheet to map units, e.g. scale 500 gives 3 * 500 / 1000 = 1.5.
            double offset = LabelOffset * scale / 1000.0;
            // The number of non-empty contours decides whether titles get a "(n)" suffix.
            int count = border.Contours.Count(c => !c.Empty);
            int number = 0;
            foreach (ClassContour contour in border.Contours)
            {
                if (contour.Empty)
                    continue;
                number++;
                DOUBLEPOINT centre = contour.Frame.Centre;
                foreach (ClassPolygon poly in contour.Polygons)
                {
                    foreach (ClassPoint pt in poly.Points)
                    {
                        // PointNT is keyed by the exact coordinate, so a point shared by contours
                        // or zones is labelled once, with the type and name from its first use.
                        if (this.PointNT.ContainsKey(pt.Coord))
                            continue;
                        PointType type = old != null && old.Contains(KPCommon.CoordKey(pt.Coord)) ? PointType.Exist : PointType.Projected;
                        this.pointNumber++;
                        // The label is moved outward along the line from the contour centre, e.g.
                        // centre (0,0), point (3,4), len 5, offset 1.5 puts it at point + (0.9,
                        // 1.2).
                        double dx = pt.Coord.X - centre.X, dy = pt.Coord.Y - centre.Y;
                        double len = Math.Sqrt(dx * dx + dy * dy);
                        // A point at the centre would divide by zero, so its label goes along +X.
                        if (len == 0) { dx = 1; len = 1; }
                        this.PointNT.Add(pt.Coord, new PointDraft
                        {
                            Definition = string.IsNullOrEmpty(pt.Name) ? this.pointNumber.ToString() : pt.Name,
                            Type = type,
                            Point = pt.Coord,
                            DefPoint = pt.Coord.PointInc(dx / len * offset, dy / len * offset),
                            Excode = type == PointType.Exist ? 40102002 : 40102001,
                            DefExcode = type == PointType.Exist ? 40104002 : 40101003
                        });
                    }
                    // EdgeType.Exist is neither of the two types tested in AddEdges, so these
                    // segments get code 40103003.
                    this.AddEdges(poly, EdgeType.Exist);
                    Step(progressBar);
                }
                // The contour's own name wins; otherwise, with two or more contours, the second
                // gets e.g. "2(2)" for title "2".
                string definition = !string.IsNullOrEmpty(contour.Definition) ? contour.Definition
                    : count > 1 ? string.Format("{0}({1})", title, number) : title;
                // The title anchor is a zero-length edge at the contour centre.
                this.ListTitle.Add(new TitleDraft
                {
                    Definition = definition,
                    TitleType = ExistenceType.TERRITORY,
                    LineTitle = new EDGE(centre, centre),
                    Excode = 40105004
                });
            }
        }

        private void AddEdges(ClassBorder border, EdgeType type, ProgressBar progressBar)
        {
            foreach (ClassPolygon poly in border.Polys)
            {
                this.AddEdges(poly, type);
                Step(progressBar);
            }
        }

        /// <summary>Отрезки полигона, которых еще нет на чертеже (в любом направлении).</summary>
        private void AddEdges(ClassPolygon poly, EdgeType type)
        {
            // Only consecutive point pairs are joined, so a polygon with fewer than two points
            // adds nothing.
            for (int i = 1; i < poly.Points.Count; i++)
            {
                DOUBLEPOINT a = poly.Points[i - 1].Coord, b = poly.Points[i].Coord;
                string ka = KPCommon.CoordKey(a), kb = KPCommon.CoordKey(b);
                // Segments whose ends round to the same key are dropped, and HashSet.Add returns
                // false for a segment already seen in either direction.
                if (ka == kb || !this.edgeKeys.Add(string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka))
                    continue;
                this.ListEdge.Add(new EdgeDraft
                {
                    Type = type,
                    Edge = new EDGE(a, b),
                    Excode = type == EdgeType.Граница_ЗУ ? 40103001 : type == EdgeType.Граница_ТЗ ? 40103002 : 40103003
                });
            }
        }
    }
}
