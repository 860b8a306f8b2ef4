/*
 * Reads and writes contour geometry of map objects through MapAccess on the map handle that the
 * constructor takes from the task's map window. Each public map method opens its own select
 * context and object handle and frees both in a finally block, so early returns and exceptions
 * still release them. The GetBorder overloads filter a layer chosen by GetNumberLayer with
 * semantic conditions, gather the matching objects' contours into a ClassBorder, put numbered
 * contours in order, and pass some object types through BorderDirection. The SetBorder overloads
 * and SetMultiContour go the other way: they match each contour to an existing object, update the
 * first match, delete extra matches, and create a new object when none is found. GetMultiContour
 * and SetMultiContour choose their identifier semantic code from the object type.
 */
using AppComHelper;
using MainDll;
using MainDll.general;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroTor
{
    public partial class PanAppComHelper : IAppComHelper
    {
        /// <summary>
        /// Set only by the constructor, and only when the engine passed in is non-null and not
        /// Empty; otherwise it stays null.
        /// </summary>
        private ClassEngine enginer;
        /// <summary>
        /// Kept for StrartAction and for the map window used when GetMultiContour highlights
        /// duplicate objects.
        /// </summary>
        private MyTask myTask;
        /// <summary>
        /// Map handle read once in the constructor and passed to every MapAccess call;
        /// GetNumberLayer takes its own hMap parameter, which hides this field inside that method.
        /// </summary>
        private int hMap;

        /// <summary>
        /// If the engine is null or Empty, the constructor returns at once, so the task is not
        /// stored and hMap stays 0.
        /// </summary>
        public PanAppComHelper(MyTask task, ClassEngine enginer)
        {
            if (enginer == null || enginer.Empty)
            {
                return;
            }

            this.enginer = enginer;
            // Init runs before the task and map handle are stored, so the engine is ready by the
            // time any map method can use hMap.
            this.enginer.Init();

            myTask = task;
            // The handle is copied once here, so later map methods keep using this value even if
            // the window's HMap changes.
            hMap = myTask.MapWindow.HMap;
        }

        /// <summary>
        /// Returns null when the constructor exited early.
        /// </summary>
        public ClassEngine Enginer { get { return enginer; } }

        /// <summary>
        /// Passes the call straight to the task.
        /// </summary>
        public void StrartAction()
        {
            myTask.StrartAction();
        }

        /// <summary>
        /// Returns an empty border whenever no single matching object is found; only the final
        /// branch can merge contours from several objects.
        /// </summary>
        public ClassBorder GetMultiContour(int id, ObjType type, int index)
        {
            ClassBorder border = new ClassBorder();

            // The context and the object handle are created before the try block, so the finally
            // block frees them on every path, including the early returns inside.
            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObjMulti = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);

            try
            {
                // 34100 is the default for every type not named below. This table differs from
                // SetMultiContour's at ChildObjectParcel, where this method uses 34301.
                int semCode = 34100;
                if (type == ObjType.Parcel) { semCode = 34200; }
                if (type == ObjType.ParcelSub) { semCode = 34201; }
                if (type == ObjType.ZoneSub) { semCode = 34101; }
                if (type == ObjType.ChildObjectParcel) { semCode = 34301; }
                // Parcels and parcel parts must match exactly one object. With zero matches the
                // border stays empty; with more than one, the case is logged and the border still
                // stays empty.
                if (type == ObjType.Parcel || type == ObjType.ParcelSub)
                {
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, id.ToString());
                    int cntObj = MapAccess.mapSeekSelectObjectCount(hMap, ctxObj);
                    if (cntObj == 1)
                    {
                        // A failed seek returns the empty border; the finally block still frees
                        // the handles.
                        if (MapAccess.mapSeekSelectObject(hMap, lObjMulti, ctxObj, SEEKTYPE.FIRST) <= 0) { return border; }
                        // The whole object becomes the border, which replaces the empty one made
                        // at the start.
                        border = MPLF.CreateMultiContour(lObjMulti, false);
                    }
                    else if (cntObj > 1)
                    {
                        AppComHelper.MSF.logWriter(string.Format("Ошибка объекта с ID = {0}: количество объектов на карте = {1}", id, cntObj), true);
                    }
                }
                else if (type == ObjType.ChildObjectParcel && index > -1)
                {
                    // Child objects need two conditions, semantic 34001 equal to index and semCode
                    // equal to id, joined with AND by the link call below. A ChildObjectParcel
                    // with index -1 or less skips this branch and falls to the final else.
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, 34001, index.ToString());
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, id.ToString());
                    MapAccess.mapSelectSemanticLink(ctxObj, SemHow.CMAND);
                    int cntObj = MapAccess.mapSeekSelectObjectCount(hMap, ctxObj);
                    // Only one match is accepted, and it adds a single contour, not a whole
                    // multicontour.
                    if (cntObj == 1)
                    {
                        if (MapAccess.mapSeekSelectObject(hMap, lObjMulti, ctxObj, SEEKTYPE.FIRST) <= 0) { return border; }
                        int number = 0;
                        ClassContour contour = MPLF.CreateContour(lObjMulti, out number);
                        border.Contours.Add(contour);
                    }
                    else if (cntObj > 1)
                    {
                        // With duplicates, every match is drawn in the map window in blue before
                        // the error is logged. RGB(0, 0, 255) packs to 0xFF0000, since blue goes
                        // in the third byte.
                        DOUBLEPOINT createPointEr = myTask.MapWindow.GetMapWindowPoint();
                        MapAccess.mapViewSelect(hMap, myTask.MapWindow.GetHandle(), ref createPointEr, ctxObj, RGB(0, 0, 255), PPLACE.PLANE);
                        AppComHelper.MSF.logWriter(string.Format("Ошибка у объекта Зона (ZONES = {0}, OBJECT = {1}): может быть только 1 (один) контур.\nКонтуров на карте = {2}", id, index, cntObj), true);
                    }
                }
                else
                {
                    // All remaining types, and child objects without an index, collect the contour
                    // lists of every matching object in the order the seek returns them; objects
                    // that yield an empty list add nothing.
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, id.ToString());
                    if (MapAccess.mapSeekSelectObjectCount(hMap, ctxObj) > 0)
                    {
                        SEEKTYPE seekType = SEEKTYPE.FIRST;
                        // The first call uses FIRST and every later one NEXT, and the loop ends
                        // when the seek returns 0 or less.
                        while (MapAccess.mapSeekSelectObject(hMap, lObjMulti, ctxObj, seekType) > 0)
                        {
                            seekType = SEEKTYPE.NEXT;
                            List<ClassContour> lContour = MPLF.CreateListContour(lObjMulti, false);
                            if (lContour.Count > 0)
                            {
                                border.Contours.AddRange(lContour);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Both handles are released here on every exit, including the return statements
                // inside the try block.
                MapAccess.mapFreeObject(lObjMulti);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }

            return border;
        }

        /// <summary>
        /// Only the eight types listed in the if statement are searched; any other type leaves the
        /// block, frees the handles and returns a new empty ClassBorder.
        /// </summary>
        public ClassBorder GetBorder(ObjType type, Guid guid, Guid guid_obj, Guid guid_sub)
        {
            Dictionary<int, ClassContour> dicOrder = new Dictionary<int, ClassContour>();   // для сортировки полигонов с неральным расположением

            // Unlike GetMultiContour, this uses a site object and the site seek calls, and the
            // loop below keeps only objects whose site ident equals hMap.
            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObj = MapAccess.mapCreateSiteObject(hMap, hMap, KIND.IDDOUBLE2, 0);

            try
            {
                // The call with -1 and 0 comes before the per-type call with flag 1, which names
                // the layer to search. If GetNumberLayer returns -1, that second call also gets
                // -1.
                MapAccess.mapSelectLayer(ctxObj, -1, 0);
                if (type == ObjType.Parcel || type == ObjType.OKS || type == ObjType.SOO || type == ObjType.OKN || type == ObjType.ParcelSub || type == ObjType.Zone || type == ObjType.ZoneSub || type == ObjType.SpatialData)
                {
                    ClassBorder border = new ClassBorder();

                    int semCode = 0;
                    // Parcels and parcel parts are looked up in their own layers by MP_GUID; all
                    // other listed types share the OKS layer and TP_GUID.
                    switch (type)
                    {
                        case ObjType.Parcel:        //Parcel
                            MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.Parcel), 1);
                            semCode = (int)IDS.MP_GUID;
                            break;
                        case ObjType.ParcelSub:        //SubParcel
                            MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.SubParcel), 1);
                            semCode = (int)IDS.MP_GUID;
                            break;
                        case ObjType.OKS:        //OKS
                        case ObjType.SOO:
                        case ObjType.OKN:
                        case ObjType.Zone:
                        case ObjType.ZoneSub:
                        case ObjType.SpatialData:
                            MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.OKS), 1);
                            semCode = (int)IDS.TP_GUID;
                            break;
                    }

                    // Each empty Guid leaves out its condition. guid goes into the type's semCode,
                    // and guid_obj into CadastralObject.
                    int countSemantic = 0;
                    if (guid != Guid.Empty)
                    {
                        countSemantic++;
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, guid.ToString());

                    }
                    if (guid_obj != Guid.Empty)
                    {
                        countSemantic++;
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralObject, guid_obj.ToString());
                    }

                    // The CadastralObjectPart condition is always added, either CMEQUAL with
                    // guid_sub or CMBAD with an empty value, so the count is at least 1.
                    countSemantic++;
                    if (guid_sub != Guid.Empty)
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralObjectPart, guid_sub.ToString());
                    else
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMBAD, (int)IDS.CadastralObjectPart, "");
                    // The AND link is applied only when more than one condition is present, which
                    // means guid or guid_obj was non-empty.
                    if (countSemantic > 1)
                    {
                        MapAccess.mapSelectSemanticLink(ctxObj, SemHow.CMAND);
                    }

                    if (MapAccess.mapSeekSiteSelectCount(hMap, hMap, ctxObj) > 0)
                    {
                        SEEKTYPE seekType = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSiteSelectObject(hMap, hMap, lObj, ctxObj, seekType) > 0)
                        {
                            seekType = SEEKTYPE.NEXT;
                            // Objects from any other site are skipped even when they match the
                            // filter.
                            if (MapAccess.mapGetObjectSiteIdent(hMap, lObj) == hMap)
                            {
                                int number = 0;
                                ClassContour contour = MPLF.CreateContour(lObj, out number);
                                if (contour != null && !contour.Empty)
                                {
                                    // number comes from MPLF.CreateContour. Contours with a
                                    // positive number are held back for ordered insertion; those
                                    // with 0 or less go in at once, in seek order. Two contours
                                    // with the same positive number make Dictionary.Add throw
                                    // ArgumentException, and the finally block still frees the
                                    // handles.
                                    if (number > 0)
                                    {
                                        dicOrder.Add(number, contour);
                                    }
                                    else
                                    {
                                        border.Contours.Add(contour);
                                    }
                                }
                            }
                        }

                        if (dicOrder.Count > 0)
                        {
                            foreach (KeyValuePair<int, ClassContour> item in dicOrder.OrderBy(p => p.Key).ToList())
                            {
                                // Numbered contours are inserted in ascending order at index
                                // number-1 when that index is within the current list, and
                                // appended otherwise. Example: unnumbered A and B, then 1→X and
                                // 5→Y. X is inserted at 0, giving X,A,B; 5 is greater than 3, so Y
                                // is appended, giving X,A,B,Y.
                                if (item.Key <= border.Contours.Count)
                                {
                                    border.Contours.Insert(item.Key - 1, item.Value);
                                }
                                else
                                {
                                    border.Contours.Add(item.Value);
                                }
                            }
                        }

                        // Only parcels and parcel parts go through BorderDirection. It takes the
                        // border by ref, so it may replace the object.
                        if (type == ObjType.Parcel || type == ObjType.ParcelSub)
                        {
                            BorderDirection(ref border);
                        }
                    }
                    // This return runs inside the try block, so the finally block still runs
                    // before the caller gets the border.
                    return border;
                }
            }
            finally
            {
                MapAccess.mapFreeObject(lObj);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }
            // Reached only for types outside the list above.
            return new ClassBorder();
        }

        /// <summary>
        /// For the first group of types, id plays no part in the search; the filter uses only
        /// guid_obj and guid_sub, and id is written into each found object. For Source types, id is
        /// the search key.
        /// </summary>
        public ClassBorder GetBorder(ObjType type, string id, Guid guid_obj, Guid guid_sub)
        {
            Dictionary<int, ClassContour> dicOrder = new Dictionary<int, ClassContour>();   // для сортировки полигонов с неральным расположением

            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObj = MapAccess.mapCreateSiteObject(hMap, hMap, KIND.IDDOUBLE2, 0);

            try
            {
                // Layer selection works as in the Guid overload. Types missing from both case
                // groups, including SOO and OKN, fall through and return an empty border.
                MapAccess.mapSelectLayer(ctxObj, -1, 0);
                switch (type)
                {
                    case ObjType.Parcel:        //Parcel
                    case ObjType.OKS:        //OKS
                    case ObjType.ParcelSub:        //SubParcel
                    case ObjType.Zone:
                    case ObjType.ZoneSub:
                    case ObjType.SpatialData:
                        {
                            ClassBorder border = new ClassBorder();

                            int semCode = 0;
                            switch (type)
                            {
                                case ObjType.Parcel:        //Parcel
                                    MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.Parcel), 1);
                                    semCode = 34009;
                                    break;
                                case ObjType.ParcelSub:        //SubParcel
                                    MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.SubParcel), 1);
                                    semCode = 34009;
                                    break;
                                case ObjType.OKS:        //OKS
                                case ObjType.Zone:
                                case ObjType.ZoneSub:
                                case ObjType.SpatialData:
                                    MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.OKS), 1);
                                    semCode = 34008;
                                    break;
                            }

                            // With guid_obj empty only the CadastralObjectPart condition remains,
                            // the count stays at 1, and no AND link is applied.
                            int countSemantic = 0;
                            if (guid_obj != Guid.Empty)
                            {
                                countSemantic++;
                                MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralObject, guid_obj.ToString());
                            }
                            countSemantic++;
                            if (guid_sub != Guid.Empty)
                                MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralObjectPart, guid_sub.ToString());
                            else
                                MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMBAD, (int)IDS.CadastralObjectPart, "");
                            if (countSemantic > 1)
                            {
                                MapAccess.mapSelectSemanticLink(ctxObj, SemHow.CMAND);
                            }

                            if (MapAccess.mapSeekSiteSelectCount(hMap, hMap, ctxObj) > 0)
                            {
                                SEEKTYPE seekType = SEEKTYPE.FIRST;
                                while (MapAccess.mapSeekSiteSelectObject(hMap, hMap, lObj, ctxObj, seekType) > 0)
                                {
                                    seekType = SEEKTYPE.NEXT;
                                    if (MapAccess.mapGetObjectSiteIdent(hMap, lObj) == hMap)
                                    {
                                        int number = 0;
                                        ClassContour contour = MPLF.CreateContour(lObj, out number);
                                        if (contour != null && !contour.Empty)
                                        {
                                            // Reading also writes: each found object gets id
                                            // stored in semantic semCode, and the object is
                                            // committed only when that update reports success.
                                            if (MapAccess.mapSemanticUpdate(lObj, semCode, id, semCode == 32900 ? 255 : 18)) { MapAccess.mapCommitObject(lObj); }
                                            if (number > 0)
                                            {
                                                dicOrder.Add(number, contour);
                                            }
                                            else
                                            {
                                                border.Contours.Add(contour);
                                            }
                                        }
                                    }
                                }

                                // The ordering rule is the same as in the Guid overload: ascending
                                // numbers, inserted at number-1 when that index is within the
                                // list, and appended otherwise.
                                if (dicOrder.Count > 0)
                                {
                                    foreach (KeyValuePair<int, ClassContour> item in dicOrder.OrderBy(p => p.Key).ToList())
                                    {
                                        if (item.Key <= border.Contours.Count)
                                        {
                                            border.Contours.Insert(item.Key - 1, item.Value);
                                        }
                                        else
                                        {
                                            border.Contours.Add(item.Value);
                                        }
                                    }
                                }

                                // The source case below calls BorderDirection on every path, while
                                // here only parcel types do.
                                if (type == ObjType.Parcel || type == ObjType.ParcelSub)
                                {
                                    BorderDirection(ref border);
                                }
                            }

                            return border;
                        }
                    // Source objects are matched by CadastralNumber equal to id in the Source
                    // layer, with no Guid conditions.
                    case ObjType.Source:        //Source
                    case ObjType.SourceSub:        //SourceSub
                        {
                            ClassBorder border = new ClassBorder();
                            MapAccess.mapSelectLayer(ctxObj, GetNumberLayer(hMap, LAYERTYPE.Source), 1);

                            MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralNumber, id);

                            if (MapAccess.mapSeekSiteSelectCount(hMap, hMap, ctxObj) > 0)
                            {
                                SEEKTYPE seekType = SEEKTYPE.FIRST;
                                while (MapAccess.mapSeekSiteSelectObject(hMap, hMap, lObj, ctxObj, seekType) > 0)
                                {
                                    seekType = SEEKTYPE.NEXT;
                                    if (MapAccess.mapGetObjectSiteIdent(hMap, lObj) == hMap)
                                    {
                                        int number = 0;
                                        ClassContour contour = MPLF.CreateContour(lObj, out number);
                                        if (contour != null && !contour.Empty)
                                        {
                                            // The id is written back into CadastralNumber, and the
                                            // object is committed only when the update succeeds.
                                            if (MapAccess.mapSemanticUpdate(lObj, (int)IDS.CadastralNumber, id, 255)) { MapAccess.mapCommitObject(lObj); }
                                            if (number > 0)
                                            {
                                                dicOrder.Add(number, contour);
                                            }
                                            else
                                            {
                                                border.Contours.Add(contour);
                                            }
                                        }
                                    }
                                }

                                if (dicOrder.Count > 0)
                                {
                                    foreach (KeyValuePair<int, ClassContour> item in dicOrder.OrderBy(p => p.Key).ToList())
                                    {
                                        if (item.Key <= border.Contours.Count)
                                        {
                                            border.Contours.Insert(item.Key - 1, item.Value);
                                        }
                                        else
                                        {
                                            border.Contours.Add(item.Value);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When nothing matches id exactly, suffixed ids are tried one
                                // after another, "X(1)", "X(2)" and so on for id "X", until a
                                // suffix finds no object. Each one adds at most one contour, no
                                // ordering numbers are used, and nothing is written back.
                                int count = 0;
                                while (true)
                                {
                                    // The conditions are cleared before each try, so only the
                                    // current suffix is in the filter and conditions from earlier
                                    // tries do not pile up.
                                    MapAccess.mapSelectSemanticClear(ctxObj);
                                    string suffixedId = String.Format("{0}({1})", id, ++count);
                                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralNumber, suffixedId);
                                    // Only the first match of each suffix is read. A non-zero
                                    // result continues the loop, and 0 ends it.
                                    if (MapAccess.mapSeekSiteSelectObject(hMap, hMap, lObj, ctxObj, SEEKTYPE.FIRST) != 0)
                                    {
                                        int number = 0;
                                        if (MapAccess.mapGetObjectSiteIdent(hMap, lObj) == hMap)
                                        {
                                            ClassContour contour = MPLF.CreateContour(lObj, out number);
                                            if (contour != null && !contour.Empty)
                                            {
                                                border.Contours.Add(contour);
                                            }
                                            // This limit is checked only when the found object
                                            // belongs to hMap's site.
                                            if (count > 100000) { break; }
                                        }
                                    }
                                    else
                                        break;
                                }
                            }
                            // Both Source types pass through BorderDirection, whether or not any
                            // contour was found.
                            BorderDirection(ref border);

                            return border;
                        }
                }
            }
            finally
            {
                MapAccess.mapFreeObject(lObj);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }
            // Reached for types handled by neither case group.
            return new ClassBorder();
        }

        /// <summary>
        /// Scans layers from index 0 and returns the first whose name equals the name picked for
        /// layerType, or -1 when none matches. Layer types outside the switch keep the initial
        /// string.Empty as the name.
        /// </summary>
        public int GetNumberLayer(int hMap, LAYERTYPE layerType)
        {
            string layerName = string.Empty;
            switch (layerType) {
                case LAYERTYPE.Source: layerName = "КАДАСТРОВЫЙ_УЧАСТОК"; break;
                case LAYERTYPE.Parcel: layerName = "УЧАСТОК"; break;
                case LAYERTYPE.SubParcel: layerName = "ЧАСТИ_УЧАСТКА"; break;
                case LAYERTYPE.OKS: layerName = "ЗДАНИЯ, СООРУЖЕНИЯ"; break;
                case LAYERTYPE.Zone: layerName = "ЗОНЫ"; break;
            }

            // mapGetLayerCount is called again on each pass of the loop.
            for (int i = 0; i < MapAccess.mapGetLayerCount(hMap); i++) {
                if (MapAccess.netGetLayerName(hMap, i) == layerName){
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes each contour of border to the map one at a time, keyed by the contour's GUID in
        /// CadastralBound. The guid is stored under TP_GUID, MP_GUID or 32900, depending on type.
        /// </summary>
        public void SetBorder(ObjType type, Guid guid, Guid guid_obj, Guid guid_sub, ClassBorder border)
        {
            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            try
            {
                // Types outside the switch keep sem at 0. For those types the create path below
                // adds no identifier semantic.
                int sem = 0;
                switch (type)
                {
                    case ObjType.OKS:        //OKS
                    case ObjType.Zone:
                    case ObjType.SpatialData:
                    case ObjType.ZoneSub:
                        sem = (int)IDS.TP_GUID;
                        break;
                    case ObjType.Parcel:        //Parcel
                    case ObjType.ParcelSub:        //SubParcel
                        sem = (int)IDS.MP_GUID;
                        break;
                    case ObjType.Source:
                    case ObjType.SourceSub:
                        sem = 32900;
                        break;
                }

                // Each pass builds one CMEQUAL condition. The context is cleared at the end of the
                // pass, so conditions never carry over to the next contour.
                for (int i = 0; i < border.Contours.Count; i++)
                {
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralBound, border.Contours[i].GUID.ToString());
                    if (MapAccess.mapSeekSelectObjectCount(hMap, ctxObj) > 0)
                    {
                        SEEKTYPE seekType = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSelectObject(hMap, lObj, ctxObj, seekType) > 0)
                        {
                            // The first object found for a contour GUID gets the identifiers and
                            // the new geometry, and every further match is deleted, leaving one
                            // object per contour GUID.
                            if (seekType == SEEKTYPE.FIRST)
                            {
                                MapAccess.mapSemanticUpdate(lObj, sem, guid.ToString(), 256);
                                if (guid_obj != Guid.Empty)
                                    MapAccess.mapSemanticUpdate(lObj, (int)IDS.CadastralObject, guid_obj.ToString(), 256);
                                if (guid_sub != Guid.Empty)
                                    MapAccess.mapSemanticUpdate(lObj, (int)IDS.CadastralObjectPart, guid_sub.ToString(), 256);
                                MPLF.UpdateObject(hMap, lObj, border.Contours[i]);
                            }
                            else
                            {
                                MapAccess.mapDeleteObject(lObj);
                            }
                            seekType = SEEKTYPE.NEXT;
                        }
                    }
                    else
                    {
                        // With no object found, a fresh semantic list is built. Its type,
                        // identifier, optional reference Guids and contour GUID lead
                        // MPLF.GetExcode to the classifier code.
                        List<SEMANTIC> lSemantic = new List<SEMANTIC>();
                        lSemantic.Add(new SEMANTIC(SemanticType.Type, type));
                        switch (sem)
                        {
                            case (int)IDS.TP_GUID: lSemantic.Add(new SEMANTIC((SemanticType)IDS.TP_GUID, guid)); break;
                            case (int)IDS.MP_GUID: lSemantic.Add(new SEMANTIC((SemanticType)IDS.MP_GUID, guid)); break;
                            case 32900: lSemantic.Add(new SEMANTIC(SemanticType.SKGUID, guid)); break;
                        }

                        if (guid_obj != Guid.Empty) { lSemantic.Add(new SEMANTIC(SemanticType.ReferenceParcelGUID, guid_obj.ToString())); }
                        if (guid_sub != Guid.Empty) { lSemantic.Add(new SEMANTIC(SemanticType.ReferenceParcelSubGUID, guid_sub.ToString())); }
                        lSemantic.Add(new SEMANTIC(SemanticType.ObjectGUID, border.Contours[i].GUID.ToString()));

                        int excode = MPLF.GetExcode(lSemantic, border.Contours[i].TypeContour, border.Contours[i].LType);
                        OBJLOCAL objLocal = OBJLOCAL.ALL;
                        switch (border.Contours[i].TypeContour)
                        {
                            case ContourType.Line: objLocal = OBJLOCAL.LINE; break;
                            case ContourType.Point: objLocal = OBJLOCAL.POINT; break;
                            case ContourType.Square: objLocal = OBJLOCAL.SQUARE; break;
                        }

                        // Only Line, Point and Square contours are created. Any other contour type
                        // leaves objLocal at ALL and the contour is skipped without notice.
                        if (objLocal != OBJLOCAL.ALL)
                        {
                            // The last argument is the contour's index only for Source borders
                            // with more than one contour; in every other case it is 0.
                            MPLF.CreateObject(hMap, hMap, excode, objLocal, lSemantic, border.Contours[i], false, type == ObjType.Source && border.Contours.Count > 1 ? i : 0);
                        }
                    }
                    // Clearing here, after both branches, resets the filter before the next
                    // contour's condition is appended.
                    MapAccess.mapClearSelectContext(ctxObj);
                }
            }
            finally
            {
                MapAccess.mapFreeObject(lObj);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }
        }

        /// <summary>
        /// Same steps as the Guid overload, with the main identifier given as a string. It is kept
        /// in 34008 for OKS and zones and 34009 for parcels and parts, as the string overload of
        /// GetBorder stamps it.
        /// </summary>
        public void SetBorder(ObjType type, string guid, Guid guid_obj, Guid guid_sub, ClassBorder border)
        {
            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            try
            {
                // Types outside the switch keep sem at 0, as in the Guid overload.
                int sem = 0;
                switch (type)
                {
                    case ObjType.OKS:        //OKS
                    case ObjType.Zone:
                    case ObjType.SpatialData:
                    case ObjType.ZoneSub:
                        sem = 34008;
                        break;
                    case ObjType.Parcel:        //Parcel
                    case ObjType.ParcelSub:        //SubParcel
                        sem = 34009;
                        break;
                    case ObjType.Source:
                    case ObjType.SourceSub:
                        sem = 32900;
                        break;
                }

                // Each contour is processed exactly as in the Guid overload: match by
                // CadastralBound, update the first match, delete the rest, or create a new object.
                for (int i = 0; i < border.Contours.Count; i++)
                {
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, (int)IDS.CadastralBound, border.Contours[i].GUID.ToString());
                    if (MapAccess.mapSeekSelectObjectCount(hMap, ctxObj) > 0)
                    {
                        SEEKTYPE seekType = SEEKTYPE.FIRST;
                        while (MapAccess.mapSeekSelectObject(hMap, lObj, ctxObj, seekType) > 0)
                        {
                            // The identifier string goes into sem on the first match only. The
                            // reference Guids are written only when they are non-empty.
                            if (seekType == SEEKTYPE.FIRST)
                            {
                                MapAccess.mapSemanticUpdate(lObj, sem, guid.ToString(), 256);
                                if (guid_obj != Guid.Empty)
                                    MapAccess.mapSemanticUpdate(lObj, (int)IDS.CadastralObject, guid_obj.ToString(), 256);
                                if (guid_sub != Guid.Empty)
                                    MapAccess.mapSemanticUpdate(lObj, (int)IDS.CadastralObjectPart, guid_sub.ToString(), 256);
                                MPLF.UpdateObject(hMap, lObj, border.Contours[i]);
                            }
                            else
                            {
                                MapAccess.mapDeleteObject(lObj);
                            }
                            seekType = SEEKTYPE.NEXT;
                        }
                    }
                    else
                    {
                        List<SEMANTIC> lSemantic = new List<SEMANTIC>();
                        lSemantic.Add(new SEMANTIC(SemanticType.Type, type));
                        switch (sem)
                        {
                            // The identifier code picks which SemanticType carries the string when
                            // the object has to be created.
                            case 34008: lSemantic.Add(new SEMANTIC(SemanticType.ZONEGUID, guid)); break;
                            case 34009: lSemantic.Add(new SEMANTIC(SemanticType.PARCELGUID, guid)); break;
                            case 32900: lSemantic.Add(new SEMANTIC(SemanticType.SKGUID, guid)); break;
                        }

                        if (guid_obj != Guid.Empty) { lSemantic.Add(new SEMANTIC(SemanticType.ReferenceParcelGUID, guid_obj.ToString())); }
                        if (guid_sub != Guid.Empty) { lSemantic.Add(new SEMANTIC(SemanticType.ReferenceParcelSubGUID, guid_sub.ToString())); }
                        lSemantic.Add(new SEMANTIC(SemanticType.ObjectGUID, border.Contours[i].GUID.ToString()));

                        int excode = MPLF.GetExcode(lSemantic, border.Contours[i].TypeContour, border.Contours[i].LType);
                        OBJLOCAL objLocal = OBJLOCAL.ALL;
                        switch (border.Contours[i].TypeContour)
                        {
                            case ContourType.Line: objLocal = OBJLOCAL.LINE; break;
                            case ContourType.Point: objLocal = OBJLOCAL.POINT; break;
                            case ContourType.Square: objLocal = OBJLOCAL.SQUARE; break;
                        }

                        if (objLocal != OBJLOCAL.ALL)
                        {
                            MPLF.CreateObject(hMap, hMap, excode, objLocal, lSemantic, border.Contours[i], false, type == ObjType.Source && border.Contours.Count > 1 ? i : 0);
                        }
                    }
                    // This reset comes after both branches, so each contour is searched with its
                    // own GUID alone.
                    MapAccess.mapClearSelectContext(ctxObj);
                }
            }
            finally
            {
                MapAccess.mapFreeObject(lObj);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }
        }

        /// <summary>
        /// Packs the three values into one int with red in the low byte, green in the next and blue
        /// in the third. Each value is first cut to a byte, so 256 becomes 0. Example: RGB(0, 0,
        /// 255) = 255 &lt;&lt; 16 = 16711680.
        /// </summary>
        private int RGB(int r, int g, int b)
        {
            return (byte)r | ((byte)g << 8) | ((byte)b << 16);
        }

        /// <summary>
        /// The inverse of GetMultiContour. For most types the whole border goes into the single
        /// object whose semCode equals id; ChildObjectParcel instead writes one object per contour.
        /// </summary>
        public void SetMultiContour(object id, ClassBorder border, ObjType type, int index)
        {
            int ctxObj = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int lObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);

            try
            {
                // Same table as GetMultiContour except that ChildObjectParcel maps to 34300, and
                // Source types map to 32900.
                int semCode = 34100;
                if (type == ObjType.Parcel) { semCode = 34200; }
                if (type == ObjType.ParcelSub) { semCode = 34201; }
                if (type == ObjType.ZoneSub) { semCode = 34101; }
                if (type == ObjType.ChildObjectParcel) { semCode = 34300; }
                if (type == ObjType.Source || type == ObjType.SourceSub) { semCode = 32900; }

                // For these types nothing is created when no object matches. With more than one
                // match the case is only logged, and no object is changed.
                if (type != ObjType.ChildObjectParcel)
                {
                    MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, id.ToString());
                    int cntObj = MapAccess.mapSeekSelectObjectCount(hMap, ctxObj);
                    if (cntObj == 1)
                    {
                        if (MapAccess.mapSeekSelectObject(hMap, lObj, ctxObj, SEEKTYPE.FIRST) > 0)
                        {
                            MPLF.UpdateObject(hMap, lObj, border);
                        }
                    }
                    else if (cntObj > 1)
                    {
                        AppComHelper.MSF.logWriter(string.Format("Ошибка объекта с ID = {0}: количество объектов на карте = {1}", id, cntObj), true);
                    }
                }
                else
                {
                    // The child path starts from an empty condition list because every contour
                    // builds its own three-part AND filter.
                    MapAccess.mapSelectSemanticClear(ctxObj);
                    for (int i = 0; i < border.Contours.Count; i++)
                    {
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, semCode, id.ToString());
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, 34001, index.ToString());
                        MapAccess.mapSelectSemanticAppend(ctxObj, SemHow.CMEQUAL, 34002, i.ToString());
                        // A child object is keyed by id in semCode, index in 34001 and the contour
                        // position i in 34002, so contour 0 of part 2 matches 34001=2 and 34002=0.
                        MapAccess.mapSelectSemanticLink(ctxObj, SemHow.CMAND);
                        if (MapAccess.mapSeekSelectObjectCount(hMap, ctxObj) > 0)
                        {
                            SEEKTYPE seekType = SEEKTYPE.FIRST;
                            while (MapAccess.mapSeekSelectObject(hMap, lObj, ctxObj, seekType) > 0)
                            {
                                // As in SetBorder, the first match takes the contour's geometry
                                // and any extra matches are deleted.
                                if (seekType == SEEKTYPE.FIRST)
                                {
                                    MPLF.UpdateObject(hMap, lObj, border.Contours[i]);
                                }
                                else
                                {
                                    MapAccess.mapDeleteObject(lObj);
                                }
                                seekType = SEEKTYPE.NEXT;
                            }
                        }
                        else
                        {
                            // The new square object carries the same three keys as the search, so
                            // the next call finds it instead of creating another.
                            List<SEMANTIC> lSemantic = new List<SEMANTIC>();
                            lSemantic.Add(new SEMANTIC(SemanticType.Type, ObjType.ChildObjectParcel));
                            lSemantic.Add(new SEMANTIC(SemanticType.ParcelID, id));
                            lSemantic.Add(new SEMANTIC(SemanticType.Part, index));
                            lSemantic.Add(new SEMANTIC(SemanticType.OBJECT, i));

                            int excodeOKSP = MPLF.GetExcode(lSemantic, ContourType.Square);
                            MPLF.CreateObject(hMap, hMap, excodeOKSP, OBJLOCAL.SQUARE, lSemantic, border.Contours[i], false, type == ObjType.Source && border.Contours.Count > 1 ? i : 0);
                        }
                        // The conditions are cleared after each contour so the next position's
                        // filter starts empty.
                        MapAccess.mapSelectSemanticClear(ctxObj);
                    }
                }
            }
            finally
            {
                // Both handles are freed on every exit, as in the other methods.
                MapAccess.mapFreeObject(lObj);
                MapAccess.mapDeleteSelectContext(ctxObj);
            }
        }
    }
}
