/*
 * Builds drafting sheets as extra sites attached to the open map hMap, and later renders them to
 * picture files. The three CreateDraft methods show FrmSelectOp to choose an operation, scale and
 * paper. They then either reopen a stored draft from the temp folder or have DraftKP compute
 * titles, points and edges and write them as objects into a new site named
 * "scale_paperSize_orientation". CreateDraftPicture reads that name back, reopens the stored
 * draft, paints the sheet and any selected insets, and restores the map's other sites and view
 * settings. The temp file "draft.sit" and the site-name format are shared by both steps, so they
 * must stay in step.
 */
using AppComHelper;
using MainDll;
using MainDll.KP;
using MainDll.general;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxroTor

{
    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Returns true only when a site is open at the end and has been passed to
        /// SetDraftsSetting. It returns false when DraftKP has no P_E, when the dialog is
        /// cancelled, for operation 2, or when enginer.X509Cert is null. On an exception it logs
        /// the error, closes any site it opened, and returns false.
        /// </summary>
        public bool CreateDraftZone(ClassPublicEasement zone, ProgressBar progressBar)
        {
            // The site handle stays 0 until a site is opened or created. The catch block and the
            // final check use it to decide whether to close the site and whether to report
            // success.
            int site = 0;
            // Declared outside the try so that SetDraftsSetting, after the catch, can receive the
            // computed draft.
            DraftKP draftKP = null;
            try
            {
                ClassMap draft = zone.Draft;
                int operation = 0;
                int scale = 500;
                int paperSize = 0;
                int paperOrientation = 0;
                draftKP = new DraftKP(zone);
                DFrame frame;
                if (draftKP.P_E == null)
                {
                    return false;
                }
                frame = draftKP.P_E.Border.Frame;
                // The frame's width and height are each multiplied by 1200 and rounded to int. For
                // example, a 0.25 × 0.1 frame gives a 300 × 120 size, which is passed to
                // FrmSelectOp.
                Size formSize = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
                // numSelect is 0 when there is no stored draft or it is empty, 1 when a draft
                // exists and the border is unchanged, and 2 when a draft exists and
                // zone.Border.IsChange is set.
                int numSelect = 0;
                if (draft != null && !draft.Empty)
                {
                    if (zone.Border.IsChange)
                    {
                        numSelect = 2;
                    }
                    else
                    {
                        numSelect = 1;
                    }
                }
                using (FrmSelectOp frmSelectOp = new FrmSelectOp(formSize, numSelect, "Чертеж"))
                {
                    // The chosen operation, scale and paper are read only on OK. Any other dialog
                    // result returns false before anything is built, so the defaults above are
                    // never used to create a site.
                    if (frmSelectOp.ShowDialog() == DialogResult.OK)
                    {
                        operation = frmSelectOp.result;
                        scale = frmSelectOp.scale;
                        paperSize = (int)frmSelectOp.paperSize;
                        paperOrientation = (int)frmSelectOp.paperOrientation;
                    }
                    else
                    {
                        return false;
                    }
                }
                // This same temp path is both the file reopened for operation 1 and the file
                // created for a new site.
                string fileName = Path.Combine(MSF.TempPath, "draft.sit");
                // The resource path is formed by concatenating the map path with the name of the
                // map's resource.
                string resourceName = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));
                // Operation 1 reuses the stored draft: SaveFile writes it to the temp folder, and
                // the site is then opened from draft.sit. If the save fails or the open returns 0,
                // site stays 0 and the code falls through to build a new site.
                if (operation == 1 && draft.SaveFile(MSF.TempPath))
                {
                    site = MapAccess.mapOpenSiteForMap(hMap, fileName);
                }
                else if (operation == 2)
                {
                    // Operation 2 recomputes the draft only to write its point types back into the
                    // zone and save it. No site is opened, so the method returns false.
                    draftKP.CreateDraftPublicEasement(scale, progressBar);
                    zone.SetPointType(draftKP.PointNT);
                    zone.Save();
                    return false;
                }
                // Reached for a failed operation 1 and for any operation value other than 1 or 2,
                // such as 0.
                if (site == 0)
                {
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    draftKP.CreateDraftPublicEasement(scale, progressBar);
                    // A snapshot of the point dictionary's values. The PASSPOINT filter below
                    // selects points by their position in this list.
                    List<PointDraft> points = draftKP.PointNT.Values.ToList();
                    List<EdgeDraft> listEdge = draftKP.ListEdge;
                    List<TitleDraft> listTitle = draftKP.ListTitle;
                    CREATESITE lpCreatesite = default(CREATESITE);
                    // The length field is filled with the marshalled size of CREATESITE before the
                    // structure is passed by ref to the native call.
                    lpCreatesite.Length = Marshal.SizeOf(typeof(CREATESITE));
                    // The site name stores the chosen scale, paper size and orientation, for
                    // example "500_3_1". CreateDraftPicture splits the site name on '_' and reads
                    // the parts in this order, so the order must not change.
                    lpCreatesite.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
                    lpCreatesite.MapType = MAPTYPE.LARGESCALE;
                    lpCreatesite.MaterialProjection = 0;
                    // The site takes the main map's scale. The chosen drawing scale is kept only
                    // in the site name.
                    lpCreatesite.Scale = MapAccess.mapGetMapScale(hMap);
                    lpCreatesite.FirstMainParallel = 0.0;
                    lpCreatesite.SecondMainParallel = 0.0;
                    lpCreatesite.AxisMeridian = 0.0;
                    lpCreatesite.MainPointParallel = 0.0;
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    // Creates draft.sit with the map's resource and attaches it to hMap. A 0
                    // result is turned into an exception, which the catch block logs.
                    site = MapAccess.mapCreateAndAppendSite(hMap, fileName, resourceName, ref lpCreatesite);
                    if (site == 0)
                    {
                        throw new Exception("Ошибка создания \"Чертежа\"");
                    }
                    // One step per title, two per point (marker and label) and one per edge. For
                    // example, 3 titles, 10 points and 5 edges give a maximum of 28.
                    progressBar.Minimum = 0;
                    progressBar.Value = 0;
                    progressBar.Maximum = listTitle.Count + points.Count * 2 + listEdge.Count;
                    for (int i = 0; i < listTitle.Count; i++)
                    {
                        // Each title's excode depends on its type: 40105004 by default, 40105002
                        // for УДАЛИТЬ and 40105001 for НОВЫЙ.
                        ExistenceType titleType = listTitle[i].TitleType;
                        AppComHelper.EDGE edge = listTitle[i].LineTitle;
                        string definition = listTitle[i].Definition;
                        int excode = 40105004;
                        if (titleType == ExistenceType.УДАЛИТЬ)
                        {
                            excode = 40105002;
                        }
                        if (titleType == ExistenceType.НОВЫЙ)
                        {
                            excode = 40105001;
                        }
                        AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                        // Places the title along its LineTitle edge, with its definition as an
                        // untyped semantic.
                        MPLF.CreateObjectTitle(hMap, site, excode, semantic, edge);
                        progressBar.Value++;
                    }
                    // When PASSPOINT is positive, only the points at indices 0, n, 2n and so on
                    // are drawn. For example, n = 3 with 10 points draws indices 0, 3, 6 and 9, so
                    // 4 points. A value of zero or less draws every point.
                    int passPoint = MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.PASSPOINT));
                    if (passPoint > 0)
                    {
                        List<PointDraft> passPoints = points.Where((x, i) => i % passPoint == 0).ToList();
                        for (int j = 0; j < passPoints.Count; j++)
                        {
                            string definition = passPoints[j].Definition;
                            AppComHelper.DOUBLEPOINT lpPoint = passPoints[j].Point;
                            AppComHelper.DOUBLEPOINT defPoint = passPoints[j].DefPoint;
                            PointType type = passPoints[j].Type;
                            // The marker excode is 40102003 by default, 40102002 for УДАЛИТЬ and
                            // 40102001 for НОВЫЙ. УДАЛИТЬЧЕРЕЗ keeps the default for the marker.
                            int pointExcode = 40102003;
                            if (type == PointType.УДАЛИТЬ)
                            {
                                pointExcode = 40102002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40102001;
                            }
                            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                            MPLF.CreateObjectPoint(hMap, site, pointExcode, semantic, lpPoint);
                            progressBar.Value++;
                            // The second object for each point is a title at DefPoint, drawn on a
                            // degenerate edge whose start and end are both DefPoint. It uses the
                            // same semantic as the marker, and its excode is 40104001 by default,
                            // 40104002 for УДАЛИТЬ or УДАЛИТЬЧЕРЕЗ, and 40101003 for НОВЫЙ.
                            pointExcode = 40104001;
                            if (type == PointType.УДАЛИТЬ || type == PointType.УДАЛИТЬЧЕРЕЗ)
                            {
                                pointExcode = 40104002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40101003;
                            }
                            AppComHelper.EDGE lpEdge = new AppComHelper.EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(hMap, site, pointExcode, semantic, lpEdge);
                            progressBar.Value++;
                        }
                    }
                    else
                    {
                        // Same marker-and-label pair as the branch above, applied to every point.
                        for (int k = 0; k < points.Count; k++)
                        {
                            string definition = points[k].Definition;
                            AppComHelper.DOUBLEPOINT lpPoint = points[k].Point;
                            AppComHelper.DOUBLEPOINT defPoint = points[k].DefPoint;
                            PointType type = points[k].Type;
                            int pointExcode = 40102003;
                            if (type == PointType.УДАЛИТЬ)
                            {
                                pointExcode = 40102002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40102001;
                            }
                            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                            MPLF.CreateObjectPoint(hMap, site, pointExcode, semantic, lpPoint);
                            progressBar.Value++;
                            pointExcode = 40104001;
                            if (type == PointType.УДАЛИТЬ || type == PointType.УДАЛИТЬЧЕРЕЗ)
                            {
                                pointExcode = 40104002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40101003;
                            }
                            AppComHelper.EDGE lpEdge = new AppComHelper.EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(hMap, site, pointExcode, semantic, lpEdge);
                            progressBar.Value++;
                        }
                    }
                    for (int l = 0; l < listEdge.Count; l++)
                    {
                        EdgeType edgeType = listEdge[l].Type;
                        // Edges of type БАЙПА are neither drawn nor counted on the progress bar.
                        if (edgeType != EdgeType.БАЙПА)
                        {
                            AppComHelper.EDGE edge = listEdge[l].Edge;
                            // The line excode is 40103003 by default, 40103001 for УДАЛИТЬ and
                            // 40103002 for НОВЫЙ.
                            int excode = 40103003;
                            if (edgeType == EdgeType.УДАЛИТЬ)
                            {
                                excode = 40103001;
                            }
                            if (edgeType == EdgeType.НОВЫЙ)
                            {
                                excode = 40103002;
                            }
                            // Lines are created from the edge's point list with no semantic.
                            MPLF.CreateObjectLine(hMap, site, excode, null, edge.Points);
                            progressBar.Value++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure after a site was opened or created closes that site. Resetting site
                // to 0 then makes the method return false.
                if (site != 0)
                {
                    MapAccess.mapCloseSiteForMap(hMap, site);
                }
                site = 0;
                // All three draft builders log under the same name "CreateDraftKP".
                MSF.WriteError("CreateDraftKP", ex, false);
            }
            if (site != 0)
            {
                // This is the only success path: the open site, the "draft" key and the computed
                // DraftKP are passed on together.
                SetDraftsSetting(site, "draft", null, VP.ВсегдаЧЧПоВопросам, draftKP);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same flow as the easement overload. It checks draftKP.Zone, calls
        /// CreateDraftZone, and handles operation 2 against the shared zone collection instead of
        /// the passed object.
        /// </summary>
        public bool CreateDraftZone(ClassZone zone, ProgressBar progressBar)
        {
            int site = 0;
            DraftKP draftKP = null;
            try
            {
                ClassMap draft = zone.Draft;
                int operation = 0;
                int scale = 500;
                int paperSize = 0;
                int paperOrientation = 0;
                draftKP = new DraftKP(zone);
                DFrame frame;
                if (draftKP.Zone == null)
                {
                    return false;
                }
                frame = draftKP.Zone.Border.Frame;
                Size formSize = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
                int numSelect = 0;
                if (draft != null && !draft.Empty)
                {
                    if (zone.Border.IsChange)
                    {
                        numSelect = 2;
                    }
                    else
                    {
                        numSelect = 1;
                    }
                }
                using (FrmSelectOp frmSelectOp = new FrmSelectOp(formSize, numSelect, "Чертеж"))
                {
                    if (frmSelectOp.ShowDialog() == DialogResult.OK)
                    {
                        operation = frmSelectOp.result;
                        scale = frmSelectOp.scale;
                        paperSize = (int)frmSelectOp.paperSize;
                        paperOrientation = (int)frmSelectOp.paperOrientation;
                    }
                    else
                    {
                        return false;
                    }
                }
                string fileName = Path.Combine(MSF.TempPath, "draft.sit");
                string resourceName = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));
                if (operation == 1 && draft.SaveFile(MSF.TempPath))
                {
                    site = MapAccess.mapOpenSiteForMap(hMap, fileName);
                }
                else if (operation == 2)
                {
                    draftKP.CreateDraftZone(scale, progressBar);
                    // Point types are written to the collection entry at zone.Index and the whole
                    // MSF.Zones collection is saved, so zone.Index must refer to this zone.
                    MSF.Zones.Zones[zone.Index].SetPointType(draftKP.PointNT);
                    MSF.Zones.Save();
                    return false;
                }
                if (site == 0)
                {
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    // As in the easement overload, the enginer.X509Cert check precedes any
                    // computation or site creation.
                    draftKP.CreateDraftZone(scale, progressBar);
                    List<PointDraft> points = draftKP.PointNT.Values.ToList();
                    List<EdgeDraft> listEdge = draftKP.ListEdge;
                    List<TitleDraft> listTitle = draftKP.ListTitle;
                    CREATESITE lpCreatesite = default(CREATESITE);
                    lpCreatesite.Length = Marshal.SizeOf(typeof(CREATESITE));
                    lpCreatesite.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
                    lpCreatesite.MapType = MAPTYPE.LARGESCALE;
                    lpCreatesite.MaterialProjection = 0;
                    lpCreatesite.Scale = MapAccess.mapGetMapScale(hMap);
                    lpCreatesite.FirstMainParallel = 0.0;
                    lpCreatesite.SecondMainParallel = 0.0;
                    lpCreatesite.AxisMeridian = 0.0;
                    lpCreatesite.MainPointParallel = 0.0;
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    site = MapAccess.mapCreateAndAppendSite(hMap, fileName, resourceName, ref lpCreatesite);
                    if (site == 0)
                    {
                        throw new Exception("Ошибка создания \"Чертежа\"");
                    }
                    progressBar.Minimum = 0;
                    progressBar.Value = 0;
                    // The same step count as before: one per title, two per point and one per
                    // edge.
                    progressBar.Maximum = listTitle.Count + points.Count * 2 + listEdge.Count;
                    for (int i = 0; i < listTitle.Count; i++)
                    {
                        ExistenceType titleType = listTitle[i].TitleType;
                        AppComHelper.EDGE edge = listTitle[i].LineTitle;
                        string definition = listTitle[i].Definition;
                        int excode = 40105004;
                        if (titleType == ExistenceType.УДАЛИТЬ)
                        {
                            excode = 40105002;
                        }
                        if (titleType == ExistenceType.НОВЫЙ)
                        {
                            excode = 40105001;
                        }
                        AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                        MPLF.CreateObjectTitle(hMap, site, excode, semantic, edge);
                        progressBar.Value++;
                    }
                    // The same PASSPOINT index filter, where a positive n keeps every n-th point
                    // starting at index 0.
                    int passPoint = MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.PASSPOINT));
                    if (passPoint > 0)
                    {
                        List<PointDraft> passPoints = points.Where((x, i) => i % passPoint == 0).ToList();
                        for (int j = 0; j < passPoints.Count; j++)
                        {
                            string definition = passPoints[j].Definition;
                            AppComHelper.DOUBLEPOINT lpPoint = passPoints[j].Point;
                            AppComHelper.DOUBLEPOINT defPoint = passPoints[j].DefPoint;
                            PointType type = passPoints[j].Type;
                            int pointExcode = 40102003;
                            if (type == PointType.УДАЛИТЬ)
                            {
                                pointExcode = 40102002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40102001;
                            }
                            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                            MPLF.CreateObjectPoint(hMap, site, pointExcode, semantic, lpPoint);
                            progressBar.Value++;
                            pointExcode = 40104001;
                            if (type == PointType.УДАЛИТЬ || type == PointType.УДАЛИТЬЧЕРЕЗ)
                            {
                                pointExcode = 40104002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40101003;
                            }
                            AppComHelper.EDGE lpEdge = new AppComHelper.EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(hMap, site, pointExcode, semantic, lpEdge);
                            progressBar.Value++;
                        }
                    }
                    else
                    {
                        for (int k = 0; k < points.Count; k++)
                        {
                            string definition = points[k].Definition;
                            AppComHelper.DOUBLEPOINT lpPoint = points[k].Point;
                            AppComHelper.DOUBLEPOINT defPoint = points[k].DefPoint;
                            PointType type = points[k].Type;
                            int pointExcode = 40102003;
                            if (type == PointType.УДАЛИТЬ)
                            {
                                pointExcode = 40102002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40102001;
                            }
                            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                            MPLF.CreateObjectPoint(hMap, site, pointExcode, semantic, lpPoint);
                            progressBar.Value++;
                            pointExcode = 40104001;
                            if (type == PointType.УДАЛИТЬ || type == PointType.УДАЛИТЬЧЕРЕЗ)
                            {
                                pointExcode = 40104002;
                            }
                            if (type == PointType.НОВЫЙ)
                            {
                                pointExcode = 40101003;
                            }
                            AppComHelper.EDGE lpEdge = new AppComHelper.EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(hMap, site, pointExcode, semantic, lpEdge);
                            progressBar.Value++;
                        }
                    }
                    // БАЙПА edges are skipped here too, and only drawn edges advance the bar.
                    for (int l = 0; l < listEdge.Count; l++)
                    {
                        EdgeType edgeType = listEdge[l].Type;
                        if (edgeType != EdgeType.БАЙПА)
                        {
                            AppComHelper.EDGE edge = listEdge[l].Edge;
                            int excode = 40103003;
                            if (edgeType == EdgeType.УДАЛИТЬ)
                            {
                                excode = 40103001;
                            }
                            if (edgeType == EdgeType.НОВЫЙ)
                            {
                                excode = 40103002;
                            }
                            MPLF.CreateObjectLine(hMap, site, excode, null, edge.Points);
                            progressBar.Value++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (site != 0)
                {
                    MapAccess.mapCloseSiteForMap(hMap, site);
                }
                site = 0;
                MSF.WriteError("CreateDraftKP", ex, false);
            }
            if (site != 0)
            {
                // Shares the success path of the easement overload, with the same VP value.
                SetDraftsSetting(site, "draft", null, VP.ВсегдаЧЧПоВопросам, draftKP);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one draft for a whole zone collection. numSelect is only 0 or 1, there is no
        /// operation 2 branch and no enginer.X509Cert check. Every excode comes from the title,
        /// point or edge itself, no edge type is skipped, and a different VP value goes to
        /// SetDraftsSetting.
        /// </summary>
        public bool CreateDraftZones(ClassZones zones, ProgressBar progressBar)
        {
            int site = 0;
            DraftKP draftKP = null;
            try
            {
                ClassMap draft = zones.Draft;
                int operation = 0;
                int scale = 500;
                int paperSize = 0;
                int paperOrientation = 0;
                draftKP = new DraftKP(zones);
                DFrame frame;
                if (draftKP.zones == null)
                {
                    return false;
                }
                frame = draftKP.zones.Frame;
                Size formSize = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
                int numSelect;
                // The border-change case does not exist here, so any non-empty stored draft gives
                // 1.
                if (draft != null && !draft.Empty)
                {
                    numSelect = 1;
                }
                else
                {
                    numSelect = 0;
                }
                using (FrmSelectOp frmSelectOp = new FrmSelectOp(formSize, numSelect, "Чертеж"))
                {
                    if (frmSelectOp.ShowDialog() == DialogResult.OK)
                    {
                        operation = frmSelectOp.result;
                        scale = frmSelectOp.scale;
                        paperSize = (int)frmSelectOp.paperSize;
                        paperOrientation = (int)frmSelectOp.paperOrientation;
                    }
                    else
                    {
                        return false;
                    }
                }
                string fileName = Path.Combine(MSF.TempPath, "draft.sit");
                string resourceName = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));
                // Operation 1 reopens the stored draft. If that fails, or for any other operation,
                // a new site is built.
                if (operation == 1 && draft.SaveFile(MSF.TempPath))
                {
                    site = MapAccess.mapOpenSiteForMap(hMap, fileName);
                }
                if (site == 0)
                {
                    draftKP.CreateDraftZones(scale, progressBar);
                    List<PointDraft> points = draftKP.PointNT.Values.ToList();
                    List<EdgeDraft> listEdge = draftKP.ListEdge;
                    List<TitleDraft> listTitle = draftKP.ListTitle;
                    CREATESITE lpCreatesite = default(CREATESITE);
                    lpCreatesite.Length = Marshal.SizeOf(typeof(CREATESITE));
                    lpCreatesite.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
                    lpCreatesite.MapType = MAPTYPE.LARGESCALE;
                    lpCreatesite.MaterialProjection = 0;
                    lpCreatesite.Scale = MapAccess.mapGetMapScale(hMap);
                    lpCreatesite.FirstMainParallel = 0.0;
                    lpCreatesite.SecondMainParallel = 0.0;
                    lpCreatesite.AxisMeridian = 0.0;
                    lpCreatesite.MainPointParallel = 0.0;
                    site = MapAccess.mapCreateAndAppendSite(hMap, fileName, resourceName, ref lpCreatesite);
                    if (site == 0)
                    {
                        throw new Exception("Ошибка создания \"Чертежа\"");
                    }
                    progressBar.Minimum = 0;
                    progressBar.Value = 0;
                    // Each point counts as one step even though it creates two objects. For
                    // example, 3 titles, 10 points and 5 edges give a maximum of 18.
                    progressBar.Maximum = listTitle.Count + points.Count + listEdge.Count;
                    for (int i = 0; i < listTitle.Count; i++)
                    {
                        AppComHelper.EDGE edge = listTitle[i].LineTitle;
                        string definition = listTitle[i].Definition;
                        // The excode is supplied by the title itself rather than chosen from its
                        // type.
                        int excode = listTitle[i].Excode;
                        AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                        MPLF.CreateObjectTitle(hMap, site, excode, semantic, edge);
                        progressBar.Value++;
                    }
                    for (int j = 0; j < points.Count; j++)
                    {
                        string definition = points[j].Definition;
                        AppComHelper.DOUBLEPOINT lpPoint = points[j].Point;
                        AppComHelper.DOUBLEPOINT defPoint = points[j].DefPoint;
                        // The marker uses Excode and the DefPoint label uses DefExcode, both read
                        // from the point.
                        int pointExcode = points[j].Excode;
                        int defExcode = points[j].DefExcode;
                        AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(SemanticType.None, definition);
                        MPLF.CreateObjectPoint(hMap, site, pointExcode, semantic, lpPoint);
                        AppComHelper.EDGE lpEdge = new AppComHelper.EDGE(defPoint, defPoint);
                        MPLF.CreateObjectTitle(hMap, site, defExcode, semantic, lpEdge);
                        progressBar.Value++;
                    }
                    for (int k = 0; k < listEdge.Count; k++)
                    {
                        AppComHelper.EDGE edge = listEdge[k].Edge;
                        // Every edge is drawn, each with its own Excode and no semantic.
                        MPLF.CreateObjectLine(hMap, site, listEdge[k].Excode, null, edge.Points);
                        progressBar.Value++;
                    }
                }
            }
            catch (Exception ex)
            {
                if (site != 0)
                {
                    MapAccess.mapCloseSiteForMap(hMap, site);
                }
                site = 0;
                // Errors are logged as in the single-zone builders, and the partial site is closed
                // first.
                MSF.WriteError("CreateDraftKP", ex, false);
            }
            if (site != 0)
            {
                // The zone collection passes VP.ВопросыЧЧ_МММ where the single-zone builders pass
                // VP.ВсегдаЧЧПоВопросам.
                SetDraftsSetting(site, "draft", null, VP.ВопросыЧЧ_МММ, draftKP);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the names with '|', adding the separator only once text is non-empty. For example,
        /// ["a", "b"] gives "a|b", ["", "b"] gives "b", and an empty array gives an empty string.
        /// </summary>
        private static string GetStrJpgFile(string[] jpgfiles)
        {
            string text = string.Empty;
            foreach (string jpgfile in jpgfiles)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    text += "|";
                }
                text += jpgfile;
            }
            return text;
        }

        /// <summary>
        /// Returns one entry per rendered picture in the form "files|scale", with the main sheet
        /// first. It returns null when enginer.X509Cert is null, when the map is empty, when
        /// nothing was rendered, or on error. The ref paper arguments are overwritten with the
        /// values stored in the site name.
        /// </summary>
        public string[] CreateDraftPicture(ClassMap map, DOUBLEPOINT dp, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool visibleMaps = false)
        {
            if (enginer.X509Cert == null)
            {
                return null;
            }
            if (map == null || map.Empty)
            {
                MSF.logWriter("Постройте с начало Чертеж", true);
                return null;
            }
            // Stays null when visibleMaps is true. It is passed to OpenSiteForMap in the outer
            // finally in either case.
            object[] closedSites = null;
            try
            {
                List<string> pictures = new List<string>();
                if (!visibleMaps)
                {
                    // Unless visibleMaps is set, the map's other sites are closed before painting
                    // and reopened in the outer finally.
                    closedSites = MPLF.CloseSiteForMap(hMap);
                }
                // The main map's view flag is cleared here. The outer finally sets it to 1
                // whenever it reads 0, even if it was 0 before this call.
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                {
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);
                }
                // Gives each render its own base name: draft0 for the sheet, then draft1, draft2
                // and so on for the insets.
                int fileIndex = 0;
                if (!map.SaveFile(MSF.TempPath))
                {
                    throw new Exception("Ошибка файлов \"Чертежа\"");
                }
                // SaveFile has just written the draft into the temp folder, and the site is opened
                // from draft.sit, the same path the CreateDraft methods use.
                string fileName = Path.Combine(MSF.TempPath, "draft");
                int site = MapAccess.mapOpenSiteForMap(hMap, fileName + ".sit");
                if (site == 0)
                {
                    throw new Exception("Ошибка \"Чертежа\"");
                }
                // The previous view type is kept so the inner finally can restore it.
                int viewType = MapAccess.mapSetViewType(hMap, 3);
                try
                {
                    int scale = 500;
                    // Reads the name written by the CreateDraft methods. For example, "1000_2_0"
                    // gives scale 1000, paper size 2 and orientation 0.
                    string[] nameParts = MapAccess.mapGetSiteName(hMap, site).Split('_');
                    if (nameParts != null)
                    {
                        scale = MSF.ConvertToInt32(nameParts[0]);
                        customPaperSize = (CustomPaperSize)MSF.ConvertToInt32(nameParts[1]);
                        customPaperOrientation = (CustomPaperOrientation)MSF.ConvertToInt32(nameParts[2]);
                    }
                    System.Drawing.Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
                    // Builds the frame around dp for the chosen sheet size at the chosen scale.
                    DFrame frameFromSheet = dp.GetFrameFromSheet(size, scale);
                    // The main sheet is rendered first. If it produced files f1 and f2 at scale
                    // 500, the entry is "f1|f2|500", so the scale is always the last '|' segment.
                    string[] jpgFiles = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, fileName + fileIndex++, frameFromSheet, scale);
                    if (jpgFiles != null)
                    {
                        pictures.Add(GetStrJpgFile(jpgFiles) + "|" + scale);
                    }
                    // Selects the site's square-type objects by "OPISANIE". The select context is
                    // deleted in the finally below.
                    int selectContext = MPLF.CreateSiteSelectContext(hMap, site, OBJLOCAL.SQUARE, "OPISANIE");
                    try
                    {
                        // Insets are rendered only when at least one object is selected and the
                        // user answers Yes. The prompt asks whether to build a report for the
                        // insets found on the drawing.
                        if (MapAccess.mapSeekSelectObjectCount(hMap, selectContext) > 0 && MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // A single object handle is refilled by each seek and freed once in
                            // the finally.
                            int hObj = MapAccess.mapCreateSiteObject(hMap, site, KIND.IDDOUBLE2, 0);
                            try
                            {
                                // Seeks FIRST, then NEXT, until the seek returns 0.
                                for (SEEKTYPE lSeekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, site, hObj, selectContext, lSeekType) > 0; lSeekType = SEEKTYPE.NEXT)
                                {
                                    int insetScale = 0;
                                    // The inset scale comes from semantic 9 of the object. If that
                                    // semantic is missing or gives 0, it defaults to 500.
                                    int semanticNumber = MapAccess.mapSemanticNumber(hObj, 9);
                                    if (semanticNumber != 0)
                                    {
                                        insetScale = MSF.ConvertToInt32(MapAccess.netSemanticValue(hObj, semanticNumber));
                                    }
                                    if (insetScale == 0)
                                    {
                                        insetScale = 500;
                                    }
                                    // Each inset is painted over its contour's frame at its own
                                    // scale, into the next numbered file.
                                    DFrame frame = MPLF.CreateMultiContour(hObj, false).Frame;
                                    jpgFiles = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, fileName + fileIndex++, frame, insetScale);
                                    if (jpgFiles != null)
                                    {
                                        pictures.Add(GetStrJpgFile(jpgFiles) + "|" + insetScale);
                                    }
                                }
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(hObj);
                            }
                        }
                    }
                    finally
                    {
                        MapAccess.mapDeleteSelectContext(selectContext);
                    }
                }
                finally
                {
                    // Runs even if painting threw: it restores the view type, closes the draft
                    // site and deletes the saved draft files.
                    MapAccess.mapSetViewType(hMap, viewType);
                    MapAccess.mapCloseSiteForMap(hMap, site);
                    map.DeleteFile();
                }
                // An empty picture list falls through to the final return of null.
                if (pictures.Count > 0)
                {
                    return pictures.ToArray();
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and the method returns null.
                MSF.WriteError("CreateDraftPicture", exc, false);
            }
            finally
            {
                // Reopens any sites closed above, then turns the main map's view flag back on if
                // it is 0.
                MPLF.OpenSiteForMap(hMap, closedSites);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                {
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
                }
            }
            return null;
        }
    }
}
