/*
 * Renders map drafts into image files for reports and returns one "files|scale" string per painted
 * picture. There are two schema overloads, two geodesic overloads and one redistribution method.
 * Each method follows the same sequence. It checks enginer.X509Cert and clears the site view flag
 * on hMap. It gets paper settings from FrmSelectOp, saves a ClassMap into MSF.TempPath and opens
 * the saved .sit as a site on hMap. It then paints frames with MapAccess.PaintToBmp and undoes
 * each step in nested finally blocks. The geodesic and redistribution methods also call
 * MPLF.CloseSiteForMap first and hand its result back to MPLF.OpenSiteForMap at the end.
 * Exceptions are logged through MSF.WriteError and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppComHelper;
using MainDll;
using MainDll.general;
using System.Windows.Forms;
using System.Drawing;

namespace IxroTor
{
    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Создает файлы схемы и возвращает имена файлов
        /// </summary>
        /// <returns></returns>
        public string[] CreateSchemaPicture(AppComHelper.VP vp, string typeMap, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation)
        {
            // Without a certificate the method returns null before touching hMap, so there is no
            // view flag or site to restore.
            if (enginer.X509Cert == null) return null;
            List<string> lst = new List<string>();

            try
            {
                // The view flag is cleared while painting. The outer finally sets it to 1 whenever
                // it reads 0 there, so a flag that was already 0 on entry also ends as 1.
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);

                // map stays null when no case matches. Examples are VP.MP with a typeMap other
                // than "schema" or "srzuonkpt", VP.OKS with Zone, ZoneAndTerritory and
                // PublicEasement all null, or a VP value without a case. The method then returns
                // null without showing any dialog.
                ClassMap map = null;
                // frame starts as a fresh DFrame so it is definitely assigned. Every case that
                // sets map also replaces it.
                DFrame frame = new DFrame();
                switch (vp)
                {
                    case VP.TP:

                        frame = MSF.TP7.Frame;
                        map = MSF.TP7.Schema;
                        break;

                    case VP.MP:

                        frame = MSF.MP9.Frame;
                        switch (typeMap)
                        {
                            case "schema":
                                map = MSF.MP9.Schema;
                                break;
                            case "srzuonkpt":
                                map = MSF.MP9.SRZUonKPT;
                                break;
                        }
                        
                        break;

                    case VP.OKS:

                        // The OKS case takes the first non-null of Zone, ZoneAndTerritory and
                        // PublicEasement, in that order, and uses that object's Border.Frame and
                        // Draft together.
                        if (MSF.Zone != null)
                        {
                            frame = MSF.Zone.Border.Frame;
                            map = MSF.Zone.Draft;
                        }
                        else if (MSF.ZoneAndTerritory != null)
                        {
                            frame = MSF.ZoneAndTerritory.Border.Frame;
                            map = MSF.ZoneAndTerritory.Draft;
                        }
                        else if (MSF.PublicEasement != null)
                        {
                            frame = MSF.PublicEasement.Border.Frame;
                            map = MSF.PublicEasement.Draft;
                        }
                        
                        break;

                    case VP.Zones:

                        frame = MSF.Zones.Frame;
                        map = MSF.Zones.Draft;

                        break;

                }

                // A null or empty map skips all dialogs and painting, so lst stays empty and the
                // method returns null.
                if (map != null && !map.Empty)
                {
                    // cnt supplies the numeric suffix of each output base name. The main schema is
                    // painted as map_path + "0", and insets follow as "1", "2" and so on.
                    int cnt = 0;
                    // 500 is only the starting value. On OK the dialog's scale replaces it, and on
                    // cancel the method returns before scale is used.
                    int scale = 500;
                    using (FrmSelectOp frm = new FrmSelectOp(new Size(),FrmSelectOp.OPERATION_MODE.SchemaReport, "Схема"))
                    {
                        // Cancelling returns null before the map is saved or opened, so only the
                        // outer finally (view flag restore) runs.
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            scale = frm.scale;
                            customPaperSize = frm.paperSize;
                            customPaperOrientation = frm.paperOrientation;
                        }
                        else
                            return null;
                    }

                    // map_path is the temp folder plus typeMap with no extension. ".sit" is
                    // appended to open the site, and cnt digits are appended to name each painted
                    // output.
                    string map_path = Path.Combine(MSF.TempPath, typeMap);
                    // A failed save or a zero site id throws. The catch below logs it and the
                    // method returns null.
                    if (!map.SaveFile(MSF.TempPath))
                        throw new Exception("Ошибка файлов \"Схемы\"");
                    int map_id = MapAccess.mapOpenSiteForMap(hMap, map_path + ".sit", 0);
                    if (map_id == 0)
                        throw new Exception("Ошибка \"Схемы\"");
                    // mapSetViewType returns the previous view type, and viewType holds it so the
                    // finally can restore it. Schema rendering uses type 6 and the geodesic
                    // methods use type 3.
                    int viewType = MapAccess.mapSetViewType(hMap, 6);
                    try
                    {
                        // sheet is the paper size for the chosen size and orientation. It fixes
                        // how much ground the print frame covers at the chosen scale.
                        Size sheet = MSF.GetSize(customPaperSize, customPaperOrientation);

                        // Отрисовка схемы:
                        DFrame frame_print = frame.GetFrameFromSheet(sheet, scale);
                        // GetFrameFromSheet sizes the print frame from sheet at the user's scale.
                        // PaintToBmp returns the written names or null, and null adds no entry. An
                        // entry is GetStrJpgFile(names) + "|" + scale, e.g. ending in "|500".
                        string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale);
                        if (names != null)
                            lst.Add(GetStrJpgFile(names) + "|" + scale.ToString());

                        // Отрисовка врезок:
                        int ctxt = MPLF.CreateSiteSelectContext(hMap, map_id, OBJLOCAL.SQUARE, "OPISANIE");
                        // The context selects SQUARE objects of the opened site keyed by
                        // "OPISANIE". It is deleted in the finally below whether or not any inset
                        // is painted.
                        try
                        {
                            // Because of the short-circuit &&, the user is asked about insets only
                            // when at least one object was found. Answering No leaves only the
                            // main schema in lst.
                            if (MapAccess.mapSeekSelectObjectCount(hMap, ctxt) > 0
                                && MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!",
                                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                // tobj is a single object handle reused for every match. Each
                                // successful seek loads the next selected object into it, and it
                                // is freed once after the loop.
                                int tobj = MapAccess.mapCreateSiteObject(hMap, map_id, KIND.IDDOUBLE2);
                                try
                                {
                                    // The first pass seeks with SEEKTYPE.FIRST and later passes
                                    // with NEXT. The loop stops as soon as the seek returns 0 or
                                    // less.
                                    for (SEEKTYPE acttype = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, map_id, tobj, ctxt, acttype) > 0; acttype = SEEKTYPE.NEXT)
                                    {
                                        int newScale = 0;
                                        int angle = 0;
                                        // A semantic number of 0 skips reading the value, leaving
                                        // newScale 0 (later 500) and angle 0.
                                        int semanticNumber = MapAccess.mapSemanticNumber(tobj, 9);
                                        if (semanticNumber != 0)
                                        {
                                            string semanticValue = MapAccess.netSemanticValue(tobj, semanticNumber);
                                            // The value holds either a scale alone or scale_angle.
                                            // For example, "1000_45" splits into {"1000","45"},
                                            // giving scale 1000 and angle 45, while "2000" gives
                                            // scale 2000 and angle 0. RemoveEmptyEntries drops
                                            // empty pieces, so "_45" becomes {"45"} and 45 is read
                                            // as the scale.
                                            if (semanticValue.Contains("_"))
                                            {
                                                string[] parts = semanticValue.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                                if (parts != null)
                                                {
                                                    newScale = MSF.ConvertToInt32(parts[0]);
                                                    // ElementAtOrDefault yields null rather than
                                                    // throwing when the value has no second piece, and
                                                    // that null is what MSF.ConvertToInt32 receives.
                                                    angle = MSF.ConvertToInt32(parts.ElementAtOrDefault(1));
                                                }
                                            }
                                            else
                                                newScale = MSF.ConvertToInt32(semanticValue);
                                        }

                                        // Any scale that comes out as 0 falls back to 500, the
                                        // same value the main schema starts from.
                                        if (newScale == 0)
                                            newScale = 500;

                                        // Unlike the main schema, an inset's frame is the
                                        // contour's own frame from MPLF.CreateMultiContour, not
                                        // fitted to the sheet. Only insets pass an angle to
                                        // PaintToBmp.
                                        DFrame frame_print_2 = MPLF.CreateMultiContour(tobj).Frame;
                                        string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print_2, newScale, angle);
                                        if (names2 != null)
                                            lst.Add(GetStrJpgFile(names2) + "|" + newScale.ToString());



                                    }
                                }
                                finally
                                {
                                    // The object is freed before the select context is deleted,
                                    // and both happen before the view type is restored and the
                                    // site is closed.
                                    MapAccess.mapFreeObject(tobj);
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapDeleteSelectContext(ctxt);
                        }
                    }
                    finally
                    {
                        // This runs whether painting succeeded or threw. It restores the previous
                        // view type, closes the schema site and removes the files map.SaveFile
                        // wrote.
                        MapAccess.mapSetViewType(hMap, viewType);
                        MapAccess.mapCloseSiteForMap(hMap, map_id);
                        map.DeleteFile();

                    }

                }

                // Callers get null rather than an empty array when nothing was painted.
                return lst.Count > 0 ? lst.ToArray() : null;
            }
            catch (Exception exception)
            {
                // The exception is logged under the method name and swallowed, so control reaches
                // the final return null.
                MSF.WriteError("CreateSchemaPicture", exception);
            }
            finally
            {
                // This finally also runs after the early returns, including the dialog cancel.
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
            }

            return null;
        }

        #region Создает файлы сгп, СГП с разметкой

        /// <summary>
        /// Создает файлы сгп и возвращает имена файлов
        /// </summary>
        /// <returns></returns>
        public string[] CreateGeodesicPicture(AppComHelper.VP vp, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation)
        {
            // As with the schema methods, no certificate means null before any state is changed.
            if (enginer.X509Cert == null) return null;

            // closedSites stays null if the method leaves before CloseSiteForMap, and the finally passes
            // it to OpenSiteForMap in either case.
            object[] closedSites = null;
            // closedSites is set only once the user has chosen Yes or No. Every return path from
            // here on passes through the finally that reopens sites.
            try
            {
                List<string> lst = new List<string>();
                int cnt = 0;
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);
                int scale = 0;
                // VP.TP takes MSF.TP7.Geodesic, and every other VP value takes MSF.MP9.Geodesic.
                ClassMap geo = vp == VP.TP ? MSF.TP7.Geodesic : MSF.MP9.Geodesic;
                if (geo != null && !geo.Empty)
                {
                    using (FrmSelectOp frm = new FrmSelectOp(new Size(),FrmSelectOp.OPERATION_MODE.GeodesicReport, "СГП"))
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            customPaperSize = frm.paperSize;
                            customPaperOrientation = frm.paperOrientation;
                            scale = frm.scale;

                        }
                        else
                        {
                            return null;
                        }

                    }
                    // Yes paints two half-sheet pictures (the else branch below). No paints the
                    // general plan plus optional insets. Cancel paints nothing, so lst stays
                    // empty, closedSites stays null and null is returned.
                    DialogResult res = MessageBox.Show("Создать СГП с врезкой?\nДа - с врезкой; \nНет - общий; \nОтмена - отмена операции.", "Внимание",
                        MessageBoxButtons.YesNoCancel);
                    Size sheet = MSF.GetSize(customPaperSize, customPaperOrientation);

                    if (res != DialogResult.Cancel)
                    {
                        // Sites are closed through MPLF.CloseSiteForMap before the geodesic site
                        // opens. The returned array is handed back to MPLF.OpenSiteForMap in the
                        // outer finally.
                        closedSites = MPLF.CloseSiteForMap(hMap);
                        // The base name is fixed to "geodesic", so the site is opened from
                        // geodesic.sit in MSF.TempPath and outputs are named geodesic0, geodesic1
                        // and so on.
                        string map_path = Path.Combine(MSF.TempPath, "geodesic");
                        if (!geo.SaveFile(MSF.TempPath))
                            throw new Exception("Ошибка файлов \"СГП\"");
                        int map_id = MapAccess.mapOpenSiteForMap(hMap, map_path + ".sit", 0);
                        if (map_id == 0)
                            throw new Exception("Ошибка \"СГП\"");
                        // Geodesic painting uses view type 3. The previous type is kept in
                        // viewType and restored in the finally.
                        int viewType = MapAccess.mapSetViewType(hMap, 3);
                        try
                        {
                            // frame is the extent of the opened geodesic site from
                            // MPLF.mapSiteDimensions, and both layouts start from it.
                            DFrame frame =MPLF.mapSiteDimensions(hMap,map_id);
                            if (res == DialogResult.No)
                            {
                                // MPLF.GetScale picks a scale that fits frame onto sheet. The
                                // print frame is then rebuilt around frame.Centre at sheet size
                                // for that scale.
                                int scale_print = MPLF.GetScale(frame,sheet);
                                DFrame frame_print = frame.Centre.GetFrameFromSheet(sheet, scale_print);
                                string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale_print);
                                if (names != null)
                                    lst.Add(GetStrJpgFile(names) + "|" + scale_print.ToString());

                                // Inset search works as in the schema methods: SQUARE objects
                                // keyed by "OPISANIE" in the geodesic site.
                                int ctxt = MPLF.CreateSiteSelectContext(hMap, map_id, OBJLOCAL.SQUARE, "OPISANIE");
                                try
                                {
                                    // res is reused for the inset question. The prompt appears
                                    // only when the context found at least one object.
                                    if (MapAccess.mapSeekSelectObjectCount(hMap, ctxt) > 0)
                                    {
                                        res = MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!",
                                            MessageBoxButtons.YesNo);
                                        if (res == DialogResult.Yes)
                                        {

                                            int tobj = MapAccess.mapCreateSiteObject(hMap, map_id, KIND.IDDOUBLE2);
                                            try
                                            {
                                                for (SEEKTYPE acttype = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, map_id, tobj, ctxt, acttype) > 0; acttype = SEEKTYPE.NEXT)
                                                {
                                                    // cnt is incremented here and again when the name is
                                                    // built, so inset names advance by two. After the
                                                    // plan at "geodesic0", the first inset is
                                                    // "geodesic2" and the next "geodesic4".
                                                    cnt++;
                                                    int scale2 = 0;
                                                    int semanticNumber = MapAccess.mapSemanticNumber(tobj, 9);
                                                    // Here the whole semantic value is parsed as the
                                                    // scale, with no scale_angle split and no angle
                                                    // passed to PaintToBmp, unlike the schema insets.
                                                    if (semanticNumber > 0)
                                                        scale2 = MSF.ConvertToInt32(MapAccess.netSemanticValue(tobj, semanticNumber));

                                                    if (scale2 == 0)
                                                        scale2 = 500;

                                                    // The contour's frame is widened by Expand(2,
                                                    // scale2) before painting, rather than used as is as
                                                    // in the schema insets.
                                                    DFrame frame_print2 = MPLF.CreateMultiContour(tobj).Frame.Expand(2, scale2);
                                                    string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print2, scale2);
                                                    if (names2 != null)
                                                        lst.Add(GetStrJpgFile(names2) + "|" + scale2.ToString());


                                                }
                                            }
                                            finally
                                            {
                                                MapAccess.mapFreeObject(tobj);
                                            }
                                        }

                                    }
                                }
                                finally
                                {
                                    MapAccess.mapDeleteSelectContext(ctxt);
                                }                               

                            }
                            else
                            {
                                // Halving the sheet height makes each of the two pictures fit half
                                // a page. Integer division rounds down, e.g. a height of 1001
                                // becomes 500.
                                sheet.Height /= 2;
                                // The geodesic extent is fitted with factor 1.2f and then centred
                                // on frame.Centre, giving the first of the two pictures.
                                int scale_extent = MPLF.GetScale(frame, sheet,1.2f);
                                DFrame frame_print = frame.Centre.GetFrameFromSheet(sheet, scale_extent);
                                string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale_extent);
                                if (names != null)
                                    lst.Add(GetStrJpgFile(names) + "|" + scale_extent.ToString());
                                // The second picture shows the plan frame: MSF.TP7.Frame for
                                // VP.TP, MSF.MP9.Frame otherwise. It is painted while the geodesic
                                // site is open at view type 3, using factor 1.3f.
                                DFrame frame2 = vp == VP.TP ? MSF.TP7.Frame : MSF.MP9.Frame;
                                int scale_plan = MPLF.GetScale(frame2, sheet,1.3f);
                                frame2 = frame2.Centre.GetFrameFromSheet(sheet, scale_plan);
                                string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame2, scale_plan);
                                if (names2 != null)
                                    lst.Add(GetStrJpgFile(names2) + "|" + scale_plan.ToString());
                            }
                        }
                        finally
                        {
                            // Restores the view type, closes the geodesic site and deletes geo's
                            // saved files, on success or exception.
                            MapAccess.mapSetViewType(hMap, viewType);
                            MapAccess.mapCloseSiteForMap(hMap, map_id);
                            geo.DeleteFile();
                        }
                    }
                }
                return lst.Count > 0 ? lst.ToArray() : null;
            }
            catch (Exception exception)
            {
                MSF.WriteError("CreateGeodesicPicture", exception);
            }
            finally
            {
                // closedSites is null here when the user cancelled, geo was empty or the dialog
                // was dismissed. Otherwise it holds what CloseSiteForMap returned.
                MPLF.OpenSiteForMap(hMap, closedSites);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
            }

            return null;
        }
        
    
        
        /// <summary>
        /// Создает файлы сгп и возвращает имена файлов
        /// </summary>
        /// <returns></returns>
        public string[] CreateGeodesicPicture(MainDll.TP.ClassOKSDraft oks, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation)
        {
            // Same flow as the VP overload, but the geodesic map and the plan frame both come from
            // oks. A null oks throws at oks.Geodesic inside the try, which is logged and gives
            // null.
            if (enginer.X509Cert == null) return null;

            // closedSites is filled only after the Yes/No choice and is given to
            // MPLF.OpenSiteForMap in the outer finally in every case.
            object[] closedSites = null;
            try
            {
                List<string> lst = new List<string>();
                int cnt = 0;
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);
                int scale = 0;
                ClassMap geo = oks.Geodesic;
                if (geo != null && !geo.Empty)
                {
                    using (FrmSelectOp frm = new FrmSelectOp(new Size(),FrmSelectOp.OPERATION_MODE.GeodesicReport, "СГП"))
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            customPaperSize = frm.paperSize;
                            customPaperOrientation = frm.paperOrientation;
                            scale = frm.scale;

                        }
                        else
                        {
                            return null;
                        }

                    }
                    // Yes produces the two half-sheet pictures, No the general plan with optional
                    // insets, and Cancel returns null with no site closed.
                    DialogResult res = MessageBox.Show("Создать СГП с врезкой?\nДа - с врезкой; \nНет - общий; \nОтмена - отмена операции.", "Внимание",
                        MessageBoxButtons.YesNoCancel);
                    Size sheet = MSF.GetSize(customPaperSize, customPaperOrientation);

                    if (res != DialogResult.Cancel)
                    {
                        closedSites = MPLF.CloseSiteForMap(hMap);
                        string map_path = Path.Combine(MSF.TempPath, "geodesic");
                        if (!geo.SaveFile(MSF.TempPath))
                            throw new Exception("Ошибка файлов \"СГП\"");
                        int map_id = MapAccess.mapOpenSiteForMap(hMap, map_path + ".sit", 0);
                        if (map_id == 0)
                            throw new Exception("Ошибка \"СГП\"");
                        // View type 3 is used as in the other geodesic overload and restored in
                        // the finally.
                        int viewType = MapAccess.mapSetViewType(hMap, 3);
                        try
                        {
                                // The extent of the opened geodesic site is the starting frame for
                                // both layouts.
                                DFrame frame =MPLF.mapSiteDimensions(hMap,map_id);
                            if (res == DialogResult.No)
                            {
                                int scale_print = MPLF.GetScale(frame, sheet);
                                DFrame frame_print = frame.Centre.GetFrameFromSheet(sheet, scale_print);
                                string[] names = MapAccess.PaintToBmp(customPaperSize,customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale_print);
                                if (names != null)
                                    lst.Add(GetStrJpgFile(names) + "|" + scale_print.ToString());

                                int ctxt = MPLF.CreateSiteSelectContext(hMap, map_id, OBJLOCAL.SQUARE, "OPISANIE");
                                try
                                {
                                    if (MapAccess.mapSeekSelectObjectCount(hMap, ctxt) > 0)
                                    {
                                        res = MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!",
                                            MessageBoxButtons.YesNo);
                                        if (res == DialogResult.Yes)
                                        {

                                            int tobj = MapAccess.mapCreateSiteObject(hMap, map_id, KIND.IDDOUBLE2);
                                            try
                                            {
                                                for (SEEKTYPE acttype = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, map_id, tobj, ctxt, acttype) > 0; acttype = SEEKTYPE.NEXT)
                                                {
                                                    // As in the VP overload, cnt advances twice per
                                                    // inset, so insets are named geodesic2, geodesic4
                                                    // and so on after geodesic0.
                                                    cnt++;
                                                    int scale2 = 0;
                                                    int semanticNumber = MapAccess.mapSemanticNumber(tobj, 9);
                                                    if (semanticNumber > 0)
                                                        scale2 = MSF.ConvertToInt32(MapAccess.netSemanticValue(tobj, semanticNumber));

                                                    if (scale2 == 0)
                                                        scale2 = 500;

                                                    // The inset frame is widened with Expand(2, scale2),
                                                    // and the whole semantic value is read as the scale.
                                                    DFrame frame_print2 = MPLF.CreateMultiContour(tobj).Frame.Expand(2, scale2);
                                                    string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print2, scale2);
                                                    if (names2 != null)
                                                        lst.Add(GetStrJpgFile(names2) + "|" + scale2.ToString());


                                                }
                                            }
                                            finally
                                            {
                                                MapAccess.mapFreeObject(tobj);
                                            }
                                        }

                                    }
                                }
                                finally
                                {
                                    MapAccess.mapDeleteSelectContext(ctxt);
                                }

                            }
                            else
                            {
                                // Halving the height (rounded down) gives each of the two pictures
                                // half of the page.
                                sheet.Height /= 2;
                                int scale_extent = MPLF.GetScale(frame, sheet,1.2f);
                                DFrame frame_print = frame.Centre.GetFrameFromSheet(sheet, scale_extent);
                                string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale_extent);
                                if (names != null)
                                    lst.Add(GetStrJpgFile(names) + "|" + scale_extent.ToString());
                                // The plan picture is fitted to oks.Frame with factor 1.3f and
                                // centred on oks.Frame.Centre.
                                int scale_plan = MPLF.GetScale(oks.Frame, sheet,1.3f);
                                DFrame frame2 = oks.Frame.Centre.GetFrameFromSheet(sheet, scale_plan);
                                string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame2, scale_plan);
                                if (names2 != null)
                                    lst.Add(GetStrJpgFile(names2) + "|" + scale_plan.ToString());
                            }
                        }
                        finally
                        {
                            // Cleanup runs on success or exception: view type restored, site
                            // closed, geo's files deleted.
                            MapAccess.mapSetViewType(hMap, viewType);
                            MapAccess.mapCloseSiteForMap(hMap, map_id);
                            geo.DeleteFile();
                        }
                    }
                }
                return lst.Count > 0 ? lst.ToArray() : null;
            }
            catch (Exception exception)
            {
                MSF.WriteError("CreateGeodesicPicture", exception);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, closedSites);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
            }

            return null;
        }

        /// <summary>
        /// Paints MSF.MP9.Redistribution over MSF.MP9.Frame as a single picture. When isA4 is true
        /// the dialog is skipped and A4 horizontal paper is forced into the ref parameters.
        /// </summary>
        public string[] CreateRedistributionPicture(ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool isA4)
        {
            // No certificate means null before any site is closed or any flag is changed.
            if (enginer.X509Cert == null) return null;

            object[] closedSites = null;
            try
            {
                List<string> lst = new List<string>();

                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);

                // A null or empty draft skips everything, leaving closedSites null and returning
                // null.
                ClassMap draft = MSF.MP9.Redistribution;
                if (draft != null && !draft.Empty)
                {
                    // Unlike the geodesic methods, sites are closed before the dialog. A dialog
                    // cancel therefore still runs the inner finally (close site, delete files) and
                    // the outer one (reopen sites).
                    closedSites = MPLF.CloseSiteForMap(hMap);
                    if (!draft.SaveFile(MSF.TempPath))
                        throw new Exception("Ошибка файлов \"Перераспределение\"");
                    // The site is opened from "other.sit" in MSF.TempPath, and the same base name
                    // is passed to PaintToBmp without a counter digit.
                    string map_path = Path.Combine(MSF.TempPath, "other");
                    int map_id = MapAccess.mapOpenSiteForMap(hMap, map_path + ".sit", 0);
                    if (map_id == 0)
                        throw new Exception("Ошибка \"Перераспределение\"");
                    try
                    {
                           // When isA4 is false the user picks paper through the dialog. No scale
                           // is taken from it, because the scale is computed below.
                           if (!isA4)
                           {
                               using (FrmSelectOp frm = new FrmSelectOp(new Size(),FrmSelectOp.OPERATION_MODE.GeodesicReport, "Перераспределение"))
                               {
                                   if (frm.ShowDialog() == DialogResult.OK)
                                   {
                                       customPaperSize = frm.paperSize;
                                       customPaperOrientation = frm.paperOrientation;

                                   }
                                   else
                                   {
                                       return null;
                                   }
                               }
                           }
                           else
                           {
                               // Forcing A4 horizontal also overwrites the caller's ref values, so
                               // the caller sees the paper actually used.
                               customPaperSize = CustomPaperSize.A4;
                               customPaperOrientation = CustomPaperOrientation.Horizontal;
                           }

                           DFrame fr = MSF.MP9.Frame;
                           Size sheet = MSF.GetSize(customPaperSize, customPaperOrientation);

                           // The scale comes from MPLF.GetScale fitting MSF.MP9.Frame to sheet.
                           // The frame is passed unchanged, not rebuilt with GetFrameFromSheet,
                           // and the angle is 0.
                           string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path, fr, MPLF.GetScale(fr, sheet), 0);
                           if (names != null)
                               lst.Add(GetStrJpgFile(names) + "|0");
                    
                    }
                    finally
                    {
                        // This method never changes the view type, so cleanup only closes the site
                        // and deletes the draft's saved files.
                        MapAccess.mapCloseSiteForMap(hMap, map_id);
                        draft.DeleteFile();
                    }
                }
                return lst.Count > 0 ? lst.ToArray() : null;
            }
            catch (Exception exception)
            {
                // Errors here are logged under the name "CreateDraftPicture".
                MSF.WriteError("CreateDraftPicture", exception);
            }
            finally
            {
                // Reopens whatever CloseSiteForMap returned, or receives null if sites were never
                // closed.
                MPLF.OpenSiteForMap(hMap, closedSites);
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
            }

            return null;
        }

        #endregion Создает файлы сгп, СГП с разметкой

        /// <summary>
        /// Создает файлы схемы и возвращает имена файлов
        /// </summary>
        /// <returns></returns>
        public string[] CreateSchemaPicture(ClassMap map, DFrame frame, string typeMap, ref MainDll.CustomPaperSize customPaperSize, ref MainDll.CustomPaperOrientation customPaperOrientation)
        {
            // Same flow as the VP schema overload, but the caller supplies the map and the frame
            // directly, and typeMap only names the temp files. frame is dereferenced when map is
            // non-empty and the dialog is accepted.
            if (enginer.X509Cert == null) return null;
            List<string> lst = new List<string>();

            try
            {
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 1)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 0);

                // A null or empty map returns null without showing the dialog.
                if (map != null && !map.Empty)
                {
                    int cnt = 0;
                    int scale = 500;
                    using (FrmSelectOp frm = new FrmSelectOp(new Size(),FrmSelectOp.OPERATION_MODE.SchemaReport, "Схема"))
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            scale = frm.scale;
                            customPaperSize = frm.paperSize;
                            customPaperOrientation = frm.paperOrientation;
                        }
                        else
                            return null;
                    }

                    string map_path = Path.Combine(MSF.TempPath, typeMap);
                    if (!map.SaveFile(MSF.TempPath))
                        throw new Exception("Ошибка файлов \"Схемы\"");
                    int map_id = MapAccess.mapOpenSiteForMap(hMap, map_path + ".sit", 0);
                    if (map_id == 0)
                        throw new Exception("Ошибка \"Схемы\"");
                    // Schema painting uses view type 6. The previous type is restored in the
                    // finally below.
                    int viewType = MapAccess.mapSetViewType(hMap, 6);
                    try
                    {
                        Size sheet = MSF.GetSize(customPaperSize, customPaperOrientation);

                        // Отрисовка схемы:
                        DFrame frame_print = frame.GetFrameFromSheet(sheet, scale);
                        // The main schema is painted as typeMap + "0" in the temp folder at the
                        // dialog's scale.
                        string[] names = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print, scale);
                        if (names != null)
                            lst.Add(GetStrJpgFile(names) + "|" + scale.ToString());


                        // Insets are found as in the other schema overload: SQUARE objects keyed
                        // by "OPISANIE" on the opened site.
                        int ctxt = MPLF.CreateSiteSelectContext(hMap, map_id, OBJLOCAL.SQUARE, "OPISANIE");
                        try
                        {
                            // The inset question appears only when the select context holds at
                            // least one object.
                            if (MapAccess.mapSeekSelectObjectCount(hMap, ctxt) > 0
                                && MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!",
                                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                int tobj = MapAccess.mapCreateSiteObject(hMap, map_id, KIND.IDDOUBLE2);
                                try
                                {
                                    // Each successful seek loads the next selected object into
                                    // tobj, and the loop ends when the seek returns 0 or less.
                                    for (SEEKTYPE acttype = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, map_id, tobj, ctxt, acttype) > 0; acttype = SEEKTYPE.NEXT)
                                    {
                                        int newScale = 0;
                                        int angle = 0;
                                        int semanticNumber = MapAccess.mapSemanticNumber(tobj, 9);
                                        if (semanticNumber != 0)
                                        {
                                            string semanticValue = MapAccess.netSemanticValue(tobj, semanticNumber);
                                            // "scale_angle" values are split on '_'. For example,
                                            // "1000_45" gives scale 1000 and angle 45, and a value
                                            // without '_' is read as the scale alone.
                                            if (semanticValue.Contains("_"))
                                            {
                                                string[] parts = semanticValue.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                                if (parts != null)
                                                {
                                                    newScale = MSF.ConvertToInt32(parts[0]);
                                                    angle = MSF.ConvertToInt32(parts.ElementAtOrDefault(1));
                                                }
                                            }
                                            else
                                                newScale = MSF.ConvertToInt32(semanticValue);
                                        }

                                        // A missing or zero scale becomes 500.
                                        if (newScale == 0)
                                            newScale = 500;

                                        // The inset is painted over the contour's own frame with
                                        // its angle, named with the next cnt digit.
                                        DFrame frame_print_2 = MPLF.CreateMultiContour(tobj).Frame;
                                        string[] names2 = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, hMap, map_path + (cnt++).ToString(), frame_print_2, newScale, angle);
                                        if (names2 != null)
                                            lst.Add(GetStrJpgFile(names2) + "|" + newScale.ToString());

                                    }
                                }
                                finally
                                {
                                    MapAccess.mapFreeObject(tobj);
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapDeleteSelectContext(ctxt);
                        }
                    }
                    finally
                    {
                        // Restores the view type, closes the site and deletes the saved map files
                        // whether painting succeeded or threw.
                        MapAccess.mapSetViewType(hMap, viewType);
                        MapAccess.mapCloseSiteForMap(hMap, map_id);
                        map.DeleteFile();

                    }
                }

                // null, not an empty array, signals that nothing was painted.
                return lst.Count > 0 ? lst.ToArray() : null;
            }
            catch (Exception exception)
            {
                // The logged exception is swallowed and the method falls through to return null.
                MSF.WriteError("CreateSchemaPicture", exception);
            }
            finally
            {
                // Runs after every return, including the dialog cancel, and sets the view flag to
                // 1 whenever it reads 0.
                if (MapAccess.mapGetSiteViewFlag(hMap, hMap) == 0)
                    MapAccess.mapSetSiteViewFlag(hMap, hMap, 1);
            }

            return null;
        }
    }
}
