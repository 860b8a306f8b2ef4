/*
 * Builds parcel-related map content through the MapAccess API: it collects the sub-parcels of a
 * cadastral parcel from the source layer, passes map-selection requests to the task object, and
 * creates three extra site layers (draft, schema and geodesic) for an MP_v09 record. The three
 * create methods follow one pattern: ask through FrmSelectOp when stored data already exists,
 * reopen a stored .sit file written to MSF.TempPath or else build a new site with
 * mapCreateAndAppendSite, fill it with objects, and hand the handle to SetDraftsSetting on
 * success. The schema and geodesic builders both read draft.sit from the temp folder and delete it
 * afterwards, so they first re-save MSF.MP9.Draft there. CreateDraftMP and CreateGeodesicMP close
 * the map's other sites with MPLF.CloseSiteForMap and keep the returned params_map so those sites
 * can be reopened on failure or passed on with the new layer. Select contexts and site object
 * handles are released in finally blocks.
 */
namespace IxroTor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using AppComHelper;
    using MainDll.general;
    using MainDll.GP_v10;
    using MainDll.MP_v09;

    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Дополнительный метод во избежание ошибок в параметрах команд - выборка Подзгемельных объектов
        /// </summary>
        /// <param name="cadastral">выбранный кадастровый участок </param>
        public void GetSubCadastarlMultyContour(ref ClassCadastral cadastral)
        {
            // Works only in the MAP view mode; in any other mode the parcel is returned unchanged.
            if (MSF.GetVP == VP.MAP)
            {
                string FilterStr = string.Format("{0}/*", cadastral.Number);
                // The select context and the single reusable object handle are both bound to the
                // main map and are released in the finally block.
                int hSelect = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
                int hObject = MapAccess.mapCreateSiteObject(this.hMap, this.hMap, KIND.IDDOUBLE2);
                try
                {
                    // All layers are cleared first and then only the Source layer is enabled, so
                    // the search covers that layer alone.
                    MapAccess.mapSelectLayer(hSelect, -1, 0);
                    MapAccess.mapSelectLayer(hSelect, this.GetNumberLayer(this.hMap, LAYERTYPE.Source), 1);
                    MapAccess.mapSelectSemanticAppend(hSelect, SemHow.CMEQUAL, (int)IDS.CadastralNumber, FilterStr);
                    List<String> CadNumbers = new List<string>();
                    SEEKTYPE iseek = SEEKTYPE.FIRST;
                    // The first seek uses FIRST and every later one NEXT; the loop ends when the
                    // seek returns zero or less.
                    while (MapAccess.mapSeekSiteSelectObject(this.hMap, this.hMap, hObject, hSelect, iseek) > 0)
                    {
                        iseek = SEEKTYPE.NEXT;
                        // Keeps only objects that belong to the main map site itself.
                        if (MapAccess.mapGetObjectSiteIdent(this.hMap, hObject) == this.hMap)
                        {
                            // A semantic number of 0 means the object has no cadastral-number
                            // semantic, so nothing is collected for it.
                            int semNumber = MapAccess.mapSemanticNumber(hObject, (int)IDS.CadastralNumber);
                            if (semNumber != 0) { CadNumbers.Add(MapAccess.netSemanticValue(hObject, semNumber)); }
                        }
                    }
                    foreach (string Number in CadNumbers)
                    {
                        // IndexOf returns -1 when there is no slash, so subNumberStart becomes 0 and
                        // the number is skipped.
                        int subNumberStart = Number.IndexOf('/') + 1;
                        if (subNumberStart != 0)
                        {
                            // Takes the text after the slash, cut before a '(' if one is present:
                            // "77:01:0001001:5/3" gives 3 and "77:01:0001001:5/3(1)" also gives 3.
                            int SubParcelNum = !Number.Contains('(') ? MSF.ConvertToInt32(Number.Substring(subNumberStart).Trim()) : MSF.ConvertToInt32(Number.Substring(subNumberStart, Number.IndexOf('(') - subNumberStart).Trim());
                            // A result of 0 is dropped, and a sub-number that
                            // GetSubCadastralByNumber already finds is not added again, so several
                            // objects with the same sub-number give one entry.
                            if (SubParcelNum != 0 && cadastral.GetSubCadastralByNumber(SubParcelNum) == null)
                            {
                                // The full number string, suffix included, identifies the border;
                                // a null or empty border means the sub-parcel is not added.
                                ClassBorder Border = this.GetBorder(ObjType.SUBCARDASTRAL, Number, Guid.Empty,
                                    Guid.Empty);
                                if (Border != null && !Border.Empty)
                                {
                                    ClassSubCadastral subCadastral = new ClassSubCadastral(cadastral, SubParcelNum,
                                        Border);
                                    cadastral.SubCadastrals.Add(subCadastral);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even when the search throws, so the native handles never outlive the
                    // call.
                    MapAccess.mapFreeObject(hObject);
                    MapAccess.mapDeleteSelectContext(hSelect);
                }
            }
        }


        public void SelectObjectsOnMap()
        {
            // A fresh start form with IsSelect set must be assigned before the task starts,
            // because the task reads it as its selection parameters.
            this.myTask.StartForm = new ClassStartForm { IsSelect = true };
            this.myTask.StartSelectObjectsOnMap();
        }

        /// <summary>
        /// Выберать контура на карте 
        /// </summary>
        /// <param name="sf">класс с параметрами выбора</param>
        public void SelectContoursOnMap(ClassStartForm sf)
        {
            // The caller's parameters are stored on the task before the contour selection starts.
            this.myTask.StartForm = sf;
            this.myTask.StartSelectContoursOnMap();
        }

        /// <summary>
        /// Создать чертеж  для МП в сит версии SXF
        /// </summary>
        /// <param name="mp">класс с параметрами МП</param>
        /// <returns>успешность создания</returns>
        public bool CreateDraftMP(ClassMP_v09 mp)
        {
            // Stays 0 until a draft site is opened or created; its value at the end decides both
            // the return value and whether SetDraftsSetting runs.
            int hDraft = 0;
            // Remains null until the other sites are closed; it is what reopens them on every
            // failure after that point.
            object[] params_map = null;
            CreateDraftMP_v09 createDraftMp = null;
            try
            {
                createDraftMp = new CreateDraftMP_v09(mp);
                DFrame mf = mp.Frame;
                int status = 0;
                int scale = 500;
                int pap = 0;
                int ori = 0;
                // Image size passed to the dialog is the frame size times 1200, rounded: a frame
                // of 0.21 by 0.297 gives 252 by 356.
                Size sizeimage = new Size(Convert.ToInt32(mf.Width * 1200), Convert.ToInt32(mf.Height * 1200));
                int draftState = 0;
                // Dialog state: 0 when no stored draft exists, 1 when a stored draft exists and
                // mp.isChange is false, 2 when it exists and has changed.
                if (mp.Draft != null && !mp.Draft.Empty) { draftState = mp.isChange ? 2 : 1; }
                using (FrmSelectOp r = new FrmSelectOp(sizeimage, draftState, "Чертеж"))
                {
                    // Cancelling returns false before any site has been closed, so nothing needs
                    // restoring.
                    if (r.ShowDialog() == DialogResult.OK)
                    {
                        status = r.result;
                        scale = r.scale;
                        pap = (int)r.paperSize;
                        ori = (int)r.paperOrientation;
                    }
                    else { return false; }
                }
                // Result 2 only rebuilds the draft data at the chosen scale and saves the point
                // types into MSF.MP9 without touching map sites; it returns false, so no layer is
                // handed to SetDraftsSetting.
                if (status == 2 && createDraftMp != null)
                {
                    createDraftMp.CreateDraftMP(scale);
                    MSF.MP9.SetPointType(createDraftMp.PointNT);
                    MSF.MP9.Save();
                    return false;
                }
                else
                {
                    // From here on every exit must reopen these sites, either directly or through
                    // SetDraftsSetting.
                    params_map = MPLF.CloseSiteForMap(this.hMap);
                    string draftPath = Path.Combine(MSF.TempPath, "draft.sit");
                    // Directory of the main map joined with its resource file name, so the new
                    // site uses the same classifier as the map.
                    string cPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));
                    // Result 1 reuses the stored draft: it is written to the temp folder and
                    // draft.sit is opened; if the save or the open fails hDraft stays 0 and the
                    // draft is rebuilt below.
                    if (status == 1 && mp.Draft.SaveFile(MSF.TempPath))
                    { hDraft = MapAccess.mapOpenSiteForMap(this.hMap, draftPath); }
                    if (hDraft == 0)
                    {
                        // Without a certificate the closed sites are reopened and nothing is
                        // built.
                        if (this.enginer.X509Cert == null) { MPLF.OpenSiteForMap(this.hMap, params_map); return false; }
                        createDraftMp.CreateDraftMP(scale);
                        // Points are taken from the builder's dictionary values, so their order
                        // follows that collection.
                        List<PointDraft> ListPoints = createDraftMp.PointNT.Values.ToList();
                        List<EdgeDraft> ListEdge = createDraftMp.ListEdge;
                        List<TitleDraft> ListTitle = createDraftMp.ListTitle;

                        CREATESITE createSite = new CREATESITE();
                        createSite.Length = Marshal.SizeOf(typeof(CREATESITE));
                        // Site name records the dialog choices, for example scale 500, paper 0 and
                        // orientation 1 give "500_0_1".
                        createSite.MapName = string.Format("{0}_{1}_{2}", scale, pap, ori);
                        createSite.MapType = MAPTYPE.LARGESCALE;
                        createSite.MaterialProjection = 0;
                        // The new site takes its scale from the main map rather than the chosen
                        // drawing scale.
                        createSite.Scale = MapAccess.mapGetMapScale(this.hMap);
                        createSite.FirstMainParallel = 0.0;
                        createSite.SecondMainParallel = 0.0;
                        createSite.AxisMeridian = 0.0;
                        createSite.MainPointParallel = 0.0;
                        if (this.enginer.X509Cert == null) { MPLF.OpenSiteForMap(this.hMap, params_map); return false; }
                        hDraft = MapAccess.mapCreateAndAppendSite(this.hMap, draftPath, cPath, ref createSite);
                        // The throw reaches the catch block, which also reopens the closed sites.
                        if (hDraft == 0) { throw new Exception("Ошибка создания \"Чертежа\""); }
                        // Each title gets a classifier code from its existence type; types not
                        // listed keep the default code.
                        for (int i = 0; i < ListTitle.Count; i++)
                        {
                            ExistenceType type = ListTitle[i].TitleType;
                            EDGE title = ListTitle[i].LineTitle;
                            string def = ListTitle[i].Definition;
                            int sd = 40105004;
                            switch (type)
                            {
                                case ExistenceType.PERMANENT:
                                    sd = 40105001;
                                    break;
                                case ExistenceType.REMOVABLE:
                                case ExistenceType.TERRITORY:
                                    sd = 40105002;
                                    break;
                            }
                            // The title's definition text is stored as its semantic.
                            SEMANTIC semant = new SEMANTIC(SemanticType.UEGRN32, def);
                            MPLF.CreateObjectTitle(this.hMap, hDraft, sd, semant, title);
                        }
                        // Each point yields two objects: a title placed at DefPoint and a point
                        // object at Point that carries the same definition plus a TITLE_LINK
                        // semantic holding the title's number.
                        for (int i = 0; i < ListPoints.Count; i++)
                        {
                            string def = ListPoints[i].Definition;
                            PointType type = ListPoints[i].Type;
                            DOUBLEPOINT coord = ListPoints[i].Point;
                            DOUBLEPOINT defpoint = ListPoints[i].DefPoint;
                            int cl = 40102003;
                            int st = 40104001;
                            switch (type)
                            {
                                case PointType.OLD:
                                    cl = 40102001;
                                    st = 40101003;
                                    break;
                                case PointType.New:
                                    cl = 40102002;
                                    st = 40104002;
                                    break;
                                // Changed points keep the default point code and change only the
                                // title code.
                                case PointType.Changed:
                                    st = 40104002;
                                    break;
                            }
                            // A zero-length edge with both ends at DefPoint places the title at
                            // one spot.
                            EDGE title = new EDGE(defpoint, defpoint);
                            SEMANTIC semant = new SEMANTIC(SemanticType.UEGRN32, def);
                            // The title must be created before the point, because the number it
                            // returns is what the link semantic stores.
                            int num = MPLF.CreateObjectTitle(this.hMap, hDraft, st, semant, title);
                            SEMANTIC numtitle = new SEMANTIC(SemanticType.TITLE_LINK, num);
                            MPLF.CreateObjectPoint(this.hMap, hDraft, cl, new SEMANTIC[]
                                {
                                    semant, 
                                    numtitle
                                }, coord);
                        }
                        for (int i = 0; i < ListEdge.Count; i++)
                        {
                            EdgeType type = ListEdge[i].Type;
                            // Defect edges are never drawn; edge types not listed in the switch
                            // keep the default code.
                            if (type != EdgeType.Defect)
                            {
                                EDGE edge = ListEdge[i].Edge;
                                int sd = 40103003;
                                switch (type)
                                {
                                    case EdgeType.UntoughtEdge:
                                        sd = 40103002;
                                        break;
                                    case EdgeType.New:
                                        sd = 40103001;
                                        break;
                                    case EdgeType.Point:
                                        sd = 40103004;
                                        break;
                                }
                                // Lines are created without semantics.
                                MPLF.CreateObjectLine(this.hMap, hDraft, sd, null, edge.Points);
                            }
                        }
                        // Only SPLIT and DIVIDED work adds labels for the included parts, each at
                        // its centre with the same code as removable titles.
                        if (mp.WT == WorkTypeMP.SPLIT || mp.WT == WorkTypeMP.DIVIDED)
                        {
                            foreach (ClassParcel_v09 p in mp.Parcels)
                            {
                                foreach (ClassPrevWithRedistribute_v09 pwr in p.PrevWithRedistributes)
                                {
                                    foreach (ClassIncludedPart_v09 ip in pwr.IncludedParts)
                                    {
                                        SEMANTIC semant = new SEMANTIC(SemanticType.UEGRN32, ip.Definition);
                                        EDGE title = new EDGE(ip.Centre, ip.Centre);
                                        MPLF.CreateObjectTitle(this.hMap, hDraft, 40105002, semant, title);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes a half-built draft, reopens the other sites and logs the error; hDraft is
                // reset so the method returns false.
                if (hDraft != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hDraft); }
                hDraft = 0;
                MPLF.OpenSiteForMap(this.hMap, params_map);
                MSF.WriteError("CreateDraftMP", ex,false);
            }
            // On success the handle, the saved site parameters and the draft builder go to
            // SetDraftsSetting.
            if (hDraft != 0) { this.SetDraftsSetting(hDraft, "draft", params_map, VP.MAP, createDraftMp); return true; }
            return false;
        }

        /// <summary>
        /// Создать схему для МП в сит версии SXF
        /// </summary>
        /// <param name="mp">класс с параметрами МП</param>
        /// <returns>успешность создания</returns>
        public bool CreateSchemaMP(ClassMP_v09 mp)
        {
            // hDraft here is only a temporary read handle on draft.sit, closed before the method
            // ends.
            int hSchema = 0;
            int hDraft = 0;
            try
            {
                int status = 0;
                // The dialog is shown only for a stored schema; without one status stays 0 and the
                // schema is always rebuilt.
                if (mp.Schema != null && !mp.Schema.Empty)
                {
                    using (FrmSelectOp r = new FrmSelectOp(new Size(), -1, "Схема"))
                    {
                        if (r.ShowDialog() == DialogResult.OK) { status = r.result; }
                        else { return false; }
                    }
                }
                string schemaPath = Path.Combine(MSF.TempPath, "schema.sit");
                string cPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));
                // Status 1 can only be set after the dialog, which runs only when mp.Schema is not
                // null, so mp.Schema is safe to use here.
                if (status == 1 && mp.Schema.SaveFile(MSF.TempPath))
                { hSchema = MapAccess.mapOpenSiteForMap(this.hMap, schemaPath); }
                if (hSchema == 0)
                {
                    if (this.enginer.X509Cert == null) { return false; }
                    // MSF.MP9.Draft, not mp.Draft, must exist and be written to the temp folder,
                    // because draft.sit is the source of the lines and titles copied below.
                    if (MSF.MP9.Draft == null || MSF.MP9.Draft.Empty || !MSF.MP9.Draft.SaveFile(MSF.TempPath))
                    { throw new Exception("Ошибка файлов \"Чертежа\""); }
                    CREATESITE createSite = new CREATESITE();
                    createSite.Length = Marshal.SizeOf(typeof(CREATESITE));
                    createSite.MapName = "schema";
                    createSite.MapType = MAPTYPE.LARGESCALE;
                    createSite.MaterialProjection = 0;
                    createSite.Scale = MapAccess.mapGetMapScale(this.hMap);
                    createSite.FirstMainParallel = 0.0;
                    createSite.SecondMainParallel = 0.0;
                    createSite.AxisMeridian = 0.0;
                    createSite.MainPointParallel = 0.0;
                    if (this.enginer.X509Cert == null) { return false; }
                    hSchema = MapAccess.mapCreateAndAppendSite(this.hMap, schemaPath, cPath, ref createSite);
                    if (hSchema == 0) { throw new Exception("Ошибка создания \"Схемы\""); }
                    hDraft = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"));
                    if (hDraft == 0) { throw new Exception("Ошибка \"Чертежа\""); }
                    List<TitleDraft> ListTitle = new List<TitleDraft>();
                    if (mp.Parcels != null)
                    {
                        foreach (ClassParcel_v09 p in mp.Parcels)
                        {
                            // Only blocks of at least 12 characters whose characters 6 to 11 are
                            // not "000000" get a label: "77:01:0001001" gives "000100" and is
                            // kept, "77:01:0000000" is skipped.
                            if (!string.IsNullOrEmpty(p.CadastralBlock) && p.CadastralBlock.Length >= 12 && p.CadastralBlock.Substring(6, 6) != "000000")
                            {
                                // The label sits at the top-left corner of the parcel border's
                                // frame.
                                DOUBLEPOINT pt = p.Border.Frame.TopLeft();
                                TitleDraft MyTitle = new TitleDraft(p.CadastralBlock, ExistenceType.REMOVABLE, new EDGE(pt, pt), FA.START);
                                // A definition already in the list is not added again, so a block
                                // shared by several parcels is labelled once.
                                bool isadd = false;
                                foreach (TitleDraft t in ListTitle)
                                {
                                    if (t.Definition == MyTitle.Definition) { isadd = true; }
                                }
                                if (!isadd) { ListTitle.Add(MyTitle); }
                            }
                        }
                    }
                    if (ListTitle.Count > 0)
                    {
                        for (int i = 0; i < ListTitle.Count; i++)
                        {
                            EDGE title = ListTitle[i].LineTitle;
                            string def = ListTitle[i].Definition;
                            int sd = 40105002;
                            SEMANTIC semant = new SEMANTIC(SemanticType.UEGRN32, def);
                            MPLF.CreateObjectTitle(this.hMap, hSchema, sd, semant, title);
                        }
                    }
                    // First pass: clear all localizations, then enable LINE only, so every line
                    // object of the draft is copied.
                    int hSelect = MapAccess.mapCreateSiteSelectContext(this.hMap, hDraft);
                    int hObject = MapAccess.mapCreateSiteObject(this.hMap, hDraft, KIND.IDDOUBLE2);
                    try
                    {
                        MapAccess.mapSelectLocal(hSelect, OBJLOCAL.ALL, 0);
                        MapAccess.mapSelectLocal(hSelect, OBJLOCAL.LINE, 1);
                        SEEKTYPE iseek = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSiteSelectObject(this.hMap, hDraft, hObject, hSelect, iseek) != 0)
                        {
                            iseek = SEEKTYPE.NEXT;
                            // Records are copied as raw bytes; the handle returned by
                            // mapPutObjectRecord is freed at once so each copy does not leak an
                            // object.
                            byte[] record = new byte[MapAccess.mapGetObjectRecordLength(hObject)];
                            MapAccess.mapGetObjectRecord(hObject, record, record.Length);
                            MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, hSchema, record, record.Length));
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(hObject);
                        MapAccess.mapDeleteSelectContext(hSelect);
                    }
                    // Second pass over the draft's title objects; only the three title codes used
                    // by CreateDraftMP for its title list are copied, so point titles are left
                    // out.
                    hSelect = MPLF.CreateSiteSelectContext(this.hMap, hDraft, OBJLOCAL.TITLE, "OPISANIE");
                    hObject = MapAccess.mapCreateSiteObject(this.hMap, hDraft, KIND.IDDOUBLE2);
                    try
                    {
                        SEEKTYPE iseek = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSiteSelectObject(this.hMap, hDraft, hObject, hSelect, iseek) != 0)
                        {
                            iseek = SEEKTYPE.NEXT;
                            if (MapAccess.mapObjectExcode(hObject) == 40105001 || MapAccess.mapObjectExcode(hObject) == 40105002 || MapAccess.mapObjectExcode(hObject) == 40105004)
                            {
                                byte[] record = new byte[MapAccess.mapGetObjectRecordLength(hObject)];
                                MapAccess.mapGetObjectRecord(hObject, record, record.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, hSchema, record, record.Length));
                            }
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(hObject);
                        MapAccess.mapDeleteSelectContext(hSelect);
                    }
                    // The draft is closed and its temp files deleted, which is why each builder
                    // that reads draft.sit first saves it again.
                    MapAccess.mapCloseSiteForMap(this.hMap, hDraft);
                    MPLF.MapDeleteFile(MSF.TempPath, "draft");
                }
            }
            catch (Exception ex)
            {
                // Any partially created schema and the draft read handle are closed; hSchema
                // becomes 0 so the method returns false.
                if (hSchema != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hSchema); }
                hSchema = 0;
                if (hDraft != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hDraft); }
                hDraft = 0;
                MSF.WriteError("CreateSchemaMP", ex,false);
            }
            // No site parameters are passed, since this method never closes the map's other sites.
            if (hSchema != 0) { this.SetDraftsSetting(hSchema, "schema", null, VP.MAP, null); return true; }
            return false;
        }

        /// <summary>
        /// Создать ГП  для МП
        /// </summary>
        /// <param name="ground">класс с параметрами МП</param>
        /// <returns>успешность создания</returns>
        public bool CreateGeodesicMP(ClassMP_v09 ground)
        {
            int hGeodesic = 0;
            int hSGP = 0;
            int hDraft = 0;
            object[] params_map = null;
            try
            {
                int status = 0;
                // The dialog checks MSF.MP9.Geodesic, not the ground argument.
                if (MSF.MP9.Geodesic != null && !MSF.MP9.Geodesic.Empty)
                {
                    using (FrmSelectOp r = new FrmSelectOp(new Size(), -1, "СГП"))
                    {
                        if (r.ShowDialog() == DialogResult.OK) { status = r.result; }
                        else { return false; }
                    }
                }
                // Other sites are closed here; every later exit either reopens them or passes
                // params_map to SetDraftsSetting.
                params_map = MPLF.CloseSiteForMap(this.hMap);
                string geoPath = Path.Combine(MSF.TempPath, "geodesic.sit");
                string cPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));
                // Status 1 reuses the stored layer by saving it to the temp folder and opening
                // geodesic.sit; on failure the layer is rebuilt.
                if (status == 1 && MSF.MP9.Geodesic.SaveFile(MSF.TempPath))
                { hGeodesic = MapAccess.mapOpenSiteForMap(this.hMap, geoPath); }
                if (hGeodesic == 0)
                {
                    if (this.enginer.X509Cert == null) { MPLF.OpenSiteForMap(this.hMap, params_map); return false; }
                    // The draft must be saved even in schematic mode, where it is not copied.
                    if (MSF.MP9.Draft == null || MSF.MP9.Draft.Empty || !MSF.MP9.Draft.SaveFile(MSF.TempPath))
                    { throw new Exception("Ошибка файлов \"Чертежа\""); }
                    CREATESITE createSite = new CREATESITE();
                    createSite.Length = Marshal.SizeOf(typeof(CREATESITE));
                    createSite.MapName = "geodesic";
                    createSite.MapType = MAPTYPE.LARGESCALE;
                    createSite.MaterialProjection = 0;
                    createSite.Scale = MapAccess.mapGetMapScale(this.hMap);
                    createSite.FirstMainParallel = 0.0;
                    createSite.SecondMainParallel = 0.0;
                    createSite.AxisMeridian = 0.0;
                    createSite.MainPointParallel = 0.0;
                    if (this.enginer.X509Cert == null) { MPLF.OpenSiteForMap(this.hMap, params_map); return false; }
                    hGeodesic = MapAccess.mapCreateAndAppendSite(this.hMap, geoPath, cPath, ref createSite);
                    if (hGeodesic == 0) { throw new Exception("Ошибка создания \"СГП\""); }
                    DialogResult rs = DialogResult.No;
                    // The question is asked only when the SCHEMA setting is 1; otherwise rs stays
                    // No and the full layer is built.
                    if (MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1)
                    {
                        rs = MessageBox.Show("Отобразить объект схематично?\nДа - схематично; \nНет - полностью; \n",
                            "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    }
                    // Full mode copies every draft object, with no localization filter, into the
                    // geodesic site, then closes and deletes the draft.
                    if (rs == DialogResult.No)
                    {
                        hDraft = MapAccess.mapOpenSiteForMap(this.hMap, Path.Combine(MSF.TempPath, "draft.sit"));
                        if (hDraft == 0) { throw new Exception("Ошибка \"Чертежа\""); }
                        int hSelect = MapAccess.mapCreateSiteSelectContext(this.hMap, hDraft);
                        int hObject = MapAccess.mapCreateSiteObject(this.hMap, hDraft, KIND.IDDOUBLE2);
                        try
                        {
                            SEEKTYPE iseek = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, hDraft, hObject, hSelect, iseek) != 0)
                            {
                                iseek = SEEKTYPE.NEXT;
                                byte[] record = new byte[MapAccess.mapGetObjectRecordLength(hObject)];
                                MapAccess.mapGetObjectRecord(hObject, record, record.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, hGeodesic, record, record.Length));
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(hObject);
                            MapAccess.mapDeleteSelectContext(hSelect);
                        }
                        MapAccess.mapCloseSiteForMap(this.hMap, hDraft);
                        hDraft = 0;
                        MPLF.MapDeleteFile(MSF.TempPath, "draft");
                    }
                    // The SGP subfolder of the temp folder is created if it does not yet exist.
                    string sgpPath = Path.Combine(MSF.TempPath, "SGP");
                    if (!Directory.Exists(sgpPath)) { Directory.CreateDirectory(sgpPath); }
                    // When an SGP is specified and saved, its <Type>.sit is copied wholesale;
                    // SaveFile is called only if SGPSpecified is true. Otherwise the points are
                    // drawn one by one from ground.Geodesics.
                    if (ground.SGPSpecified && ground.SGP.SaveFile(sgpPath))
                    {
                        string sgpName = Path.Combine(sgpPath, ground.SGP.Type + ".sit");
                        hSGP = MapAccess.mapOpenSiteForMap(this.hMap, sgpName);
                        if (hSGP == 0) { throw new Exception("Ошибка \"Карты ГП\""); }
                        int hSelect = MapAccess.mapCreateSiteSelectContext(this.hMap, hSGP);
                        int hObject = MapAccess.mapCreateSiteObject(this.hMap, hSGP, KIND.IDDOUBLE2);
                        try
                        {
                            SEEKTYPE iseek = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSiteSelectObject(this.hMap, hSGP, hObject, hSelect, iseek) != 0)
                            {
                                iseek = SEEKTYPE.NEXT;
                                byte[] record = new byte[MapAccess.mapGetObjectRecordLength(hObject)];
                                MapAccess.mapGetObjectRecord(hObject, record, record.Length);
                                MapAccess.mapFreeObject(MapAccess.mapPutObjectRecord(this.hMap, hGeodesic, record, record.Length));
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(hObject);
                            MapAccess.mapDeleteSelectContext(hSelect);
                        }
                        MapAccess.mapCloseSiteForMap(this.hMap, hSGP);
                        hSGP = 0;
                        ground.SGP.DeleteFile(sgpPath);
                    }
                    else if (ground.Geodesics != null)
                    {
                        // Starts empty, so the first point gets no connecting line; each later
                        // point is joined to the one before it in list order.
                        DOUBLEPOINT prev_geo = new DOUBLEPOINT();
                        foreach (ClassGeodesic g in ground.Geodesics)
                        {
                            int hObject = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2);
                            try
                            {
                                // Semantic 9 holds the point name; the title below gets the same
                                // value.
                                MapAccess.mapAppendSemantic(hObject, 9, g.PName);
                                // Strong points whose name contains "ОМЗ" get 40120, other strong
                                // points 40130, and points that are not strong 40110.
                                int cl = g.Strong ? (g.PName.Contains("ОМЗ") ? 40120 : 40130) : 40110; //omz, strong
                                MapAccess.mapRegisterObject(hObject, cl, OBJLOCAL.POINT);
                                MapAccess.mapAppendPointPlane(hObject, g.Ord);
                                MapAccess.mapCommitObject(hObject);
                            }
                            finally { MapAccess.mapFreeObject(hObject); }

                            // The name label is anchored by two points offset from the point with
                            // PointInc(3, 3) and PointInc(3, 4).
                            int hText = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2, 1);
                            try
                            {
                                MapAccess.mapAppendSemantic(hText, 9, g.PName);
                                MapAccess.mapRegisterObject(hText, 40101003, OBJLOCAL.TITLE);
                                MapAccess.mapAppendPointPlane(hText, g.Ord.PointInc(3, 3));
                                MapAccess.mapAppendPointPlane(hText, g.Ord.PointInc(3, 4));
                                MapAccess.netPutText(hText, g.PName);
                                MapAccess.mapPutTextHorizontalAlign(hText, FA.CENTER);
                                MapAccess.mapPutTextVerticalAlign(hText, FA.MIDDLE);
                                MapAccess.mapCommitObject(hText);
                            }
                            finally { MapAccess.mapFreeObject(hText); }
                            if (!prev_geo.Empty)
                            {
                                int hLine = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2);
                                try
                                {
                                    MapAccess.mapRegisterObject(hLine, 40220, OBJLOCAL.LINE);
                                    MapAccess.mapAppendPointPlane(hLine, prev_geo);
                                    MapAccess.mapAppendPointPlane(hLine, g.Ord);
                                    MapAccess.mapCommitObject(hLine);
                                }
                                finally { MapAccess.mapFreeObject(hLine); }
                            }
                            prev_geo = g.Ord;
                        }
                    }
                    // min starts at 100000 as a marker: if it is never lowered, no measuring line
                    // was found.
                    List<EDGE> outline = new List<EDGE>();
                    EDGE shortestLine = new EDGE();
                    double min = 100000d;
                    if (ground.Geodesics != null)
                    {
                        foreach (ClassGeodesic s in ground.Geodesics)
                        {
                            // Only survey stations are measured from.
                            if (!s.Survey) { continue; }
                            DOUBLEPOINT zero_point = s.Ord;
                            foreach (ClassParcel_v09 pn in ground.Parcels)
                            {
                                // Since && binds tighter than ||, OLD points always qualify, while
                                // New points qualify only for ALLOCATION or MERGE work; a New
                                // point in SPLIT work is skipped.
                                if (!pn.Border.Empty)
                                    foreach (ClassContour pc in pn.Border.Contours)
                                        foreach (ClassPolygon pl in pc.Polygons)
                                            foreach (ClassPoint plp in pl.Points)
                                                if (plp.Type == PointType.OLD || plp.Type == PointType.New &&
                                                    (ground.WT == WorkTypeMP.ALLOCATION || ground.WT == WorkTypeMP.MERGE))
                                                {
                                                    EDGE e = new EDGE(zero_point, plp.Coord);
                                                    // Strict comparison keeps the first line found among
                                                    // equal lengths.
                                                    if (e.Lenght < min)
                                                    {
                                                        min = e.Lenght;
                                                        shortestLine = e;
                                                    }
                                                    // Full mode draws a line from every survey station
                                                    // to every qualifying point. Schematic mode (Yes)
                                                    // keeps only the single shortest line across all
                                                    // stations and parcels, chosen through min and
                                                    // shortestLine.
                                                    if (rs == DialogResult.No) { outline.Add(e); }
                                                }
                                // Sub-parcel points follow the same rule and share the same
                                // minimum and line list as the parcel points.
                                foreach (ClassSubParcel_v09 ps in pn.SubParcels)
                                {
                                    if (!ps.Border.Empty)
                                        foreach (ClassContour sc in ps.Border.Contours)
                                            foreach (ClassPolygon sl in sc.Polygons)
                                                foreach (ClassPoint slp in sl.Points)
                                                    if (slp.Type == PointType.OLD || slp.Type == PointType.New &&
                                                        (ground.WT == WorkTypeMP.ALLOCATION || ground.WT == WorkTypeMP.MERGE))
                                                    {
                                                        EDGE e = new EDGE(zero_point, slp.Coord);
                                                        if (e.Lenght < min)
                                                        {
                                                            min = e.Lenght;
                                                            shortestLine = e;
                                                        }
                                                        if (rs == DialogResult.No) { outline.Add(e); }
                                                    }
                                }
                            }
                        }
                    }
                    // Schematic mode draws only the single shortest line and puts a flag object at
                    // its parcel-point end.
                    if (rs == DialogResult.Yes)
                    {
                        outline.Add(shortestLine);
                        //создание флага
                        int hFlag = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2, 1);
                        try
                        {
                            DOUBLEPOINT flagf = shortestLine.point2;
                            MapAccess.mapRegisterObject(hFlag, 40063000, OBJLOCAL.POINT);
                            MapAccess.mapAppendPointPlane(hFlag, flagf);
                            MapAccess.mapCommitObject(hFlag);
                        }
                        finally { MapAccess.mapFreeObject(hFlag); }

                    }
                    // In full mode this draws every station-to-point line; in schematic mode the
                    // one shortest line.
                    if (outline.Count > 0)
                    {
                        foreach (EDGE line in outline)
                        {
                            int hLine = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2);
                            try
                            {
                                MapAccess.mapRegisterObject(hLine, 40230, OBJLOCAL.LINE);
                                MapAccess.mapAppendPointPlane(hLine, line.point1);
                                MapAccess.mapAppendPointPlane(hLine, line.point2);
                                MapAccess.mapCommitObject(hLine);
                            }
                            finally { MapAccess.mapFreeObject(hLine); }
                        }
                    }
                    // When a line was found, its length is written near the parcel end, shifted by
                    // 2 and 3 in coordinates, with two decimals in the current culture: 12.3456
                    // becomes "12.35".
                    if (min != 100000d)
                    {
                        int hText = MapAccess.mapCreateSiteObject(this.hMap, hGeodesic, KIND.IDDOUBLE2, 1);
                        try
                        {
                            DOUBLEPOINT tp = shortestLine.point2;
                            MapAccess.mapAppendSemantic(hText, 9, min.ToString("F2"));
                            MapAccess.mapRegisterObject(hText, 40105002, OBJLOCAL.TITLE);
                            MapAccess.mapAppendPointPlane(hText, tp.X + 2, tp.Y + 2);
                            MapAccess.mapAppendPointPlane(hText, tp.X + 2, tp.Y + 3);
                            MapAccess.netPutText(hText, min.ToString("F2"));
                            MapAccess.mapPutTextHorizontalAlign(hText, FA.CENTER);
                            MapAccess.mapPutTextVerticalAlign(hText, FA.MIDDLE);
                            MapAccess.mapCommitObject(hText);
                        }
                        finally { MapAccess.mapFreeObject(hText); }

                    }
                    else
                    {
                        // No station-to-point line was found, so the whole geodesic layer is
                        // discarded, the other sites are reopened, a message is logged and
                        // hGeodesic becomes 0, so the method returns false.
                        if (hSGP != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hSGP); }
                        hSGP = 0;
                        if (hGeodesic != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hGeodesic); }
                        hGeodesic = 0;
                        if (hDraft != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hDraft); }
                        hDraft = 0;
                        MPLF.OpenSiteForMap(this.hMap, params_map);
                        MSF.logWriter("На СГП отсутствуют новые или уточненные точки, выберите метод определения \"Аналитический\"");
                    }

                }
            }
            catch (Exception ex)
            {
                // Closes every handle still open, reopens the other sites and logs the error;
                // hGeodesic becomes 0 so the method returns false.
                if (hSGP != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hSGP); }
                hSGP = 0;
                if (hGeodesic != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hGeodesic); }
                hGeodesic = 0;
                if (hDraft != 0) { MapAccess.mapCloseSiteForMap(this.hMap, hDraft); }
                hDraft = 0;
                MPLF.OpenSiteForMap(this.hMap, params_map);
                MSF.WriteError("CreateGeodesicMP", ex,false);
            }
            // The finished layer and the saved site parameters go to SetDraftsSetting, which is
            // reached only while hGeodesic is non-zero.
            if (hGeodesic != 0) { this.SetDraftsSetting(hGeodesic, "geodesic", params_map, VP.MAP, null); return true; }
            return false;
        }
    }
}
