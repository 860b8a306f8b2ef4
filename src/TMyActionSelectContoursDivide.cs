using System;
using System.Windows.Forms;
using MainDll.general;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Мод выделения объекта на карте для определения привязки объекта к пачкам
    /// </summary>
    public class TMyActionSelectContoursDivide : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectContoursDivide(PanTask task, int ident)
            : base(task, ident)
        {
            myTask = (MyTask)task;
        }//TMyActionSelectContoursDivide


        ~TMyActionSelectContoursDivide() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1, ошибки нет</returns>
        public override int SelectObject(int aObj)
        {
            if (aObj == 0)
                return 1;

            // Each piece gets the class code of the source object.
            int excode = MapAccess.mapObjectExcode(aObj);
            ClassBorder border = MPLF.CreateMultiContour(aObj, false);

            // Only an object with more than one contour is offered for splitting; any other object
            // goes on to the unlink step below.
            if (border.Contours.Count > 1)
            {
                if (MessageBox.Show("Разделить \"Общий\" объект?", "Внимание!!!",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // Each contour becomes a new object, and its polygons become subjects in the
                    // same way as in the merge.
                    for (int i = 0; i < border.ContourCount; i++)
                    {
                        int obj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            int subjNum = 0;
                            for (int j = 0; j < border.Contours[i].PolyCount; j++)
                            {
                                for (int k = 0; k < border.Contours[i].Polygons[j].PointCount; k++)
                                    MapAccess.mapAppendPointPlane(obj, border.Contours[i].Polygons[j].Points[k].Coord, subjNum);
                                if (j < border.Contours[i].PolyCount - 1)
                                {
                                    MapAccess.mapCreateSubject(obj);
                                    subjNum++;
                                }
                            }
                            MapAccess.mapRegisterObject(obj, excode, OBJLOCAL.SQUARE);
                            MapAccess.mapCommitObject(obj);
                        }
                        finally { MapAccess.mapFreeObject(obj); }
                    }

                    // The pieces are committed before this question, so answering No keeps both
                    // the source object and the pieces.
                    if (MessageBox.Show("Удалить \"Общий\" объект?", "Внимание!!!",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        MapAccess.mapDeleteObject(aObj);

                    MessageBox.Show("Готово");

                    // After a split the unlink step is skipped.
                    return 1;
                }
            }//многоконтурный объект
            //поиск в семантике GUID объекта, к которому привязан текущий
            int semanticIdent = (int)IDS.CadastralObject;
            System.Guid searchGuid = System.Guid.Empty;
            // The object link 34005 is looked for first, and the part link 34006 only if it is
            // absent.
            int num = MapAccess.mapSemanticNumber(aObj, semanticIdent);
            if (num == 0)//нет привязки к объекту - поиск привязки к части
            {
                semanticIdent = (int)IDS.CadastralObjectPart;
                num = MapAccess.mapSemanticNumber(aObj, semanticIdent);
            }
            if (num != 0)
            {
                // A value that does not parse as a GUID changes nothing, and no message is shown.
                if (Guid.TryParse(MapAccess.netSemanticValue(aObj, num), out searchGuid))
                {
                    switch (semanticIdent)
                    {
                        case (int)IDS.CadastralObject:
                            // CleareObject takes the object GUID first and the part GUID second.
                            myTask.PACH.CleareObject(searchGuid, Guid.Empty, Guid.Empty);
                            break;
                        case (int)IDS.CadastralObjectPart:
                            myTask.PACH.CleareObject(Guid.Empty, searchGuid, Guid.Empty);
                            break;
                    }
                    MessageBox.Show("Готово");
                }
            }
            return 1;
        }//SelectObject
    }//TMyActionSelectContoursDivide

    /// <summary>    
    /// Обработчик действий пользователя по "Выделения объекта"
    /// </summary>
    public class TMyActionSelect : PanAction
    {
        public MyTask myTask;


        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelect(PanTask task, int ident)
            : base(task, ident)
        {
            // Derived modes rely on myTask being set here; the cast requires the task to be a
            // MyTask.
            myTask = (MyTask)task;
        }


        /// <summary>
        /// Виртуальная процедура начальной установки программы, 
        /// когда в строке состояния пишем "Выберете объект"
        /// или проверяем был ли уже выделен объект и вызываем 
        /// виртуальную процедуру SelectObject()
        /// </summary>
        public override void Setup()
        {
            // An object already selected in the window is processed at once, without waiting for a
            // click.
            int sel = MapWindow.IsObjectSelected();
            if (sel != 0)
            {
                SelectObject(sel);
                return;
            }
            MapWindow.SetMessage("Выберите объект");
        }//Setup


        ~TMyActionSelect() { Dispose(false); }

    }//TMyActionSelect
}
