/*
 * Lets the user pick contours on the main map and attach them to the object or part opened in the
 * start form. For each pick, it writes semantics that link the map object to the parent document
 * and to the object GUID and part GUID. It then adds a contour built from that object to the
 * in-memory border of the plan that MSF.GetVP selects. Picking works as a toggle: Setup creates
 * the selection context and resets the list, each click adds or removes a key, and Paint redraws
 * the highlight. A right-click menu either runs the operation or cancels. Both paths call
 * myTask.StrartAction and then Close, which deletes the context and ends the action.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using MainDll.general;
using MainDll.TP_v07;
using MainDll.MP_v09;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Выделение нескольких контуров с основной карты для создания на их месте объектов/частей.
    /// </summary>
    public class TMyActionSelectContoursOnMap : TMyActionSelect
    {
        /// <summary>
        /// GCountHOBJs only feeds the status hint. GSelect is the context handle from Setup.
        /// ListHOBJ holds the map object keys of the picks in click order.
        /// </summary>
        int GCountHOBJs, GSelect;
        List<int> ListHOBJ = new List<int>();


        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectContoursOnMap(PanTask task, int ident)
            : base(task, ident)
        {
            myTask = (MyTask)task;
        }//TMyActionSelectContoursOnMap


        ~TMyActionSelectContoursOnMap() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект, если он уже выделен, то удаляем его из списка выделеных</param>
        /// <returns>1</returns>
        public override int SelectObject(int aObj)
        {
            // A zero handle means nothing was hit. Returning 1 keeps the current picks.
            if (aObj == 0)
                return 1;

            //проверка, что объект на бновной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                // Only objects of HMap's own site are accepted, because ExecuteMenuItem_Click
                // looks keys up on that site only.
                MessageBox.Show("Выделяйте контура только на основной карте");
                return 1;
            }

            //проверка, что выделяемый объект в слое ЗДАНИЯ, СООРУЖЕНИЯ
            if (MSF.GetVP == VP.TP_CS && !SearchObjectInSegment(aObj, "ЗДАНИЯ, СООРУЖЕНИЯ", null))
            {
                // This layer check applies only in TP_CS mode. In the other modes any contour of
                // the main map can be picked.
                MessageBox.Show("Выделяйте контура слоя \"ЗДАНИЯ, СООРУЖЕНИЯ\"");
                return 1;
            }

            // The context is searched with a scratch object that finally frees. select_flag stays
            // 0 if the context holds no picks.
            int select_flag = 0, obj;

            if (MapAccess.mapSeekSelectObjectCount(HMap, GSelect) > 0)
            {
                obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    // The walk goes from SEEKTYPE.FIRST through NEXT until a seek returns 0, and
                    // it does not stop at a match.
                    for (SEEKTYPE seektype = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(HMap, obj, GSelect, seektype) > 0; seektype = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectKey(aObj) == MapAccess.mapObjectKey(obj))
                            select_flag = 1;
                    }
                }
                finally { MapAccess.mapFreeObject(obj); }
            }

            // A click on a new object adds it, and a click on a picked one removes it. Picks A, B,
            // then A again leave the count at 1 and the list as [B].
            if (select_flag == 0)//не было
            {
                GCountHOBJs++;
                Comment();
                ListHOBJ.Add(MapAccess.mapObjectKey(aObj));
                // The key is added under the name of list 1 of HMap. The unselect branch uses the
                // same name, so the two match.
                MapAccess.mapSelectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }
            else//уже было выделено
            {
                GCountHOBJs--;
                Comment();
                // Remove drops the first matching key. A key is added only when it is absent from
                // the context, so no key is listed twice.
                ListHOBJ.Remove(MapAccess.mapObjectKey(aObj));
                MapAccess.mapUnselectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }

            // Draws the context in blue at the current window point so the change shows at once.
            AppComHelper.DOUBLEPOINT aDOUBLEPOINT = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref aDOUBLEPOINT, GSelect, myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }//SelectObject


        /// <summary>
        /// Виртуальная функция вывода подсказки в строке состояния
        /// </summary>
        public override void Comment()
        {
            // The hint shows the ordinal of the next pick. After two picks it reads 3.
            myTask.MapWindow.SetMessage("Выделите объект " + (GCountHOBJs + 1));
        }//Comment


        /// <summary>
        /// Виртуальная функция перерисовки всех объектов, которые были выделены при помощи TMapSelectContext
        /// </summary>
        /// <param name="dc">Контекст устройства</param>
        /// <param name="erase"></param>
        /// <param name="rect">База данных</param>
        /// <returns>1, ошибки нет</returns>
        public override int Paint(HDC dc, int erase, ref RECT rect)
        {
            // dc, erase and rect are ignored. The whole selection is drawn again on every repaint.
            AppComHelper.DOUBLEPOINT aDOUBLEPOINT = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref aDOUBLEPOINT, GSelect, myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }//Paint


        /// <summary>
        /// Виртуальная функция задания начальных параметров установить. 
        /// Создаем выделение объектов.
        /// </summary>
        public override void Setup()
        {
            // The context is bound to HMap's own site and emptied, so the first click starts from
            // no picks.
            GSelect = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            MapAccess.mapClearSample(GSelect);
            MapAccess.mapSelectObject(GSelect, -1, 0);
            // The list and the pick counter are reset here, so a repeated Setup does not carry
            // keys over from an earlier run.
            ListHOBJ = new List<int>();
            GCountHOBJs = 0;
        }//Setup


        /// <summary>
        /// Закрытие
        /// </summary>
        public void Close()
        {
            // The context is deleted before Quit. After Close, GSelect must not be used.
            MapAccess.mapDeleteSelectContext(GSelect);
            Quit();
        }//Close


        /// <summary>
        /// Виртуальная функция действия при нажатии правой кнопки
        /// </summary>
        /// <param name="modKeys">Клавиши-модификаторы.<p></p>
        /// В этом параметре можно передавать любое битовое сочетание
        /// следующих значений:
        /// MK_ALT – нажата Alt;
        /// MK_CONTROL – нажата Ctrl;
        /// MK_SHIFT – нажата Shift.
        /// </param>
        /// <param name="point">Указатель на точку, в которой произошло нажатие кнопки</param>
        /// <returns>1</returns>
        public override int RightDown(uint modKeys, ref System.Drawing.Point point)
        {
            // A new menu is made on each right-click and shown at the cursor's screen position,
            // not at the point argument.
            ContextMenuStrip operationMenu = new ContextMenuStrip();
            ToolStripMenuItem executeMenuItem = new ToolStripMenuItem("Выполнить операцию");
            executeMenuItem.Click += new EventHandler(ExecuteMenuItem_Click);
            ToolStripMenuItem cancelMenuItem = new ToolStripMenuItem("Отменить");
            cancelMenuItem.Click += new EventHandler(CancelMenuItem_Click);
            operationMenu.Items.Add(executeMenuItem);
            operationMenu.Items.Add(new ToolStripSeparator());
            operationMenu.Items.Add(cancelMenuItem);
            operationMenu.Show(Cursor.Position);
            return 1;
        }//RightDown


        private void ExecuteMenuItem_Click(object sender, EventArgs e)
        {
            // vp is read once. It decides both which parent link is written and which border
            // receives the contours.
            VP vp = MSF.GetVP;
            // The scratch object is created before the try block, so finally frees it. Every
            // return inside try also runs finally, so StrartAction and Close happen even when
            // nothing is attached.
            int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);

            try
            {
                // Without an object GUID in the start form, nothing is changed.
                if (myTask.StartForm.ObjGuid == System.Guid.Empty)
                    return;

                //Приставляем эти контура к признакам создаваемого объекта
                Guid parentGuid = Guid.Empty;
                int parentId = 0;
                int parentSemantic = 0;
                // Only one parent value is set per mode. TP_CS and MP_OKS use a document GUID, and
                // ZP uses the ID from MSF.Zones. Any other mode sets neither value and returns on
                // the next check.
                switch (vp)
                {
                    case VP.TP_CS:
                        parentGuid = MSF.TP7.GUID;
                        parentSemantic = (int)IDS.TP_GUID;
                        break;
                    case VP.MP_OKS:
                        parentGuid = MSF.MP9.GUID;
                        parentSemantic = (int)IDS.MP_GUID;
                        break;
                    case VP.ZP:
                        parentId = MSF.Zones.ID;
                        parentSemantic = (int)IDS.Zone_KP;
                        break;
                }

                if (parentId == 0 && parentGuid == Guid.Empty)
                    return;

                // lcont keeps only the contours whose map objects were found and converted, in
                // click order.
                List<ClassContour> lcont = new List<ClassContour>();
                foreach (int aObj in ListHOBJ)
                {
                    // A key that is no longer found on HMap is skipped, and that object gets no
                    // semantics.
                    if (MapAccess.mapSeekSiteObject(HMap, HMap, obj, aObj) == 0)
                        continue;
                    // If no contour can be built, the object is skipped before any semantics are
                    // written to it.
                    ClassContour cont = MPLF.CreateContour(obj, out _);
                    if (cont == null)
                        continue;

                    // The parent link is written first. The numeric ID is used when it is set,
                    // otherwise the GUID.
                    if (parentId != 0)
                        MapAccess.mapSemanticUpdate(obj, parentSemantic, parentId.ToString(), 18);
                    else if (parentGuid != Guid.Empty)
                        MapAccess.mapSemanticUpdate(obj, parentSemantic, parentGuid.ToString(), 256);

                    // The object GUID is always written. The part GUID is written when the start
                    // form has one. Otherwise that semantic is cleared, so the object does not
                    // keep a link to a part from an earlier assignment.
                    MapAccess.mapSemanticUpdate(obj, (int)IDS.CadastralObject, myTask.StartForm.ObjGuid.ToString(), 256);
                    if (myTask.StartForm.SubGuid != Guid.Empty)
                        MapAccess.mapSemanticUpdate(obj, (int)IDS.CadastralObjectPart, myTask.StartForm.SubGuid.ToString(), 256);
                    else
                        MapAccess.mapSemanticCleare(obj, (int)IDS.CadastralObjectPart);
                    // Each object is committed before its contour is collected, so the map changes
                    // stay even if a border update below returns early.
                    MapAccess.mapCommitObject(obj);
                    lcont.Add(cont);
                }

                // If no pick produced a contour, no border is touched.
                if (lcont.Count == 0)
                    return;

                // Modes without a case return here. Their map semantics were already committed
                // above.
                switch (vp)
                {
                    default:
                        return;
                    case VP.MP_OKS://МП(ОКС)
                        // A missing parcel ends the run after the semantics were written but
                        // before any border changes.
                        ClassParcel_v09 parcel = MSF.MP9.GetParcelByGuid(myTask.StartForm.ObjGuid);
                        if (parcel == null)
                            return;

                        // With no part GUID, contours go to the parcel border. GetContourByGuid
                        // skips any contour whose GUID is already there, so running twice adds no
                        // duplicates.
                        if (myTask.StartForm.SubGuid == Guid.Empty)
                            foreach (ClassContour cont in lcont)
                            {
                                if (parcel.Border.GetContourByGuid(cont.GUID) == null)
                                    parcel.Border.Contours.Add(cont);
                            }
                        else
                        {
                            ClassSubParcel_v09 sub = parcel.GetSubByGuid(myTask.StartForm.SubGuid);
                            if (sub == null)
                                return;
                            foreach (ClassContour cont in lcont)
                            {
                                if (sub.Border.GetContourByGuid(cont.GUID) == null)
                                    sub.Border.Contours.Add(cont);
                            }
                            // The part area is taken from the border area through
                            // MSF.ConvertToInt32 and stored only if it differs.
                            int tempArea = MSF.ConvertToInt32(sub.Border.Area);
                            if (!sub.Area.Equals(tempArea))
                                sub.Area = tempArea;
                        }
                        // The parcel area is recomputed the same way after either branch, whether
                        // contours went to the parcel or to a part.
                        int tempAreaZu = MSF.ConvertToInt32(parcel.Border.Area);
                        if (!parcel.Area.Equals(tempAreaZu))
                        {
                            parcel.Area = tempAreaZu;
                        }
                        break;
                    case VP.TP_CS://ТП
                        // The object and its type are fetched separately by the same GUID. A
                        // missing object or an unlisted type ends the run without border changes.
                        object tpObj = MSF.TP7.GetObjectByGuid(myTask.StartForm.ObjGuid);
                        if (tpObj == null)
                            return;
                        switch (MSF.TP7.GetObjTypeByGuid(myTask.StartForm.ObjGuid))
                        {
                            default:
                                return;
                            case ObjType.Building://Здание
                                ClassBuilding_v07 tp_build = tpObj as ClassBuilding_v07;
                                if (tp_build != null)
                                {
                                    if (myTask.StartForm.SubGuid == Guid.Empty)
                                    {
                                        foreach (ClassContour cont in lcont)
                                        {
                                            if (tp_build.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                // Contours added to TP borders are marked
                                                // ContourStatus.Exist. Contours for MP and zones
                                                // keep the status that CreateContour gave them.
                                                cont.Status = ContourStatus.Exist;
                                                tp_build.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ClassSubProperty_v07 sub = tp_build.GetSubByGuid(myTask.StartForm.SubGuid);
                                        if (sub == null)
                                            return;
                                        foreach (ClassContour cont in lcont)
                                        {
                                            if (sub.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                cont.Status = ContourStatus.Exist;
                                                sub.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                }
                                break;
                            case ObjType.Construction://Сооружение
                                ClassConstruction_v07 tp_constr = tpObj as ClassConstruction_v07;
                                if (tp_constr != null)
                                {
                                    if (myTask.StartForm.SubGuid == Guid.Empty)
                                    {
                                        foreach (ClassContour cont in lcont)
                                        {
                                            if (tp_constr.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                cont.Status = ContourStatus.Exist;
                                                tp_constr.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ClassSubProperty_v07 sub = tp_constr.GetSubByGuid(myTask.StartForm.SubGuid);
                                        if (sub == null)
                                            return;
                                        foreach (ClassContour cont in lcont)
                                        {
                                            if (sub.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                cont.Status = ContourStatus.Exist;
                                                sub.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                }
                                break;
                            // Uncompleted objects have no part branch. Contours go to the object
                            // border even when SubGuid is set.
                            case ObjType.Uncompleted:
                                ClassUncompleted_v07 tp_uncg = tpObj as ClassUncompleted_v07;
                                if (tp_uncg != null)
                                {
                                    foreach (ClassContour cont in lcont)
                                    {
                                        if (tp_uncg.Border.GetContourByGuid(cont.GUID) == null)
                                        {
                                            cont.Status = ContourStatus.Exist;
                                            tp_uncg.Border.Contours.Add(cont);
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                    // The contours go to MSF.Zone.Border, while the parent ID above was read from
                    // MSF.Zones. Duplicates by GUID are skipped.
                    case VP.ZP://Служебные
                        foreach (ClassContour cont in lcont)
                        {
                            if (MSF.Zone.Border.GetContourByGuid(cont.GUID) == null)
                                MSF.Zone.Border.Contours.Add(cont);
                        }
                        break;
                }
            }
            finally
            {
                // The scratch handle is freed, then StrartAction is called, then Close deletes the
                // context and quits. This runs on success, on every early return and on an
                // exception.
                MapAccess.mapFreeObject(obj);
                myTask.StrartAction();
                Close();
            }
        }

        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // Cancel follows the same StrartAction-then-Close order as the execute path, without
            // changing any object.
            myTask.StrartAction();
            Close();
        }

    }//TMyActionSelectContoursOnMap
}
