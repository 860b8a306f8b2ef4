/*
 * Builds three map sites (a schema, a geodesic plan and a building draft) and attaches each to the
 * open map `hMap`. Each method first asks the user for an option through `FrmSelectOp`. It then
 * either reopens a site saved in the tech plan, or, if that is not chosen or fails and
 * `enginer.X509Cert` is set, creates a new site in `MSF.TempPath` and fills it. The fill data
 * comes from objects copied out of a temporary `draft.sit` or other saved sites, or from
 * coordinates in the plan data. `CREATESITE` takes its scale from the current map. On an exception
 * the half-built site is closed, the error is logged through `MSF.WriteError` and the method
 * returns false. On success the site handle goes to `SetDraftsSetting`. The geodesic and draft
 * methods close the map's other sites before working and reopen them from the saved list on every
 * failure exit that follows that close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AppComHelper;
using MainDll.TP;

namespace IxroTor
{
    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Returns true only when a schema site handle is still nonzero at the end. A cancelled
        /// dialog, a missing certificate or a caught exception all return false.
        /// </summary>
        public bool CreateSchemaTP(MainDll.TP_v07.ClassTP_v07 techPlan)
        {
            // Handle of the schema site; 0 means none is open. The catch block reads it to decide
            // whether a partly built site must be closed.
            int schema = 0;
            try
            {
                // Stays 0 when the plan has no stored schema: no dialog is shown and the code goes
                // straight to building a new site.
                int res = 0;
                if (techPlan.SchemaSpecified)
                {
                    DialogResult dr;
                    // The dialog result is read only on OK. Any other close returns false before
                    // the map is touched.
                    using (FrmSelectOp form = new FrmSelectOp(default(System.Drawing.Size), -1, "Схема"))
                    {
                        dr = form.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            res = form.result;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // The same path is used both to reopen the stored schema and to create a new one.
                string fileNameShem = Path.Combine(MSF.TempPath, "schema.sit");
                // Only option 1 tries to reopen the stored schema. Any other option, or a failed
                // save or open, leaves `schema` at 0 so the build branch below runs.
                if (res == 1)
                {
                    if (techPlan.Schema.SaveFile(MSF.TempPath, 0))
                    {
                        schema = MapAccess.mapOpenSiteForMap(this.hMap, fileNameShem, 0);
                    }
                }

                if (schema == 0)
                {
                    // Returns false without logging. Nothing has been opened yet, so there is
                    // nothing to close.
                    if (this.enginer.X509Cert == null)
                    {
                        return false;
                    }
                    // The draft must be specified, non-empty and saved to the temp folder. Its
                    // `draft.sit` is the source of the lines and titles copied below. The throw is
                    // caught by the outer catch and logged.
                    if (!MSF.TP7.DraftSpecified || MSF.TP7.Draft.Empty || !MSF.TP7.Draft.SaveFile(MSF.TempPath, 0))
                    {
                        throw new Exception("Ошибка файлов \"Чертежа\"");
                    }
                    // `Length` is the marshalled size of the struct, and the scale is copied from
                    // the current map so the new site matches it. All projection parameters are
                    // left at zero.
                    CREATESITE createSite = new CREATESITE
                    {
                        Length = Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = "schema",
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(this.hMap),
                        FirstMainParallel = 0.0,
                        SecondMainParallel = 0.0,
                        AxisMeridian = 0.0,
                        MainPointParallel = 0.0
                    };
                    if (this.enginer.X509Cert == null)
                    {
                        return false;
                    }
                    // Prefers the resource file saved alongside the draft in the temp folder and
                    // falls back to the map's own resource file from the map path.
                    string rscFile = Path.Combine(MSF.TempPath, MSF.TP7.Draft.Rsc_Name);
                    if (!File.Exists(rscFile))
                    {
                        rscFile = Path.Combine(MapAccess.netGetMapPath(this.hMap), MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap)));
                    }
                    // Returns the new site handle, or 0 on failure, which is turned into an
                    // exception.
                    schema = MapAccess.mapCreateAndAppendSite(this.hMap, fileNameShem, rscFile, ref createSite);
                    if (schema == 0)
                    {
                        throw new Exception("Ошибка создания \"Схемы\"");
                    }
                    // Opened only after the schema site exists. The inner finally closes it and
                    // deletes the draft files even if copying throws, while the outer catch closes
                    // the schema.
                    int draftSite = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                    if (draftSite == 0)
                    {
                        throw new Exception("Ошибка \"Чертежа\"");
                    }
                    try
                    {
                        if (techPlan.ParentsSpecified)
                        {
                            // Checks whether the resource knows code 40103009 as a line. If
                            // `mapRscObjectCode` returns 0, parent borders use 40103001 instead.
                            int rscCode = MapAccess.mapRscObjectCode(this.hMap, 40103009, OBJLOCAL.LINE);
                            int excode = (rscCode != 0) ? 40103009 : 40103001;
                            // For each parent, every border polygon becomes a line. A
                            // multi-contour parent then gets one 40105002 title per contour,
                            // labelled with that contour's definition; otherwise it gets one title
                            // at the border frame centre labelled with the parent number.
                            for (int p = 0; p < techPlan.Parents.Count; p++)
                            {
                                MainDll.general.ClassCadastral parent = techPlan.Parents[p];
                                foreach (MainDll.general.ClassPolygon poly in parent.Border.Polys)
                                {
                                    MPLF.CreateObjectLine(this.hMap, schema, excode, null, poly.Points, -1);
                                }
                                if (parent.IsMulty)
                                {
                                    foreach (MainDll.general.ClassContour contur in parent.Border.Contours)
                                    {
                                        MainDll.general.ClassPoint pn = new MainDll.general.ClassPoint(contur.Frame.Centre);
                                        SEMANTIC sem = new SEMANTIC(SemanticType.None, contur.Definition);
                                        // The title's `EDGE` runs from the centre to a point
                                        // offset by (0, 1) from it.
                                        MPLF.CreateObjectTitle(this.hMap, schema, 40105002, sem, new EDGE(pn.Coord, pn.PointInc(0.0, 1.0)));
                                    }
                                }
                                else
                                {
                                    MainDll.general.ClassPoint pn = new MainDll.general.ClassPoint(parent.Border.Frame.Centre);
                                    SEMANTIC sem = new SEMANTIC(SemanticType.None, parent.Number);
                                    MPLF.CreateObjectTitle(this.hMap, schema, 40105002, sem, new EDGE(pn.Coord, pn.PointInc(0.0, 1.0)));
                                }
                            }
                        }
                        // First pass over the draft: the context is cleared for all localisations
                        // and then set for lines. The two `mapSelectLocal` calls must stay in this
                        // order, since the later call decides what remains selected.
                        int selectContext = MapAccess.mapCreateSiteSelectContext(this.hMap, draftSite);
                        int iObject = MapAccess.mapCreateSiteObject(this.hMap, draftSite, KIND.IDDOUBLE2, 0);
                        try
                        {
                            MapAccess.mapSelectLocal(selectContext, OBJLOCAL.ALL, 0);
                            MapAccess.mapSelectLocal(selectContext, OBJLOCAL.LINE, 1);
                            SEEKTYPE s2 = SEEKTYPE.FIRST;
                            // Seeks with `FIRST` once and `NEXT` after that until 0 comes back.
                            // Each found object's raw record is read into a buffer sized by its
                            // record length and appended to the schema. The object returned by
                            // `mapPutObjectRecord` is freed straight away.
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, draftSite, iObject, selectContext, s2) != 0)
                            {
                                s2 = SEEKTYPE.NEXT;
                                byte[] buf = new byte[MapAccess.mapGetObjectRecordLength(iObject)];
                                MapAccess.mapGetObjectRecord(iObject, buf, buf.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, schema, buf, buf.Length, 0));
                            }
                        }
                        finally
                        {
                            // Released in finally so the iterator object and the select context
                            // are freed even if a copy throws.
                            MapAccess.mapFreeObject(iObject);
                            MapAccess.mapDeleteSelectContext(selectContext);
                        }
                        // Second pass: titles selected through the helper. Only those with code
                        // 40105002, the same code used for the parent labels above, are copied
                        // into the schema.
                        selectContext = MPLF.CreateSiteSelectContext(this.hMap, draftSite, OBJLOCAL.TITLE, "OPISANIE");
                        iObject = MapAccess.mapCreateSiteObject(this.hMap, draftSite, KIND.IDDOUBLE2, 0);
                        try
                        {
                            SEEKTYPE s = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, draftSite, iObject, selectContext, s) != 0)
                            {
                                s = SEEKTYPE.NEXT;
                                if (MapAccess.mapObjectExcode(iObject) == 40105002)
                                {
                                    byte[] buf = new byte[MapAccess.mapGetObjectRecordLength(iObject)];
                                    MapAccess.mapGetObjectRecord(iObject, buf, buf.Length);
                                    MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, schema, buf, buf.Length, 0));
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(iObject);
                            MapAccess.mapDeleteSelectContext(selectContext);
                        }
                    }
                    finally
                    {
                        // Runs whether copying succeeded or not, so the temporary draft site never
                        // stays attached and its files are removed.
                        MapAccess.mapCloseSiteForMap(this.hMap, draftSite);
                        MPLF.MapDeleteFile(MSF.TempPath, "draft");
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes a partly built schema so it does not stay on the map, then zeroes the
                // handle so the method returns false.
                if (schema != 0)
                {
                    MapAccess.mapCloseSiteForMap(this.hMap, schema);
                }
                schema = 0;
                MSF.WriteError("CreateSchemaTP", ex, false);
            }
            if (schema != 0)
            {
                // Passes null for the register list because this method never closed the map's
                // other sites.
                this.SetDraftsSetting(schema, "schema", null, VP.TEXTVISIBLE, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same reopen-or-build flow as the schema, with extra steps. The map's other sites are
        /// closed first and restored on failure. The new site is filled with a full copy of the
        /// draft unless schematic mode is chosen. It then gets objects from a stored SGP site, or,
        /// without one, points built from the geodesic list. Last come distance lines from survey
        /// points to projected border points.
        /// </summary>
        public bool CreateGeodesicTP(MainDll.TP_v07.ClassTP_v07 techPlan)
        {
            int geodesic = 0;
            // Holds what `MPLF.CloseSiteForMap` returns. After the close, every false-returning
            // exit passes it back to `MPLF.OpenSiteForMap`, and on success it goes to
            // `SetDraftsSetting`.
            object[] registerObjs = null;
            try
            {
                int res = 0;
                // Returning false on cancel happens before any site is closed, so nothing needs
                // restoring there.
                if (techPlan.GeodesicSpecified)
                {
                    DialogResult dr;
                    using (FrmSelectOp form = new FrmSelectOp(default(System.Drawing.Size), -1, "СГП"))
                    {
                        dr = form.ShowDialog();
                        if (dr == DialogResult.OK)
                        {
                            res = form.result;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // The other sites are closed before the geodesic site is opened or created.
                registerObjs = MPLF.CloseSiteForMap(this.hMap);
                string filename_sitG = Path.Combine(MSF.TempPath, "geodesic.sit");
                if (res == 1)
                {
                    if (techPlan.Geodesic.SaveFile(MSF.TempPath, 0))
                    {
                        geodesic = MapAccess.mapOpenSiteForMap(this.hMap, filename_sitG, 0);
                    }
                }
                if (geodesic == 0)
                {
                    // Reopens the closed sites before returning, because the close already
                    // happened.
                    if (this.enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(this.hMap, registerObjs);
                        return false;
                    }
                    // The draft is saved to temp here so `draft.sit` exists for the full-copy
                    // branch below.
                    if (!MSF.TP7.DraftSpecified || !MSF.TP7.Draft.SaveFile(MSF.TempPath, 0))
                    {
                        throw new Exception("Ошибка файлов \"Чертежа\"");
                    }
                    CREATESITE createSite = new CREATESITE
                    {
                        Length = Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = "geodesic",
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(this.hMap),
                        FirstMainParallel = 0.0,
                        SecondMainParallel = 0.0,
                        AxisMeridian = 0.0,
                        MainPointParallel = 0.0
                    };
                    if (this.enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(this.hMap, registerObjs);
                        return false;
                    }
                    string rscFile = Path.Combine(MSF.TempPath, MSF.TP7.Draft.Rsc_Name);
                    if (!File.Exists(rscFile))
                    {
                        rscFile = Path.Combine(MapAccess.netGetMapPath(this.hMap), MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap)));
                    }
                    // Returns 0 on failure, which is turned into an exception.
                    geodesic = MapAccess.mapCreateAndAppendSite(this.hMap, filename_sitG, rscFile, ref createSite);
                    if (geodesic == 0)
                    {
                        throw new Exception("Ошибка создания \"СГП\"");
                    }
                    // Defaults to `No` (full mode). The question is asked only when the `SCHEMA`
                    // setting converts to 1, and its default button is `No`.
                    DialogResult dr = DialogResult.No;
                    if (MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1)
                    {
                        dr = MessageBox.Show("Отобразить объект схематично?\nДа - схематично; \nНет - полностью; \n", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    }

                    // Full mode copies every object the fresh context finds in `draft.sit`. Unlike
                    // the schema's line pass, no `mapSelectLocal` restriction is applied.
                    if (dr == DialogResult.No)
                    {
                        int draftSite = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                        if (draftSite == 0)
                        {
                            throw new Exception("Ошибка \"Чертежа\"");
                        }
                        try
                        {
                            int selectContext = MapAccess.mapCreateSiteSelectContext(this.hMap, draftSite);
                            int iObject = MapAccess.mapCreateSiteObject(this.hMap, draftSite, KIND.IDDOUBLE2, 0);
                            try
                            {
                                SEEKTYPE s = SEEKTYPE.FIRST;
                                while (MapAccess.mapSeekSiteSelectObject(this.hMap, draftSite, iObject, selectContext, s) != 0)
                                {
                                    s = SEEKTYPE.NEXT;
                                    byte[] buf = new byte[MapAccess.mapGetObjectRecordLength(iObject)];
                                    MapAccess.mapGetObjectRecord(iObject, buf, buf.Length);
                                    MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, geodesic, buf, buf.Length, 0));
                                }
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(iObject);
                                MapAccess.mapDeleteSelectContext(selectContext);
                            }
                        }
                        finally
                        {
                            MapAccess.mapCloseSiteForMap(this.hMap, draftSite);
                            MPLF.MapDeleteFile(MSF.TempPath, "draft");
                            draftSite = 0;
                        }
                    }
                    // The SGP map is saved into its own subfolder, created if missing, and its
                    // site file is named after `SGP.Type`.
                    string path = Path.Combine(MSF.TempPath, "SGP");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // A stored SGP map takes precedence. Only when it is absent or fails to save
                    // are points built from `Geodesics`. If neither exists, no point objects are
                    // added.
                    if (techPlan.SGPSpecified && techPlan.SGP.SaveFile(path, 0))
                    {
                        string filename_sitSGP = Path.Combine(path, techPlan.SGP.Type + ".sit");
                        int sgpSite = MapAccess.mapOpenSiteForMap(this.hMap, filename_sitSGP, 0);
                        if (sgpSite == 0)
                        {
                            throw new Exception("Ошибка \"Карты ГП\"");
                        }
                        try
                        {
                            // Same copy loop as for the draft: every object found in the SGP site
                            // is appended to the geodesic site as a raw record.
                            int selectContext = MapAccess.mapCreateSiteSelectContext(this.hMap, sgpSite);
                            int iObject = MapAccess.mapCreateSiteObject(this.hMap, sgpSite, KIND.IDDOUBLE2, 0);
                            try
                            {
                                SEEKTYPE s = SEEKTYPE.FIRST;
                                while (MapAccess.mapSeekSiteSelectObject(this.hMap, sgpSite, iObject, selectContext, s) != 0)
                                {
                                    s = SEEKTYPE.NEXT;
                                    byte[] buf = new byte[MapAccess.mapGetObjectRecordLength(iObject)];
                                    MapAccess.mapGetObjectRecord(iObject, buf, buf.Length);
                                    MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, geodesic, buf, buf.Length, 0));
                                }
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(iObject);
                                MapAccess.mapDeleteSelectContext(selectContext);
                            }
                        }
                        finally
                        {
                            MapAccess.mapCloseSiteForMap(this.hMap, sgpSite);
                            // Deletes the temporary SGP files by type name once their objects have
                            // been copied.
                            MPLF.MapDeleteFile(path, techPlan.SGP.Type);
                        }
                    }
                    else if (techPlan.Geodesics != null)
                    {
                        // Holds the previous point in the list. It starts empty, so the first
                        // point gets no connecting line. N points therefore give N-1 lines of code
                        // 40220, joined in list order.
                        DOUBLEPOINT ord = new DOUBLEPOINT();
                        foreach (MainDll.general.ClassGeodesic geod in techPlan.Geodesics)
                        {
                            int iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 0);
                            try
                            {
                                // A non-strong point gets 40110. A strong point gets 40120 if its
                                // name contains "ОМЗ", otherwise 40130.
                                int excode = geod.Strong ? (geod.PName.Contains("ОМЗ") ? 40120 : 40130) : 40110;
                                MapAccess.mapRegisterObject(iObject, excode, OBJLOCAL.POINT);
                                // The point name is stored as semantic 9 with a 255 limit. The
                                // title below repeats it.
                                MapAccess.mapAppendSemantic(iObject, 9, geod.PName, 255);
                                MapAccess.mapAppendPointPlane(iObject, geod.Ord.X, geod.Ord.Y, 0);
                                MapAccess.mapCommitObject(iObject);
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(iObject);
                            }
                            // The label is a separate title object created with last argument 1.
                            // It spans from offset (3, 3) to (3, 4) from the point and is centred
                            // both ways.
                            iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 1);
                            try
                            {
                                MapAccess.mapAppendSemantic(iObject, 9, geod.PName, 255);
                                MapAccess.mapRegisterObject(iObject, 40101003, OBJLOCAL.TITLE);
                                MapAccess.mapAppendPointPlane(iObject, geod.Ord.PointInc(3.0, 3.0).X, geod.Ord.PointInc(3.0, 3.0).Y, 0);
                                MapAccess.mapAppendPointPlane(iObject, geod.Ord.PointInc(3.0, 4.0).X, geod.Ord.PointInc(3.0, 4.0).Y, 0);
                                MapAccess.netPutText(iObject, geod.PName, 0);
                                MapAccess.mapPutTextHorizontalAlign(iObject, FA.CENTER, 0);
                                MapAccess.mapPutTextVerticalAlign(iObject, FA.MIDDLE, 0);
                                MapAccess.mapCommitObject(iObject);
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(iObject);
                            }
                            if (!ord.Empty)
                            {
                                iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 0);
                                try
                                {
                                    MapAccess.mapRegisterObject(iObject, 40220, OBJLOCAL.LINE);
                                    MapAccess.mapAppendPointPlane(iObject, ord.X, ord.Y, 0);
                                    MapAccess.mapAppendPointPlane(iObject, geod.Ord.X, geod.Ord.Y, 0);
                                    MapAccess.mapCommitObject(iObject);
                                }
                                finally
                                {
                                    MapAccess.mapFreeObject(iObject);
                                }
                            }
                            // Updated after drawing, so the next point connects back to this one.
                            ord = geod.Ord;
                        }
                    }

                    List<EDGE> lengths = new List<EDGE>();
                    EDGE min = new EDGE();
                    // 100000.0 marks that no distance has been found yet, and the checks below use
                    // it to tell whether any candidate was measured. A distance of 100000 or more
                    // never becomes the minimum.
                    double minL = 100000.0;
                    if (techPlan.Geodesics != null)
                    {
                        foreach (MainDll.general.ClassGeodesic geod in techPlan.Geodesics)
                        {
                            // Only survey points are measured, and only against border points of
                            // type `Projected` across every contour polygon of every object
                            // border.
                            if (geod.Survey)
                            {
                                DOUBLEPOINT gord = geod.Ord;
                                if (techPlan.ObjectBorders.Count != 0)
                                {
                                    foreach (MainDll.general.ClassBorder border in techPlan.ObjectBorders)
                                    {
                                        foreach (MainDll.general.ClassContour contur in border.Contours)
                                        {
                                            foreach (MainDll.general.ClassPolygon polygon in contur.Polygons)
                                            {
                                                foreach (MainDll.general.ClassPoint point in polygon.Points)
                                                {
                                                    if (point.Type == PointType.Projected)
                                                    {
                                                        // The geodesic point is `point1` and the border
                                                        // point is `point2`. The later code places the
                                                        // marker and the distance label at `point2`.
                                                        EDGE e = new EDGE(gord, point.Coord);
                                                        // Strict less-than keeps the first edge found when
                                                        // lengths tie. For lengths 12.5, 8.3 and 8.3, `minL`
                                                        // ends at 8.3 and `min` is the first 8.3 edge.
                                                        if (e.Lenght < minL)
                                                        {
                                                            minL = e.Lenght;
                                                            min = e;
                                                        }
                                                        // In full mode every measured edge is kept. In
                                                        // schematic mode only the shortest is added, just
                                                        // below. When the question was never asked, `dr` is
                                                        // `No`, so full mode applies.
                                                        if (dr == DialogResult.No)
                                                        {
                                                            lengths.Add(e);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Schematic mode draws only the shortest edge, plus a 40063000 point at its
                    // border-point end, once an edge was measured.
                    if (dr == DialogResult.Yes && minL != 100000.0)
                    {
                        // Added to the same list so the drawing loop below renders it like the
                        // full-mode edges.
                        lengths.Add(min);
                        int iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 1);
                        try
                        {
                            DOUBLEPOINT alt = min.point2;
                            MapAccess.mapRegisterObject(iObject, 40063000, OBJLOCAL.POINT);
                            MapAccess.mapAppendPointPlane(iObject, alt.X, alt.Y, 0);
                            MapAccess.mapCommitObject(iObject);
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(iObject);
                        }
                    }
                    // Each collected edge becomes a two-point line of code 40230, from the
                    // geodesic point to the border point.
                    if (lengths.Count > 0)
                    {
                        foreach (EDGE line in lengths)
                        {
                            int iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 0);
                            try
                            {
                                MapAccess.mapRegisterObject(iObject, 40230, OBJLOCAL.LINE);
                                MapAccess.mapAppendPointPlane(iObject, line.point1.X, line.point1.Y, 0);
                                MapAccess.mapAppendPointPlane(iObject, line.point2.X, line.point2.Y, 0);
                                MapAccess.mapCommitObject(iObject);
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(iObject);
                            }
                        }
                    }
                    // Runs in both modes whenever any distance was measured. It labels only the
                    // shortest one.
                    if (minL != 100000.0)
                    {
                        int iObject = MapAccess.mapCreateSiteObject(this.hMap, geodesic, KIND.IDDOUBLE2, 1);
                        try
                        {
                            DOUBLEPOINT alt = min.point2;
                            // Formatted with two decimals in the current culture, so 8.3 becomes
                            // "8.30". The text is placed from (+2, +2) to (+2, +3) beside the
                            // border point.
                            MapAccess.mapAppendSemantic(iObject, 9, minL.ToString("F2"), 255);
                            MapAccess.mapRegisterObject(iObject, 40105002, OBJLOCAL.TITLE);
                            MapAccess.mapAppendPointPlane(iObject, alt.X + 2.0, alt.Y + 2.0, 0);
                            MapAccess.mapAppendPointPlane(iObject, alt.X + 2.0, alt.Y + 3.0, 0);
                            MapAccess.netPutText(iObject, minL.ToString("F2"), 0);
                            MapAccess.mapPutTextHorizontalAlign(iObject, FA.CENTER, 0);
                            MapAccess.mapPutTextVerticalAlign(iObject, FA.MIDDLE, 0);
                            MapAccess.mapCommitObject(iObject);
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(iObject);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes a partly built geodesic site, zeroes the handle so false is returned, and
                // reopens the sites closed earlier.
                if (geodesic != 0)
                {
                    MapAccess.mapCloseSiteForMap(this.hMap, geodesic);
                }
                geodesic = 0;
                MPLF.OpenSiteForMap(this.hMap, registerObjs);
                MSF.WriteError("CreateGeodesicTP", ex, false);
            }
            if (geodesic != 0)
            {
                // On success the closed-site list is handed to `SetDraftsSetting` instead of being
                // reopened here.
                this.SetDraftsSetting(geodesic, "geodesic", registerObjs, VP.TEXTVISIBLE, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the draft for `b`. The dialog offers to reopen a stored draft, to edit through
        /// `CreateDraftTP_v06` without creating a site, or to generate a new site. A generated site
        /// gets titles, points, contours and edges, each with an object code chosen from its type.
        /// </summary>
        public bool CreateDraftTP_B(MainDll.TP.ClassOKSDraft b)
        {
            int draft = 0;
            object[] registerObjs = null;
            CreateDraftTP_v06 draftB = null;
            try
            {
                MainDll.general.ClassMap map = b.Draft;
                int type = 0;
                // Defaults used when the dialog does not set them. They are overwritten on OK.
                int scale = 500;
                int PaperSize = 0;
                int PaperOrientation = 0;
                // Created before the dialog because both the edit option and the generate branch
                // depend on it.
                draftB = new CreateDraftTP_v06(b);
                DFrame frame = b.Frame;
                // The frame size is scaled by 1200 and rounded, so a frame of 0.21 × 0.297 gives
                // 252 × 356.
                Size szImg = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
                int res = 0;
                // Tells the dialog what is stored: 0 for no draft, 1 for a stored draft, 2 for a
                // stored draft whose parent border changed.
                if ((map != null) && (!map.Empty))
                {
                    if (b.Parent.IsChangeBorder)
                    {
                        res = 2; //редактирование
                    }
                    else
                    {
                        res = 1; //открытие
                    }
                }
                using (FrmSelectOp form = new FrmSelectOp(szImg, res, "Чертеж"))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        type = form.result;
                        scale = form.scale;
                        PaperSize = (int)form.paperSize;
                        PaperOrientation = (int)form.paperOrientation;
                    }
                    else
                    {
                        return false;
                    }
                }
                // Option 2 regenerates the drawing data at the chosen scale, writes the point
                // types back into `b` and saves the parent. It returns false even though no error
                // occurred, because no site is opened. This happens before any site is closed, so
                // nothing needs restoring.
                if (type == 2 && draftB != null)
                {
                    draftB.Create(scale);
                    b.SetPointType(draftB.PointNT);
                    b.Parent.Save();
                    return false;
                }
                // Other sites are closed only once a site will actually be opened or created.
                registerObjs = MPLF.CloseSiteForMap(this.hMap);

                string filename_sitF = Path.Combine(MSF.TempPath, "draft.sit");
                // Built by joining the map path and the resource name directly, without
                // `Path.Combine`.
                string RscFile = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));
                // Option 1 reopens the stored draft. If saving or opening fails, `draft` stays 0
                // and the generate branch runs.
                if (type == 1)
                {
                    if (map.SaveFile(MSF.TempPath, 0))
                    {
                        draft = MapAccess.mapOpenSiteForMap(this.hMap, filename_sitF, 0);
                    }
                }
                if (draft == 0)
                {
                    if (this.enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(this.hMap, registerObjs);
                        return false;
                    }
                    // Must run before the lists are read, because `Create` fills the point, edge,
                    // square and title data at the chosen scale.
                    draftB.Create(scale);
                    List<PointDraft> listP = new List<PointDraft>(draftB.PointNT.Values);
                    List<EdgeDraft> listL = draftB.ListEdge;
                    List<SquareDraft> listS = draftB.ListSquare;
                    List<TitleDraft> listT = draftB.ListTitle;
                    // The map name records scale, paper size and orientation; for example 500, 0
                    // and 0 give "500_0_0".
                    CREATESITE createSite = new CREATESITE
                    {
                        Length = Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = string.Format("{0}_{1}_{2}", scale, PaperSize, PaperOrientation),
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(this.hMap),
                        FirstMainParallel = 0.0,
                        SecondMainParallel = 0.0,
                        AxisMeridian = 0.0,
                        MainPointParallel = 0.0
                    };
                    if (this.enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(this.hMap, registerObjs);
                        return false;
                    }
                    draft = MapAccess.mapCreateAndAppendSite(this.hMap, filename_sitF, RscFile, ref createSite);
                    if (draft == 0)
                    {
                        throw new Exception("Ошибка создания \"Чертежа\"");
                    }
                    // Title codes: `Exist` gives 40105002, `Projected` gives 40105001, and any
                    // other type gives 40105004.
                    for (int i = 0; i < listT.Count; i++)
                    {
                        ExistenceType tip = listT[i].TitleType;
                        EDGE line = listT[i].LineTitle;
                        string def = listT[i].Definition;
                        int exT = 40105004;
                        if (tip == ExistenceType.Exist)
                        {
                            exT = 40105002;
                        }
                        if (tip == ExistenceType.Projected)
                        {
                            exT = 40105001;
                        }
                        SEMANTIC sem = new SEMANTIC(SemanticType.None, def);
                        MPLF.CreateObjectTitle(this.hMap, draft, exT, sem, line);
                    }
                    // Each point gets a point object (`Exist` 40102002, `Projected` 40102001,
                    // otherwise 40102003). It then gets a label title at `DefPoint` with the same
                    // semantic (`Exist` or `Change` 40104002, `Projected` 40101003, otherwise
                    // 40104001).
                    for (int i = 0; i < listP.Count; i++)
                    {
                        string def = listP[i].Definition;
                        DOUBLEPOINT pn = listP[i].Point;
                        DOUBLEPOINT alt = listP[i].DefPoint;
                        PointType tip = listP[i].Type;
                        int exL = 40102003;
                        if (tip == PointType.Exist)
                        {
                            exL = 40102002;
                        }
                        if (tip == PointType.Projected)
                        {
                            exL = 40102001;
                        }
                        SEMANTIC sem = new SEMANTIC(SemanticType.None, def);
                        MPLF.CreateObjectPoint(this.hMap, draft, exL, sem, pn, -1);
                        exL = 40104001;
                        if (tip == PointType.Exist || tip == PointType.Change)
                        {
                            exL = 40104002;
                        }
                        if (tip == PointType.Projected)
                        {
                            exL = 40101003;
                        }
                        // A zero-length edge: both ends are the label point.
                        EDGE line = new EDGE(alt, alt);
                        MPLF.CreateObjectTitle(this.hMap, draft, exL, sem, line);
                    }
                    // Squares without a contour or of type `Solid` are skipped. For the rest only
                    // the first polygon of the contour is drawn. The type mapping matches the edge
                    // loop below, and unlisted types fall back to 40103003.
                    for (int i = 0; i < listS.Count; i++)
                    {
                        if (listS[i].Contour != null)
                        {
                            EdgeType tipS = listS[i].Type;
                            if (tipS != EdgeType.Solid)
                            {
                                int exS = 40103003;
                                switch (tipS)
                                {
                                    case EdgeType.Exist:
                                        exS = 40103002;
                                        break;
                                    case EdgeType.AxisRoad:
                                        exS = 40103005;
                                        break;
                                    case EdgeType.BorderRoad:
                                        exS = 40103006;
                                        break;
                                    case EdgeType.Projected:
                                        exS = 40103001;
                                        break;
                                    case EdgeType.ProjAxisRoad:
                                        exS = 40103007;
                                        break;
                                    case EdgeType.ProjBorderRoad:
                                        exS = 40103008;
                                        break;
                                }
                                MPLF.CreateObjectLine(this.hMap, draft, exS, null, listS[i].Contour.Polygons[0].Points, -1);
                            }
                        }
                    }
                    // Same type-to-code mapping as for squares. `Solid` edges are not drawn.
                    for (int i = 0; i < listL.Count; i++)
                    {
                        EdgeType tipL = listL[i].Type;
                        if (tipL != EdgeType.Solid)
                        {
                            EDGE el = listL[i].Edge;
                            int exL = 40103003;

                            switch (tipL)
                            {
                                case EdgeType.Exist:
                                    exL = 40103002;
                                    break;
                                case EdgeType.AxisRoad:
                                    exL = 40103005;
                                    break;
                                case EdgeType.BorderRoad:
                                    exL = 40103006;
                                    break;
                                case EdgeType.Projected:
                                    exL = 40103001;
                                    break;
                                case EdgeType.ProjAxisRoad:
                                    exL = 40103007;
                                    break;
                                case EdgeType.ProjBorderRoad:
                                    exL = 40103008;
                                    break;
                            }
                            MPLF.CreateObjectLine(this.hMap, draft, exL, null, el.Points, -1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes a partly built draft, zeroes the handle so false is returned, reopens the
                // sites closed earlier and logs the error.
                if (draft != 0)
                {
                    MapAccess.mapCloseSiteForMap(this.hMap, draft);
                }
                draft = 0;
                MPLF.OpenSiteForMap(this.hMap, registerObjs);
                MSF.WriteError("CreateDraftTP", ex, false);
            }
            if (draft != 0)
            {
                // The generator is passed along with the site and the closed-site list.
                this.SetDraftsSetting(draft, "draft", registerObjs, VP.TEXTVISIBLE, draftB);
                return true;
            }
            return false;
        }
    }
}
