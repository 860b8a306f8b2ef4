/*
 * Builds drawing layers (sites) on the host map this.hMap, either by reopening a saved layer from
 * MSF.TempPath or by creating a new large-scale site that takes the host map's scale and resource
 * file and filling it with objects. CreateSchemaTP_B draws parent parcel borders and titles and
 * copies lines and matching titles from the saved draft. CreateGeodesicTP_B copies the draft or
 * draws nothing from it, copies the SGP map or draws individual signs, then adds edges from survey
 * signs to P-type border points. CreateDraftZone computes a DraftKP and writes its titles, points
 * and edges. In all three methods a failure is thrown, caught and logged with MSF.WriteError after
 * any opened sites are closed, and a non-zero site is then passed to SetDraftsSetting under its
 * layer name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;
using MainDll.KP;
using MainDll.TP;

namespace IxroTor {
    /// <summary>
    /// Реализация IAppComHelper для панорамы
    /// </summary>
    public partial class PanAppComHelper : IAppComHelper {
        /// <summary>
        /// Создание "Схема"
        /// </summary>
        /// <returns></returns>
        public bool CreateSchemaTP_B(ClassOKSDraft b) {
            // Builds or reopens the "schema" layer on the host map. The local site is the new
            // schema site, and this.hMap stays the host map used for every MapAccess call. Returns
            // true only when a schema site is open and registered.
            int site = 0; //id карты
            int draftSite = 0; //id контекста

            try {
                ClassMap schemaMap = b.Schema;
                int resultSchema = 0;
                // The choice dialog appears only when a non-empty schema was saved before, and
                // cancelling it returns false. Without a saved schema, resultSchema stays 0 and
                // the schema is always rebuilt.
                if (schemaMap != null&&!schemaMap.Empty) {
                    using (FrmSelectOp fSchema = new FrmSelectOp(new Size(), -1,"Схема")) {
                        if (fSchema.ShowDialog() == DialogResult.OK) {
                            resultSchema = fSchema.result;
                        }
                        else return false;
                    }
                }
                
                string pathSchemaMap = Path.Combine(MSF.TempPath, "schema.sit");//место расположения Чертежа
                // The resource path is the host map's path concatenated with the name of the
                // resource the host map uses, so the new site is created with the same resource as
                // the host.
                string rscFile = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));//RSC для Схемы
                // Value 1 from the dialog reuses the saved layer. If saving or opening it fails,
                // site stays 0 and the code below rebuilds the schema instead.
                if (resultSchema == 1) { 
                    // SaveFile writes the saved schema into MSF.TempPath, and the file opened next
                    // is schema.sit in that directory.
                    if (schemaMap.SaveFile(MSF.TempPath)) {
                        site = MapAccess.mapOpenSiteForMap(this.hMap, pathSchemaMap, 0);
                    }
                }
                if (site == 0) { 
                    // Returns false without logging when enginer.X509Cert is null. Nothing has
                    // been opened at this point, so nothing needs closing.
                    if (enginer.X509Cert == null) { return false; }
                    // Rebuilding needs the draft. A missing or unsavable draft throws, and the
                    // catch block logs it and makes the method return false.
                    if (!b.DraftSpecified || !b.Draft.SaveFile(MSF.TempPath)) { throw new Exception("Ошибка файлов \"Чертежа\""); }
                    // The draft is the source of the boundary lines and parcel labels copied
                    // below. Its site handle is kept in draftSite so the catch block can close it.
                    draftSite = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                    if (draftSite == 0) { throw new Exception("Ошибка открытия \"Чертежа\""); }
                    // CREATESITE is passed by ref to the native call, so Length holds the
                    // marshalled struct size. The projection fields are zeroed and Scale copies
                    // the host map scale.
                    CREATESITE siteData = new CREATESITE();
                    siteData.Length = Marshal.SizeOf(typeof(CREATESITE));
                    siteData.MapName = "schema";
                    siteData.MapType = MAPTYPE.LARGESCALE;
                    siteData.MaterialProjection = 0;
                    siteData.Scale = MapAccess.mapGetMapScale(this.hMap);
                    siteData.FirstMainParallel = 0;
                    siteData.SecondMainParallel = 0;
                    siteData.AxisMeridian = 0;
                    siteData.MainPointParallel = 0;
                    if (enginer.X509Cert == null) { return false; }
                    // Creates schema.sit with the host's resource and appends it to the host map.
                    // A result of 0 means failure and throws.
                    site = MapAccess.mapCreateAndAppendSite(this.hMap, pathSchemaMap, rscFile, ref siteData);
                    if (site == 0) { throw new Exception("Ошибка создания \"Схемы\""); }
                    // Uses line code 40103009 when mapRscObjectCode returns non-zero for it in the
                    // host resource, otherwise falls back to 40103001.
                    int lineCode = MapAccess.mapRscObjectCode(this.hMap, 40103009, OBJLOCAL.LINE) == 0 ? 40103001 : 40103009;
                    // For each parent number, every polygon of that parent's border is drawn as a
                    // line. Titles of code 40105002 follow: one per contour at its centre of mass
                    // for IsMulty parents, carrying the contour Definition, or else one at the
                    // border frame centre carrying the parcel number.
                    if (b.ParentCadastralNumbersSpecified) {
                        foreach (string item in b.ParentCadastralNumbers) {
                            ClassCadastral parent = b.Parent.GetParentByNumber(item);
                            foreach (ClassPolygon poly in parent.Border.Polys)
                                MPLF.CreateObjectLine(this.hMap, site, lineCode, null, poly.Points, -1);
                            if (parent.IsMulty) {
                                foreach (ClassContour contur in parent.Contours) {
                                    ClassPoint centreConturParent = new ClassPoint(contur.CentreMass());
                                    SEMANTIC semantic = new SEMANTIC(SemanticType.CKOU_OU, contur.Definition);
                                    // The title is placed on the edge from the centre to
                                    // centreConturParent.PointInc(0, 1).
                                    MPLF.CreateObjectTitle(this.hMap, site, 40105002, semantic, new EDGE(centreConturParent.Coord, centreConturParent.PointInc(0, 1)));
                                }
                            } else {
                                ClassPoint centreParent = new ClassPoint(parent.Border.Frame.Centre);
                                SEMANTIC semantic = new SEMANTIC(SemanticType.CKOU_OU, parent.Number);
                                MPLF.CreateObjectTitle(this.hMap, site, 40105002, semantic, new EDGE(centreParent.Coord, centreParent.PointInc(0, 1)));
                            }
                        }
                    }
                    // First pass over the draft: the context's localisation filter is cleared with
                    // ALL set to 0 and then LINE is enabled. Each matching object's record is
                    // copied into the schema site.
                    int ctxLine = MapAccess.mapCreateSiteSelectContext(this.hMap, draftSite);
                    // obj is one reusable handle that each seek refills. It and the context are
                    // released in finally, even when copying throws.
                    int obj = MapAccess.mapCreateSiteObject(this.hMap, draftSite, KIND.IDDOUBLE2, 0);
                    try {
                        MapAccess.mapSelectLocal(ctxLine, OBJLOCAL.ALL, 0);
                        MapAccess.mapSelectLocal(ctxLine, OBJLOCAL.LINE, 1);
                        SEEKTYPE flag = SEEKTYPE.FIRST;
                        // Seeks with FIRST once, then NEXT, until the seek returns 0.
                        while (MapAccess.mapSeekSiteSelectObject(this.hMap, draftSite, obj, ctxLine, flag) != 0) {
                            flag = SEEKTYPE.NEXT;
                            // The buffer is sized from the current object's record length.
                            // mapPutObjectRecord builds the object in the schema site from those
                            // bytes, and the handle it returns is freed at once.
                            byte[] recObj = new byte[MapAccess.mapGetObjectRecordLength(obj)];
                            MapAccess.mapGetObjectRecord(obj, recObj, recObj.Length);
                            MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, site, recObj, recObj.Length, 0));
                        }
                    }
                    finally {
                        MapAccess.mapFreeObject(obj); MapAccess.mapDeleteSelectContext(ctxLine);
                    }
                    // Second pass: titles are selected through MPLF.CreateSiteSelectContext with
                    // "OPISANIE", and only those with external code 40105002 are copied. That is
                    // the same code used for the parent titles above.
                    ctxLine = MPLF.CreateSiteSelectContext(this.hMap, draftSite, OBJLOCAL.TITLE, "OPISANIE");
                    obj = MapAccess.mapCreateSiteObject(this.hMap, draftSite, KIND.IDDOUBLE2, 0);
                    try {
                        SEEKTYPE flag = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSiteSelectObject(this.hMap, draftSite, obj, ctxLine, flag) != 0) {
                            flag = SEEKTYPE.NEXT;
                            if (MapAccess.mapObjectExcode(obj) == 40105002) {
                                byte[] recObj = new byte[MapAccess.mapGetObjectRecordLength(obj)];
                                MapAccess.mapGetObjectRecord(obj, recObj, recObj.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, site, recObj, recObj.Length, 0));
                            }
                        }
                    }
                    finally {
                        MapAccess.mapFreeObject(obj); MapAccess.mapDeleteSelectContext(ctxLine);
                    }
                    // The draft was only a source, so it is closed and its temporary file removed.
                    // The schema site stays open for SetDraftsSetting.
                    MapAccess.mapCloseSiteForMap(this.hMap, draftSite);
                    MPLF.MapDeleteFile(MSF.TempPath, "draft");
                }
            }
            catch (Exception exc) {
                // Closes whatever was opened before the failure and zeros the handles, so the code
                // below returns false.
                if (site != 0) { MapAccess.mapCloseSiteForMap(this.hMap, site); }; site = 0;
                if (draftSite != 0) { MapAccess.mapCloseSiteForMap(this.hMap, draftSite); }; draftSite = 0;
                MSF.WriteError("CreateSchemaTP", exc);
            }
            // The open schema site goes to SetDraftsSetting under the name "schema", with null
            // open-site parameters and a CreateDraftTP_v06 built from b.
            if (site != 0) { this.SetDraftsSetting(site, "schema", null, VP.KPT, new CreateDraftTP_v06(b)); return true; }
            return false;
        }
        /// <summary>
        /// Создание СГП
        /// </summary>
        /// <returns></returns>
        public bool CreateGeodesicTP_B(ClassOKSDraft build) {
            int site = 0; // id карты
            int sgpSite = 0; //id контекста
            int drContext = 0; //id контекста чертежа
            // Holds the result of MPLF.CloseSiteForMap. It is passed back to MPLF.OpenSiteForMap
            // on the null-certificate exit and in the catch block, and to SetDraftsSetting on
            // success.
            object[] paramOpenSite = null; // Параметры для отражения открытых карт

            try {
                ClassMap geodesicMap = build.Geodesic;
                int resultGeodesic = 0;
                // As in CreateSchemaTP_B, the dialog appears only for a non-empty saved map.
                // Cancelling returns false before any site is closed.
                if (geodesicMap != null && !geodesicMap.Empty) {
                    using (FrmSelectOp fGeodesic = new FrmSelectOp(new Size(), -1,"СГП")) {
                        if (fGeodesic.ShowDialog() == DialogResult.OK) {
                            resultGeodesic = fGeodesic.result;
                        }
                        else return false;
                    }
                }
                // This call runs after the dialog, so a cancel leaves the map's sites as they
                // were.
                paramOpenSite = MPLF.CloseSiteForMap(this.hMap);
                string pathGeodesicMap = Path.Combine(MSF.TempPath, "geodesic.sit");//место расположения СГП
                string rscFile = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));//RSC для СГП
                // Reuse path: if saving or opening geodesic.sit fails, site stays 0 and the layer
                // is rebuilt below.
                if (resultGeodesic == 1) { 
                    if (geodesicMap.SaveFile(MSF.TempPath)) {
                        site = MapAccess.mapOpenSiteForMap(this.hMap, pathGeodesicMap, 0);
                    }
                }
                
                if (site == 0) { 
                    // Reopens the sites taken by MPLF.CloseSiteForMap before returning false.
                    if (enginer.X509Cert == null) { MPLF.OpenSiteForMap(this.hMap, paramOpenSite); return false; }
                    DialogResult msgResult = DialogResult.No;
                    // The schematic-or-full question is asked only when the SCHEMA setting
                    // converts to 1. Otherwise msgResult stays No and the full layer is built. No
                    // (Button2) is the default button.
                    if (MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1) {
                        msgResult = MessageBox.Show("Отобразить объект схематично?\nДа - схематично; \nНет - полностью; \n", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    }
                    // Full mode needs the draft, which is saved and opened as drContext so its
                    // objects can be copied below. Schematic mode never touches the draft.
                    if (msgResult == DialogResult.No) {
                        if (!build.DraftSpecified || !build.Draft.SaveFile(MSF.TempPath)) { throw new Exception("Ошибка файлов \"Чертежа\""); }
                        drContext = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                        if (drContext == 0) { throw new Exception("Ошибка открытия \"Чертежа\""); }
                    }

                    CREATESITE siteData = new CREATESITE() {
                        Length = Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = "geodesic",
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(this.hMap),
                        FirstMainParallel = 0,
                        SecondMainParallel = 0,
                        AxisMeridian = 0,
                        MainPointParallel = 0
                    };
                    // The geodesic site gets the same creation parameters as the schema site
                    // except for its name.
                    site = MapAccess.mapCreateAndAppendSite(this.hMap, pathGeodesicMap, rscFile, ref siteData);
                    if (site == 0) { throw new Exception("Ошибка создания \"СГП\""); }
                    if (msgResult == DialogResult.No) {
                        // No mapSelectLocal call narrows this context, unlike the line filter in
                        // CreateSchemaTP_B. Whatever it selects is copied record by record into
                        // the new site.
                        int ctxLine = MapAccess.mapCreateSiteSelectContext(this.hMap, drContext);
                        int obj = MapAccess.mapCreateSiteObject(this.hMap, drContext, KIND.IDDOUBLE2, 0);
                        try {
                            SEEKTYPE flag = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, drContext, obj, ctxLine, flag) != 0) {
                                flag = SEEKTYPE.NEXT;
                                byte[] recObj = new byte[MapAccess.mapGetObjectRecordLength(obj)];
                                MapAccess.mapGetObjectRecord(obj, recObj, recObj.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, site, recObj, recObj.Length, 0));
                            }
                        }
                        finally {
                            MapAccess.mapFreeObject(obj); MapAccess.mapDeleteSelectContext(ctxLine);
                        }
                        // drContext is zeroed after closing, so the catch block does not close it
                        // a second time.
                        MapAccess.mapCloseSiteForMap(this.hMap, drContext); drContext = 0;
                        MPLF.MapDeleteFile(MSF.TempPath, "draft");
                    }
                    // The SGP subfolder of MSF.TempPath is created if missing, because
                    // SGP.SaveFile writes into it.
                    string dir = Path.Combine(MSF.TempPath, "SGP");
                    if (!Directory.Exists(dir)) { Directory.CreateDirectory(dir); }
                    // A saved SGP map takes priority. Its file is SGP.Type plus ".sit", and every
                    // object it selects is copied into the new site. The individual Geodesics are
                    // drawn only when SGP is not specified or cannot be saved.
                    if (build.Parent.SGPSpecified&&build.Parent.SGP.SaveFile(dir)) { 
                        string pathFile = Path.Combine(dir, build.Parent.SGP.Type + ".sit");
                        sgpSite = MapAccess.mapOpenSiteForMap(this.hMap, pathFile, 0);
                        if (sgpSite == 0) { throw new Exception("Ошибка открытия \"Карты геодезической основы\""); }
                        int ctxLine = MapAccess.mapCreateSiteSelectContext(this.hMap, sgpSite);
                        int obj = MapAccess.mapCreateSiteObject(this.hMap, sgpSite, KIND.IDDOUBLE2, 0);
                        try {
                            SEEKTYPE flag = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, sgpSite, obj, ctxLine, flag) != 0) {
                                flag = SEEKTYPE.NEXT;
                                byte[] recObj = new byte[MapAccess.mapGetObjectRecordLength(obj)];
                                MapAccess.mapGetObjectRecord(obj, recObj, recObj.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, site, recObj, recObj.Length, 0));
                            }
                        }
                        finally {
                            MapAccess.mapFreeObject(obj); MapAccess.mapDeleteSelectContext(ctxLine);
                        }
                        // sgpSite is zeroed once closed so the catch block skips it. The temporary
                        // SGP file is then deleted.
                        MapAccess.mapCloseSiteForMap(this.hMap, sgpSite); sgpSite = 0;
                        build.Parent.SGP.DeleteFile(dir);
                    }
                    else if (build.Parent.GeodesicsSpecified) {
                        // point holds the previous sign's coordinates. It starts empty, so no
                        // connecting line is drawn for the first sign.
                        DOUBLEPOINT point = new DOUBLEPOINT();//Точка предыдущего знака
                        foreach (ClassGeodesic geod in build.Parent.Geodesics) {
                            int geodObj = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 0);
                            try {
                                // Sign code: 40110 when not Strong, and for Strong signs 40120 if
                                // PName contains "ОМЗ", otherwise 40130.
                                int bcode = geod.Strong ? geod.PName.Contains("ОМЗ") ? 40120 : 40130 : 40110;
                                MapAccess.mapRegisterObject(geodObj, bcode, OBJLOCAL.POINT);
                                // The sign name is stored as semantic 9 on both the point object
                                // and its title.
                                MapAccess.mapAppendSemantic(geodObj, 9, geod.PName, 255);
                                MapAccess.mapAppendPointPlane(geodObj, geod.Ord, 0);
                                MapAccess.mapCommitObject(geodObj);
                            }
                            finally {
                                MapAccess.mapFreeObject(geodObj);
                            }
                            // The title is created with last argument 1, where the point objects
                            // use 0. It is anchored on two points offset from the sign by
                            // PointInc(3, 3) and PointInc(3, 4), with centred text.
                            int titleObj = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 1);
                            try {
                                MapAccess.mapAppendSemantic(titleObj, 9, geod.PName, 255);
                                MapAccess.mapRegisterObject(titleObj, 40101003, OBJLOCAL.TITLE);
                                MapAccess.mapAppendPointPlane(titleObj, geod.Ord.PointInc(3, 3), 0);
                                MapAccess.mapAppendPointPlane(titleObj, geod.Ord.PointInc(3, 4), 0);
                                MapAccess.netPutText(titleObj, geod.PName, 0);
                                MapAccess.mapPutTextHorizontalAlign(titleObj, FA.CENTER, 0);
                                MapAccess.mapPutTextVerticalAlign(titleObj, FA.MIDDLE, 0);
                                MapAccess.mapCommitObject(titleObj);
                            }
                            finally {
                                MapAccess.mapFreeObject(titleObj);
                            }
                            // Consecutive signs in Geodesics order are joined by lines of code
                            // 40220. For example, signs A, B, C give lines A–B and B–C.
                            if (!point.Empty)
                            {
                                int objLine = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 0);
                                try
                                {
                                    MapAccess.mapRegisterObject(objLine, 40220, OBJLOCAL.LINE);
                                    MapAccess.mapAppendPointPlane(objLine, point, 0);
                                    MapAccess.mapAppendPointPlane(objLine, geod.Ord, 0);
                                    MapAccess.mapCommitObject(objLine);
                                }
                                finally
                                {
                                    MapAccess.mapFreeObject(objLine);
                                }
                            }
                            point = geod.Ord;
                        }
                    }
                    List<EDGE> listEdge = new List<EDGE>();
                    EDGE edgeForDraft = new EDGE();
                    // 100000 is a sentinel. It stays unchanged when no survey point and no P-type
                    // boundary point are found, and then the schematic edge and the length label are
                    // skipped. Edges of 100000 or longer are never chosen.
                    double minLength = 100000;
                    // Only Survey signs are paired with the P-type points of all polygons of all
                    // contours of the building border. Each pair becomes an EDGE from the sign to
                    // the border point.
                    if (build.Parent.GeodesicsSpecified) {
                        foreach (ClassGeodesic geod in build.Parent.Geodesics) {
                            if (geod.Survey) {
                                DOUBLEPOINT point = geod.Ord;//Точка геодезического пункта
                                if (build.BorderSpecified) {
                                    foreach (ClassContour contour in build.Border.Contours) {
                                        foreach (ClassPolygon polygon in contour.Polygons) {
                                            foreach (ClassPoint pPolygon in polygon.Points) {
                                                if (pPolygon.Type == PointType.P) {
                                                    //Для поиска кратчайшего расстояния между наблюдениями и ГП
                                                    EDGE newEdg = new EDGE(point, pPolygon.Coord);
                                                    // Strict < keeps the first of equal-length edges.
                                                    // For example, lengths 12.5, 8.3, 8.3 leave
                                                    // minLength 8.3 with the first 8.3 edge.
                                                    if (newEdg.Lenght < minLength) {
                                                        minLength = newEdg.Lenght;
                                                        edgeForDraft = newEdg;
                                                    }
                                                    //Для создания в карте только тех линий, которые нужны для отображения длин 
                                                    //связанных со СГП наблюдений
                                                    if (msgResult == DialogResult.No) { listEdge.Add(newEdg); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // In schematic mode only the shortest edge is drawn, with a point of code
                    // 40063000 at its boundary end (point2), once an edge was found.
                    if (msgResult == DialogResult.Yes && minLength != 100000) {
                        // In schematic mode listEdge is still empty before this Add, so only the
                        // shortest edge is drawn.
                        listEdge.Add(edgeForDraft);
                        int geodObj = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 1);
                        try {
                            DOUBLEPOINT point = edgeForDraft.point2;
                            MapAccess.mapRegisterObject(geodObj, 40063000, OBJLOCAL.POINT);
                            MapAccess.mapAppendPointPlane(geodObj, point.X, point.Y, 0);
                            MapAccess.mapCommitObject(geodObj);
                        }
                        finally {
                            MapAccess.mapFreeObject(geodObj);
                        }
                    }
                    // Each collected edge becomes a two-point line of code 40230. In full mode
                    // these are all survey-to-P edges; in schematic mode it is the single shortest
                    // one.
                    if (listEdge.Count > 0) {
                        foreach (EDGE edge in listEdge) {
                            int objGraphic = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 0);
                            try {
                                MapAccess.mapRegisterObject(objGraphic, 40230, OBJLOCAL.LINE);
                                MapAccess.mapAppendPointPlane(objGraphic, edge.point1, 0);
                                MapAccess.mapAppendPointPlane(objGraphic, edge.point2, 0);
                                MapAccess.mapCommitObject(objGraphic);
                            }
                            finally {
                                MapAccess.mapFreeObject(objGraphic);
                            }
                        }
                    }
                    // The shortest length is labelled in both modes as a title of code 40105002.
                    // Its text is formatted F2 in the current culture (8.3 becomes 8.30), and it
                    // is anchored 2 units along X and 2 to 3 units along Y from the edge's border
                    // end.
                    if (minLength != 100000) {
                        int geodObj = MapAccess.mapCreateSiteObject(this.hMap, site, KIND.IDDOUBLE2, 1);
                        try {
                            DOUBLEPOINT point = edgeForDraft.point2;
                            MapAccess.mapAppendSemantic(geodObj, 9, minLength.ToString("F2"), 255);
                            MapAccess.mapRegisterObject(geodObj, 40105002, OBJLOCAL.TITLE);
                            MapAccess.mapAppendPointPlane(geodObj, point.X+2, point.Y+2, 0);
                            MapAccess.mapAppendPointPlane(geodObj, point.X+2, point.Y+3, 0);
                            MapAccess.netPutText(geodObj, minLength.ToString("F2"), 0);
                            MapAccess.mapPutTextHorizontalAlign(geodObj, FA.CENTER, 0);
                            MapAccess.mapPutTextVerticalAlign(geodObj, FA.MIDDLE, 0);
                            MapAccess.mapCommitObject(geodObj);
                        }
                        finally {
                            MapAccess.mapFreeObject(geodObj);
                        }
                    }
                }
            }
            catch (Exception exc) {
                // Closes the SGP site, the new site and the draft, then reopens the sites closed
                // earlier before logging.
                if (sgpSite != 0) { MapAccess.mapCloseSiteForMap(this.hMap, sgpSite); }; sgpSite = 0;
                if (site != 0) { MapAccess.mapCloseSiteForMap(this.hMap, site); }; site = 0; 
                if (drContext != 0) { MapAccess.mapCloseSiteForMap(this.hMap, drContext); }; drContext = 0;
                MPLF.OpenSiteForMap(this.hMap, paramOpenSite);
                MSF.WriteError("CreateGeodesicTP", exc);
            }
            // Unlike the schema layer, paramOpenSite is handed to SetDraftsSetting here, and the
            // sites closed earlier are not reopened on success.
            if (site != 0) { this.SetDraftsSetting(site, "geodesic", paramOpenSite, VP.KPT, new CreateDraftTP_v06(build)); return true; }
            return false;
        }
        /// <summary>
        /// Создание ЧЗУ
        /// </summary>
        public bool CreateDraftZone(ClassZoneAndTerritory zone, ProgressBar progressBar) {
            int site = 0; //id карты
            // Declared outside try so the built DraftKP can be passed to SetDraftsSetting after
            // the catch.
            DraftKP draftZone = null;
            try {
                ClassMap draftMap = zone.Draft;
                int result = 0;
                int scalePlan = 500;
                int paperPlan = 0;
                int orientPlan = 0;
                draftZone = new DraftKP(zone);
                DFrame sizeZU;
                // Without Z_T there is no frame to size, so the method returns false before any
                // dialog is shown.
                if (draftZone.Z_T != null) { sizeZU = draftZone.Z_T.Border.Frame; }
                else return false;
                // The frame size times 1200 gives the pixel size passed to the dialog. For
                // example, a 0.25 × 0.1 frame gives 300 × 120.
                int wParticle = Convert.ToInt32(sizeZU.Width * 1200);//в пикселях
                int hParticle = Convert.ToInt32(sizeZU.Height * 1200);//в пикселях
                Size particleSize = new Size(wParticle, hParticle);
                int msgType = 0;
                // msgType passed to the dialog: 0 when no draft is saved, 1 when a saved draft
                // exists and the border is unchanged, 2 when it exists and Border.IsChange is set.
                if (draftMap != null && !draftMap.Empty) {
                    if (zone.Border.IsChange) {
                        msgType = 2;
                    }
                    else {
                        msgType = 1;
                    }
                }
                // Unlike the other two methods, this dialog is always shown, and on OK it also
                // supplies the scale, paper size and orientation.
                using (FrmSelectOp fDraftZU = new FrmSelectOp(particleSize, msgType, "Чертеж")) {
                    if (fDraftZU.ShowDialog() == DialogResult.OK) {
                        result = fDraftZU.result;
                        scalePlan = fDraftZU.scale;
                        paperPlan = (int)fDraftZU.paperSize;
                        orientPlan = (int)fDraftZU.paperOrientation;
                    }
                    else return false;
                }

                string pathDraftZU = Path.Combine(MSF.TempPath, "draft.sit");//место расположения ЧЗУ
                string rscFile = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));//RSC для ЧЗУ
                // Result 1 reopens the saved draft. Result 2 only recomputes the DraftKP, writes
                // its point types into zone, saves zone and returns false without a site. Any
                // other value, or a failed reopen, rebuilds the draft.
                if (result == 1) { 
                    if (draftMap.SaveFile(MSF.TempPath)) {
                        site = MapAccess.mapOpenSiteForMap(this.hMap, pathDraftZU, 0);
                    }
                } else if (result == 2) {
                    draftZone.CreateDraftZoneAndTerritory(scalePlan, progressBar);
                    zone.SetPointType(draftZone.PointNT);
                    zone.Save();
                    return false;
                }

                if (site == 0) { 
                    if (enginer.X509Cert == null) { return false; }
                    // CreateDraftZoneAndTerritory fills PointNT, ListEdge and ListTitle, which are
                    // read right after.
                    draftZone.CreateDraftZoneAndTerritory(scalePlan, progressBar);
                    List<PointDraft> listPoint = draftZone.PointNT.Values.ToList();
                    List<EdgeDraft> listEdge = draftZone.ListEdge;
                    List<TitleDraft> listTitle = draftZone.ListTitle;
                    CREATESITE siteData = new CREATESITE();
                    siteData.Length = Marshal.SizeOf(typeof(CREATESITE));
                    // The site name joins the chosen scale, paper and orientation. For example,
                    // 500, 0 and 1 give "500_0_1".
                    siteData.MapName = string.Format("{0}_{1}_{2}", scalePlan, paperPlan, orientPlan);
                    siteData.MapType = MAPTYPE.LARGESCALE;
                    siteData.MaterialProjection = 0;
                    siteData.Scale = MapAccess.mapGetMapScale(this.hMap);
                    siteData.FirstMainParallel = 0;
                    siteData.SecondMainParallel = 0;
                    siteData.AxisMeridian = 0;
                    siteData.MainPointParallel = 0;
                    if (enginer.X509Cert == null) { return false; }
                    site = MapAccess.mapCreateAndAppendSite(this.hMap, pathDraftZU, rscFile, ref siteData);
                    if (site == 0) { throw new Exception("Ошибка создания \"Чертежа\""); }
                    // The maximum counts one step per title, two per point (the point and its
                    // label) and one per edge.
                    progressBar.Minimum = progressBar.Value = 0;
                    progressBar.Maximum = listTitle.Count + listPoint.Count * 2 + listEdge.Count;
                    for (int j = 0; j < listTitle.Count; j++) {
                        //Запись подписей
                        ExistenceType titleType = listTitle[j].TitleType;
                        EDGE titleLine = listTitle[j].LineTitle;
                        string itemDefinition = listTitle[j].Definition;
                        // Title code is 40105004 by default, 40105002 for Земельный_участок and
                        // 40105001 for Пункт_ГГС_или_МГС.
                        int exCode = 40105004;
                        if (titleType == ExistenceType.Земельный_участок) { exCode = 40105002; }
                        if (titleType == ExistenceType.Пункт_ГГС_или_МГС) { exCode = 40105001; }
                        SEMANTIC semantic = new SEMANTIC(SemanticType.CKOU_OU, itemDefinition);
                        MPLF.CreateObjectTitle(this.hMap, site, exCode, semantic, titleLine);
                        progressBar.Value += 1;
                    }
                    //Прорежение точек
                    int passPoint = MSF.ConvertToInt32(MSF.GetSetting(TYPESETTING.PASSPOINT));
                    // A PASSPOINT above 0 keeps every passPoint-th point by list index, starting
                    // at 0. For example, 3 over 10 points writes indices 0, 3, 6, 9. Zero or less
                    // writes all points.
                    if (passPoint > 0) {
                        List<PointDraft> listPassPoint = listPoint.Where((x, i) => i % passPoint == 0).ToList();
                        for (int i = 0; i < listPassPoint.Count; i++) {
                            string itemDefinition = listPassPoint[i].Definition;
                            DOUBLEPOINT point = listPassPoint[i].Point;
                            DOUBLEPOINT defPoint = listPassPoint[i].DefPoint;
                            PointType pointType = listPassPoint[i].Type;
                            // Point code is 40102003 by default, 40102002 for V and 40102001 for
                            // P. The label code below is 40104001 by default, 40104002 for V or G
                            // and 40101003 for P.
                            int exCode = 40102003;
                            if (pointType == PointType.V) { exCode = 40102002; }
                            if (pointType == PointType.P) { exCode = 40102001; }
                            SEMANTIC semantic = new SEMANTIC(SemanticType.CKOU_OU, itemDefinition);
                            MPLF.CreateObjectPoint(this.hMap, site, exCode, semantic, point);
                            progressBar.Value += 1;
                            exCode = 40104001;
                            if (pointType == PointType.V || pointType == PointType.G) { exCode = 40104002; }
                            if (pointType == PointType.P) { exCode = 40101003; }
                            // The label is anchored on a zero-length edge at DefPoint, which is
                            // kept separate from the point's own coordinates.
                            EDGE edgeForTitle = new EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(this.hMap, site, exCode, semantic, edgeForTitle);
                            progressBar.Value += 1;
                        }
                    }
                    else {
                        for (int i = 0; i < listPoint.Count; i++) {
                            string itemDefinition = listPoint[i].Definition;
                            DOUBLEPOINT point = listPoint[i].Point;
                            DOUBLEPOINT defPoint = listPoint[i].DefPoint;
                            PointType pointType = listPoint[i].Type;
                            // Same codes as in the thinned branch, applied to every point.
                            int exCode = 40102003;
                            if (pointType == PointType.V) { exCode = 40102002; }
                            if (pointType == PointType.P) { exCode = 40102001; }
                            SEMANTIC semantic = new SEMANTIC(SemanticType.CKOU_OU, itemDefinition);
                            MPLF.CreateObjectPoint(this.hMap, site, exCode, semantic, point);
                            progressBar.Value += 1;
                            exCode = 40104001;
                            if (pointType == PointType.V || pointType == PointType.G) { exCode = 40104002; }
                            if (pointType == PointType.P) { exCode = 40101003; }
                            EDGE edgeForTitle = new EDGE(defPoint, defPoint);
                            MPLF.CreateObjectTitle(this.hMap, site, exCode, semantic, edgeForTitle);
                            progressBar.Value += 1;
                        }
                    }
                    //Запись частей границ
                    for (int i = 0; i < listEdge.Count; i++) {
                        EdgeType edgeType = listEdge[i].Type;
                        // SPZ edges are not written and do not advance the progress bar.
                        if (edgeType == EdgeType.SPZ) continue;
                        EDGE edge = listEdge[i].Edge;
                        // Edge code is 40103001 for Граница_ЗУ, 40103002 for Граница_ТЗ and
                        // 40103003 otherwise.
                        int exCode = 40103003;
                        if (edgeType == EdgeType.Граница_ЗУ) { exCode = 40103001; }
                        if (edgeType == EdgeType.Граница_ТЗ) { exCode = 40103002; }
                        MPLF.CreateObjectLine(this.hMap, site, exCode, null, edge.Points, -1);
                        progressBar.Value += 1;
                    }
                }
            }
            catch (Exception exc) {
                // Only the new site can be open here, so it alone is closed before logging under
                // "CreateDraftKP".
                if (site != 0) { MapAccess.mapCloseSiteForMap(this.hMap, site); }; site = 0;
                MSF.WriteError("CreateDraftKP", exc);
            }
            // The DraftKP itself goes to SetDraftsSetting under the name "draft", with null
            // open-site parameters.
            if (site != 0) { this.SetDraftsSetting(site, "draft", null, VP.KPZ, draftZone); return true; }
            return false;
        }
    }
}
