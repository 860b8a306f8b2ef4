/*
 * Lets the user pick several contours on the main map and merge them in one of two ways, chosen
 * from a right-click menu. Each pick is kept both as a map object key in a list and as a
 * highlighted member of a selection context. The first way writes one new shared GUID into the
 * semantics of every pick, as an object link or as a part link. The second way joins the geometry
 * of all picks into one new area object. Setup must run first, because it creates the context
 * GSelect that SelectObject, Paint and Close all use.
 */
using System;
using System.Windows.Forms;
using AppComHelper;
using System.Collections.Generic;
using MainDll.general;

namespace IxroTor
{
    /// <summary>
    /// Мод выделения контуров на карте для объединения в многоконтурный объект
    /// </summary>
    public class TMyActionSelectContoursMerge : TMyActionSelect
    {
        /// <summary>
        /// GCountHOBJs counts the current picks and only feeds the status-bar hint. GSelect is the
        /// selection context handle, created in Setup and deleted in Close.
        /// </summary>
        int GCountHOBJs, GSelect;
        /// <summary>
        /// This list holds map object keys from mapObjectKey, not object handles. For that reason
        /// the merge handlers look each object up again with mapSeekSiteObject.
        /// </summary>
        List<int> ListHOBJ = new List<int>();


        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectContoursMerge(PanTask task, int ident)
            : base(task, ident)
        {
            myTask = (MyTask)task;
        }//TMyActionSelectContoursMerge


        ~TMyActionSelectContoursMerge() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект, если он уже выделен, то удаляем его из списка выделеных</param>
        /// <returns>1</returns>
        public override int SelectObject(int aObj)
        {
            // A zero handle means the click hit nothing. Returning 1 leaves the picks as they are.
            if (aObj == 0)
                return 1;

            //проверка, что объект на бновной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                // Objects from other sites are refused, because the merge handlers search only
                // HMap's own site by key.
                MessageBox.Show("Выделяйте объекты только на основной карте");
                return 1;
            }

            // select_flag stays 0 when the context is empty. Otherwise a scratch object walks the
            // context and is freed in finally, even if a seek throws.
            int select_flag = 0, obj;
            if (MapAccess.mapSeekSelectObjectCount(HMap, GSelect) > 0)
            {
                obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    // The loop starts with SEEKTYPE.FIRST and continues with NEXT until a seek
                    // returns 0. It does not stop at a match, so it always visits the whole
                    // selection.
                    for (SEEKTYPE seektype = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(HMap, obj, GSelect, seektype) > 0; seektype = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectKey(aObj) == MapAccess.mapObjectKey(obj))
                            select_flag = 1;
                    }
                }
                finally { MapAccess.mapFreeObject(obj); }
            }

            // A click on a new object adds it, and a click on a picked one removes it. For
            // example, picking A and B and then clicking A again leaves a count of 1 and the list
            // [B].
            if (select_flag == 0)//не было
            {
                GCountHOBJs++;
                // Comment runs after the increment, so the hint names the next pick. After the
                // first pick GCountHOBJs is 1 and the hint shows 2.
                Comment();
                ListHOBJ.Add(MapAccess.mapObjectKey(aObj));
                // The key is added to the context under the list name that netGetListName returns
                // for list 1. The unselect branch uses the same name, so adding and removing
                // match.
                MapAccess.mapSelectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }
            else//уже было выделено
            {
                GCountHOBJs--;
                Comment();
                // List.Remove drops only the first matching key. A key is added only when it was
                // not found in the context, so each key appears in the list at most once.
                ListHOBJ.Remove(MapAccess.mapObjectKey(aObj));
                MapAccess.mapUnselectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }

            // Redraws the context in blue, RGB(0, 0, 255), at the window's current point so the
            // change shows at once. Paint makes the same call on every repaint.
            AppComHelper.DOUBLEPOINT aDOUBLEPOINT = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref aDOUBLEPOINT, GSelect, myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }//SelectObject


        /// <summary>
        /// Виртуальная функция вывода подсказки в строке состояния
        /// </summary>
        public override void Comment()
        {
            // The shown number is the count plus one, so the hint always names the next contour.
            myTask.MapWindow.SetMessage("Выберете контур " + (GCountHOBJs + 1));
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
            // dc, erase and rect are not used. The whole selection context is drawn over the map
            // again.
            AppComHelper.DOUBLEPOINT aDOUBLEPOINT = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref aDOUBLEPOINT, GSelect, myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }//Paint


        /// <summary>
        /// Виртуальная функция задания начальных параметров установить. 
        /// Создаем выделения объектов
        /// </summary>
        public override void Setup()
        {
            // The context is tied to HMap's own site and emptied before use, so the first click
            // finds no earlier picks.
            GSelect = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            MapAccess.mapClearSample(GSelect);
            MapAccess.mapSelectObject(GSelect, -1, 0);
        }//Setup


        public void Close()
        {
            // The context is released before Quit ends the action. GSelect must not be used after
            // Close.
            MapAccess.mapDeleteSelectContext(GSelect);
            Quit();
        }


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
            // A new menu is built on each right-click and shown at the cursor's screen position,
            // not at the point argument.
            ContextMenuStrip operationMenu = new ContextMenuStrip();

            ToolStripMenuItem mergeToMultiObjMenuItem = new ToolStripMenuItem("Объединить в многоконтурный объект");
            mergeToMultiObjMenuItem.Click += new EventHandler(MergeObjMenuItem_Click);
            ToolStripMenuItem mergeToMultiSubjMenuItem = new ToolStripMenuItem("Объединить в многоконтурную часть");
            mergeToMultiSubjMenuItem.Click += new EventHandler(MergeSubMenuItem_Click);
            ToolStripMenuItem mergeMenuItem = new ToolStripMenuItem("Объединить в \"Общий\" объект");
            mergeMenuItem.Click += new EventHandler(MergeMenuItem_Click);
            ToolStripMenuItem cancelMenuItem = new ToolStripMenuItem("Отменить");
            cancelMenuItem.Click += new EventHandler(CancelMenuItem_Click);

            operationMenu.Items.Add(mergeToMultiObjMenuItem);
            operationMenu.Items.Add(mergeToMultiSubjMenuItem);
            operationMenu.Items.Add(new ToolStripSeparator());
            operationMenu.Items.Add(mergeMenuItem);
            operationMenu.Items.Add(new ToolStripSeparator());
            operationMenu.Items.Add(cancelMenuItem);

            operationMenu.Show(Cursor.Position);

            return 1;
        }//RightDown


        /// <summary>
        /// Passing true makes Merge put the shared GUID in the object argument of SetSemantic.
        /// MergeSubMenuItem_Click passes false, which puts it in the part argument.
        /// </summary>
        private void MergeObjMenuItem_Click(object sender, EventArgs e)
        {
            Merge(true);
        }

        private void MergeSubMenuItem_Click(object sender, EventArgs e)
        {
            Merge(false);
        }

        private void Merge(bool isObj)
        {
            try
            {
                // One fresh GUID is made per run and given to every pick, so that value is what
                // groups the picks.
                System.Guid guid = System.Guid.NewGuid();
                // With zero or one pick nothing is written, but Close still runs below.
                if (ListHOBJ.Count > 1)
                {
                    for (int i = 0; i < ListHOBJ.Count; i++)
                    {
                        int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            // Keys whose object is no longer found are skipped. Each found object
                            // gets i + 1 as the last argument, so three picks pass 1, 2 and 3 in
                            // the order they were clicked.
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, obj, ListHOBJ[i]) != 0)
                            {
                                if (isObj)
                                    MPLF.SetSemantic(obj, ObjType.Unknown, Guid.Empty, guid, Guid.Empty, Guid.Empty, i + 1);
                                else
                                    MPLF.SetSemantic(obj, ObjType.Unknown, Guid.Empty, Guid.Empty, guid, Guid.Empty, i + 1);
                            }
                        }
                        finally { MapAccess.mapFreeObject(obj); }
                    }
                }//for contures

                Close();
            }
            catch (Exception ex)
            {
                // An exception from the loop or from Close is logged under the name Merge.
                MSF.WriteError("Merge", ex, false);
            }
        }

        private void MergeMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // excode starts at 0 and takes the class code of the first pick found. The new
                // object is registered with that code.
                int excode = 0;
                bool delete = false;
                if (ListHOBJ.Count > 1)
                {
                    // The multi-contour of each found object is merged into this one ClassBorder.
                    // Its polygons become the parts of the new object.
                    ClassBorder border = new ClassBorder();
                    for (int i = 0; i < ListHOBJ.Count; i++)
                    {
                        int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, obj, ListHOBJ[i]) != 0)
                            {
                                if (excode == 0)
                                    excode = MapAccess.mapObjectExcode(obj);
                                border.Merge(MPLF.CreateMultiContour(obj, false));
                            }
                        }
                        finally { MapAccess.mapFreeObject(obj); }
                    }//for contures

                    // The question comes after all geometry has been read, so deleting the source
                    // objects does not lose what the new object is built from.
                    if (MessageBox.Show("Удалить обработанные объекты?", "Внимание!!!",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        delete = true;

                    if (delete)
                    {
                        // One scratch object is reused for every deletion, because each seek loads
                        // the next object into it.
                        int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            for (int i = 0; i < ListHOBJ.Count; i++)
                            {
                                if (MapAccess.mapSeekSiteObject(HMap, HMap, obj, ListHOBJ[i]) != 0)
                                    MapAccess.mapDeleteObject(obj);
                            }//for contures
                        }
                        finally { MapAccess.mapFreeObject(obj); }
                    }

                    // If none of the picks was found, the border stays empty and no new object is
                    // made.
                    if (!border.Empty)
                    {
                        int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            // Each polygon becomes one part. Polygon 0 fills part 0, and
                            // mapCreateSubject opens the next part only between polygons. For
                            // example, three polygons give parts 0, 1 and 2 with no empty part at
                            // the end.
                            int subjNum = 0;
                            for (int j = 0; j < border.PolyCount; j++)
                            {
                                for (int k = 0; k < border.Polys[j].PointCount; k++)
                                    MapAccess.mapAppendPointPlane(obj, border.Polys[j].Points[k].Coord, subjNum);
                                if (j < border.PolyCount - 1)
                                {
                                    MapAccess.mapCreateSubject(obj);
                                    subjNum++;
                                }
                            }
                            // The object is registered as an area with the first pick's excode and
                            // then committed. finally frees the handle in every case.
                            MapAccess.mapRegisterObject(obj, excode, OBJLOCAL.SQUARE);
                            MapAccess.mapCommitObject(obj);
                        }
                        finally { MapAccess.mapFreeObject(obj); }
                    }
                }
                // Close also runs when fewer than two objects were picked, so the action ends
                // either way.
                Close();
            }
            catch (Exception ex)
            {
                MSF.WriteError("Merge", ex, false);
            }
        }

        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // Cancel ends the action without changing any map object.
            Close();
        }

    }//TMyActionSelectContoursMerge
}
