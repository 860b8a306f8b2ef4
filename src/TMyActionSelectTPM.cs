using System;
using System.Windows.Forms;
using MainDll.general;
using AppComHelper;
using MainDll.TP_v07;

namespace IxroTor
{
    /// <summary>
    /// Мод выделения объекта на карте "Техническое состояние"
    /// </summary>
    public class TMyActionSelectTP_B : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты             
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectTP_B(PanTask task, int ident)
            : base(task, ident)
        {
        }

        ~TMyActionSelectTP_B() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1, ошибки нет</returns>
        public override int SelectObject(int aObj)
        {
            // A loaded plan is closed before anything else, even when the click hit no object.
            if (MSF.TP7 != null)
                ClassTP_v07.Close(ref MSF.TP7, false);
            if (aObj == 0)
                return 0;
            // Only objects of the "ЗДАНИЯ, СООРУЖЕНИЯ" layer open the form.
            if (SearchObjectInSegment(aObj, "ЗДАНИЯ, СООРУЖЕНИЯ", null))
            {
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                // The form opens only if CheckObjectTP left MSF.TP7 set, and its result is
                // returned as an int.
                if (MSF.TP7 != null)
                    return Convert.ToInt32(myTask.CallFrmTechPlan(new ClassStartForm()));
            }
            else
                MessageBox.Show("Выберите объект слоя \"ЗДАНИЯ, СООРУЖЕНИЯ\"");
            return 0;
        }//SelectObject

    }//TMyActionSelectTP_B

    /// <summary>
    /// Мод выделения объекта на карте "Техническое состояние"
    /// </summary>
    public class TMyActionSelectTP_C : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты             
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectTP_C(PanTask task, int ident)
            : base(task, ident)
        {
        }

        ~TMyActionSelectTP_C() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1, ошибки нет</returns>
        public override int SelectObject(int aObj)
        {
            // A loaded plan is closed before anything else, even when the click hit no object.
            if (MSF.TP7 != null)
                ClassTP_v07.Close(ref MSF.TP7, false);
            if (aObj == 0)
                return 0;
            // The object is filtered by this list of codes rather than by a layer name.
            if (SearchObjectInSegment(aObj, null, new int[] { 20001001, 20001002, 20001003, 20001004, 20001005 }))
            {
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                // The form opens only if CheckObjectTP left MSF.TP7 set.
                if (MSF.TP7 != null)
                    return Convert.ToInt32(myTask.CallFrmTechPlan(new ClassStartForm()));
            }
            else
                MessageBox.Show("Выберите объект \"СООРУЖЕНИЕ\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"");
            return 0;
        }//SelectObject

    }//TMyActionSelectTP_C

    /// <summary>
    /// Мод выделения объекта на карте "Техническое состояние"
    /// </summary>
    public class TMyActionSelectTP_U : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты             
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectTP_U(PanTask task, int ident)
            : base(task, ident)
        {
        }

        ~TMyActionSelectTP_U() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1, ошибки нет</returns>
        public override int SelectObject(int aObj)
        {
            // A loaded plan is closed before anything else, even when the click hit no object.
            if (MSF.TP7 != null)
                ClassTP_v07.Close(ref MSF.TP7, false);
            if (aObj == 0)
                return 0;
            // Only objects with this single code are accepted.
            if (SearchObjectInSegment(aObj, null, new int[] { 20002001 }))
            {
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                if (MSF.TP7 != null)
                    return Convert.ToInt32(myTask.CallFrmTechPlan(new ClassStartForm()));
            }
            else
                MessageBox.Show("Выберите объект \"НЕЗАВЕРШЕННОЕ_СТР\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"");
            return 0;
        }//SelectObject
    }//TMyActionSelectTP_U

    /// <summary>
    /// Мод выделения объекта на карте "Кадастровый план"
    /// </summary>
    public class TMyActionSelectMP : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectMP(PanTask task, int ident)
            : base(task, ident)
        {
        }

        ~TMyActionSelectMP() { Dispose(false); }


        /// <summary>
        /// Виртуальная функция выбора объекта на карте
        /// </summary>
        /// <param name="aObj">Выбраный объект</param>
        /// <returns>1, ошибки нет</returns>
        public override int SelectObject(int aObj)
        {
            // Errors are written to the log rather than raised, and the method then returns 0.
            try
            {
                if (MSF.MP9 != null)
                    MainDll.MP_v09.ClassMP_v09.Close(ref MSF.MP9, false);
                if (aObj == 0)
                    return 0;
                ObjType ot = ObjType.Unknown;

                // "УЧАСТОК" is tested first, so an object that matches both layers is treated as a
                // parcel.
                if (SearchObjectInSegment(aObj, "УЧАСТОК", null))
                    ot = ObjType.Parcel;
                else if (SearchObjectInSegment(aObj, "ЧАСТИ_УЧАСТКА", null))
                    ot = ObjType.SubParcel;
                else
                {
                    MessageBox.Show("Выберите объект слоя \"УЧАСТОК\" или \"ЧАСТИ_УЧАСТКА\"");
                    return 0;
                }
                myTask.SetObject(aObj);//заполняем признаки
                myTask.CheckObjectMP(aObj, ot);//Объект
                // The form opens only if CheckObjectMP left MSF.MP9 set.
                if (MSF.MP9 != null)
                    return Convert.ToInt32(myTask.CallFrmMegPlan(new MainDll.general.ClassStartForm()));
            }
            catch (Exception ex)
            {
                MSF.WriteError("SelectObject TMyActionSelectMP", ex, false);
            }
            return 0;
        }//SelectObject
    }//TMyActionSelectMP

    /// <summary>
    /// Мод выделения объекта на карте "Служебные земли"
    /// </summary>
    public class TMyActionSelectZONES : TMyActionSelect
    {
        /// <summary>
        /// Виртуальная процедура создания мода карты
        /// </summary>
        /// <param name="task">Родитель</param>
        /// <param name="ident">Код мода карты</param>
        public TMyActionSelectZONES(PanTask task, int ident)
            : base(task, ident)
        { }


        ~TMyActionSelectZONES() { Dispose(false); }


        public override int SelectObject(int aObj)
        {
            // Zones is cleared first, so a zone from an earlier pick is never reused.
            MSF.Zones = null;
            if (aObj == 0)
                return 0;
            try
            {
                if (aObj != 0)//Выбран объекта
                {
                    if (!SearchObjectInSegment(aObj, "ЗОНЫ", null))
                    {
                        MessageBox.Show("Выберите объект слоя \"ЗОНЫ\"");
                        return 0;
                    }
                    myTask.SetObject(aObj);
                    // When CheckObjectKP returns null, no form is opened and the method returns 0.
                    MSF.Zones = myTask.CheckObjectKP(aObj);
                }
                if (MSF.Zones != null)
                    return Convert.ToInt32(myTask.CallFrmKartaPlan(true));
            }
            catch (Exception ex)
            {
                MSF.WriteError("SelectObject TMyActionSelectKP", ex, false);
            }
            return 0;
        }//SelectObject
    }//TMyActionSelectZONES
}
