/*
 * Builds drawing sheets attached to the open main map hMap through MapAccess: a redistribution
 * sheet, an SRZU on KPT scheme, a technical plan drawing and an ENK schema. Each method can first
 * ask in FrmSelectOp whether to reuse a drawing already stored in its document object, which is
 * saved to MSF.TempPath and opened as a site. Otherwise it creates a new site with the main map's
 * scale and fills it, either by copying object records out of a saved drawing or by creating
 * objects from the document's data. On success the site handle goes to SetDraftsSetting. On
 * failure any opened handle is closed and the error goes to MSF.WriteError. CreateRedistribution
 * and CreateDraftTP also close the map's other sites first and reopen them when they fail.
 */
using AppComHelper;
using MainDll;
using MainDll.general;
using MainDll.MP_v09;
using MainDll.TP_v07;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace IxroTor
{

    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Создание перераспределения.
        /// </summary>
        public bool CreateRedistribution(ClassMP_v09 ground)
        {
            // These handles are declared outside the try so that the catch can close whatever was
            // opened before an exception.
            int hMapOther = 0;
            int hMapDefine = 0;
            // Holds what MPLF.CloseSiteForMap returned, so the same sites can be reopened on every
            // early return or failure.
            object[] closedSites = null;
            try
            {
                // определяем данные по чертежу
                int tyDraft = 0;
                // если есть черчертеж перераспределения читаем его параметры
                if (MSF.MP9.Redistribution != null && !MSF.MP9.Redistribution.Empty)
                {
                    // The reuse dialog appears only when a redistribution drawing already exists;
                    // if it is cancelled, the method returns before any site has been closed, so
                    // nothing needs reopening.
                    using (AppComHelper.FrmSelectOp op = new FrmSelectOp(new System.Drawing.Size(), -1, "Перераспределение"))
                    {
                        if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            tyDraft = op.result;
                        }
                        else
                        { return false; }
                    }
                }

                // закрытие текущих файлов для перекрестного подключения
                closedSites = MPLF.CloseSiteForMap(hMap);

                // The reuse branch opens this fixed path, so it relies on SaveFile writing
                // other.sit into the temp folder.
                string fileName = Path.Combine(MSF.TempPath, "other.sit");
                // The new site uses the same resource file as the main map, built by joining the
                // map folder and the resource name.
                string rscName = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));
                // tyDraft can be 1 only when the dialog was shown, which needs a non-empty
                // Redistribution, so SaveFile is never called on a null drawing here.
                if (tyDraft == 1 && MSF.MP9.Redistribution.SaveFile(MSF.TempPath, 0))
                {
                    hMapOther = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
                }

                // A new sheet is built whenever no saved sheet was opened: no dialog, a dialog
                // result other than 1, a failed save or a failed open.
                if (hMapOther == 0)
                {
                    // Without a certificate the method reopens the closed sites and returns false,
                    // logging nothing.
                    if (ground.Engine.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(hMap, closedSites);
                        return false;
                    }
                    // The drawing is required as the source of objects; if it is missing, empty or
                    // fails to save, the exception leads to the catch, which reopens the closed
                    // sites.
                    if (MSF.MP9.Draft == null || MSF.MP9.Draft.Empty || !MSF.MP9.Draft.SaveFile(MSF.TempPath, 0))
                    {
                        throw new Exception("Ошибка файлов \"Чертежа\"");
                    }

                    // Opens the saved drawing as a second site so its objects can be read and
                    // copied.
                    hMapDefine = MapAccess.mapOpenSiteForMap(hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                    if (hMapDefine == 0)
                    {
                        throw new Exception("Ошибка \"Чертежа\"");
                    }

                    // Length is set to the marshalled size of the structure, the scale is copied
                    // from the main map and every projection field is zero.
                    CREATESITE creaSite = new CREATESITE();
                    creaSite.Length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CREATESITE));
                    creaSite.MapName = "other";
                    creaSite.MapType = MAPTYPE.LARGESCALE;
                    creaSite.MaterialProjection = 0;
                    creaSite.Scale = MapAccess.mapGetMapScale(hMap);
                    creaSite.FirstMainParallel = 0;
                    creaSite.SecondMainParallel = 0;
                    creaSite.AxisMeridian = 0;
                    creaSite.MainPointParallel = 0;

                    // On this early return the opened drawing site is closed before the other
                    // sites are reopened.
                    if (enginer.X509Cert == null)
                    {
                        MapAccess.mapCloseSiteForMap(hMap, hMapDefine);
                        MPLF.OpenSiteForMap(hMap, closedSites);
                        return false;
                    }

                    // Creates other.sit, appends it to the main map and returns its handle, where
                    // 0 means failure.
                    hMapOther = MapAccess.mapCreateAndAppendSite(hMap, fileName, rscName, ref creaSite);
                    if (hMapOther == 0)
                    {
                        throw new Exception("Ошибка создания \"Перераспределение\"");
                    }

                    // First pass copies the line objects picked by the context, moving each one as
                    // a raw object record.
                    int ContextOld = MPLF.CreateSiteSelectContext(hMap, hMapDefine, OBJLOCAL.LINE, "OPISANIE");
                    int ObjOld = MapAccess.mapCreateSiteObject(hMap, hMapDefine, KIND.IDDOUBLE2, 0);
                    try
                    {
                        SEEKTYPE tyS = SEEKTYPE.FIRST;
                        // The seek starts with FIRST and then switches to NEXT, so the loop goes
                        // through the context once and stops when the seek returns 0.
                        while (MapAccess.mapSeekSiteSelectObject(hMap, hMapDefine, ObjOld, ContextOld, tyS) != 0)
                        {
                            tyS = SEEKTYPE.NEXT;

                            // The buffer is sized by the object's record length, the record is
                            // read into it and written to the new site, and the object returned by
                            // the put is freed at once.
                            byte[] bufObj = new byte[MapAccess.mapGetObjectRecordLength(ObjOld)];
                            MapAccess.mapGetObjectRecord(ObjOld, bufObj, bufObj.Length);
                            MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(hMap, hMapOther, bufObj, bufObj.Length, 0));
                        }
                    }
                    finally
                    {
                        // The context and the object are released in finally, so an exception
                        // during copying does not leave them allocated.
                        MapAccess.mapFreeObject(ObjOld);
                        MapAccess.mapDeleteSelectContext(ContextOld);
                    }
                    // Second pass uses a title context on the same drawing and reuses the same
                    // variables for the new context and object.
                    ContextOld = MPLF.CreateSiteSelectContext(hMap, hMapDefine, OBJLOCAL.TITLE, "OPISANIE");
                    ObjOld = MapAccess.mapCreateSiteObject(hMap, hMapDefine, KIND.IDDOUBLE2, 0);
                    try
                    {
                        SEEKTYPE tyS = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSiteSelectObject(hMap, hMapDefine, ObjOld, ContextOld, tyS) != 0)
                        {
                            tyS = SEEKTYPE.NEXT;

                            // Only titles with codes 40105001, 40105002 and 40105004 are copied;
                            // all other titles are skipped.
                            if (MapAccess.mapObjectExcode(ObjOld) != 40105001 && MapAccess.mapObjectExcode(ObjOld) != 40105002 && MapAccess.mapObjectExcode(ObjOld) != 40105004)
                                continue;

                            byte[] bufObj = new byte[MapAccess.mapGetObjectRecordLength(ObjOld)];
                            MapAccess.mapGetObjectRecord(ObjOld, bufObj, bufObj.Length);
                            MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(hMap, hMapOther, bufObj, bufObj.Length, 0));
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(ObjOld);
                        MapAccess.mapDeleteSelectContext(ContextOld);
                    }
                    // Once copying is done the drawing site is closed and its temp files are
                    // removed, so only the new sheet stays attached.
                    MapAccess.mapCloseSiteForMap(hMap, hMapDefine);
                    MPLF.MapDeleteFile(MSF.TempPath, "draft");
                }
            }
            catch (Exception ex)
            {
                // Both handles are closed and reset to 0, so the check after the catch returns
                // false.
                if (hMapOther != 0) MapAccess.mapCloseSiteForMap(hMap, hMapOther);
                hMapOther = 0;

                // закрываем чертеж перераспределения после неудачной попытки создания перераспределения
                if (hMapDefine != 0) MapAccess.mapCloseSiteForMap(hMap, hMapDefine);
                hMapDefine = 0;

                // Restores the sites closed at the start; closedSites stays null if the failure
                // came before they were closed.
                MPLF.OpenSiteForMap(hMap, closedSites);
                MSF.WriteError("CreateRedistribution", ex);

            }

            // On success the closed sites are not reopened here; closedSites is passed on with the
            // sheet.
            if (hMapOther != 0)
            {
                SetDraftsSetting(hMapOther, "other", closedSites, VP._800, null);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Создание чертежа СРЗУ на КПТ.
        /// </summary>
        public bool CreateSRZUonKPT(ClassMP_v09 ground)
        {
            // Unlike CreateRedistribution, this method does not close the map's other sites, so no
            // list has to be restored.
            int hSRZUonKPT = 0;
            try
            {
                // определяем данные по чертежу
                int tyDraft = 0;
                // если есть черчертеж перераспределения читаем его параметры
                if (ground.SRZUonKPT != null && !ground.SRZUonKPT.Empty)
                {
                    // Here the dialog gets 1 as its second argument, where CreateRedistribution
                    // passes -1.
                    using (AppComHelper.FrmSelectOp op = new FrmSelectOp(new System.Drawing.Size(), 1, "СРЗУ на КПТ"))
                    {
                        if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            tyDraft = op.result;
                        }
                        else
                        { return false; }
                    }
                }

                // Reuse opens the fixed path srzuonkpt.sit, so it relies on SaveFile writing that
                // file into the temp folder.
                string fileName = Path.Combine(MSF.TempPath, "srzuonkpt.sit");
                string rscName = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));
                // SRZUonKPT.SaveFile is reached only when tyDraft is 1, which needs the dialog and
                // so a non-empty SRZUonKPT.
                if (tyDraft == 1 && ground.SRZUonKPT.SaveFile(MSF.TempPath, 0))
                {
                    hSRZUonKPT = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
                }

                // The scheme is built new whenever no saved scheme was opened; a reused scheme
                // gets no new objects.
                if (hSRZUonKPT == 0)
                {
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    CREATESITE creaSite = new CREATESITE();
                    creaSite.Length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CREATESITE));
                    creaSite.MapName = "srzuonkpt";
                    creaSite.MapType = MAPTYPE.LARGESCALE;
                    creaSite.MaterialProjection = 0;
                    creaSite.Scale = MapAccess.mapGetMapScale(hMap);
                    creaSite.FirstMainParallel = 0;
                    creaSite.SecondMainParallel = 0;
                    creaSite.AxisMeridian = 0;
                    creaSite.MainPointParallel = 0;

                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }

                    // Appends the new scheme site with the main map's resource file; 0 means
                    // creation failed.
                    hSRZUonKPT = MapAccess.mapCreateAndAppendSite(hMap, fileName, rscName, ref creaSite);
                    if (hSRZUonKPT == 0)
                    {
                        throw new Exception("Ошибка создания \"Схемы\"");
                    }

                    // Only parcels in state New are drawn; without Parcels the new site stays
                    // empty but is still returned.
                    if (ground.Parcels != null)
                    {
                        // Уч Кварталы, земельные участки
                        ClassParcel_v09[] newParcels = ground.GetParcels(MPObjectState.New);
                        foreach (ClassParcel_v09 parcel in newParcels)
                        {
                            if (parcel.BorderSpecified)
                            {
                                ClassPoint pt = parcel.Border.Frame.Centre;

                                // условный номер
                                string cn = ground.WT == WorkTypeMP.Form7 || ground.WT == WorkTypeMP.Form4 || ground.WT == WorkTypeMP.Form21 || ground.WT == WorkTypeMP.Form22 ? parcel.CadastralBlock + parcel.Definition : parcel.Definition;

                                List<SEMANTIC> semanticPoint = new List<SEMANTIC>();
                                semanticPoint.Add(new SEMANTIC(SemanticType.obj_species, ObjType.spcel));
                                semanticPoint.Add(new SEMANTIC(SemanticType.constNumber, cn));
                                // Each object carries two semantics, the species spcel and the
                                // label, and uses the parcel's own border as its geometry.
                                MPLF.CreateObjectOnPlan(hMap, hSRZUonKPT, parcel.Border, semanticPoint, true);
                            }

                            // Sub-parcels are walked for every new parcel, even one without a
                            // border, and each sub-parcel with a border is drawn and labelled with
                            // its FullDefinition.
                            foreach (ClassSubParcel_v09 item in parcel.SubParcels)
                            {
                                if (item.BorderSpecified)
                                {
                                    List<SEMANTIC> semanticPoint = new List<SEMANTIC>();
                                    semanticPoint.Add(new SEMANTIC(SemanticType.obj_species, ObjType.spcel));
                                    semanticPoint.Add(new SEMANTIC(SemanticType.constNumber, item.FullDefinition));
                                    MPLF.CreateObjectOnPlan(hMap, hSRZUonKPT, item.Border, semanticPoint, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes the partly filled scheme and resets the handle so the method returns
                // false.
                if (hSRZUonKPT != 0) MapAccess.mapCloseSiteForMap(hMap, hSRZUonKPT);
                hSRZUonKPT = 0;

                MSF.WriteError("CreateSRZUonKPT", ex);
            }

            if (hSRZUonKPT != 0)
            {
                // Null is passed in place of closed sites, since this method closed none.
                SetDraftsSetting(hSRZUonKPT, "srzuonkpt", null, VP._800, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Создание черетжа ТП.
        /// </summary>
        public bool CreateDraftTP(ClassTP_v07 techPlan)
        {
            // Kept outside the try so the catch can reach the site, the closed list and the draft
            // builder.
            int hMapDefine = 0;
            object[] closedSites = null;
            CreateDraftTP_v07 createDraftTp = null;
            try
            {
                // определяем данные по чертежу
                int tyDraft = 0;
                int scale = 500;
                int iPaper = 0;
                int orPaper = 0;
                // The builder is made before the dialog so it already exists for both the tyDraft
                // 2 path and the new-drawing path.
                createDraftTp = new CreateDraftTP_v07(techPlan);

                // данные об территории и предельных значениях х и ю
                AppComHelper.DFrame frm = techPlan.Frame;
                // The dialog gets the plan frame scaled by 1200 in each direction, e.g. a frame
                // 0.5 by 0.25 gives a size of 600 by 300.
                System.Drawing.Size dimension = new System.Drawing.Size(Convert.ToInt32(frm.Width * 1200), Convert.ToInt32(frm.Height * 1200));

                // The dialog flag is 0 with no saved drawing, 1 with a drawing and 2 with a
                // drawing and a changed border.
                int flag = 0;
                if (techPlan.DraftSpecified)
                {
                    if (techPlan.IsChangeBorder)
                    {
                        flag = 2;
                    }
                    else
                    {
                        flag = 1;
                    }
                }
                using (AppComHelper.FrmSelectOp op = new FrmSelectOp(dimension, flag, "Чертеж"))
                {
                    if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        tyDraft = op.result;
                        scale = op.scale;
                        iPaper = (Int32)op.paperSize;
                        orPaper = (Int32)op.paperOrientation;
                    }
                    else
                    { return false; }
                }

                // Result 2 only recomputes the drawing data in the builder, sets point properties
                // and saves the plan; no site is opened and false is returned before any site was
                // closed.
                if (tyDraft == 2 && createDraftTp != null)
                {
                    createDraftTp.CreateDraftTP(scale);
                    createDraftTp.SetPropertyPoint();
                    techPlan.Save();
                    return false;
                }

                // закрытие текущих файлов для перекрестного подключения
                closedSites = MPLF.CloseSiteForMap(hMap);

                string fileName = Path.Combine(MSF.TempPath, "draft.sit");
                // Reuse opens the fixed path draft.sit, so it relies on Draft.SaveFile writing
                // that file into the temp folder.
                if (tyDraft == 1 && techPlan.Draft.SaveFile(MSF.TempPath, 0))
                {
                    hMapDefine = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
                }

                if (hMapDefine == 0)
                {
                    if (enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(hMap, closedSites);
                        return false;
                    }

                    // The builder fills its point, edge, square and title collections for the
                    // chosen scale; the lists below are read from it afterwards.
                    createDraftTp.CreateDraftTP(scale);

                    // Points are taken from the values of the PointNT dictionary, so their order
                    // follows the dictionary's enumeration.
                    List<PointDraft> pointNT = createDraftTp.PointNT.Values.ToList();
                    List<EdgeDraft> listEdge = createDraftTp.ListEdge;
                    List<SquareDraft> listSquare = createDraftTp.ListSquare;
                    List<TitleDraft> listTitle = createDraftTp.ListTitle;

                    CREATESITE creaSite = new CREATESITE()
                    {
                        Length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = string.Format("{0}_{1}_{2}", scale, iPaper, orPaper), //название листа должно содержать  <масштаб>_форматА_ориентация(_лист размноженный) например: 500_1_2   1000_3_1_4
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(hMap),
                        FirstMainParallel = 0,
                        SecondMainParallel = 0,
                        AxisMeridian = 0,
                        MainPointParallel = 0
                    };

                    // This early return reopens the closed sites, as the one before it does.
                    if (enginer.X509Cert == null)
                    {
                        MPLF.OpenSiteForMap(hMap, closedSites);
                        return false;
                    }
                    // Unlike the redistribution sheet, this path joins the folder and resource
                    // name with Path.Combine.
                    string rscName = System.IO.Path.Combine(MapAccess.netGetMapPath(hMap), MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap)));

                    // Creates and appends draft.sit with the scale, paper size and orientation
                    // encoded in the sheet name.
                    hMapDefine = MapAccess.mapCreateAndAppendSite(hMap, fileName, rscName, ref creaSite);
                    if (hMapDefine == 0)
                    {
                        throw new Exception("Ошибка создания \"Чертежа\"");
                    }

                    #region Текстовые объекты

                    // добавляем в чертеж текстовые объекты
                    for (int i = 0; i < listTitle.Count; i++)
                    {
                        ExistenceType ty = listTitle[i].TitleType;
                        EDGE ed = listTitle[i].LineTitle;
                        string txt = listTitle[i].Definition;

                        // сформировать семантику
                        int exc = 40105004;
                        // Titles default to 40105004; light gives 40105002 and aerial gives
                        // 40105001.
                        if (ty == ExistenceType.light) exc = 40105002;
                        if (ty == ExistenceType.aerial) exc = 40105001;
                        SEMANTIC semanticPoint = new SEMANTIC(SemanticType.undefined, txt);

                        // создать линии чертежа
                        MPLF.CreateObjectTitle(hMap, hMapDefine, exc, semanticPoint, ed);
                    }

                    #endregion

                    #region Точки

                    //  добавляем в чертеж точки объекта и подписи
                    for (int i = 0; i < pointNT.Count; i++)
                    {
                        string txt = pointNT[i].Definition;
                        DOUBLEPOINT point = pointNT[i].Point;
                        DOUBLEPOINT defPoint = pointNT[i].DefPoint;
                        PointType type = pointNT[i].Type;

                        // Point objects default to 40102003; cPoint gives 40102002 and defPoint
                        // gives 40102001.
                        int exc = 40102003;
                        if (type == PointType.cPoint) exc = 40102002;
                        if (type == PointType.defPoint) exc = 40102001;

                        // формируем семантики для точеk
                        SEMANTIC semanticPoint = new SEMANTIC(SemanticType.undefined, txt);

                        // создаем точки
                        MPLF.CreateObjectPoint(hMap, hMapDefine, exc, semanticPoint, point);

                        // подпись для точек
                        exc = 40104001;
                        // Labels default to 40104001; cPoint and addPoint give 40104002 and
                        // defPoint gives 40101003.
                        if (type == PointType.cPoint || type == PointType.addPoint) exc = 40104002;
                        if (type == PointType.defPoint) exc = 40101003;

                        // A title needs an edge, so the label is placed on a zero-length edge that
                        // starts and ends at the point's label position.
                        EDGE edText = new EDGE(defPoint, defPoint);
                        MPLF.CreateObjectTitle(hMap, hMapDefine, exc, semanticPoint, edText);
                    }

                    #endregion

                    #region Границы

                    // Squares are drawn only when they have a contour and a type other than none,
                    // and only the points of the contour's first polygon are used.
                    for (int i = 0; i < listSquare.Count; i++)
                    {
                        // кадастровый квартал
                        if (listSquare[i].Contour != null)
                        {
                            EdgeType ty = listSquare[i].Type;
                            if (ty != EdgeType.none)
                            {
                                // Each type matches at most one of the checks below; any type not
                                // listed keeps 40103003, e.g. refZone gives 40103005.
                                int exc = 40103003;

                                if (ty == EdgeType.refKV) exc = 40103002;
                                if (ty == EdgeType.refZone) exc = 40103005;
                                if (ty == EdgeType.existParcel) exc = 40103006;
                                if (ty == EdgeType.applied) exc = 40103001;

                                if (ty == EdgeType.orBorder) exc = 40103007;
                                if (ty == EdgeType.RiverOrSea) exc = 40103008;

                                MPLF.CreateObjectLine(hMap, hMapDefine, exc, null, listSquare[i].Contour.Polygons[0].Points);
                            }
                        }
                    }

                    // Edges use the same type-to-code table as squares, drawn from each edge's own
                    // points.
                    for (int i = 0; i < listEdge.Count; i++)
                    {
                        EdgeType ty = listEdge[i].Type;
                        if (ty != EdgeType.none)
                        {
                            EDGE polyline = listEdge[i].Edge;

                            // тип контура
                            int exc = 40103003;

                            if (ty == EdgeType.refKV) exc = 40103002;
                            if (ty == EdgeType.refZone) exc = 40103005;
                            if (ty == EdgeType.existParcel) exc = 40103006;
                            if (ty == EdgeType.applied) exc = 40103001;

                            if (ty == EdgeType.orBorder) exc = 40103007;
                            if (ty == EdgeType.RiverOrSea) exc = 40103008;

                            MPLF.CreateObjectLine(hMap, hMapDefine, exc, null, polyline.Points);
                        }
                    }

                    #endregion
                }

            }
            catch (Exception ex)
            {
                // closedSites is reopened even when the failure came before any site was closed.
                if (hMapDefine != 0) MapAccess.mapCloseSiteForMap(hMap, hMapDefine);
                // Reset to 0 so the check after the catch returns false instead of handing on a
                // closed site.
                hMapDefine = 0;

                MPLF.OpenSiteForMap(hMap, closedSites);
                MSF.WriteError("CreateDraftTP", ex);

            }

            if (hMapDefine != 0)
            {
                // When a saved drawing was reused, CreateDraftTP(scale) has not run on
                // createDraftTp, yet the object is still passed on.
                SetDraftsSetting(hMapDefine, "draft", closedSites, VP._700, createDraftTp);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the ENK schema sheet; a new sheet gets the borders and labels of each object's
        /// parents, then lines and one title code copied from each object's own drawing; reused
        /// schemas are opened as saved.
        /// </summary>
        public bool CreateSchemaTP_ENK(ClassTP_v07 techPlan)
        {
            int hMapDefine = 0;
            try
            {
                // определяем данные по чертежу
                int tyDraft = 0;

                if (techPlan.SchemaSpecified)
                {
                    // The dialog appears only when a schema is already stored, and cancelling
                    // returns before anything is opened.
                    using (AppComHelper.FrmSelectOp op = new FrmSelectOp(new System.Drawing.Size(), -1, "Схема"))
                    {
                        if (op.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            tyDraft = op.result;
                        }
                        else
                        { return false; }
                    }

                }
                string fileName = Path.Combine(MSF.TempPath, "schema.sit");
                // Reuse opens the fixed path schema.sit, so it relies on Schema.SaveFile writing
                // that file into the temp folder.
                if (tyDraft == 1 && techPlan.Schema.SaveFile(MSF.TempPath, 0))
                {
                    hMapDefine = MapAccess.mapOpenSiteForMap(hMap, fileName, 0);
                }

                // This method closes no other sites, so its early returns and its catch have no
                // list to reopen.
                if (hMapDefine == 0)
                {
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    CREATESITE creaSite = new CREATESITE()
                    {
                        Length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CREATESITE)),
                        MapName = "schema", //название листа
                        MapType = MAPTYPE.LARGESCALE,
                        MaterialProjection = 0,
                        Scale = MapAccess.mapGetMapScale(hMap),
                        FirstMainParallel = 0,
                        SecondMainParallel = 0,
                        AxisMeridian = 0,
                        MainPointParallel = 0
                    };
                    if (enginer.X509Cert == null)
                    {
                        return false;
                    }
                    // Prefers the resource file named by MSF.TP7.Draft in the temp folder and
                    // falls back to the main map's resource when that file does not exist.
                    string rscName = Path.Combine(MSF.TempPath, MSF.TP7.Draft.Rsc_Name);
                    if (!File.Exists(rscName))
                    {
                        rscName = Path.Combine(MapAccess.netGetMapPath(hMap), MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap)));
                    }
                    hMapDefine = MapAccess.mapCreateAndAppendSite(hMap, fileName, rscName, ref creaSite);
                    if (hMapDefine == 0)
                    {
                        throw new Exception("Ошибка создания \"Схемы\"");
                    }

                    #region ENK

                    // обойма ЕНК
                    foreach (MainDll.TP_v07.ClassOKS_v07 item in techPlan.Objects)
                    {
                        // Only objects of type spenk that are also ClassENK_v07 instances are
                        // processed; other objects are skipped.
                        if (item.Type == ObjType.spenk)
                        {
                            ClassENK_v07 objENK = item as ClassENK_v07;
                            if (objENK != null)
                            {
                                #region Объект ЕНК

                                foreach (ClassENKObject obj in objENK.ObjectsENK)
                                {
                                    #region Образования ЕНК

                                    // Parent borders are drawn only when the object lists parents;
                                    // the combined-plan copy below runs for every ENK object
                                    // either way.
                                    if (obj.TP_v07.ParentsSpecified)
                                    {
                                        // определим тип объекта
                                        int excLine = 40103009;
                                        // If the resource lookup for line code 40103009 returns 0,
                                        // borders use 40103001 instead.
                                        int exc = MapAccess.mapRscObjectCode(hMap, excLine, OBJLOCAL.LINE) == 0 ? 40103001 : 40103009;

                                        List<ClassCadastral> parents = new List<ClassCadastral>();
                                        // Parents with a repeated Number are dropped and the first
                                        // one kept, e.g. numbers 1, 2, 1 give parents 1 and 2.
                                        for (int i = 0; i < obj.TP_v07.Parents.Count; i++)
                                        {
                                            ClassCadastral par = obj.TP_v07.Parents[i];
                                            // если не нашлось с таким номером
                                            if (parents.FindIndex(p => p.Number == par.Number) == -1)
                                            {
                                                parents.Add(par);
                                            }
                                        }

                                        // создадим объекты-образования
                                        foreach (ClassCadastral parent in parents)
                                        {
                                            // Every polygon of a parent's border becomes its own
                                            // line object with the chosen code.
                                            foreach (ClassPolygon poly in parent.Border.Polys)
                                            {
                                                MPLF.CreateObjectLine(hMap, hMapDefine, exc, null, poly.Points);
                                            }
                                            // A multi-contour parent gets one 40105002 title per
                                            // contour with the contour's definition; any other
                                            // parent gets a single title with its number, each on
                                            // a short edge from the frame centre to pt.PointInc(0,
                                            // 1).
                                            if (parent.IsMulty)
                                            {
                                                foreach (ClassContour cont in parent.Border.Contours)
                                                {
                                                    ClassPoint pt = new ClassPoint(cont.Frame.Centre);
                                                    SEMANTIC semanticTitle1 = new SEMANTIC(SemanticType.undefined, cont.Definition);
                                                    MPLF.CreateObjectTitle(hMap, hMapDefine, 40105002, semanticTitle1, new EDGE(pt.Coord, pt.PointInc(0, 1)));
                                                }
                                            }
                                            else
                                            {
                                                ClassPoint pt = new ClassPoint(parent.Border.Frame.Centre);
                                                SEMANTIC semanticTitle1 = new SEMANTIC(SemanticType.undefined, parent.Number);
                                                MPLF.CreateObjectTitle(hMap, hMapDefine, 40105002, semanticTitle1, new EDGE(pt.Coord, pt.PointInc(0, 1)));
                                            }
                                        }
                                    }

                                    #region Совмещенный план
                                    // Совмещенный план

                                    if (!obj.TP_v07.DraftSpecified || obj.TP_v07.Draft.Empty || !obj.TP_v07.Draft.SaveFile(MSF.TempPath, 0))
                                    {
                                        throw new Exception("Ошибка файлов \"Чертежа\"");
                                    }
                                    // All objects reuse the same draft.sit path, so each drawing
                                    // is opened, copied, closed and deleted before the next object
                                    // is handled.
                                    int hSITEDefine1 = MapAccess.mapOpenSiteForMap(hMap, Path.Combine(MSF.TempPath, "draft.sit"), 0);
                                    if (hSITEDefine1 == 0)
                                    {
                                        throw new Exception("Ошибка \"Чертежа\"");
                                    }

                                    try
                                    {
                                        // линии с совмещенного плана
                                        int ContextDefine1 = MapAccess.mapCreateSiteSelectContext(hMap, hSITEDefine1);
                                        int ObjDefine1 = MapAccess.mapCreateSiteObject(hMap, hSITEDefine1, KIND.IDDOUBLE2, 0);
                                        try
                                        {
                                            // The context is first called with OBJLOCAL.ALL and 0,
                                            // then with OBJLOCAL.LINE and 1, so that only line
                                            // objects are sought.
                                            MapAccess.mapSelectLocal(ContextDefine1, OBJLOCAL.ALL, 0);
                                            MapAccess.mapSelectLocal(ContextDefine1, OBJLOCAL.LINE, 1);
                                            SEEKTYPE ty1 = SEEKTYPE.FIRST;
                                            while (MapAccess.mapSeekSiteSelectObject(hMap, hSITEDefine1, ObjDefine1, ContextDefine1, ty1) != 0)
                                            {
                                                ty1 = SEEKTYPE.NEXT;

                                                // Each line is copied as a raw record into the
                                                // schema site, and the object returned by the put is
                                                // freed straight away.
                                                byte[] bufObj = new byte[MapAccess.mapGetObjectRecordLength(ObjDefine1)];
                                                MapAccess.mapGetObjectRecord(ObjDefine1, bufObj, bufObj.Length);
                                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(hMap, hMapDefine, bufObj, bufObj.Length, 0));
                                            }
                                        }
                                        finally
                                        {
                                            MapAccess.mapFreeObject(ObjDefine1);
                                            MapAccess.mapDeleteSelectContext(ContextDefine1);
                                        }
                                        // Second pass reads titles through the MPLF helper and
                                        // keeps only those with code 40105002.
                                        ContextDefine1 = MPLF.CreateSiteSelectContext(hMap, hSITEDefine1, OBJLOCAL.TITLE, "OPISANIE");
                                        ObjDefine1 = MapAccess.mapCreateSiteObject(hMap, hSITEDefine1, KIND.IDDOUBLE2, 0);
                                        try
                                        {
                                            SEEKTYPE ty1 = SEEKTYPE.FIRST;
                                            while (MapAccess.mapSeekSiteSelectObject(hMap, hSITEDefine1, ObjDefine1, ContextDefine1, ty1) != 0)
                                            {
                                                ty1 = SEEKTYPE.NEXT;

                                                if (MapAccess.mapObjectExcode(ObjDefine1) != 40105002)
                                                    continue;

                                                byte[] bufObj = new byte[MapAccess.mapGetObjectRecordLength(ObjDefine1)];
                                                MapAccess.mapGetObjectRecord(ObjDefine1, bufObj, bufObj.Length);
                                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(hMap, hMapDefine, bufObj, bufObj.Length, 0));
                                            }
                                        }
                                        finally
                                        {
                                            MapAccess.mapFreeObject(ObjDefine1);
                                            MapAccess.mapDeleteSelectContext(ContextDefine1);
                                        }
                                    }
                                    finally
                                    {
                                        // The drawing site is closed and its temp files deleted
                                        // even when copying throws, so the next object can save to
                                        // the same path.
                                        MapAccess.mapCloseSiteForMap(hMap, hSITEDefine1);
                                        MPLF.MapDeleteFile(MSF.TempPath, "draft");
                                    }

                                    #endregion

                                    #endregion
                                }

                                #endregion

                            }
                        }
                    }

                    #endregion
                }

            }
            catch (Exception ex)
            {
                // Closes the partly built schema and resets the handle; the error is logged under
                // the name CreateSchemaTP.
                if (hMapDefine != 0) MapAccess.mapCloseSiteForMap(hMap, hMapDefine);
                hMapDefine = 0;
                MSF.WriteError("CreateSchemaTP", ex);
            }

            if (hMapDefine != 0)
            {
                // Null is passed for closed sites and for the builder, since this method uses
                // neither.
                SetDraftsSetting(hMapDefine, "schema", null, VP._700, null);
                return true;
            }
            return false;
        }
    }
}
