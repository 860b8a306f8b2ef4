/*
 * Builds raster pictures of map data for printed reports, reads geodetic base points out of map
 * objects, places cadastral contours on the plan, and stores or restores report maps as serialized
 * blobs in table tsgp. The two picture builders share one sequence: turn off the site view flag,
 * detach the open sites, save the ClassMap into the temp folder, open it as a temporary site,
 * paint bitmaps, then close that site, delete its files, reattach the detached sites and turn the
 * view flag back on. Each picture entry is a string of the form "jpgfile|scale". The point readers
 * turn selected or layer-filtered point objects into ClassGeodesic records, putting -1 or an empty
 * string in place of any semantic the object lacks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using AppComHelper;
using MainDll;
using MainDll.general;

namespace IxroTor
{
    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Returns one "jpgfile|scale" entry per painted picture, or null on cancel, on error or
        /// when nothing was painted. The outer finally reattaches the sites and turns the view flag
        /// on, on every exit path after the certificate check, including the early returns.
        /// </summary>
        public string[] CreateGeodesicPicture(ClassMap map, DFrame frame,
            ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation)
        {
            // This check runs before any map state changes, so the finally blocks below never run
            // for this exit.
            if (enginer.X509Cert == null)
                return null;
            // Holds the sites returned by CloseSiteForMap so the outer finally can reopen them. It
            // is still null if the method exits before the detach.
            object[] maps = null;
            try
            {
                List<string> files = new List<string>();
                // Numbers the output files as path + id. It grows on each paint, so every bitmap
                // gets its own file name.
                int id = 0;
                // The view flag is switched off here. The outer finally sets it to TRUE whenever
                // it is FALSE, so after the call the flag is on.
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == MainDll.general.Constants.TRUE)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, MainDll.general.Constants.FALSE);
                int scale = 0;
                // A null or empty map paints nothing, leaves files empty, and the method returns
                // null.
                if (map != null && !map.Empty)
                {
                    // If the paper and scale dialog is cancelled, the method returns null. The
                    // outer finally still runs, with maps still null.
                    using (FrmSelectOp frm = new FrmSelectOp(new Size(), FrmSelectOp.OPERATION_MODE.GeodesicReport, "СГП"))//выбор формата, масштаба
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            customPaperSize = frm.paperSize;
                            customPaperOrientation = frm.paperOrientation;
                            scale = frm.scale;
                        }
                        else
                            return null;
                    }
                    // Yes paints two half-height pictures. No paints one general picture plus
                    // optional inset pictures. Cancel skips painting, so the method returns null.
                    DialogResult res = MessageBox.Show("Создать СГП с врезкой?\nДа - с врезкой; \nНет - общий; \nОтмена - отмена операции.", "Внимание",
                        MessageBoxButtons.YesNoCancel);

                    Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
                    if (res != DialogResult.Cancel)
                    {
                        // The other sites are detached before the temporary site opens, and they
                        // stay detached until the outer finally.
                        maps = MPLF.CloseSiteForMap(hMap);
                        string path = Path.Combine(MSF.TempPath, "geodesic");
                        // A failed save throws. The catch below logs the error and null is
                        // returned.
                        if (!map.SaveFile(MSF.TempPath, 0))
                            throw new Exception("Ошибка файлов \"СГП\"");
                        // The temporary site is opened from geodesic.sit in the temp folder. A
                        // handle of 0 means it failed to open.
                        int site = MapAccess.mapOpenSiteForMap(hMap, path + ".sit", 0);
                        if (site == 0)
                            throw new Exception("Ошибка \"СГП\"");
                        // The value returned here is kept and passed back to mapSetViewType in the
                        // finally, so the view type set here lasts only while painting.
                        int viewType = MapAccess.mapSetViewType(hMap, 3);
                        try
                        {
                            // The extent of the temporary site. The general picture and the left
                            // inset are fitted to it.
                            DFrame mapFrame = MPLF.mapSiteDimensions(hMap, site);
                            DFrame outFrame;
                            string[] picFile;

                            if (res == DialogResult.No)
                            {
                                // The dialog scale is overwritten by a scale fitted to the site
                                // extent, with 1.2f passed as the factor.
                                scale = MPLF.GetScale(mapFrame, size, 1.2f);
                                // The output frame is the sheet size at that scale, centred on the
                                // centre of the site.
                                outFrame = mapFrame.Centre.GetFrameFromSheet(size, scale);
                                picFile = MapAccess.PaintToBmp(customPaperSize,
                                    customPaperOrientation, hMap, path + (id++).ToString(), outFrame, scale, 0);
                                // A null result from PaintToBmp adds no entry. A painted picture
                                // at scale 2000 would be added as "<jpg>|2000".
                                if (picFile != null)
                                    files.Add(GetStrJpgFile(picFile) + "|" + scale.ToString());
                                
                                // Select context over the site's area objects in layer "OPISANIE".
                                // Each object it finds becomes its own inset picture.
                                int select = MPLF.CreateSiteSelectContext(hMap, site, OBJLOCAL.SQUARE, "OPISANIE"); //по первой рамке
                                try
                                {
                                    // A count above FALSE means at least one matching object
                                    // exists, so the user is asked whether to paint the insets.
                                    if (MapAccess.mapSeekSelectObjectCount(hMap, select) > Constants.FALSE)
                                    {
                                        res = MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n",
                                            "Внимание!!!", MessageBoxButtons.YesNo);
                                        if (res == DialogResult.Yes)
                                        {
                                            // A single object buffer is refilled by each seek and
                                            // freed in the finally, even if painting throws.
                                            int obj = MapAccess.mapCreateSiteObject(hMap, site, KIND.IDDOUBLE2, Constants.FALSE);
                                            try
                                            {
                                                // The first seek uses FIRST and later seeks use
                                                // NEXT. The loop ends when a seek returns FALSE.
                                                for (SEEKTYPE type2 = SEEKTYPE.FIRST;
                                                        MapAccess.mapSeekSiteSelectObject(hMap, site, obj, select, type2) > Constants.FALSE;
                                                        type2 = SEEKTYPE.NEXT)
                                                {
                                                    id++;
                                                    int nscale = 0;
                                                    // The scale for the inset comes from the object's
                                                    // semantic 9. If that semantic is missing or
                                                    // converts to 0, the scale is 500. For example, a
                                                    // value of "1000" paints the inset at scale 1000.
                                                    int semanticNumber = MapAccess.mapSemanticNumber(obj, 9);
                                                    if (semanticNumber > Constants.FALSE)
                                                        nscale = MSF.ConvertToInt32(MapAccess.netSemanticValue(obj, semanticNumber));
                                                    if (nscale == 0)
                                                        nscale = 500;
                                                    // The frame of the object's contour is widened with
                                                    // Expand(2, nscale) and painted at nscale, so each
                                                    // inset covers its own object.
                                                    DFrame cframe = MPLF.CreateMultiContour(obj, false).Frame;
                                                    DFrame nframe = cframe.Expand(2, nscale);
                                                    picFile = MapAccess.PaintToBmp(customPaperSize,
                                                        customPaperOrientation, hMap, path + (id++).ToString(), nframe, nscale, 0);
                                                    if (picFile != null)
                                                        files.Add(GetStrJpgFile(picFile) + "|" + nscale.ToString());
                                                }
                                            }
                                            finally
                                            {
                                                MapAccess.mapFreeObject(obj);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    // The select context is deleted whether or not the inset loop
                                    // throws.
                                    MapAccess.mapDeleteSelectContext(select);
                                }
                            }
                            else if (res == DialogResult.Yes)
                            {
                                // Halves the sheet height so each of the two pictures gets half
                                // the sheet. For example, an 800x1100 size becomes 800x550 for
                                // both.
                                size.Height /= 2;
                                // The left picture is fitted to the extent of the site with factor
                                // 1.2f.
                                int scaleLeft = MPLF.GetScale(mapFrame, size, 1.2f);
                                DOUBLEPOINT centre = mapFrame.Centre;
                                DFrame outLeftFrame = centre.GetFrameFromSheet(size, scaleLeft);
                                picFile = MapAccess.PaintToBmp(customPaperSize,
                                    customPaperOrientation, hMap, path + (id++).ToString(), outLeftFrame, scaleLeft, 0);
                                if (picFile != null)
                                    files.Add(GetStrJpgFile(picFile) + "|" + scaleLeft.ToString());
                                // The right picture is fitted to the caller's frame parameter with
                                // factor 1.3f, so it shows the area the caller picked.
                                int scaleRigth = MPLF.GetScale(frame, size, 1.3f);
                                centre = frame.Centre;
                                DFrame outRightFrame = centre.GetFrameFromSheet(size, scaleRigth);
                                picFile = MapAccess.PaintToBmp(customPaperSize,
                                    customPaperOrientation, hMap, path + (id++).ToString(), outRightFrame, scaleRigth, 0);
                                if (picFile != null)
                                    files.Add(GetStrJpgFile(picFile) + "|" + scaleRigth.ToString());
                            }
                        }
                        finally
                        {
                            // Restores the view type, closes the temporary site and deletes the
                            // saved map files. This runs even if painting throws.
                            MapAccess.mapSetViewType(hMap, viewType);
                            MapAccess.mapCloseSiteForMap(hMap, site);
                            map.DeleteFile();
                        }
                    }
                }
                // An empty list falls through to the null return after the finally.
                if (files.Count > 0)
                    return files.ToArray();
            }
            catch (Exception exc)
            {
                // Errors are logged and not rethrown, so the caller sees only null.
                MSF.WriteError("CreateGeodesicPicture", exc, false);
            }
            finally
            {
                // Reattaches whatever CloseSiteForMap returned, or null if the detach never ran.
                MPLF.OpenSiteForMap(hMap, maps);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == MainDll.general.Constants.FALSE)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, MainDll.general.Constants.TRUE);
            }
            return null;
        }

        /// <summary>
        /// Перераспределение земель
        /// </summary>
        public string[] CreateRedistributionPicture(ClassMap map, DFrame frame,
            ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool isA4)
        {
            // Uses the same detach, save, open, paint and restore sequence as
            // CreateGeodesicPicture, but paints a single picture of the caller's frame. When isA4
            // is true, no dialog is shown and the paper is set to A0Paper in Portrait.
            if (enginer.X509Cert == null)
                return null;
            object[] maps = null;
            try
            {
                List<string> files = new List<string>();
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == MainDll.general.Constants.TRUE)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, MainDll.general.Constants.FALSE);
                if (map != null && !map.Empty)
                {
                    // Here the sites are detached before the map is saved, and the temporary site
                    // opens from other.sit.
                    maps = MPLF.CloseSiteForMap(hMap);
                    if (!map.SaveFile(MSF.TempPath, 0))
                        throw new Exception("Ошибка файлов \"Перераспределение\"");
                    string path = Path.Combine(MSF.TempPath, "other");
                    int site = MapAccess.mapOpenSiteForMap(hMap, path + ".sit", 0);
                    if (site == 0)
                        throw new Exception("Ошибка \"Перераспределение\"");
                    try
                    {
                        // The dialog runs inside the try. If it is cancelled, the inner finally
                        // still closes the site and deletes the files, and the outer finally
                        // reattaches the sites.
                        if (!isA4)
                        {
                            using (FrmSelectOp frm = new FrmSelectOp(new Size(), FrmSelectOp.OPERATION_MODE.GeodesicReport, "Перераспределение"))//выбор формата, масштаба
                            {
                                if (frm.ShowDialog() == DialogResult.OK)
                                {
                                    customPaperSize = frm.paperSize;
                                    customPaperOrientation = frm.paperOrientation;
                                }
                                else
                                    return null;
                            }
                        }
                        else
                        {
                            customPaperSize = CustomPaperSize.A0Paper;
                            customPaperOrientation = CustomPaperOrientation.Portrait;
                        }
                        Size size = MSF.GetSize(customPaperSize, customPaperOrientation);

                        // The scale is fitted to frame with factor 1.2f and passed straight to
                        // PaintToBmp. It is not recorded, so the entry ends in "|0" instead of the
                        // scale.
                        string[] picFiles = MapAccess.PaintToBmp(customPaperSize,
                            customPaperOrientation, hMap, path, frame,
                            MPLF.GetScale(frame, size, 1.2f), 0);
                        if (picFiles != null)
                            files.Add(GetStrJpgFile(picFiles) + "|0");
                    }
                    finally
                    {
                        MapAccess.mapCloseSiteForMap(hMap, site);
                        map.DeleteFile();
                    }
                }
                // With no painted picture, the method returns null, just as it does after a logged
                // error.
                if (files.Count > 0)
                    return files.ToArray();
            }
            catch (Exception exc)
            {
                MSF.WriteError("CreateDraftPicture", exc, false);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, maps);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == MainDll.general.Constants.FALSE)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, MainDll.general.Constants.TRUE);
            }
            return null;
        }

        /// <summary>
        /// Prepares the map window for the drafts panel. It turns off the site edit and view flags,
        /// stores the site handle, map type and detached sites on myTask, clears any selection and
        /// refreshes the window, then opens the panel and hides the main panel. Nothing here turns
        /// the flags back on.
        /// </summary>
        void SetDraftsSetting(int hSite, string typeMap, object[] maps, VP vp, CreateDraft dmp = null)
        {
            if (MapAccess.mapGetSiteEditFlag(hMap, hMap) == MainDll.general.Constants.TRUE)
                MapAccess.mapSetSiteEditFlag(hMap, hMap, MainDll.general.Constants.FALSE);

            if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == MainDll.general.Constants.TRUE)
                MapAccess.mapSetSiteViewFlag(hMap, hMap, MainDll.general.Constants.FALSE);

            myTask.HSite = hSite;
            myTask.typemap = typeMap;
            myTask.HMaps = maps;

            // The selection is cleared only when something is selected. The window is then redrawn
            // before the panel opens.
            if (myTask.MapWindow.IsObjectSelected() != 0)
            {
                myTask.MapWindow.ClearSelect();
            }
            myTask.MapWindow.UpdateWindow();
            myTask.CmDraftsPanel(vp, dmp);
            myTask.VisibleMainPanel = false;
        }

        void SetMessage(string mess)
        {
            myTask.MapWindow.SetMessage(mess);
        }

        /// <summary>
        /// Очистить 
        /// </summary>
        public void ClearSelected()
        {
            // Clears the selection in the map window unconditionally.
            myTask.MapWindow.ClearSelect();

        }

        /// <summary>
        /// Scans the map's selected objects. Each point object with excode 40120 or 40130 is turned
        /// into a ClassGeodesic record and written through UpdateInBase. If no selection flag is
        /// set, nothing happens.
        /// </summary>
        public void AddGeoBasesFromMap()
        {
            if (MapAccess.mapGetTotalSelectFlag(hMap) > Constants.FALSE)
            {
                // The object buffer is created once, reused by every seek and freed in the
                // finally.
                int obj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
                try
                {
                    // mapTotalSeekObject walks the selected objects, FIRST and then NEXT, until it
                    // returns FALSE.
                    for (SEEKTYPE searchtype = SEEKTYPE.FIRST;
                             MapAccess.mapTotalSeekObject(hMap, obj, searchtype) > Constants.FALSE;
                             searchtype = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectLocal(obj) == OBJLOCAL.POINT)
                        {
                            if (MapAccess.mapObjectExcode(obj) == 40120 || 
                                MapAccess.mapObjectExcode(obj) == 40120 ||
                                MapAccess.mapObjectExcode(obj) == 40130)
                            {
                                int isem;
                                // isem is reused for each lookup. A semantic number above FALSE
                                // means the semantic is present. For example, an object with no
                                // MARK semantic gets imark -1.
                                int iexsign = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.EXSIGN)) > Constants.FALSE
                                    ? MapAccess.netSemanticLongValue(obj, isem) : -1;
                                int icentre = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.CENTRE)) > Constants.FALSE
                                    ? MapAccess.netSemanticLongValue(obj, isem) : -1;
                                int imark = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.MARK)) > Constants.FALSE
                                    ? MapAccess.netSemanticLongValue(obj, isem) : -1;

                                // Only the presence of the ISSTRONG semantic is tested, not its
                                // value. The result goes into Survey, while Strong is always true
                                // here.
                                bool strong = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.ISSTRONG) > Constants.FALSE;
                                string pname = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PNAME)) > Constants.FALSE
                                    ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                                string pkind = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PKIND)) > Constants.FALSE
                                    ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                                string pklass = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PKLASS)) > Constants.FALSE
                                    ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                                string ptype = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PTYPE)) > Constants.FALSE
                                    ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                                // The plane coordinates of the object's first point, passed
                                // through Round(2) before being converted to decimal.
                                DOUBLEPOINT dpoint = MapAccess.mapPointPlane(obj, 1, 0).Round(2);
                                ClassGeodesic bsgg = new ClassGeodesic { PName = pname, PKind = pkind, PKlass = pklass, PType = ptype,
                                    OrdX = (decimal)dpoint.X, OrdY = (decimal)dpoint.Y, ExternalSign = iexsign, Centre = icentre, Mark = imark,
                                    Strong = true, Survey = strong };
                                bsgg.UpdateInBase();
                            }
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(obj);
                }
            }
        }

        /// <summary>
        /// Извлечение ГГС из карты
        /// </summary>
        public ClassGeodesic[] GetGeoBasesFromMap(string fileName)
        {
            // Opens fileName as a site and collects its point objects in layer "LAYER2423".
            // Objects with excode 40120 or 40130 become full records. Objects with excode 40110
            // are kept only when ISSTRONG is present. The method returns null when nothing matched
            // and throws if the site cannot be opened.
            List<ClassGeodesic> bsggs = new List<ClassGeodesic>();
            int site = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
            if (site == 0)
                throw new Exception("Ошибка \"Карты ГП\"");

            //выбираем ГГС
            int scobject = MPLF.CreateSiteSelectContext(hMap, site, OBJLOCAL.POINT, "LAYER2423");
            int obj = MapAccess.mapCreateSiteObject(hMap, site, KIND.IDDOUBLE2, Constants.FALSE);
            try
            {
                SEEKTYPE seek = SEEKTYPE.FIRST;
                // seek is switched to NEXT right after the first successful seek, so every later
                // pass continues the walk instead of restarting it.
                while (MapAccess.mapSeekSiteSelectObject(hMap, site, obj, scobject, seek) != Constants.FALSE)
                {
                    seek = SEEKTYPE.NEXT;
                    if (MapAccess.mapObjectExcode(obj) == 40120 ||
                        MapAccess.mapObjectExcode(obj) == 40130)
                    {
                        int isem;
                        int iexsign = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.EXSIGN)) > Constants.FALSE
                          ? MapAccess.netSemanticLongValue(obj, isem) : -1;
                        int icentre = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.CENTRE)) > Constants.FALSE
                            ? MapAccess.netSemanticLongValue(obj, isem) : -1;
                        int imark = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.MARK)) > Constants.FALSE
                            ? MapAccess.netSemanticLongValue(obj, isem) : -1;
                        bool strong = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.ISSTRONG) > Constants.FALSE;
                        string pname = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PNAME)) > Constants.FALSE
                            ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                        string ptype = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PTYPE)) > Constants.FALSE
                            ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                        // If the object has no PTYPE, its type comes from the name. For example,
                        // pname "омс 12" becomes "ОМС 12" after ToUpper, contains "ОМС", and gets
                        // "ГССН ОМС". Any other name gets "ГГС".
                        if (string.IsNullOrEmpty(ptype))
                        {
                            if (pname.ToUpper().Contains("ОМЗ") || pname.ToUpper().Contains("ОМС"))
                                ptype = "ГССН ОМС";
                            else
                                ptype = "ГГС";
                        }
                        string pkind = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PKIND)) > Constants.FALSE
                            ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                        string pklass = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PKLASS)) > Constants.FALSE
                            ? MapAccess.netSemanticValue(obj, isem) : string.Empty;

                        // The coordinates are read from point 1 through mapXPlane and mapYPlane
                        // and converted straight to decimal, without the Round(2) used in
                        // AddGeoBasesFromMap.
                        decimal ordx = MSF.ConvertToDecimal(MapAccess.mapXPlane(obj, 1, 0));
                        decimal ordy = MSF.ConvertToDecimal(MapAccess.mapYPlane(obj, 1, 0));
                        ClassGeodesic item = new ClassGeodesic { PName = pname, PType = ptype, PKind = pkind, PKlass = pklass, OrdX = ordx, OrdY = ordy,
                            Survey = strong, Strong = true, ExternalSign = iexsign, Centre = icentre, Mark = imark };
                        bsggs.Add(item);
                    }
                    //на случай, если надо будет захватить неопорные точки
                    if (MapAccess.mapObjectExcode(obj) == 40110)
                    {
                        // For excode 40110, only the name and coordinates are read. PType, PKind
                        // and PKlass are left unset, and the three codes are set to -1.
                        bool strong = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.ISSTRONG) > Constants.FALSE;
                        int isem;
                        string pname = (isem = MapAccess.mapSemanticNumber(obj, (int)SemanticCode.PNAME)) > Constants.FALSE
                               ? MapAccess.netSemanticValue(obj, isem) : string.Empty;
                        decimal ordx = MSF.ConvertToDecimal(MapAccess.mapXPlane(obj, 1, 0));
                        decimal ordy = MSF.ConvertToDecimal(MapAccess.mapYPlane(obj, 1, 0));
                        // An object without the ISSTRONG semantic is skipped entirely.
                        if (strong)
                        {
                            ClassGeodesic item = new ClassGeodesic { PName = pname, OrdX = ordx, OrdY = ordy,
                                Survey = strong, Strong = false, ExternalSign = -1, Centre = -1, Mark = -1 };
                            bsggs.Add(item);
                        }
                    }
                }
            }
            finally
            {
                // Frees the object buffer and the select context even if a read throws. The site
                // itself is closed only on the normal path.
                MapAccess.mapFreeObject(obj);
                MapAccess.mapDeleteSelectContext(scobject);
            }
            MapAccess.mapCloseSiteForMap(hMap, site);
            // An empty result is returned as null, not as an empty array, so callers must check
            // for null.
            if (bsggs.Count > 0)
                return bsggs.ToArray();
            return null;
        }

        public void SelectPointOnPlan(DOUBLEPOINT dpoint)
        {
            System.Drawing.Point point = new System.Drawing.Point();
            // dpoint is passed by reference together with the map document, for the view to be
            // positioned on that point.
            ImpClass.panViewMapPoint(myTask.mapDoc, ref dpoint, ref point);
        }

        public void CreateObjectOnPlan(ClassBorder border, List<SEMANTIC> semantics, bool draftDef = false)
        {
            // Hands the work to MPLF.CreateObjectOnPlan, passing hMap as both the map and the site
            // handle.
            MPLF.CreateObjectOnPlan(hMap, hMap, border, semantics, draftDef);
        }

        /// <summary>
        /// Метод вставки в карту КПТ.
        /// </summary>
        public void CreateCadastralOnPlan(int hMap, int hSite, ClassBorder border, List<SEMANTIC> semantics, bool draftDef)
        {
            // The hMap and hSite parameters shadow the class's hMap, so objects go to the handles
            // the caller passes. Each contour of the border becomes its own object, and any
            // exception is logged rather than thrown.
            try
            {
                // An empty border creates nothing.
                if (border.Empty)
                    return;
                bool isMulti = border.ContourCount > 1;
                bool isDelta = false;
                // The value of the LAYER semantic decides whether the contours of a multi-contour
                // object get UNDERSIGN numbers.
                SEMANTIC sem = semantics.Find(p => p.Type == SemanticType.LAYER);
                if ((ObjType)sem.Value == ObjType.ZONE_PZZ || (ObjType)sem.Value == ObjType.IDENT_PRED)
                    isDelta = true;
                int contourNumber = 0;
                foreach (ClassContour contour in border.Contours)
                {
                    // Each contour works on its own copy of the semantics, so the UNDERSIGN and
                    // CADNUMBER entries it adds never reach the caller's list or the next contour.
                    SEMANTIC[] sems = new SEMANTIC[semantics.Count];
                    semantics.CopyTo(sems);
                    List<SEMANTIC> newSem = new List<SEMANTIC>(sems); //создаем новый список для контуров дроби

                    // Contours of a multi-contour ZONE_PZZ or IDENT_PRED object are numbered 1, 2,
                    // 3 as UNDERSIGN. Otherwise contourNumber stays 0 and is passed to CreateObject as 0.
                    if (isMulti && isDelta)
                        newSem.Add(new SEMANTIC(SemanticType.UNDERSIGN, ++contourNumber));
                    // CADNUMBER is added only when the contour says its cadastral number is
                    // specified.
                    if (contour.CadNumberSpecified)
                        newSem.Add(new SEMANTIC(SemanticType.CADNUMBER, contour.CadNumber));

                    // The excode is derived from the extended semantics together with the contour
                    // type and LType, so the added entries can affect it.
                    int excode = MPLF.GetExcode(newSem, contour.TypeContour, contour.LType);

                    OBJLOCAL local = OBJLOCAL.ALL;
                    // Edge maps to LINE, Node to POINT and Mass to SQUARE. Any other contour type
                    // leaves ALL, and that contour is skipped.
                    switch (contour.TypeContour)
                    {
                        case ContourType.Edge:
                            local = OBJLOCAL.LINE;
                            break;
                        case ContourType.Node:
                            local = OBJLOCAL.POINT;
                            break;
                        case ContourType.Mass:
                            local = OBJLOCAL.SQUARE;
                            break;
                    }

                    if (local != OBJLOCAL.ALL)
                        MPLF.CreateObject(hMap, hSite, excode, local, newSem, contour, draftDef, contourNumber);
                }
            }
            catch (Exception exc)
            {
                MSF.WriteError("CreateObjectOnPlan", exc, false);
            }
        }

        /// <summary>
        /// Reads the BODY blob of row id in tsgp. If BODY is null, it builds a ClassMap from the
        /// MAP_ID, MAP_NAME, RSC and RSC_NAME columns, serializes it and writes it back as BODY, so
        /// later calls read BODY directly. It then saves the map under TempPath\SGP and returns
        /// SGP\&lt;Type&gt;.sit, or an empty string when no row or no ClassMap is found.
        /// </summary>
        public string SaveSGPMap(int id)
        {
            byte[] body = MSF.ConvertToBytes(MSF.SelectObj("select BODY from tsgp where id = :0", id));
            if (body == null)
            {
                object[] cols = MSF.SelectColums("select MAP_ID, MAP_NAME, RSC, RSC_NAME from tsgp where id = :0", id);
                if (cols != null)
                {
                    int map_id = MSF.ConvertToInt32(cols[0]);
                    string map_name = MSF.ConvertToString(cols[1]);
                    body = MSF.SerializeObj2XML(new ClassMap(map_id, map_name, 0)
                    {
                        Rsc_Name = MSF.ConvertToString(cols[3]),
                        Rsc = MSF.ConvertToBytes(cols[2])
                    }, false, false);
                    // Caches the generated blob in BODY for row id.
                    MSF.ExecNonQuery("update tsgp set BODY = :0 where ID = :1", body, id);
                }
            }
            if (body != null)
            {
                string path = Path.Combine(MSF.TempPath, "SGP");
                // The SGP folder is created on first use. Later saves write into the same folder.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                object obj = MSF.DeserializeXML2Obj(body, typeof(ClassMap), false, false); //десереализация
                // A body that does not deserialize to a ClassMap returns an empty string.
                if (obj is ClassMap)
                {
                    ClassMap map = obj as ClassMap;
                    map.SaveFile(path, 0);
                    return Path.Combine(path, map.Type + ".sit");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Packs a report map into tsgp. It reads the resource name from the site briefly opened
        /// from fileName, then looks for that resource file in the same folder. It bundles the
        /// .sit, .shd, .sda and .sse files plus the resource file into one serialized ClassMap. It
        /// returns false, writing nothing, when the resource file is missing.
        /// </summary>
        public bool InsertSGPMap(int id, string name, string fileName)
        {
            int site = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
            string rscName = MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, site));
            // The site is opened only to read its resource name and is closed again right away.
            MapAccess.mapCloseSiteForMap(hMap, site);
            string dirName = Path.GetDirectoryName(fileName); //имя папки с СГП
            string rscFile = Path.Combine(Path.GetDirectoryName(fileName), rscName);
            if (File.Exists(rscFile))
            {
                string nameSite = Path.GetFileNameWithoutExtension(fileName);
                byte[] buff = MSF.SerializeObj2XML(new ClassMap()
                {
                    Type = Path.GetFileNameWithoutExtension(fileName),
                    Sit = MSF.FileToBlob(Path.Combine(dirName, nameSite + ".sit")),
                    Shd = MSF.FileToBlob(Path.Combine(dirName, nameSite + ".shd")),
                    Sda = MSF.FileToBlob(Path.Combine(dirName, nameSite + ".sda")),
                    Sse = MSF.FileToBlob(Path.Combine(dirName, nameSite + ".sse")),
                    Rsc_Name = rscName,
                    Rsc = MSF.FileToBlob(rscFile)
                }, false, false);//преобразует указанный объект в XML-строку в двоичном формате
                // If serialization returns null, nothing is written, yet the method still returns
                // true because the resource file was found.
                if (buff != null)
                {
                    // An id of 0 inserts a new row with NAME and BODY. Any other id updates BODY
                    // and NAME of that existing row.
                    if (id == 0)
                        MSF.SelectSeq("insert into tsgp (NAME, BODY) values (:0, :1)", name, buff);
                    else
                        MSF.ExecNonQuery(@"update tsgp set BODY = :0, NAME = :1 where ID = :2", buff, name, id);
                }
                return true;
            }
            return false;
        }
    }
}
