/*
 * Connects a cadastral-work module to a host map application through the PanTask base class. It
 * builds toolbar panels, routes command identifiers to plain commands or interactive map actions,
 * and tells the host whether each button is enabled, pressed and what its caption is. Map objects
 * are linked to stored documents (MSF.MP9, MSF.TP7, MSF.Zones and related stores) by GUID or ID
 * semantics written onto them, and the matching records are then loaded or created. Most commands
 * copy PACH into MSF.ACH before opening a form. Panel IDs are static, shared by all instances, and
 * 0 means not open.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AppComHelper;
using MainDll;
using MainDll.general;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;
using MainDll.ver6;
using MainDll.XML;

namespace IxroTor
{
    /// <summary>
    /// Модуль
    /// </summary>
    public class MyTask : PanTask, IDisposable
    {
        /// <summary>
        /// Идентификатор задачи
        /// </summary>
        public const int IDT_USERTASK = 5920;
        /// <summary>
        /// Идентификатор панели
        /// </summary>
        public const int CM_IDTMAINPANEL = 5921;
        /// <summary>
        /// Идентификатор кнопки старт
        /// </summary>
        public const int CMB_START = 5949;
        /// <summary>
        /// Идентификатор кнопки открыть
        /// </summary>
        public const int CMB_DRAFTSAVE = 5951;
        /// <summary>
        /// Идентификатор кнопки панель межевого плана
        /// </summary>
        public const int CMB_MP = 5922;
        /// <summary>
        /// Идентификатор кнопки панель техпланов
        /// </summary>
        public const int CMB_TP = 5923;
        /// <summary>
        /// Идентификатор кнопки панель карта (план)
        /// </summary>
        public const int CMB_KP = 5925;
        /// <summary>
        /// Идентификатор кнопки Справочники
        /// </summary>
        public const int CMB_DATABASE = 5946;
        /// <summary>
        /// Идентификатор кнопки Поиск
        /// </summary>
        public const int CMB_SEARCH = 5926;
        /// <summary>
        /// Идентификатор кнопки Импорт/Экспорт
        /// </summary>
        public const int CMB_EXPORT = 5924;
        /// <summary>
        /// Идентификатор кнопки Информация о задаче
        /// </summary>
        public const int CMB_INFOTASK = 5927;
        /// <summary>
        /// Идентификатор кнопки выделить объекты на карте
        /// </summary>
        public const int CMB_SELECT_OBJECTS = 5951;
        /// <summary>
        /// Идентификатор кнопки выделить контура на карте
        /// </summary>
        public const int CMB_SELECT_CONTOURS = 5952;
        /// <summary>
        /// Идентификатор кнопки Межевой план
        /// </summary>
        public const int CMB_MP_U = 5928;
        /// <summary>
        /// Идентификатор кнопки Проверить стадию выполнения электронных заявок
        /// </summary>
        public const int CMB_MP_WEB = 5932;
        /// <summary>
        /// Идентификатор кнопки Объект Капитального строительства
        /// </summary>
        public const int CMB_TP_B = 5933;
        /// <summary>
        /// Идентификатор кнопки Сооружение
        /// </summary>
        public const int CMB_TP_C = 5940;
        /// <summary>
        /// Идентификатор кнопки Объект незавершенного строительства
        /// </summary>
        public const int CMB_TP_U = 5941;
        /// <summary>
        /// Идентификатор кнопки Помещение
        /// </summary>
        public const int CMB_TP_F = 5942;
        /// <summary>
        /// Идентификатор кнопки Техпланы
        /// </summary>
        public const int CMB_TP_P = 5944;
        /// <summary>
        /// Идентификатор кнопки Проверить стадию выполнения электронных заявок
        /// </summary>
        public const int CMB_TP_WEB = 5945;
        /// <summary>
        /// Идентификатор кнопки Акты обследования
        /// </summary>
        public const int CMB_TP_IA = 5950;
        /// <summary>
        /// Идентификатор кнопки Зоны
        /// </summary>
        public const int CMB_KP_Z = 5947;
        /// <summary>
        /// Идентификатор кнопки Границ
        /// </summary>
        public const int CMB_KP_B = 5948;
        /// <summary>
        /// Идентификатор кнопки Редактор
        /// </summary>
        public const int CMB_EDIT = 5943;
        /// <summary>
        /// Идентификатор кнопки Объединить в Многоконтурный
        /// </summary>
        public const int CMB_EDIT_MERGE = 5930;
        /// <summary>
        /// Идентификатор кнопки Разделить Многоконтурный
        /// </summary>
        public const int CMB_EDIT_DIVIDE = 5931;
        /// <summary>
        /// Идентификатор кнопки Запрос сведений ГКН
        /// </summary>
        public const int CMB_EXPORT_GKN = 5934;
        /// <summary>
        /// Идентификатор кнопки Импорт кадастровой выписки
        /// </summary>
        public const int CMB_EXPORT_XML = 5935;
        /// <summary>
        /// Идентификатор кнопки Проверить стадию выполнения электронных заявок
        /// </summary>
        public const int CMB_EXPORT_WEB = 5936;
        /// <summary>
        /// Идентификатор кнопки Закрыть
        /// </summary>
        public const int CMB_CLOSE = 5937;
        /// <summary>
        /// Идентификатор кнопки Сохранить
        /// </summary>
        public const int CMB_SAVE = 5938;
        /// <summary>
        /// Идентификатор кнопки Отмена
        /// </summary>
        public const int CMB_CANCEL = 5939;
        /// <summary>
        /// Помощник модуля
        /// </summary>
        public PanAppComHelper PACH;
        /// <summary>
        /// Текущий объект
        /// </summary>
        public int HObj;
        /// <summary>
        /// Ключ текущего объекта
        /// </summary>
        public int ObjKey;
        /// <summary>
        /// Имя временной карты
        /// </summary>
        public string typemap;
        /// <summary>
        /// Пользовательская карта
        /// </summary>
        public int HSite;
        /// <summary>
        /// Открытые карты
        /// </summary>
        public object[] HMaps;
        /// <summary>
        /// НАЗВАНИЕ панели МОДУЛЬ
        /// </summary>
        public const string NameMainPanelRu = "модуль АС-КИ";
        /// <summary>
        /// НАЗВАНИЕ панели Сохранить
        /// </summary>
        public const string NameDraftsPanelRu = "Сохранить...";
        /// <summary>
        /// НАЗВАНИЕ панели Межевой план
        /// </summary>
        public const string NameMPPanelRu = "Межевой план";
        /// <summary>
        /// НАЗВАНИЕ панели Карта (план)
        /// </summary>
        public const string NameKPPanelRu = "Зоны и границы";
        /// <summary>
        /// НАЗВАНИЕ панели Редактор
        /// </summary>
        public const string NameEditPanelRu = "Редактор";
        /// <summary>
        /// НАЗВАНИЕ панели Технический план
        /// </summary>
        public const string NameTPPanelRu = "Технический план";
        /// <summary>
        /// НАЗВАНИЕ панели Импорт/Экспорт
        /// </summary>
        public const string NameImpExpPanelRu = "Импорт/Экспорт";
        /// <summary>
        /// Видимость панели модуля
        /// </summary>
        public bool VisibleMainPanel
        {
            // Plain accessor over visibleMainPanel. Setting it to false switches EnableAction to
            // its second command set, Save and Cancel only. Setting it to true brings back the
            // main module buttons. StrartAction sets the backing field to true directly, without
            // going through this property.
            get { return visibleMainPanel; }
            set { visibleMainPanel = value; }
        }
        /// <summary>
        /// Стартовая форма
        /// </summary>
        public ClassStartForm StartForm = new ClassStartForm();
        /// <summary>
        /// Признак незапущенной задачи
        /// </summary>
        public bool Empty = true;
        /// <summary>
        /// Starts true, so a freshly built task answers for the main buttons. The value is read
        /// only in EnableAction, and StrartAction resets it to true at the end of a session.
        /// </summary>
        private bool visibleMainPanel = true;
        /// <summary>
        /// Номер панели модуля
        /// </summary>
        public static int MainPanelID = 0;
        /// <summary>
        /// Номер панели сохранить
        /// </summary>
        public static int DraftsPanelID = 0;
        /// <summary>
        /// Номер панели межевого плана
        /// </summary>
        public static int MPPanelID = 0;
        /// <summary>
        /// Номер панели редактор
        /// </summary>
        public static int EditPanelID = 0;
        /// <summary>
        /// Номер панели технического плана
        /// </summary>
        public static int TPPanelID = 0;
        /// <summary>
        /// Номер панели импорт/экспорт
        /// </summary>
        public static int ImpExpPanelID = 0;
        /// <summary>
        /// Номер панели карта (план)
        /// </summary>
        public static int KPPanelID = 0;
        /// <summary>
        /// массив состояний панелей
        /// </summary>
        public static int[] PanelState = new int[4];
        /// <summary>
        /// Массив идентификаторов кнопок панели модуля
        /// </summary>
        public static int[] MainButtonArray = new[] { CMB_MP, CMB_TP, CMB_KP, CMB_EDIT, CMB_EXPORT, CMB_DATABASE, CMB_SEARCH, CMB_INFOTASK, CMB_CLOSE };
        /// <summary>
        /// Массив названий кнопок панели модуля
        /// </summary>
        public static string[] MainButtonArrayName = new[] { NameMPPanelRu, NameTPPanelRu, "Карта (план)", NameEditPanelRu, NameImpExpPanelRu, "База данных", "Поиск объекта", "Информация о задаче", "Закрыть" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Сохранить
        /// </summary>
        public static int[] DraftsButtonArray = new[] { CMB_SAVE, CMB_CANCEL };
        /// <summary>
        /// Массив названий кнопок панели Сохранить
        /// </summary>
        public static string[] DraftsButtonArrayName = new[] { "Сохранить", "Отмена" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Межевой план
        /// </summary>
        public static int[] MPButtonArray = new[] { CMB_MP_U, CMB_MP_WEB };
        /// <summary>
        /// Массив названий кнопок панели Межевой план
        /// </summary>
        public static string[] MPButtonArrayName = new[] { "Земельный участок", "Проверить стадию выполнения электронных заявок" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Карта (план)
        /// </summary>
        public static int[] KPButtonArray = new[] { CMB_KP_Z, CMB_KP_B };
        /// <summary>
        /// Массив названий кнопок панели Карта (план)
        /// </summary>
        public static string[] KPButtonArrayName = new[] { "Зоны", "Границы" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Редактор
        /// </summary>
        public static int[] EditButtonArray = new[] { CMB_EDIT_MERGE, CMB_EDIT_DIVIDE };
        /// <summary>
        /// Массив названий кнопок панели Редактор
        /// </summary>
        public static string[] EditButtonArrayName = new[] { "Объединить в многоконтурный", "Разделить многоконтурный" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Технический план
        /// </summary>
        public static int[] TPButtonArray = new[] { CMB_TP_B, CMB_TP_C, CMB_TP_U, CMB_TP_F, CMB_TP_P, CMB_TP_WEB, CMB_TP_IA };
        /// <summary>
        /// Массив названий кнопок панели Технический план
        /// </summary>
        public static string[] TPButtonArrayName = new[] { "Объект капитального строительства", "Сооружение", "Объект незавершенного строительства", "Помещение", "Техпланы", "Проверить стадию выполнения электронных заявок", "Акты обследования" };
        /// <summary>
        /// Массив идентификаторов кнопок панели Импорт/Экспорт
        /// </summary>
        public static int[] ImpExpButtonArray = new[] { CMB_EXPORT_GKN, CMB_EXPORT_XML, CMB_EXPORT_WEB };
        /// <summary>
        /// Массив названий кнопок панели Импорт/Экспорт
        /// </summary>
        public static string[] ImpExpButtonArrayName = new[] { "Запрос сведений ГКН", "Импорт кадастровой выписки", "Проверить стадию выполнения электронных заявок" };

        /// <summary>
        /// Очистить временный каталог
        /// </summary>
        public void MSFClean()
        {
            // Delegates wholly to MSF.MSFClean. No field of this instance is read or changed, so
            // it can be called whether or not the constructor managed to set PACH.
            MSF.MSFClean();
        }

        /// <summary>
        /// Создание панели оболочки модуля АСКИ
        /// </summary>
        /// <param name="number"></param>
        public override int CreateTaskPanel(int number)
        {
            // MainPanelID is static. A second call, or a call from a second MyTask instance,
            // therefore finds it non-zero and returns 0 without building a duplicate panel. Only
            // PanelClosed(0) zeroes it again, and after that a rebuild is possible.
            if (MainPanelID != 0)
                return 0;

            // CreatePanel returns 0 on failure. The result is checked before any button is
            // inserted, so no InsertButton call ever receives a zero panel ID from this method.
            MainPanelID = CreatePanel(MapWindow.GetHandle(), NameMainPanelRu, number);

            if (MainPanelID == 0)
                return 0;

            // MSF.ICO picks the icon size: 0 uses 48-pixel images, 1 uses 24-pixel ones and 2 uses
            // 36-pixel ones. The constructor reads it from the "ICO" setting. Any other value
            // inserts none of the nine buttons, but the panel is still docked and 1 is returned.
            switch (MSF.ICO)
            {
                // The first three buttons (boundary plan, technical plan, map plan) are each
                // inserted only when MSF.AccessCCS grants that command identifier. A user without
                // access to one of them gets a panel without that button, and the later buttons
                // move left to fill the gap.
                case 0:
                    //размер кнопки 48х48
                    if (MSF.AccessCCS(MainButtonArray[0]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.mp48, MainButtonArray[0], 0);
                    if (MSF.AccessCCS(MainButtonArray[1]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.poks48, MainButtonArray[1], 0);
                    if (MSF.AccessCCS(MainButtonArray[2]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.karta_plan48, MainButtonArray[2], 0);
                    break;
                // Same access gating and button order as the 48-pixel case, using the 24-pixel
                // images.
                case 1:
                    //размер кнопки 24х24
                    if (MSF.AccessCCS(MainButtonArray[0]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.mp24, MainButtonArray[0], 0);
                    if (MSF.AccessCCS(MainButtonArray[1]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.poks24, MainButtonArray[1], 0);
                    if (MSF.AccessCCS(MainButtonArray[2]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.karta_plan24, MainButtonArray[2], 0);
                    break;
                // Same access gating and button order again, using the 36-pixel images.
                case 2:
                    //размер кнопки 36х36
                    if (MSF.AccessCCS(MainButtonArray[0]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.mp36, MainButtonArray[0], 0);
                    if (MSF.AccessCCS(MainButtonArray[1]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.poks36, MainButtonArray[1], 0);
                    if (MSF.AccessCCS(MainButtonArray[2]))
                        PanTask.InsertButton(MainPanelID, Properties.Resources.karta_plan36, MainButtonArray[2], 0);
                    break;
            }

            // The remaining six buttons are inserted without any access check. In every size they
            // follow MainButtonArray indices 3 to 8: editor, import/export, database, search, task
            // information, close.
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Edit48, MainButtonArray[3], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.ImpExp48, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Database48, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Search48, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Info48, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Close48, MainButtonArray[8], 0);
                    break;
                case 1:
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Edit24, MainButtonArray[3], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.ImpExp24, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Database24, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Search24, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Info24, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Close24, MainButtonArray[8], 0);
                    break;
                case 2:
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Edit36, MainButtonArray[3], 0);
                    // The 36-pixel set uses the import_export36 image for index 4 rather than an
                    // ImpExp-named one. SettingMenuItem_Click uses the same image when it switches
                    // to size 2, so the two places agree.
                    PanTask.InsertButton(MainPanelID, Properties.Resources.import_export36, MainButtonArray[4], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Database36, MainButtonArray[5], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Search36, MainButtonArray[6], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Info36, MainButtonArray[7], 0);
                    PanTask.InsertButton(MainPanelID, Properties.Resources.Close36, MainButtonArray[8], 0);
                    break;
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(0, 0, 0, 0);
            //открытие панели
            MovePanel(MainPanelID, ref rect, i, 1);
            // Both early exits return 0: the panel already existed, or CreatePanel failed.
            // Reaching this line means the panel was created, filled and moved, and 1 reports that
            // success to the caller.
            return 1;
        }

        /// <summary>
        /// Команда создания формы сохранить...
        /// </summary>
        public void CmDraftsPanel(VP vp, CreateDraft dmp)
        {
            // The form receives this task, the VP and the CreateDraft object. Show opens it
            // modeless, so this method returns at once and the window refresh below runs while the
            // form is still open. Nothing here waits for the user to save or cancel.
            FrmDraftSave frm = new FrmDraftSave(this, vp, dmp);
            frm.Show();
            MapWindow.UpdateWindow();
        }

        /// <summary>
        /// Команда создания формы кнопки межевой план
        /// </summary>
        public void CmMPPanel()
        {
            // Toggle check. If the panel was created earlier and the host still reports a non-zero
            // state for it, this call closes it instead of opening a second copy. If the ID is set
            // but the state is 0, a new panel is created and the static ID is overwritten.
            if (MPPanelID != 0 & MapWindow.GetPanelState(MPPanelID) != (IntPtr)0)
            {
                //закрыть панель
                MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)MPPanelID, (IntPtr)0);
                // Closing the panel also ends the current map action, whichever panel started it.
                // FAction is null when no action has been started, hence the check before calling
                // Quit.
                if (FAction != null)
                    FAction.Quit();
                // Zeroing the static ID is what sends the next press of CMB_MP down the create
                // branch below.
                MPPanelID = 0;
                // Releases the main-panel CMB_MP button so its look matches the now closed
                // sub-panel.
                MapWindow.ReleaseButton(CMB_MP);
                return;
            }

            // Created with number 0, whereas CreateTaskPanel passes its own argument through. A
            // failed creation leaves MPPanelID at 0 and the method simply returns.
            MPPanelID = CreatePanel(MapWindow.GetHandle(), NameMPPanelRu, 0);
            if (MPPanelID == 0)
                return;
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(MPPanelID, Properties.Resources.ground48, MPButtonArray[0], 0);
                    // A null image with identifier 0 sits between the two command buttons. It
                    // carries no command of its own, and GetAction sends identifier 0 to its
                    // default branch, which returns 0.
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Properties.Resources.Web48, MPButtonArray[1], 0);
                    break;
                case 1:
                    PanTask.InsertButton(MPPanelID, Properties.Resources.ground24, MPButtonArray[0], 0);
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Properties.Resources.Web24, MPButtonArray[1], 0);
                    break;
                case 2:
                    PanTask.InsertButton(MPPanelID, Properties.Resources.ground36, MPButtonArray[0], 0);
                    PanTask.InsertButton(MPPanelID, null, 0, 0);
                    PanTask.InsertButton(MPPanelID, Properties.Resources.Web36, MPButtonArray[1], 0);
                    break;
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(1, 0, 0, 0);
            //открытие панели
            MovePanel(MPPanelID, ref rect, i, 1);
        }

        /// <summary>
        /// Команда создания формы кнопки карта (план)
        /// </summary>
        public void CmKPPanel()
        {
            // Same toggle as CmMPPanel, keyed on KPPanelID and CMB_KP: an open panel is closed,
            // the current action is quit, the ID is zeroed and the main button released.
            if (KPPanelID != 0 & MapWindow.GetPanelState(KPPanelID) != (IntPtr)0)
            {
                //закрыть панель
                MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)KPPanelID, (IntPtr)0);
                if (FAction != null)
                    FAction.Quit();
                KPPanelID = 0;
                MapWindow.ReleaseButton(CMB_KP);
                return;
            }

            KPPanelID = CreatePanel(MapWindow.GetHandle(), NameKPPanelRu, 0);
            if (KPPanelID == 0)
                return;
            // Only KPButtonArray[0], the zones command, gets a button on this panel, in the size
            // chosen by MSF.ICO. CMB_KP_B has no button here, although GetAction still routes it
            // to CmBound.
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(KPPanelID, Properties.Resources.karta_plan48, KPButtonArray[0], 0);
                    break;
                case 1:
                    PanTask.InsertButton(KPPanelID, Properties.Resources.karta_plan24, KPButtonArray[0], 0);
                    break;
                case 2:
                    PanTask.InsertButton(KPPanelID, Properties.Resources.karta_plan36, KPButtonArray[0], 0);
                    break;
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(1, 0, 0, 0);
            //открытие панели
            MovePanel(KPPanelID, ref rect, i, 1);
        }

        /// <summary>
        /// Команда создания формы кнопки Редактор
        /// </summary>
        public void CmEditPanel()
        {
            // Open/close toggle for the editor panel, keyed on EditPanelID and CMB_EDIT, in the
            // same shape as the other sub-panels.
            if (EditPanelID != 0 & MapWindow.GetPanelState(EditPanelID) != (IntPtr)0)
            {
                //закрыть панель
                MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)EditPanelID, (IntPtr)0);
                if (FAction != null)
                    FAction.Quit();
                EditPanelID = 0;
                MapWindow.ReleaseButton(CMB_EDIT);
                return;
            }

            EditPanelID = CreatePanel(MapWindow.GetHandle(), NameEditPanelRu, 0);
            if (EditPanelID == 0)
                return;
            // Both editor commands are always inserted, merge first and divide second, with no
            // access check and no null entry between them.
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Add48, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Stop48, EditButtonArray[1], 0);
                    break;
                case 1:
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Add24, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Stop24, EditButtonArray[1], 0);
                    break;
                case 2:
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Add36, EditButtonArray[0], 0);
                    PanTask.InsertButton(EditPanelID, Properties.Resources.Stop36, EditButtonArray[1], 0);
                    break;
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(1, 0, 0, 0);
            //открытие панели
            MovePanel(EditPanelID, ref rect, i, 1);
        }

        /// <summary>
        /// Команда создания формы кнопки техпланы
        /// </summary>
        public void CmTPPanel()
        {
            // Toggle for the technical-plan panel. Here TPPanelID is zeroed before the action is
            // quit; neither step reads the other, so the end state matches the other toggles.
            if (TPPanelID != 0 & MapWindow.GetPanelState(TPPanelID) != (IntPtr)0)
            {
                //закрыть панель
                MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)TPPanelID, (IntPtr)0);
                TPPanelID = 0;
                if (FAction != null)
                    FAction.Quit();
                MapWindow.ReleaseButton(CMB_TP);
                return;
            }

            TPPanelID = CreatePanel(MapWindow.GetHandle(), NameTPPanelRu, 0);
            if (TPPanelID == 0)
                return;
            // Of the seven TPButtonArray commands only index 0 (capital building), index 5 (web
            // status) and index 6 (inspection acts) get buttons, separated by two null entries.
            // The structure, unfinished-building, flat and plans identifiers get no button here.
            switch (MSF.ICO)
            {
                case 0:
                    PanTask.InsertButton(TPPanelID, Properties.Resources.oks48, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Web48, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Act48, TPButtonArray[6], 0);
                    break;
                case 1:
                    PanTask.InsertButton(TPPanelID, Properties.Resources.oks24, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Web24, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Act24, TPButtonArray[6], 0);
                    break;
                case 2:
                    PanTask.InsertButton(TPPanelID, Properties.Resources.oks36, TPButtonArray[0], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Web36, TPButtonArray[5], 0);
                    PanTask.InsertButton(TPPanelID, null, 0, 0);
                    PanTask.InsertButton(TPPanelID, Properties.Resources.Act36, TPButtonArray[6], 0);
                    break;
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(1, 0, 0, 0);
            //открытие панели
            MovePanel(TPPanelID, ref rect, i, 1);
        }

        /// <summary>
        /// Команда создания формы кнопки Импорт/Экспорт
        /// </summary>
        public void CmImpExpPanel()
        {
            // Toggle for the import/export panel, keyed on ImpExpPanelID and CMB_EXPORT, in the
            // same shape as the other sub-panels.
            if (ImpExpPanelID != 0 & MapWindow.GetPanelState(ImpExpPanelID) != (IntPtr)0)
            {
                //закрыть панель
                MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)ImpExpPanelID, (IntPtr)0);
                if (FAction != null)
                    FAction.Quit();
                ImpExpPanelID = 0;
                MapWindow.ReleaseButton(CMB_EXPORT);
                return;
            }

            ImpExpPanelID = CreatePanel(MapWindow.GetHandle(), NameImpExpPanelRu, 0);
            if (ImpExpPanelID == 0)
                return;
            // An if/else chain is used here instead of the switch found in the other panel
            // builders. The ICO mapping is the same: 0 for 48, 1 for 24 and 2 for 36 pixels. Any
            // other value leaves the panel empty.
            if (MSF.ICO == 0)
            {
                // All three ImpExpButtonArray commands get buttons, in array order, with a null
                // entry between each pair.
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.gkn48, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.xml48, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.Web48, ImpExpButtonArray[2], 0);
            }
            else if (MSF.ICO == 1)
            {
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.gkn24, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.xml24, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.Web24, ImpExpButtonArray[2], 0);
            }
            else if (MSF.ICO == 2)
            {
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.gkn36, ImpExpButtonArray[0], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.xml36, ImpExpButtonArray[1], 0);
                PanTask.InsertButton(ImpExpPanelID, null, 0, 0);
                PanTask.InsertButton(ImpExpPanelID, Properties.Resources.Web36, ImpExpButtonArray[2], 0);
            }

            //стыковка панели
            int i = 2;
            //родительская панель является главной панелью для данной
            RECT rect = new RECT(1, 0, 0, 0);
            //открытие панели
            MovePanel(ImpExpPanelID, ref rect, i, 1);
        }

        /// <summary>
        /// Обработать Действие задачи
        /// </summary>
        /// <returns></returns>
        public override int GetAction(int comid, int run = 1)
        {
            // run separates a query from an execution. EnableAction calls with run 0 only to learn
            // whether an identifier belongs to this task; callers that omit run get 1. A non-zero
            // return marks the identifier as handled, and unknown identifiers fall to default and
            // return 0.
            switch (comid)
            {
                case CMB_START:
                    return CheckCommand(run, CmStart);
                // Interactive map actions are built only when run > 0, so a state query never
                // replaces FAction. With run 0, CheckAction receives whatever FAction already
                // holds, which may be null or an action started by another button.
                case CMB_SELECT_OBJECTS:
                    if (run > 0)
                        FAction = new TMyActionSelectObjectsOnMap(this, comid);
                    return CheckAction(run, FAction);
                case CMB_SELECT_CONTOURS:
                    if (run > 0)
                        FAction = new TMyActionSelectContoursOnMap(this, comid);
                    return CheckAction(run, FAction);

                // The five panel buttons map to the Cm*Panel methods. Each of those toggles its
                // panel, so a second press closes what the first one opened.
                case CMB_MP:
                    return CheckCommand(run, CmMPPanel);
                case CMB_TP:
                    return CheckCommand(run, CmTPPanel);
                case CMB_KP:
                    return CheckCommand(run, CmKPPanel);
                case CMB_EDIT:
                    return CheckCommand(run, CmEditPanel);
                case CMB_EXPORT:
                    return CheckCommand(run, CmImpExpPanel);

                //Базаданных
                case CMB_DATABASE:
                    // Database, search, information and close are plain commands. None of them
                    // creates a map action, so FAction keeps whatever it held before.
                    return CheckCommand(run, CmDirect);
                //Поиск
                case CMB_SEARCH:
                    return CheckCommand(run, CmSearch);
                //информация
                case CMB_INFOTASK:
                    return CheckCommand(run, CmInfoTask);
                //Закрыть
                case CMB_CLOSE:
                    return CheckCommand(run, CmClose);

                //Объект Капитального строительства
                case CMB_TP_B:
                    // Each of the three building kinds starts its own selection action and passes
                    // comid to it. EnableAction compares FAction.Ident() with these identifiers to
                    // decide whether the CMB_TP button is drawn pressed.
                    if (run > 0)
                        FAction = new TMyActionSelectTP_B(this, comid);
                    return CheckAction(run, FAction);
                //Объект незавершенного строительства
                case CMB_TP_U:
                    if (run > 0)
                        FAction = new TMyActionSelectTP_U(this, comid);
                    return CheckAction(run, FAction);
                //Сооружение
                case CMB_TP_C:
                    if (run > 0)
                        FAction = new TMyActionSelectTP_C(this, comid);
                    return CheckAction(run, FAction);
                //Помещение
                case CMB_TP_F:
                    // Flats, technical plans and inspection acts are commands that open list forms
                    // rather than map actions, so pressing them leaves FAction unchanged.
                    return CheckCommand(run, CmFlat);
                //Техпланы
                case CMB_TP_P:
                    return CheckCommand(run, CmTP);
                //Акты обследования
                case CMB_TP_IA:
                    return CheckCommand(run, CmIA);

                //Земельный участок
                case CMB_MP_U:
                    // Land-plot selection is a map action, created only on execution, like the
                    // building kinds.
                    if (run > 0)
                        FAction = new TMyActionSelectMP(this, comid);
                    return CheckAction(run, FAction);

                //Зоны
                case CMB_KP_Z:
                    // Zones are picked on the map through an action. Borders, in the next case,
                    // run as a command that opens the tzone list instead.
                    if (run > 0)
                        FAction = new TMyActionSelectZONES(this, comid);
                    return CheckAction(run, FAction);
                //Линейные объекты и контуры, необходимые для определения местоположения границ зон с особыми условиями использования территорий
                case CMB_KP_B:
                    return CheckCommand(run, CmBound);
                //Объединить в Многоконтурный
                case CMB_EDIT_MERGE:
                    // With nothing selected on the map, the merge starts an interactive contour
                    // selection and becomes FAction. When a selection already exists, CmObjMer
                    // works on it straight away and FAction is not replaced. Under run 0 the
                    // answer also depends on the current selection, as both paths report the
                    // identifier as handled.
                    if (MapAccess.mapGetTotalSelectFlag(HMap) == 0)
                    {
                        if (run > 0)
                            FAction = new TMyActionSelectContoursMerge(this, comid);
                        return CheckAction(run, FAction);
                    }
                    return CheckCommand(run, CmObjMer);
                //Разделить Многоконтурный
                case CMB_EDIT_DIVIDE:
                    // Divide always goes through an interactive selection action, whatever is
                    // already selected on the map.
                    if (run > 0)
                        FAction = new TMyActionSelectContoursDivide(this, comid);
                    return CheckAction(run, FAction);

                //Импорт кадастровой выписки
                case CMB_EXPORT_XML:
                    // CmObjXML is the import/export command routed from this switch, importing XML
                    // files chosen by the user.
                    return CheckCommand(run, CmObjXML);

                // Any identifier not listed, including the 0 used for null panel entries, returns
                // 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// определить нужно ли отображать
        /// команду меню и к.кнопку с этой командой
        /// </summary>
        /// <param name="ce">Состояние команды</param>
        /// <returns>состояние команды</returns>
        public override int EnableAction(ref TCommandEnabler ce)
        {
            // When MSF reports a lost connection, the task is quit before the state query below is
            // answered.
            if (MSF.LostConnection)
                this.Quit();

            // The run-0 call filters out identifiers this task does not own, so every case below
            // is reached only for identifiers GetAction also lists. A new command therefore needs
            // a case in GetAction as well as here, or its button will never be enabled.
            if (GetAction(ce.Ident, 0) == 0)
                return 0;

            // visibleMainPanel selects between two command sets: the full module set when true,
            // only Save and Cancel when false. Identifiers outside the chosen set fall through to
            // the final return 0.
            if (visibleMainPanel)
            {
                switch (ce.Ident)
                {
                    //старт
                    case CMB_START:
                        // Simple commands are enabled with a fixed caption and return 1. They
                        // never change ce.Check, so the host keeps its own pressed state for them.
                        ce.Enable = true;
                        ce.SetText("Стартовая");
                        return 1;
                    //выделить объекты на карте
                    case CMB_SELECT_OBJECTS:
                        ce.Enable = true;
                        ce.SetText("Выделить объекты на карте");
                        return 1;
                    //выделить контура на карте
                    case CMB_SELECT_CONTOURS:
                        ce.Enable = true;
                        ce.SetText("Выделить контура на карте");
                        return 1;

                    //Базаданных
                    case CMB_DATABASE:
                        ce.Enable = true;
                        ce.SetText("Справочники");
                        return 1;
                    //информация
                    case CMB_INFOTASK:
                        ce.Enable = true;
                        ce.SetText("Информация");
                        return 1;

                    //запрос сведений ГКН
                    case CMB_EXPORT_GKN:
                        ce.Enable = true;
                        ce.SetText("Импорт из TXT и ввод координат с клавиатуры");
                        return 1;
                    //Импорт кадастровой выписки
                    case CMB_EXPORT_XML:
                        ce.Enable = true;
                        ce.SetText("Импорт сведений ГКН в XML формате");
                        return 1;

                    //Объект Капитального строительства
                    case CMB_TP_B:
                        // Building-kind captions are taken from TPButtonArrayName by the same
                        // index order as TPButtonArray, so reordering one array without the other
                        // would give a button the wrong text.
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[0]);
                        return 1;
                    //Сооружение
                    case CMB_TP_C:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[1]);
                        return 1;
                    //Объект незавершенного строительства
                    case CMB_TP_U:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[2]);
                        return 1;
                    //Помещение
                    case CMB_TP_F:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[3]);
                        return 1;
                    //Техпланы
                    case CMB_TP_P:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[4]);
                        return 1;
                    //проверка статуса
                    case CMB_TP_WEB:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[5]);
                        return 1;
                    //Акты обследования
                    case CMB_TP_IA:
                        ce.Enable = true;
                        ce.SetText(TPButtonArrayName[6]);
                        return 1;

                    //технический план
                    case CMB_TP:
                        // A panel button shows pressed (Check = 1) while the current map action
                        // belongs to that panel, judged by FAction.Ident(). With no action, or an
                        // action from another panel, it is released. The host button and ce.Check
                        // are set together so they always agree.
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            // All seven technical-plan identifiers count as belonging to this
                            // panel, including those that have no button of their own on it.
                            if (
                                FAction.Ident() == CMB_TP_B ||
                                FAction.Ident() == CMB_TP_C ||
                                FAction.Ident() == CMB_TP_U ||
                                FAction.Ident() == CMB_TP_F ||
                                FAction.Ident() == CMB_TP_P ||
                                FAction.Ident() == CMB_TP_IA ||
                                FAction.Ident() == CMB_TP_WEB
                                )
                            {
                                MapWindow.PressButton(ce.Ident); //"утопить" клавишу
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                            ce.Check = 0;
                        }
                        // The caption is the panel title constant, so the tooltip and the
                        // sub-panel name match.
                        ce.SetText(NameTPPanelRu);
                        return 1;

                    // Same pressed/released logic, owned by the land-plot identifier and the
                    // plan's web-status identifier.
                    case CMB_MP:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (
                                FAction.Ident() == CMB_MP_U ||
                                FAction.Ident() == CMB_MP_WEB
                                )
                            {
                                MapWindow.PressButton(ce.Ident); //"утопить" клавишу
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                            ce.Check = 0;
                        }
                        ce.SetText(NameMPPanelRu);
                        return 1;

                    // Pressed while a zones or borders identifier is the current action.
                    case CMB_KP:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (
                                FAction.Ident() == CMB_KP_Z ||
                                FAction.Ident() == CMB_KP_B
                                )
                            {
                                MapWindow.PressButton(ce.Ident); //"утопить" клавишу
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                            ce.Check = 0;
                        }
                        ce.SetText(NameKPPanelRu);
                        return 1;

                    // Pressed while a merge or divide action is current. A merge becomes FAction
                    // only when it started without a prior selection, so a direct CmObjMer run
                    // leaves this button up.
                    case CMB_EDIT:
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (
                                FAction.Ident() == CMB_EDIT_MERGE ||
                                FAction.Ident() == CMB_EDIT_DIVIDE
                                )
                            {
                                MapWindow.PressButton(ce.Ident); //"утопить" клавишу
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                            ce.Check = 0;
                        }
                        ce.SetText(NameEditPanelRu);
                        return 1;

                    //Импорт/Экспорт
                    case CMB_EXPORT:
                        // Pressed while any of the three import/export identifiers is the current
                        // action.
                        ce.Enable = true;
                        if (FAction != null)
                        {
                            if (
                                FAction.Ident() == CMB_EXPORT_WEB ||
                                FAction.Ident() == CMB_EXPORT_XML ||
                                FAction.Ident() == CMB_EXPORT_GKN
                                )
                            {
                                MapWindow.PressButton(ce.Ident); //"утопить" клавишу
                                ce.Check = 1;
                            }
                            else
                            {
                                MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                                ce.Check = 0;
                            }
                        }
                        else
                        {
                            MapWindow.ReleaseButton(ce.Ident); //"отпустить" клавишу
                            ce.Check = 0;
                        }
                        ce.SetText(NameImpExpPanelRu);
                        return 1;

                    //Поиск
                    case CMB_SEARCH:
                        ce.Enable = true;
                        ce.SetText("Поиск");
                        return 1;
                    //Экспорт MID/MIF
                    case CMB_EXPORT_WEB:
                        ce.Enable = true;
                        ce.SetText("Экспорт MID/MIF");
                        return 1;
                    //Земельный участок
                    case CMB_MP_U:
                        ce.Enable = true;
                        ce.SetText("Земельный участок");
                        return 1;

                    //Объединить в Многоконтурный
                    case CMB_EDIT_MERGE:
                        ce.Enable = true;
                        ce.SetText("Объединить в многоконтурный");
                        return 1;
                    //Разделить Многоконтурный
                    case CMB_EDIT_DIVIDE:
                        ce.Enable = true;
                        ce.SetText("Разделить многоконтурный");
                        return 1;

                    //WEB
                    case CMB_MP_WEB:
                        ce.Enable = true;
                        ce.SetText("Проверить стадию выполнения электронных заявок");
                        return 1;

                    //Зоны
                    case CMB_KP_Z:
                        ce.Enable = true;
                        ce.SetText("Зоны");
                        return 1;
                    //Линейные объекты и контуры, необходимые для определения местоположения границ зон с особыми условиями использования территорий
                    case CMB_KP_B:
                        ce.Enable = true;
                        ce.SetText("Границы");
                        return 1;

                    // Close clears the check flag explicitly as well as enabling itself, so it
                    // never appears pressed.
                    case CMB_CLOSE:
                        ce.Check = 0;
                        ce.Enable = true;
                        ce.SetText("Закрыть");
                        return 1;
                }
            }
            else
            {
                // In save mode only these two identifiers are answered; everything else, the main
                // buttons included, reaches return 0.
                switch (ce.Ident)
                {
                    //Сохранить
                    case CMB_SAVE:
                        ce.Enable = true;
                        ce.SetText("Сохранить");
                        return 1;

                    //Отмена
                    case CMB_CANCEL:
                        ce.Enable = true;
                        ce.SetText("Отмена");
                        return 1;
                }
            }
            // 0 tells the host this task has no state for the identifier in the current mode.
            return 0;
        }

        /// <summary>
        /// Событие на закрытие панели на форме
        /// </summary>
        /// <param name="panelID">номер панели</param>
        public override void PanelClosed(int panelID)
        {
            // panelID 0 means the whole module is closing. Every open panel, the drafts panel
            // included, gets OWM_CLOSEPANEL, and every static ID is zeroed whether or not it was
            // open. CreateTaskPanel and each sub-panel toggle will then build from scratch.
            if (panelID == 0)
            {
                if (MainPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)MainPanelID, (IntPtr)0);
                MainPanelID = 0;
                if (MPPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)MPPanelID, (IntPtr)0);
                MPPanelID = 0;
                if (KPPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)KPPanelID, (IntPtr)0);
                KPPanelID = 0;
                if (TPPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)TPPanelID, (IntPtr)0);
                TPPanelID = 0;
                if (ImpExpPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)ImpExpPanelID, (IntPtr)0);
                ImpExpPanelID = 0;
                if (EditPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)EditPanelID, (IntPtr)0);
                EditPanelID = 0;
                if (DraftsPanelID != 0)
                    MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)DraftsPanelID, (IntPtr)0);
                DraftsPanelID = 0;
                return;
            }
            // For one specific panel only the close message is sent, and no static ID is zeroed
            // here. A later toggle still checks GetPanelState before treating that panel as open.
            MainMessage((int)MapWindow.Messages.OWM_CLOSEPANEL, (IntPtr)panelID, (IntPtr)0);
            panelID = 0;
        }

        /// <summary>
        /// MyTask конструктор
        /// </summary>
        /// <param name="mapdoc">Возавр.MapWindow.GetCurDoc()</param>
        /// <param name="parm">параметры задачи</param>
        /// <param name="pathname">путь к файлу</param>
        public MyTask(IntPtr mapdoc, TASKPARM parm, string pathname)
            : base(mapdoc, parm, pathname)
        {
            // Every failure path leaves Empty true and PACH null. Any exception is shown in a
            // message box as its message, then //, then the inner exception's message or nothing.
            // The instance is still constructed either way.
            try
            {
                // Without a certificate in ExpTask nothing is set up; Empty was already true and
                // is set again before leaving.
                if (ExpTask.cert == null)
                {
                    Empty = true;
                    return;
                }

                // The ClassWait object lives for the whole setup. Early exits dispose it
                // explicitly first, then log, then leave.
                using (ClassWait panel = new ClassWait())
                {
                    // The engine is built from the certificate. Its NUM feeds MSF.CreateCCS below,
                    // and the object itself is handed to PanAppComHelper when PACH is built.
                    ClassEngine CEN = new ClassEngine(ExpTask.cert);

                    // ExpTask.TestConnection is static, so paths, log file, access setup and the
                    // database check run until one instance succeeds. Later instances skip to
                    // building PACH and reuse the MSF state set then.
                    if (ExpTask.TestConnection == false)
                    {
                        MSF.TempPath = ExpTask.TempDirectory;
                        MSF.MainPath = ExpTask.MainDllDirectory;
                        string addLog = WindowsIdentity.GetCurrent().Name.Replace(@"\", "_");
                        MSF.LogFile = Path.Combine(MSF.MainPath, "web_" + addLog + "_pan.log");
                        TYPESETTING.Version = "W";
                        MSF.AssemblyVersion = AssemblyVersion;
                        MSF.AssemblyProduct = AssemblyProduct;
                        // CreateCCS returns error text: null or empty means success, anything else
                        // is logged and ends setup.
                        string err = MSF.CreateCCS(CEN.NUM);
                        if (string.IsNullOrEmpty(err))
                        {
                            // The static flag is set only after the database answers, so a failed
                            // check leaves it false and the next instance runs the whole setup
                            // again.
                            if (MSF.TestMySqlConnection())
                            {
                                //проверка старой версии модуля
                                ExpTask.TestConnection = true;
                                string updateUrlString;
                                // A new-version notice is shown only when the call reports one and
                                // also supplies a non-empty string to put after the prefix.
                                if (MSF.NewVersion(out updateUrlString) && !string.IsNullOrEmpty(updateUrlString))
                                {
                                    MessageBox.Show(String.Format("Вышла новая версия Web-{0}", updateUrlString));
                                }

                                //проверка таблицы tregistryroszem
                               MSF.TableRosreestr();
                               // fillByTables runs with an empty string once the database has
                               // answered, before the icon size is read.
                               MSF.fillByTables("");
                            }
                            else
                            {
                                // The wait panel is disposed before logging the missing database,
                                // and TestConnection stays false.
                                panel.Dispose();
                                MSF.logWriter("Отсутствует подключение к Базе данных", true);
                                Empty = true;
                                return;
                            }

                            //разрешение визуальных компонетов модуля
                            MSF.ICO = MSF.ConvertToInt32(MSF.GetSetting("ICO"));
                        }
                        else
                        {
                            // The CreateCCS error text is logged as given, and setup stops with
                            // Empty true.
                            panel.Dispose();
                            MSF.logWriter(err, true);
                            Empty = true;
                            return;
                        }
                    }

                    // PACH is built whenever access data is non-empty and the static flag is set,
                    // whether it was set just now or by an earlier instance.
                    if (MSF.GetCCSEmpty() == false && ExpTask.TestConnection)
                    {
                        PACH = new PanAppComHelper(this, CEN);
                        // A non-empty validity text from MSF is logged, but setup continues
                        // anyway.
                        string dateV = MSF.GetDateValidity();
                        if (!string.IsNullOrEmpty(dateV))
                        {
                            MSF.logWriter(dateV, true);
                        }

                        // Empty is the single readiness flag. It becomes false only when the
                        // helper resolved an engineer; otherwise PACH is dropped back to null, so
                        // later code never sees a half-built helper.
                        Empty = PACH.Enginer == null;
                        if (Empty)
                        {
                            PACH = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "//" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
        /// <summary>
        /// MyTask
        /// </summary>
        ~MyTask()
        {
            // Finalizer path. It passes false, the usual signal in the dispose pattern that only
            // unmanaged cleanup should run, since managed objects may already have been finalised.
            this.Dispose(false);
        }
        /// <summary>
        /// Имя задачи
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            // The host sees the same text as the main panel's caption.
            return MyTask.NameMainPanelRu;
        }

        public override int PanelIdent()
        {
            // 0 until CreateTaskPanel succeeds, and 0 again after PanelClosed(0).
            return MainPanelID;
        }

        /// <summary>
        /// вставить текущий объект в задачу
        /// </summary>
        /// <param name="aObj"></param>
        public void SetObject(int aObj)
        {
            // Stores the object handle and its key from mapObjectKey. The key is read once here
            // and is not refreshed if the object changes later.
            this.HObj = aObj;
            this.ObjKey = MapAccess.mapObjectKey(aObj);
        }

        /// <summary>
        /// Перестроить задачу
        /// </summary>
        public void StrartAction()
        {
            // Removes the temporary map file named by typemap from MSF.TempPath before the user
            // maps are restored. An empty name skips the deletion.
            if (!string.IsNullOrEmpty(typemap))
            {
                MPLF.MapDeleteFile(MSF.TempPath, typemap);
            }

            // The user site's edit and view flags are set to 1 only where they currently read 0,
            // so settings already on are not written again.
            if (MapAccess.mapGetSiteEditFlag(HMap, HMap) == 0)
            {
                MapAccess.mapSetSiteEditFlag(HMap, HMap, 1);
            }
            if (MapAccess.mapGetSiteViewFlag(HMap, HMap) == 0)
            {
                MapAccess.mapSetSiteViewFlag(HMap, HMap, 1);
            }

            // HMaps lists the maps to reopen. After MPLF.OpenSiteForMap uses them, HMaps and
            // typemap are both cleared, so a second call finds no file name to delete.
            MPLF.OpenSiteForMap(HMap, HMaps);
            typemap = string.Empty;
            HMaps = null;
            // The selection is cleared and the main command set restored before CMB_START is
            // restarted, so EnableAction answers for the main buttons when the start command runs.
            MapWindow.ClearSelect();
            visibleMainPanel = true;
            RestartAction(MyTask.CMB_START);
            MapWindow.UpdateWindow();
        }

        public void StartSelectObjectsOnMap()
        {
            // Restarts the action registered under CMB_SELECT_OBJECTS, which GetAction maps to
            // TMyActionSelectObjectsOnMap.
            RestartAction(CMB_SELECT_OBJECTS);
        }

        public void StartSelectContoursOnMap()
        {
            // Restarts CMB_SELECT_CONTOURS, which GetAction maps to TMyActionSelectContoursOnMap.
            RestartAction(CMB_SELECT_CONTOURS);
        }

        /// <summary>
        /// Присвоить объекту GUID
        /// </summary>
        /// <param name="aObj">объект</param>
        /// <param name="TP_GUID">GUID объекта</param>
        public Guid GetObjectGUID(int aObj, Guid TP_GUID)
        {
            // The plan GUID is written with mapSemanticUpdate, replacing any earlier value. The
            // object's own GUID is appended only when missing, and an existing parsable value is
            // kept, so repeated calls on one object return the same contour GUID.
            MapAccess.mapSemanticUpdate(aObj, (int)IDS.TP_GUID, TP_GUID.ToString(), 256);

            Guid TPObjectGUID;
            int objn = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralObject);
            // A missing semantic (number 0) and an unparsable value are treated the same: a fresh
            // GUID is generated and appended.
            if (objn == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, objn), out TPObjectGUID))
            {
                TPObjectGUID = Guid.NewGuid();
                MapAccess.mapAppendSemantic(aObj, (int)IDS.CadastralObject, TPObjectGUID.ToString(), 256);
            }

            // One commit covers both the plan GUID update and any newly appended object GUID.
            MapAccess.mapCommitObject(aObj);
            return TPObjectGUID;
        }

        /// <summary>
        /// Присвоить объекту GUID техплана
        /// </summary>
        public Guid GetTechPlanGUID(int aObj, ref ObjType o, ref string name)
        {
            // Returns Guid.Empty when the object has no valid plan GUID and the user cancels the
            // type dialog; o is then unchanged. When a GUID already exists, o is not touched and
            // name comes from semantic 9. That is how CheckObjectTP tells an existing plan (type
            // still Non) from a new one.
            Guid TP_GUID = Guid.Empty;
            int semanticNumber = MapAccess.mapSemanticNumber(aObj, (int)IDS.TP_GUID);
            if (semanticNumber == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, semanticNumber), out TP_GUID))
            {
                ObjType type = ObjType.Non;
                // The object's excode preselects the dialog: 20000001 gives OKS, 20001001 gives
                // SOO, 20002001 gives OKN. Any other code leaves Non for the user to choose.
                int icode = MapAccess.mapObjectExcode(aObj);
                switch (icode)
                {
                    case 20000001:
                        type = ObjType.OKS;
                        break;
                    case 20001001:
                        type = ObjType.SOO;
                        break;
                    case 20002001:
                        type = ObjType.OKN;
                        break;
                }
                using (FormGetObjectType form = new FormGetObjectType(type))
                {
                    // Only on OK are the chosen type returned and a new GUID appended and
                    // committed. The user may pick a type other than the preselected one.
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        o = form.objType;
                        TP_GUID = Guid.NewGuid();
                        MapAccess.mapAppendSemantic(aObj, (int)IDS.TP_GUID, TP_GUID.ToString(), 256);
                        MapAccess.mapCommitObject(aObj);
                    }
                }
            }
            else
            {
                int num9 = MapAccess.mapSemanticNumber(aObj, 9);
                name = MapAccess.netSemanticValue(aObj, num9);
            }
            return TP_GUID;
        }

        /// <summary>
        /// Присвоить объекту под техплан
        /// </summary>
        public void CheckObjectTP(int aObj)
        {
            // type starts as Non. GetTechPlanGUID changes it only when it created a new GUID, so
            // Non after the call means an existing plan should be loaded.
            string name = string.Empty;
            ObjType type = ObjType.Non;
            Guid TP_GUID = GetTechPlanGUID(aObj, ref type, ref name);
            if (TP_GUID != Guid.Empty)
            {
                // MSF.ACH must hold the helper before any ClassTP_v07 call reaches the database.
                MSF.ACH = PACH;
                using (ClassWait panel = new ClassWait())
                {
                    if (type == ObjType.Non)
                    {
                        // Existing plans: a version 7 record is loaded into MSF.TP7. A version 6
                        // record only produces a message pointing the user to Search, and a plan
                        // missing from the database produces a message of its own.
                        if (ClassSaveTPs_v07.Exists(TP_GUID))
                        {
                            //очистка предыдущих данных
                            MSF.TP7 = ClassTP_v07.Create(TP_GUID, name);
                        }
                        else if (MainDll.general.ClassSaveTPs_v06.Exists(TP_GUID))
                        {
                            MessageBox.Show(
                                "Технический план 6 версии. Для перевода в 7 версию воспользуйтесь кнопкой Поиск"
                                );
                        }
                        else
                        {
                            MessageBox.Show("Технический план отсутствует в Базе данных");
                        }
                    }
                    else
                    {
                        //очистка предыдущих данных
                        MSF.TP7 = new ClassTP_v07(TP_GUID) { Engine_SNILS = this.PACH.Enginer.ShotSnils, Type = type };
                        // For a new plan, the engineer's SNILS and the chosen type were set on
                        // MSF.TP7. The contour GUID is then read or created on the map object and
                        // tied to the plan GUID.
                        Guid CONTURGUID = GetObjectGUID(aObj, TP_GUID);
                        // PACH.GetBorder builds the contour geometry from the type and GUIDs; the
                        // trailing Guid.Empty is passed through as is.
                        ClassBorder b = PACH.GetBorder(type, TP_GUID, CONTURGUID, Guid.Empty);

                        // Exactly one building object is added for each type. The three kinds
                        // differ only in class, each taking CONTURGUID as identity and b as
                        // border. For any other type no object is added, but the plan is still
                        // saved.
                        switch (type)
                        {
                            case ObjType.OKS:
                                MainDll.TP_v07.ClassBuilding_v07 constr1 =
                                    new MainDll.TP_v07.ClassBuilding_v07(CONTURGUID);
                                constr1.Border = b;
                                MSF.TP7.AddObject(constr1);
                                break;
                            case ObjType.SOO:
                                ClassConstruction_v07 constr2 =
                                    new ClassConstruction_v07(CONTURGUID);
                                constr2.Border = b;
                                MSF.TP7.AddObject(constr2);
                                break;
                            case ObjType.OKN:
                                ClassUncompleted_v07 constr3 =
                                    new ClassUncompleted_v07(CONTURGUID);
                                constr3.Border = b;
                                MSF.TP7.AddObject(constr3);
                                break;
                        }
                        // Saved at once, so the new plan exists in the database even if the form
                        // is never opened.
                        MSF.TP7.Save();
                    }
                }

                // A plan with no Engine is closed through the reference, and the user is told that
                // another engineer made it.
                if (MSF.TP7 != null && MSF.TP7.Engine == null)
                {
                    ClassTP_v07.Close(ref MSF.TP7);
                    MSF.logWriter("Данный Технический план выполнен другим Кадастровым Инженером", true);
                }
            }
        }

        /// <summary>
        /// вызов формы техплана
        /// </summary>
        /// <param name="sf">Стартовая форма</param>
        /// <returns></returns>
        public bool CallFrmTechPlan(ClassStartForm sf)
        {
            // Shows the version 7 plan form modally with the given start form. true means it
            // opened and closed without an exception; false means the exception was logged through
            // MSF.WriteError.
            try
            {
                using (FormTP_v07 form = new FormTP_v07(sf))
                {
                    form.ShowDialog();
                }

                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFrmTechPlan", ex, false);
            }
            return false;
        }

        /// <summary>
        /// вызов формы Акта обследования
        /// </summary>
        /// <returns></returns>
        public bool CallFormInspectionAct()
        {
            // Same pattern for inspection acts. The form takes no arguments; CmSearch stores the
            // found act in MSF.IA3 just before calling this.
            try
            {
                using (FormInspectionAct_v03 form = new FormInspectionAct_v03())
                {
                    form.ShowDialog();
                }

                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFormInspectionAct", ex, false);
            }
            return false;
        }

        ///<summary>
        /// Метод возвращает GUID подзему для объекта
        /// </summary>
        /// <param name="aObj">Объект (контур)</param>
        /// <param name="mpGUID">GUID межевого плана</param>
        /// <param name="objGuid">GUID объекта</param>
        /// <returns>GUID части объекта</returns>
        public Guid GetSubParcelGUID(int aObj, Guid mpGUID, Guid objGuid)
        {
            // The plan GUID and the parent parcel GUID are both overwritten unconditionally; only
            // the part GUID is kept when already valid. For example, a second call with a
            // different objGuid relinks the same part to the new parent but still returns the old
            // part GUID.
            MapAccess.mapSemanticUpdate(aObj, (int)IDS.MP_GUID, mpGUID.ToString(), 256);
            MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralObject, objGuid.ToString(), 256);

            Guid subParcelGuid = Guid.Empty;
            int semanticNumber = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralObjectPart);
            if (semanticNumber == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, semanticNumber), out subParcelGuid))
            {
                subParcelGuid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralObjectPart, subParcelGuid.ToString(), 256);
            }
            MapAccess.mapCommitObject(aObj);
            return subParcelGuid;
        }

        /// <summary>
        /// Метод возвращает GUID участка для объекта или GUID участка, для объекта части контура
        /// </summary>
        /// <param name="aObj">Объект (контур)</param>
        /// <param name="mpGUID">GUID межевого плана</param>
        /// <returns></returns>
        public Guid GetParcelGUID(int aObj, Guid mpGUID)
        {
            // The plan GUID is always overwritten. The parcel GUID in CadastralObject is reused
            // when it parses, or generated and written otherwise, and both are committed together.
            MapAccess.mapSemanticUpdate(aObj, (int)IDS.MP_GUID, mpGUID.ToString(), 256);
            //Для объекта (контура), проверяем есть ли у него семантика
            Guid Parcelguid;
            int objn = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralObject);
            if (objn == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, objn), out Parcelguid))
            {
                Parcelguid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralObject, Parcelguid.ToString(), 256);
            }
            MapAccess.mapCommitObject(aObj);
            return Parcelguid;
        }

        /// <summary>
        /// проверка на GUID
        /// </summary>
        /// <param name="aObj">Объект (контур)</param>
        /// <returns>уникальный код</returns>
        public Guid GetGroundGUID(int aObj, out bool isNew, out string name)
        {
            // isNew is true exactly when no parsable MP_GUID was on the object. A fresh GUID is
            // then appended and committed, and name is empty. An existing GUID also yields name
            // from semantic 9, which CheckObjectMP passes to ClassMP_v09.Create.
            int semanticNumber = MapAccess.mapSemanticNumber(aObj, (int)IDS.MP_GUID);
            Guid groundGuid;
            if (semanticNumber == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, semanticNumber), out groundGuid))
            {
                isNew = true;
                name = string.Empty;
                groundGuid = Guid.NewGuid();
                MapAccess.mapAppendSemantic(aObj, (int)IDS.MP_GUID, groundGuid.ToString(), 256);
                MapAccess.mapCommitObject(aObj);
            }
            else
            {
                isNew = false;
                int num9 = MapAccess.mapSemanticNumber(aObj, 9);
                name = MapAccess.netSemanticValue(aObj, num9);
            }
            return groundGuid;
        }

        /// <summary>
        /// возвращает уникальный код
        /// </summary>
        /// <param name="aObj">Объект (контур)</param>
        /// <returns>уникальный код</returns>
        public int GetGroundID(int aObj, ref bool isNew, ref bool ver4)
        {
            //проверяется только гуид, для импортированных предварительно проверить по ID
            int groundId = 0;
            // Two lookups are tried in order. First, a numeric value read from the MP_GUID
            // semantic is checked against tground. Otherwise semantic 34200 is read as a tparcel
            // ID, its GROUND_ID is taken, and ver4 is set. Either lookup that names a missing
            // tground row returns 0 at once.
            int semanticNumber = MapAccess.mapSemanticNumber(aObj, (int)IDS.MP_GUID);
            if (semanticNumber > 0)
            {
                groundId = MapAccess.netSemanticLongValue(aObj, semanticNumber);

                // A null result is reported in one of two ways: a missing row when the connection
                // is up, a lost connection otherwise.
                if (MSF.SelectObjByID("ID", "tground", groundId) == null)
                {
                    if (MSF.IsConnect)
                    {
                        MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", groundId), true);
                    }
                    else
                    {
                        MSF.logWriter("Подключение к БД отсутствует", true);
                    }
                    return 0;
                }
            }
            else
            {
                semanticNumber = MapAccess.mapSemanticNumber(aObj, 34200);
                if (semanticNumber > 0)
                {
                    int parcelid = MapAccess.netSemanticLongValue(aObj, semanticNumber);
                    groundId = MSF.SelectInt32("select GROUND_ID from tparcel where ID = :0", parcelid);
                    if (groundId > 0)
                    {
                        if (MSF.SelectObjByID("ID", "tground", groundId) == null)
                        {
                            if (MSF.IsConnect)
                            {
                                MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", groundId), true);
                            }
                            else
                            {
                                MSF.logWriter("Подключение к БД отсутствует", true);
                            }
                            return 0;
                        }
                        ver4 = true;
                    }
                    else
                    {
                        // A parcel without a GROUND_ID does not stop the method. groundId is
                        // forced to 0 after logging, so execution falls through to creating a new
                        // tground row.
                        groundId = 0;
                        if (MSF.IsConnect)
                        {
                            MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", parcelid), true);
                        }
                        else
                        {
                            MSF.logWriter("Подключение к БД отсутствует", true);
                        }
                    }
                }
            }
            // Reached with 0 when neither semantic exists or the parcel had no ground. A tground
            // row is inserted for the engineer's SNILS and its sequence value returned with isNew
            // set. isNew and ver4 are only ever set to true, so callers must initialise them.
            if (groundId == 0)
            {
                isNew = true;
                //ID пользователя кадастрового инженера
                groundId = MSF.SelectSeq("insert into tground (SNILS) values (:0)", PACH.Enginer.ShotSnils);
            }
            return groundId;
        }

        /// <summary>
        /// проверить объект перед запуском модуля
        /// </summary>
        /// <param name="aObj">Объект</param>
        public void CheckObjectMP(int aObj, ObjType type)
        {
            try
            {
                bool isNew; // признак Новый
                string name; // название
                // A GUID freshly written by GetGroundGUID sets isNew; the plan is then built from
                // the object alone, otherwise it is loaded from the database.
                Guid groundGuid = GetGroundGUID(aObj, out isNew, out name);
                if (groundGuid != Guid.Empty)
                {
                    MSF.ACH = PACH;
                    using (ClassWait panel = new ClassWait())
                    {
                        if (isNew == true)
                        {
                            //очистка предыдущих данных
                            MSF.MP9 = new ClassMP_v09 { Engine_SNILS = this.PACH.Enginer.ShotSnils };
                            // Parcel: the object becomes the plan's only parcel under its
                            // CadastralObject GUID. SubParcel: a new parent GUID is generated and
                            // written onto the object with a part GUID, and the part goes under
                            // that parent, so the plan holds one parcel with one part.
                            switch (type)
                            {
                                case ObjType.Parcel:
                                    Guid parcelguid = GetParcelGUID(aObj, MSF.MP9.GUID);
                                    ClassParcel_v09 parcel = new ClassParcel_v09(MSF.MP9, parcelguid);
                                    MSF.MP9.Parcels.Add(parcel);
                                    break;
                                case ObjType.SubParcel:
                                    Guid parentParcelGuid = Guid.NewGuid();
                                    Guid subParcelGuid = GetSubParcelGUID(aObj, MSF.MP9.GUID, parentParcelGuid);
                                    ClassParcel_v09 parcel1 = new ClassParcel_v09(MSF.MP9, parentParcelGuid);
                                    MSF.MP9.Parcels.Add(parcel1);
                                    ClassSubParcel_v09 subParcel = new ClassSubParcel_v09(parcel1, subParcelGuid);
                                    // Parcels[0] is parcel1, the only parcel added in this branch.
                                    MSF.MP9.Parcels[0].SubParcels.Add(subParcel);
                                    break;
                            }
                            // UpdateParent runs before Save. Types other than Parcel and SubParcel
                            // add no parcel, yet the plan is still saved.
                            MSF.MP9.UpdateParent();
                            MSF.MP9.Save();
                        }
                        else
                        {
                            //не новый
                            if (ClassSaveMPs_v09.Exists(groundGuid))
                            {
                                //очистка предыдущих данных
                                MSF.MP9 = ClassMP_v09.Create(groundGuid, name);
                            }
                        }
                    }

                    // As with technical plans, a plan with no Engine is dropped, here by setting
                    // it to null rather than closing it, and reported as another engineer's work.
                    if (MSF.MP9 != null && MSF.MP9.Engine == null)
                    {
                        MSF.MP9 = null;
                        MSF.logWriter("Данный Межевой план выполнен другим Кадастровым Инженером", true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, database errors included, is logged and not rethrown. Callers
                // learn the outcome only from MSF.MP9.
                MSF.WriteError("CheckObjectMP", ex, false);
            }
        }

        /// <summary>
        /// вызов формы межевого плана
        /// </summary>
        /// <param name="sf">Стартовая форма</param>
        /// <returns></returns>
        public bool CallFrmMegPlan(ClassStartForm sf)
        {
            // Same modal pattern as CallFrmTechPlan, for version 9 boundary plans.
            try
            {
                using (FormMegPlan_v09 form = new FormMegPlan_v09(sf))
                {
                    form.ShowDialog();
                }

                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFrmMegPlan", ex, false);
            }
            return false;
        }

        /// <summary>
        /// Метод возвращает GUID для объекта
        /// </summary>
        /// <param name="aObj">Объект (контур)</param>
        /// <param name="zonesID">Идентификатор зоны</param>
        /// <returns>GUID</returns>
        public Guid GetZoneConturGUID(int aObj, int zonesID)
        {
            // The zone ID is written as text, replacing any earlier value. The contour GUID in
            // CadastralBound is kept when it parses, and generated and written otherwise.
            MapAccess.mapSemanticUpdate(aObj, (int)IDS.Zone_KP, zonesID.ToString(), 18);
            Guid zone_guid = Guid.Empty;
            int objn = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralBound);
            if (objn == 0 || !Guid.TryParse(MapAccess.netSemanticValue(aObj, objn), out zone_guid))
            {
                zone_guid = Guid.NewGuid();
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralBound, zone_guid.ToString(), 256);
            }
            MapAccess.mapCommitObject(aObj);
            return zone_guid;
        }

        /// <summary>
        /// возвращает код Зоны
        /// </summary>
        /// <param name="aObj"></param>
        /// <returns></returns>
        public int GetZoneID(int aObj, ref bool isNew, ref ZoneType type)
        {
            // An existing Zone_KP semantic must name a tzone row; otherwise 0 is returned after
            // logging. With no semantic, a zone is created only when the engineer has a
            // certificate.
            int zone_id = 0;
            int zone_idobjn = MapAccess.mapSemanticNumber(aObj, (int)IDS.Zone_KP);
            if (zone_idobjn > 0)
            {
                zone_id = MapAccess.netSemanticLongValue(aObj, zone_idobjn);
                if (MSF.SelectObjByID("ID", "tzone", zone_id) == null)
                {
                    if (MSF.IsConnect)
                    {
                        MSF.logWriter(string.Format("Запись ID = {0} в БД отсутствует", zone_id), true);
                    }
                    else
                    {
                        MSF.logWriter("Подключение к БД отсутствует", true);
                    }
                    return 0;
                }
            }
            // With no certificate and no existing zone, 0 is returned and CheckObjectKP does
            // nothing further.
            if (this.PACH.Enginer.X509Cert != null && zone_id == 0)
            {
                isNew = true;
                using (FormTypeZones form = new FormTypeZones())
                {
                    // type is set only on OK with a real choice. Cancelling leaves it Non, and 0
                    // is returned before any row is inserted.
                    if (form.ShowDialog() == DialogResult.OK && form.type != ZoneType.Non)
                    {
                        type = form.type;
                    }
                }
                if (type == ZoneType.Non)
                {
                    return 0;
                }
                // SelectSeq inserts a tzone row owned by the engineer's SNILS and returns its
                // generated ID.
                zone_id = MSF.SelectSeq("insert into tzone (SNILS) values (:0)", PACH.Enginer.ShotSnils);
                // The semantics are appended and committed once; when semantic 34301 cannot then be
                // found on the object, 0 is returned. An insert that returns 0 skips this step, and
                // 0 is returned.
                while (zone_id != 0)
                {
                    MapAccess.mapAppendSemantic(aObj, (int)IDS.Zone_KP, zone_id.ToString(), 18); //уникальный код Зоны
                    MapAccess.mapAppendSemantic(aObj, (int)IDS.GroupBordersZone, "0", 18); //порядковый номер
                    MapAccess.mapAppendSemantic(aObj, (int)IDS.IndexInGroupBorderZone, "0", 18); //порядковый номер
                    MapAccess.mapCommitObject(aObj);
                    if (MapAccess.mapSemanticNumber(aObj, (int)IDS.Zone_KP) != 0)
                    {
                        break;
                    }
                    zone_id = 0;
                }
            }
            // For example, an object whose Zone_KP value 42 exists in tzone returns 42 with isNew
            // left false. A new zone returns the inserted ID with isNew true and type from the
            // dialog.
            return zone_id;
        }

        /// <summary>
        /// проверить объект
        /// </summary>
        /// <param name="aObj"></param>
        public ClassZones CheckObjectKP(int aObj)
        {
            try
            {
                // isNew and type are seeded here because GetZoneID assigns them only on its
                // creation path.
                bool isNew = false; // признак Новый
                ZoneType type = ZoneType.Non;
                int zone_id = this.GetZoneID(aObj, ref isNew, ref type);
                if (zone_id != 0)
                {
                    MSF.ACH = PACH;
                    ClassZones zone = null;
                    using (ClassWait panel = new ClassWait())
                    {
                        // ClassZones.Create receives the ID, the new-zone flag and the type; a
                        // null result means the database read failed.
                        zone = ClassZones.Create(zone_id, isNew, type);
                    }
                    if (zone != null)
                    {
                        // A zone without an Engine belongs to another engineer and is not
                        // returned.
                        if (zone.Engine != null)
                            return zone;
                        else
                            MSF.logWriter("Данный Карта(план) выполнен другим Кадастровым Инженером", true);
                    }
                    else
                    {
                        MSF.logWriter("Ошибка чтения из Базы Данных", true);
                    }
                }
            }
            catch (Exception ex)
            {
                MSF.WriteError("CheckObjectKP", ex, false);
            }
            // null covers every failure: no ID, a read error, a foreign owner, or an exception.
            return null;
        }

        /// <summary>
        /// вызов формы Зоны
        /// </summary>
        /// <param name="isSave">Признак сохранения</param>
        /// <returns></returns>
        public bool CallFrmKartaPlan(bool isSave)
        {
            // MSF.Zone is tested before MSF.Zones, so FormZone wins when both are set. true is
            // returned even when neither is set and no form appears.
            try
            {
                MSF.ACH = this.PACH;
                if (MSF.Zone != null)
                {
                    using (FormZone form = new FormZone(isSave))
                    {
                        // A draft start form opens the report tab first. CmStart replaces
                        // StartForm once this returns.
                        if (this.StartForm.IsDraft)
                        {
                            form.tabControl.SelectedTab = form.tabPageReport;
                        }
                        form.ShowDialog();
                    }
                }
                else if (MSF.Zones != null)
                {
                    using (FormZoneToGKN form = new FormZoneToGKN(isSave))
                    {
                        if (this.StartForm.IsDraft)
                        {
                            form.tabControl.SelectedTab = form.tabPageReports;
                        }
                        form.ShowDialog();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFrmKartaPlan", ex, false);
            }
            return false;
        }

        /// <summary>
        /// вызов формы
        /// </summary>
        /// <param name="isSave">Признак сохранения</param>
        /// <returns></returns>
        public bool CallFrmPE(bool isSave)
        {
            // Opens the public easement form only when MSF.PublicEasement is set, with the same
            // draft tab handling and return rule as CallFrmKartaPlan.
            try
            {
                MSF.ACH = this.PACH;
                if (MSF.PublicEasement != null)
                {
                    using (FormPublicEasement form = new FormPublicEasement(isSave))
                    {
                        if (this.StartForm.IsDraft)
                        {
                            form.tabControl.SelectedTab = form.tabPageReport;
                        }
                        form.ShowDialog();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFrmPE", ex, false);
            }
            return false;
        }
        
        /// <summary>
        /// вызов формы
        /// </summary>
        /// <param name="isSave">Признак сохранения</param>
        /// <returns></returns>
        public bool CallFrmZT(bool isSave)
        {
            // Same as CallFrmPE, for MSF.ZoneAndTerritory.
            try
            {
                MSF.ACH = this.PACH;
                if (MSF.ZoneAndTerritory != null)
                {
                    using (FormZoneAndTerritory form = new FormZoneAndTerritory(isSave))
                    {
                        if (this.StartForm.IsDraft)
                        {
                            form.tabControl.SelectedTab = form.tabPageReport;
                        }
                        form.ShowDialog();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CallFrmZT", ex, false);
            }
            return false;
        }
        /// <summary>
        /// отладка
        /// </summary>
        /// <param name="name">сообщение</param>
        internal static void MessageBoxShow(string name)
        {
            // Thin static wrapper over MessageBox.Show, usable without a MyTask instance.
            MessageBox.Show(name);
        }

        private bool EnablePrinter(string printer)
        {
            try
            {
                // A null or empty name counts as available without enumerating the installed
                // printers.
                if (string.IsNullOrEmpty(printer))
                {
                    return true;
                }

                // Names are compared with string.Equals, which is ordinal and case-sensitive, so
                // "Printer A" does not match "printer a". A Win32Exception raised while
                // enumerating is shown and reported as unavailable.
                foreach (string name in PrinterSettings.InstalledPrinters)
                {
                    if (printer.Equals(name))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// получение цвета из трех составляющих
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public int RGB(int r, int g, int b)
        {
            // Packs the low byte of each component into red in bits 0-7, green in 8-15, blue in
            // 16-23. For example, RGB(255, 128, 0) = 255 + 128*256 = 33023. In the default
            // unchecked context the byte casts truncate, so 300 becomes 44.
            return ((byte)(r) | ((byte)(g) << 8) | ((byte)(b) << 16));
        }

        #region Дополнительные команды модуля
        /// <summary>
        /// Объединить многоконтурные объекты
        /// </summary>
        public void CmObjMer()
        {
            // Works only on objects already selected on the map; with no selection nothing
            // happens.
            if (MapAccess.mapTotalSeekObjectCount(HMap) != 0)
            {
                DialogResult answer = MessageBox.Show(
                    "Для создания \"Многоконтурного\" объекта нажмите \"Да\"\n\nДля создания \"Многоконтурной\" части нажмите \"Нет\"\n\nИначе нажмите \"Отмена\"\n",
                    "Внимание!!!",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Exclamation
                    );
                // Yes and No both tag every selected object with one shared new GUID, Yes in the
                // multi-contour slot of MPLF.SetSemantic and No in the multi-contour-part slot.
                // Cancel leads to the geometric merge below.
                if (answer != DialogResult.Cancel)
                {
                    bool newObj = answer == DialogResult.Yes;
                    // aObj is a scratch object that mapTotalSeekObject refills with each selected
                    // object in turn. finally frees it even if tagging throws.
                    int aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);

                    try
                    {
                        Guid multiContourGuid = Guid.NewGuid();
                        // i numbers the contours from 1 in selection order, so three selected
                        // objects get 1, 2 and 3 with the same GUID.
                        int i = 0;
                        for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                        {
                            if (newObj)
                            {
                                MPLF.SetSemantic(aObj, ObjType.Non, Guid.Empty, multiContourGuid, Guid.Empty, Guid.Empty,
                                                 ++i);
                            }
                            else
                            {
                                MPLF.SetSemantic(aObj, ObjType.Non, Guid.Empty, Guid.Empty, multiContourGuid, Guid.Empty,
                                                 ++i);
                            }
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(aObj);
                    }
                }
                else
                {
                    // The Cancel branch offers a real geometric merge into one new object.
                    if (MessageBox.Show(
                        "Объединить в \"Общий\" объект?",
                        "Внимание!!!",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation
                        ) == DialogResult.Yes)
                    {
                        // idcode is taken from the first selected object and later becomes the
                        // merged object's code.
                        int idcode = 0;
                        OBJLOCAL local = OBJLOCAL.ALL;
                        // At least two selected objects are needed; a single one leaves the map
                        // unchanged.
                        if (MapAccess.mapTotalSeekObjectCount(HMap) > 1)
                        {
                            ClassBorder bd = new ClassBorder();
                            int aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                            try
                            {
                                for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                                {
                                    if (idcode == 0)
                                    {
                                        idcode = MapAccess.mapObjectExcode(aObj);
                                    }
                                    if (local == OBJLOCAL.ALL)
                                    {
                                        local = MapAccess.mapObjectLocal(aObj);
                                    }
                                    // Each object's contours are gathered into bd before any
                                    // deletion, so the geometry survives removal of the originals.
                                    bd.Merge(MPLF.CreateMultiContour(aObj));
                                }
                            }
                            finally
                            {
                                MapAccess.mapFreeObject(aObj);
                            }

                            // If confirmed, every selected object is deleted through the same seek
                            // loop.
                            if (MessageBox.Show(
                                "Удалить \"Одиночные\" объекты?",
                                "Внимание!!!",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Exclamation
                                ) == DialogResult.Yes)
                            {
                                aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                                try
                                {
                                    for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                                    {
                                        MapAccess.mapDeleteObject(aObj);
                                    }
                                }
                                finally
                                {
                                    MapAccess.mapFreeObject(aObj);
                                }
                            }
                            // An empty border writes nothing. Otherwise polygon 0's points go in
                            // at index 0, then mapCreateSubject opens a part and index becomes 1
                            // for polygon 1, and so on. The last polygon opens no extra part.
                            if (!bd.Empty)
                            {
                                aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                                try
                                {
                                    int index = 0;
                                    for (int i = 0; i < bd.PolyCount; i++)
                                    {
                                        for (int j = 0; j < bd.Polys[i].PointCount; j++)
                                        {
                                            MapAccess.mapAppendPointPlane(aObj, bd.Polys[i].Points[j].Coord, index);

                                        }
                                        if (i < (bd.PolyCount - 1))
                                        {
                                            MapAccess.mapCreateSubject(aObj);
                                            index++;
                                        }
                                    }
                                    // Registered with the first object's code as an area object
                                    // and committed, giving one object with several parts.
                                    MapAccess.mapRegisterObject(aObj, idcode, OBJLOCAL.SQUARE);
                                    MapAccess.mapCommitObject(aObj);
                                }
                                finally
                                {
                                    MapAccess.mapFreeObject(aObj);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Импорт сведений ГКН в XML формате
        /// </summary>
        public void CmObjXML()
        {
            try
            {
                // MSF.ACH is set before the importer and drawing calls run.
                MSF.ACH = PACH;
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "Сведения ГКН в XML формате|*.xml";
                    // Several files can be chosen; their results are pooled before anything is
                    // drawn.
                    ofd.Multiselect = true;
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        using (ClassWait panel = new ClassWait())
                        {
                            List<ClassCadastral> Cads = new List<ClassCadastral>();
                            List<ClassOtherObject> OOs = new List<ClassOtherObject>();
                            List<ClassSourceOKS> SO = new List<ClassSourceOKS>();

                            // frm accumulates bounding frames of imported objects so the view can
                            // be centred on all of them at the end.
                            DFrame frm = new DFrame();
                            foreach (string fn in ofd.FileNames)
                            {
                                Import_GKN impGKN = new Import_GKN(fn);
                                // Each file is parsed separately. Null or empty result lists from
                                // a file are skipped.
                                impGKN.ImportFromXML(true, true);
                                if (impGKN.Cadastrals != null && impGKN.Cadastrals.Count > 0)
                                {
                                    Cads.AddRange(impGKN.Cadastrals);
                                }
                                if (impGKN.OtherObject != null && impGKN.OtherObject.Count > 0)
                                {
                                    OOs.AddRange(impGKN.OtherObject);
                                }
                                if (impGKN.Sources != null && impGKN.Sources.Count > 0)
                                {
                                    SO.AddRange(impGKN.Sources);
                                }
                            }

                            if (Cads.Count > 0)
                            {
                                foreach (ClassCadastral Cad in Cads)
                                {
                                    // A parcel with an empty border is neither drawn nor counted.
                                    // One with a border is drawn only when DocumentSpecified is
                                    // set, but its frame is united either way.
                                    if (!Cad.Border.Empty)
                                    {
                                        if (Cad.DocumentSpecified)
                                        {
                                            Cad.DraftFromPlane(true);
                                        }
                                        frm.Unite(Cad.Border.Frame);
                                    }

                                    // Sub-parcels are drawn whatever the parent's border state,
                                    // but they never widen the frame.
                                    if (Cad.SubCadastralsSpecified)
                                    {
                                        foreach (ClassSubCadastral subCad in Cad.SubCadastrals)
                                        {
                                            if (!subCad.Border.Empty)
                                            {
                                                subCad.DraftFromPlane();
                                            }
                                        }
                                    }
                                }
                            }

                            if (OOs.Count > 0)
                            {
                                foreach (ClassOtherObject OO in OOs)
                                {
                                    // Other objects only widen the frame; they are not drawn here.
                                    if (!OO.Border.Empty)
                                    {
                                        frm.Unite(OO.Border.Frame);
                                    }
                                }
                            }

                            if (SO.Count > 0)
                            {
                                foreach (ClassSourceOKS source in SO)
                                {
                                    // Source objects with a border are drawn and also counted in
                                    // the frame.
                                    if (!source.Border.Empty)
                                    {
                                        source.DraftFromPlane(true);
                                        frm.Unite(source.Border.Frame);
                                    }
                                }
                            }

                            // An empty frame, for example when no file held a border, leaves the
                            // view as it was; otherwise PACH centres on the frame's midpoint.
                            if (!frm.Empty)
                            {
                                PACH.SelectPointOnPlan(frm.Centre);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any file stops the import; objects already drawn stay, and the
                // error is logged.
                MSF.WriteError("CmObjXML", ex, false);
            }
        }

        /// <summary>
        /// Команда кнопки Помещение
        /// </summary>
        public void CmFlat()
        {
            // Flats and technical plans both open the list form over the tproperty table, each
            // with its own caption.
            MSF.ACH = PACH;
            using (FormManual form = new FormManual("Помещения", "tproperty"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Команда кнопки Техпланы
        /// </summary>
        public void CmTP()
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual("Техпланы", "tproperty"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Команда кнопки Акты обследования
        /// </summary>
        public void CmIA()
        {
            MSF.ACH = PACH;
            // Inspection acts use the same tproperty table, with an extra argument 2 passed to
            // FormManual.
            using (FormManual form = new FormManual("Акты обследования", "tproperty", 2))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Команда кнопки Границы зон
        /// </summary>
        public void CmBound()
        {
            MSF.ACH = PACH;
            // Border records are listed from tzone, the table GetZoneID inserts into.
            using (FormManual form = new FormManual("Границы", "tzone"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Команда закрыть
        /// </summary>
        private void CmClose()
        {
            try
            {
                // Quit is wrapped so a failure during shutdown is logged instead of reaching the
                // host.
                Quit();
            }
            catch (Exception ex)
            {
                MSF.WriteError("CmClose", ex, false);
            }
        }

        #endregion
        #region Универсальные команды модуля
        /// <summary>
        /// отправная точка-поиск
        /// </summary>
        public void CmSearch()
        {
            //передача подключения
            MSF.ACH = PACH;
            // Only a Yes result loads anything. The found object's runtime type picks both the
            // store and the form, checked in this order: boundary plan, technical plan, inspection
            // act, zones, public easement, zone and territory. Each opens with a fresh
            // ClassStartForm rather than this.StartForm.
            using (FrmSearch form = new FrmSearch())
            {
                DialogResult rs = form.ShowDialog();
                if (rs == DialogResult.Yes)
                {
                    ClassStartForm sf = new ClassStartForm();
                    ClassMP_v09 mp = form.OBJ as ClassMP_v09;
                    if (mp != null)
                    {
                        MSF.MP9 = mp;
                        CallFrmMegPlan(sf);
                    }
                    else
                    {
                        ClassTP_v07 tp = form.OBJ as ClassTP_v07;
                        if (tp != null)
                        {
                            MSF.TP7 = tp;
                            CallFrmTechPlan(sf);
                        }
                        else
                        {
                            ClassInspectionAct_v03 ia = form.OBJ as ClassInspectionAct_v03;
                            if (ia != null)
                            {
                                MSF.IA3 = ia;
                                CallFormInspectionAct();
                            }
                            else
                            {
                                ClassZones zone = form.OBJ as ClassZones;
                                if (zone != null)
                                {
                                    MSF.Zones = zone;
                                    // Zones found by search open with isSave true, while CmStart
                                    // opens them with false.
                                    CallFrmKartaPlan(true);
                                }
                                else
                                {
                                    ClassPublicEasement pe = form.OBJ as ClassPublicEasement;
                                    if (pe != null)
                                    {
                                        MSF.PublicEasement = pe;
                                        CallFrmPE(true);
                                    } else
                                    {
                                        ClassZoneAndTerritory zt = form.OBJ as ClassZoneAndTerritory;
                                        if (zt != null)
                                        {
                                            MSF.ZoneAndTerritory = zt;
                                            CallFrmZT(true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Команда начала работы Стартовая
        /// </summary>
        public void CmStart()
        {
            // The first loaded document in the order MP9, TP7, Zones, PublicEasement,
            // ZoneAndTerritory decides which form opens; the others are not shown.
            MSF.ACH = this.PACH;
            if (MSF.MP9 != null)
            {
                this.CallFrmMegPlan(this.StartForm);
            }
            else if (MSF.TP7 != null)
            {
                this.CallFrmTechPlan(this.StartForm);
            }
            else if (MSF.Zones != null)
            {
                this.CallFrmKartaPlan(false);
            }
            else if (MSF.PublicEasement != null)
            {
                this.CallFrmPE(false);
            }
            else if (MSF.ZoneAndTerritory != null)
            {
                this.CallFrmZT(false);
            }
            // StartForm is replaced after every run, so draft and other start settings apply to
            // one opening only.
            this.StartForm = new ClassStartForm();
        }

        /// <summary>
        /// Прямой вызов функций
        /// </summary>
        public void CmDirect()
        {
            // A new menu and new items are built on every call and shown at the mouse. Submenus
            // are filled after their parents are added to the strip.
            ContextMenuStrip CM = new ContextMenuStrip();
            var toolStripMenuItemSetting = new ToolStripMenuItem("Настройки модуля");
            toolStripMenuItemSetting.Click += SettingMenuItem_Click;
            ToolStripMenuItem tsmiEngine = new ToolStripMenuItem("Кадастровый инженер");
            tsmiEngine.Click += EngineMenuItem_Click;
            ToolStripMenuItem tsmiLibrary = new ToolStripMenuItem("Библиотека");
            tsmiLibrary.Click += LibraryMenuItem_Click;
            ToolStripMenuItem tsmiSites = new ToolStripMenuItem("Сайты");
            tsmiSites.Click += SitesMenuItem_Click;
            ToolStripMenuItem tsmiNews = new ToolStripMenuItem("Новости");
            tsmiNews.Click += NewsMenuItem_Click;
            ToolStripMenuItem tsmiUtilization = new ToolStripMenuItem("Разрешенное использование");
            tsmiUtilization.Click += UtilizationMenuItem_Click;
            ToolStripMenuItem tsmiClient = new ToolStripMenuItem("Заказчики");
            tsmiClient.Click += ClientMenuItem_Click;
            ToolStripMenuItem tsmiDocument = new ToolStripMenuItem("Документы");
            // tsmiDocument has no click handler of its own; it only holds the three document list
            // entries.
            ToolStripMenuItem tsmiDocuments = new ToolStripMenuItem("Документы");
            tsmiDocuments.Click += documentsMenuItem_Click;
            ToolStripMenuItem tsmiDocName = new ToolStripMenuItem("Наименование документа");
            tsmiDocName.Click += DocNameMenuItem_Click;
            ToolStripMenuItem tsmiIssueOrgan = new ToolStripMenuItem("Организация выдавшая документ, автор документа");
            tsmiIssueOrgan.Click += IssueOrganMenuItem_Click;
            ToolStripMenuItem tsmiSRZUonKPT = new ToolStripMenuItem("СРЗУ на КПТ");
            tsmiSRZUonKPT.Click += srzuonkptMenuItem_Click;

            // Source data is likewise only a parent item, for geodetic points, coordinate systems,
            // maps, formulas and device kits.
            ToolStripMenuItem tsmiSourceData = new ToolStripMenuItem("Исходные данные");

            ToolStripMenuItem tsmiGeoBases = new ToolStripMenuItem("Пункты геодезической сети");
            tsmiGeoBases.Click += GeoBasesMenuItem_Click;
            ToolStripMenuItem tsmiSysCoord = new ToolStripMenuItem("Системы координат");
            tsmiSysCoord.Click += SystemCoordsMenuItem_Click;
            ToolStripMenuItem tsmiSGP = new ToolStripMenuItem("Карты для СГП");
            tsmiSGP.Click += SGPMenuItem_Click;
            ToolStripMenuItem tsmiFormula = new ToolStripMenuItem("Формулы");
            tsmiFormula.Click += FormulaMenuItem_Click;
            ToolStripMenuItem tsmiDeviceKits = new ToolStripMenuItem("Комплект приборов");
            tsmiDeviceKits.Click += DeviceKitsMenuItem_Click;

            ToolStripMenuItem tsmiMask = new ToolStripMenuItem("Шаблоны условных обозначений");



            ToolStripMenuItem tsmiMask_MP = new ToolStripMenuItem(NameMPPanelRu);
            ToolStripMenuItem tsmiMask_MPAdd = new ToolStripMenuItem("Загрузить");
            tsmiMask_MPAdd.Click += TempMPAddMenuItem_Click;
            ToolStripMenuItem tsmiMask_MPEdit = new ToolStripMenuItem("Редактировать");
            tsmiMask_MPEdit.Click += TempMPEditMenuItem_Click;

            ToolStripMenuItem tsmiMask_TP = new ToolStripMenuItem("Техничекий план");
            ToolStripMenuItem tsmiMask_TPAdd = new ToolStripMenuItem("Загрузить");
            tsmiMask_TPAdd.Click += TempTPAddMenuItem_Click;
            ToolStripMenuItem tsmiMask_TPEdit = new ToolStripMenuItem("Редактировать");
            tsmiMask_TPEdit.Click += TempTPEditMenuItem_Click;

            ToolStripMenuItem tsmiMask_KP = new ToolStripMenuItem("Карта (план)");
            ToolStripMenuItem tsmiMask_KPAdd = new ToolStripMenuItem("Загрузить");
            tsmiMask_KPAdd.Click += TempKPAddMenuItem_Click;
            ToolStripMenuItem tsmiMask_KPEdit = new ToolStripMenuItem("Редактировать");
            tsmiMask_KPEdit.Click += TempKPEditMenuItem_Click;

            ToolStripMenuItem tsmClip = new ToolStripMenuItem("Clip") ;
            tsmClip.Click += ClipMenuItem_Click;

            // The signing submenu holds file and folder signing and three test entries.
            ToolStripMenuItem tsmiSign = new ToolStripMenuItem("Подписать файлы ЭЦП");
                ToolStripMenuItem tsmiSignFile = new ToolStripMenuItem("Файл");
                tsmiSignFile.Click += SignFileMenuItem_Click;
                ToolStripMenuItem tsmiSignPath = new ToolStripMenuItem("Файлы в папке");
                tsmiSignPath.Click += SignPathMenuItem_Click;
                ToolStripMenuItem tsmiTest = new ToolStripMenuItem("Тест");
                tsmiTest.Click += TestPathMenuItem_Click;
                ToolStripMenuItem tsmiTest2 = new ToolStripMenuItem("Тест2");
                tsmiTest2.Click += Test2PathMenuItem_Click;
                ToolStripMenuItem tsmiTest3 = new ToolStripMenuItem("Тест3");
                tsmiTest3.Click += Test3PathMenuItem_Click;

            ToolStripMenuItem tsmiWriteSignatures = new ToolStripMenuItem("записать подписи в семантику");
            tsmiWriteSignatures.Click += WriteSignaturesToSemantics_Click;
            ToolStripMenuItem tsmiCheckSelected = new ToolStripMenuItem("Проверить выделенные объекты");
            tsmiCheckSelected.Click += CheckSelectedObject_Click;
            ToolStripMenuItem tsmiSetupMaps = new ToolStripMenuItem("настроить карты");
            tsmiSetupMaps.Click += MyToolStripMenuItem1_Click;
            ToolStripMenuItem tsmiResetMaps = new ToolStripMenuItem("сбросить настройки карт");
            tsmiResetMaps.Click += MyToolStripMenuItem2_Click;

            // The order of the Add calls is the on-screen order; separators split the menu into
            // groups.
            CM.Items.Add(toolStripMenuItemSetting);
            CM.Items.Add(new ToolStripSeparator());
            CM.Items.Add(tsmiEngine);
            CM.Items.Add(new ToolStripSeparator());//1
            CM.Items.Add(tsmiLibrary);
            CM.Items.Add(tsmiSites);
            CM.Items.Add(tsmiNews);
            CM.Items.Add(new ToolStripSeparator());//2
            CM.Items.Add(tsmiClient);
            CM.Items.Add(tsmiDocument);
            CM.Items.Add(tsmiUtilization);
                CM.Items.Add(tsmiSRZUonKPT);
            tsmiDocument.DropDownItems.Add(tsmiDocuments);
            tsmiDocument.DropDownItems.Add(tsmiDocName);
            tsmiDocument.DropDownItems.Add(tsmiIssueOrgan);
                CM.Items.Add(tsmiSourceData);
                CM.Items.Add(tsmiMask);

                CM.Items.Add(tsmiSign);
            tsmiSourceData.DropDownItems.Add(tsmiGeoBases);
            tsmiSourceData.DropDownItems.Add(tsmiSysCoord);
            tsmiSourceData.DropDownItems.Add(tsmiSGP);
            tsmiSourceData.DropDownItems.Add(new ToolStripSeparator());
            tsmiSourceData.DropDownItems.Add(tsmiFormula);
            tsmiSourceData.DropDownItems.Add(tsmiDeviceKits);

            tsmiMask.DropDownItems.Add(tsmiMask_MP);
            tsmiMask.DropDownItems.Add(tsmiMask_TP);
            tsmiMask.DropDownItems.Add(tsmiMask_KP);

            tsmiMask_MP.DropDownItems.Add(tsmiMask_MPAdd);
            tsmiMask_MP.DropDownItems.Add(tsmiMask_MPEdit);
            tsmiMask_TP.DropDownItems.Add(tsmiMask_TPAdd);
            tsmiMask_TP.DropDownItems.Add(tsmiMask_TPEdit);
            tsmiMask_KP.DropDownItems.Add(tsmiMask_KPAdd);
            tsmiMask_KP.DropDownItems.Add(tsmiMask_KPEdit);

            tsmiSign.DropDownItems.Add(tsmiSignFile);
            tsmiSign.DropDownItems.Add(tsmiSignPath);
            tsmiSign.DropDownItems.Add(tsmiTest);
            tsmiSign.DropDownItems.Add(tsmiTest2);
            tsmiSign.DropDownItems.Add(tsmiTest3);

            // Cursor.Position places the menu at the mouse pointer in screen coordinates.
            CM.Show(Cursor.Position);
        }

        /// <summary>
        /// Удалить повторяющиеся точки выделенных объектов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckSelectedObject_Click(object sender, EventArgs e)
        {
            // Scans each selected object polygon by polygon and removes a point lying almost on
            // its neighbour.
            int removed = 0;
            int aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
            try
            {
                for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                {
                    for (int poly = 0; poly < MapAccess.mapPolyCount(aObj); poly++)
                    {
                        List<int> repeated = new List<int>();
                        for (int n = 1; n <= MapAccess.mapPointCount(aObj, poly); n++)
                        {
                            // Points closer than 0.03 in both X and Y count as repeated. For
                            // example, (100.00, 200.00) and (100.02, 200.01) give dx 0.02 and dy
                            // 0.01, so index n - 1 is deleted. The inner loop stops at the first
                            // such pair in each polygon.
                            double dx = Math.Abs(MapAccess.mapXPlane(aObj, n - 1, poly) - MapAccess.mapXPlane(aObj, n, poly));
                            double dy = Math.Abs(MapAccess.mapYPlane(aObj, n - 1, poly) - MapAccess.mapYPlane(aObj, n, poly));
                            if (dx < 0.03 && dy < 0.03)
                            {
                                removed++;
                                repeated.Add(n - 1);
                                break;
                            }
                        }
                        // Indices are deleted from highest to lowest, so earlier deletions do not
                        // shift later ones.
                        repeated.Reverse();
                        foreach (int index in repeated)
                        {
                            MapAccess.mapDeletePointPlane(aObj, index, poly);
                        }
                    }
                    // Each object is committed whether or not anything was removed from it.
                    MapAccess.mapCommitObject(aObj);
                }
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }

            // The summary appears only when at least one point was removed.
            if (removed > 0)
            {
                MessageBox.Show(string.Format("Всего удалено {0} повторяющихся точек", removed));
            }
        }

        /// <summary>
        /// Запрос к публичной кадастровой карте
        /// </summary>
        /// <param name="postData">данные запроса</param>
        /// <returns>ответ сервиса</returns>
        public static string PostRequest(string postData)
        {
            // The query text, tolerance 5 and limit 0 are formatted into a fixed address, and
            // postData is passed along with it to MSF.PostRequest.
            string url = string.Format("https://pkk5.rosreestr.ru/api/features/2?text={0}&tolerance={1}&limit={2}", "В границах объектов пользователя", 5, 0);
            return MSF.PostRequest(url, postData);
        }

        /// <summary>
        /// Настроить яркость и порядок отображения карт
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Site numbers run from 1 to the count. Brightness is set through each site's ident,
            // but view order is set by number.
            int count = MapAccess.mapGetSiteCount(HMap);
            for (int number = 1; number <= count; number++)
            {
                int site = MapAccess.mapGetSiteIdent(HMap, number);
                // Sites whose file name contains "-36" get brightness 6 and view order 0; all
                // others get brightness 0 and order 1.
                if (Path.GetFileName(MapAccess.netGetSiteFileName(HMap, site)).Contains("-36"))
                {
                    MapAccess.mapSetSiteBright(HMap, site, 6L);
                    MapAccess.mapSetSiteViewOrder(HMap, number, 0);
                }
                else
                {
                    MapAccess.mapSetSiteBright(HMap, site, 0L);
                    MapAccess.mapSetSiteViewOrder(HMap, number, 1);
                }
            }
        }

        /// <summary>
        /// Сбросить настройки отображения карт
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // Resets every site to brightness 0 and order 1, the values the previous handler gives
            // to the other sites.
            int count = MapAccess.mapGetSiteCount(HMap);
            for (int number = 1; number <= count; number++)
            {
                int site = MapAccess.mapGetSiteIdent(HMap, number);
                MapAccess.mapSetSiteBright(HMap, site, 0L);
                MapAccess.mapSetSiteViewOrder(HMap, number, 1);
            }
        }

        /// <summary>
        /// Записать текст подписей в семантику
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteSignaturesToSemantics_Click(object sender, EventArgs e)
        {
            // Only title objects are changed: their text is copied into semantic 9 and committed.
            // Empty texts are skipped.
            if (MapAccess.mapTotalSeekObjectCount(HMap) != 0)
            {
                int aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectLocal(aObj) == OBJLOCAL.TITLE)
                        {
                            string text = MapAccess.netGetText(aObj, 255, 0);
                            if (!string.IsNullOrEmpty(text))
                            {
                                MapAccess.mapSemanticUpdate(aObj, 9, text, 255);
                                MapAccess.mapCommitObject(aObj);
                            }
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(aObj);
                }
            }
        }

        /// <summary>
        /// Подписать файлы в папке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SignPathMenuItem_Click(object sender, EventArgs e)
        {
            // The whole folder is signed with the engineer's certificate in one call; a false
            // result shows the error message.
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    if (MSF.SignFiles(PACH.Enginer.X509Cert, fbd.SelectedPath))
                    {
                        MessageBox.Show("Операция успешно завершена");
                        return;
                    }
                    MessageBox.Show("Операция завершена с ошибкой");
                }
            }
        }

        /// <summary>
        /// Подписать выбранные файлы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SignFileMenuItem_Click(object sender, EventArgs e)
        {
            // Files are signed one by one. The first failure stops the loop, so later files stay
            // unsigned while earlier ones remain signed.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Multiselect = true;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                foreach (string fileName in ofd.FileNames)
                {
                    if (!MSF.SignFile(PACH.Enginer.X509Cert, fileName))
                    {
                        MessageBox.Show("Операция завершена с ошибкой");
                        return;
                    }
                }
                MessageBox.Show("Операция успешно завершена");
            }
        }

        /// <summary>
        /// Номер слоя по имени
        /// </summary>
        /// <param name="hMap">карта</param>
        /// <param name="layerName">имя слоя</param>
        /// <returns>номер слоя или -1</returns>
        private int GetNumberLayerByName(int hMap, string layerName)
        {
            // Each layer name is logged between slashes. The last index whose name matches exactly
            // is returned, or -1 if none does.
            int numberLayer = -1;
            for (int i = 0; i < MapAccess.mapGetLayerCount(hMap); i++)
            {
                MSF.logWriter("/" + MapAccess.netGetLayerName(hMap, i) + "/", false);

                if (layerName.Equals(MapAccess.netGetLayerName(hMap, i)))
                {
                    numberLayer = i;
                }
            }
            return numberLayer;
        }

        private void TestPathMenuItem_Click(object sender, EventArgs e)
        {
            string path = String.Empty;
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = @"N:\Дела\Организация\TERZONE\ВРИ";
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    path = fbd.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            // Selected objects are grouped into one ClassZoneAndTerritory per cadastral number.
            // Objects with the same number on the numberLayer layer fill OldBorder.
            int numberLayer = GetNumberLayerByName(HMap, "ГРАНИЦЫ");
            List<ClassZoneAndTerritory> list = new List<ClassZoneAndTerritory>();
            int aObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
            try
            {
                for (SEEKTYPE s = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(HMap, aObj, s) != 0; s = SEEKTYPE.NEXT)
                {
                    // The scan ends at the first selected object whose segment is not "ЗОНЫ"; any
                    // objects after it are ignored.
                    if (MapAccess.netSegmentName(aObj) != "ЗОНЫ")
                    {
                        break;
                    }
                    int semanticNumber = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralNumber);
                    string account = semanticNumber > 0 ? MapAccess.netSemanticValue(aObj, semanticNumber) : string.Empty;
                    // Objects sharing a non-empty number join one zone as extra contours. An empty
                    // number never matches, so each unnumbered object becomes its own zone.
                    int existingIndex = !string.IsNullOrEmpty(account) ? list.FindIndex(p => p.Account == account) : -1;
                    if (existingIndex == -1)
                    {
                        ClassZoneAndTerritory zone = new ClassZoneAndTerritory()
                        {
                            Account = account,
                            SystemCoord = new MainDll.ver6.ClassSystemCoord() { Name = "МСК-16", Region = 16, Zone = 2 },
                        };
                        // The district is the first five characters of the number, or a fixed
                        // string when the number is empty.
                        zone.CadDistrict = string.IsNullOrEmpty(account)
                            ? "16:52"
                            : account.Substring(0, 5);
                        // A select context on that layer and number finds the matching objects;
                        // the context and cObj are released in finally.
                        int context = MapAccess.mapCreateMapSelectContext(HMap);
                        int cObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDDOUBLE2, 0);
                        try
                        {
                            MapAccess.mapSelectLayer(context, -1, 0);
                            MapAccess.mapSelectLayer(context, numberLayer, 1);
                            MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, (int)IDS.CadastralNumber, account);

                            for (SEEKTYPE s1 = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(HMap, cObj, context, s1) > 0; s1 = SEEKTYPE.NEXT)
                            {
                                ClassContour contour = MPLF.CreateContour(cObj, out _);
                                contour.Border = zone.OldBorder;
                                zone.OldBorder.Contours.Add(contour);
                                // Each semantic value of a matched object is tried as a zone code.
                                // The first code with .vri files in a subfolder of that name
                                // supplies PermittedUses and ends the semantic loop for that
                                // object.
                                for (int k = 1; k <= MapAccess.mapSemanticAmount(cObj); k++)
                                {
                                    string vri = MapAccess.netSemanticValue(cObj, k);
                                    List<ClassPermittedUse> vris = new List<ClassPermittedUse>();
                                    switch (vri)
                                    {
                                        case "Ж-1":
                                        case "Ж-2":
                                        case "Ж-3":
                                        case "Ж-4":
                                        case "Ж-5":
                                        case "ОЖ":
                                        case "И":
                                        case "ОД-Т":
                                        case "Т":
                                        case "П-1":
                                        case "П-2":
                                        case "ОП":
                                        case "ОП-М":
                                            // A zone code without its folder under the chosen
                                            // path supplies nothing, as one without .vri files.
                                            string[] vriFiles = Directory.Exists(Path.Combine(path, vri)) ? Directory.GetFiles(Path.Combine(path, vri), "*.vri", SearchOption.TopDirectoryOnly) : null;
                                            if (vriFiles != null && vriFiles.Length != 0)
                                            {
                                                foreach(string vriFile in vriFiles)
                                                {
                                                    vris.Add(ClassPermittedUse.ImportFromDisk(vriFile));
                                                }
                                            }
                                            break;
                                    }

                                    if (vris.Count > 0)
                                    {
                                        zone.PermittedUses = vris;
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(cObj);
                            MapAccess.mapClearSelectContext(context);
                            MapAccess.mapDeleteSelectContext(context);
                        }
                        // The selected object itself becomes the first contour of the new zone's
                        // Border.
                        ClassContour contour1 = MPLF.CreateContour(aObj, out _);
                        contour1.Border = zone.Border;
                        zone.Border.Contours.Add(contour1);
                        list.Add(zone);
                    }
                    else
                    {
                        // A repeated number adds the object only to the existing zone's Border;
                        // OldBorder is not searched again.
                        ClassContour contour = MPLF.CreateContour(aObj, out _);
                        contour.Border = list[existingIndex].Border;
                        list[existingIndex].Border.Contours.Add(contour);
                    }
                }
                // If no zone was collected, nothing is written and no temp folder is made.
                if (list.Count == 0)
                {
                    return;
                }

                // Point names run on across all contours and polygons of one zone, and each
                // polygon's last point takes its first point's name. For example, polygons of 5
                // and 4 points get 1,2,3,4,1 then 5,6,7,5. Numbering restarts at 1 for each zone,
                // and every point gets the same Opred value.
                for (int i = 0; i < list.Count; i++)
                {
                    int pointNumber = 1;
                    for (int j = 0; j < list[i].Border.ContourCount; j++)
                    {
                        for (int k = 0; k < list[i].Border.Contours[j].PolyCount; k++)
                        {
                            int start = pointNumber;
                            for (int n = 0; n < list[i].Border.Contours[j].Polygons[k].PointCount; n++)
                            {
                                var point = list[i].Border.Contours[j].Polygons[k].Points[n];
                                point.Name = n != list[i].Border.Contours[j].Polygons[k].PointCount - 1 ? (pointNumber++).ToString() : start.ToString();
                                point.Opred = "692003000000";
                                // Writing the point back by index keeps the change whether Points
                                // holds values or references.
                                list[i].Border.Contours[j].Polygons[k].Points[n] = point;
                            }
                        }
                    }
                }

                StringBuilder result = new StringBuilder();
                bool err = false;
                List<string> notConverts = new List<string>();
                // A fresh GUID-named folder under MSF.TempPath holds the XML and is deleted in
                // finally, even if a step throws.
                string tempDir = Path.Combine(MSF.TempPath, Guid.NewGuid().ToString());
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                try
                {
                    foreach (ClassZoneAndTerritory zone in list)
                    {
                        // Numbered zones are turned into XML; unnumbered ones are saved to the
                        // database instead. One failed conversion sets err, but the rest still
                        // run.
                        if (zone.AccountSpecified)
                        {
                            if (!ClassTerZone.CreateXML(zone, tempDir, ref result, ref notConverts))
                            {
                                err = true;
                            }
                        }
                        else
                        {
                            zone.Save();
                        }
                    }

                    // The log header carries the zone count, with ERROR added when any conversion
                    // failed.
                    if (err)
                    {
                        MSF.logWriter($"TERZONES ERROR {list.Count}\n" + result.ToString(), false);
                    }
                    else
                    {
                        MSF.logWriter($"TERZONES {list.Count}\n" + result.ToString(), false);
                    }

                    // ManualEditXML gets the error flag and the unconverted list. Saving happens
                    // only if it returns true, and the message appears only if Save succeeds too.
                    if (ClassTerZone.ManualEditXML(err, tempDir, notConverts))
                    {
                        if (ClassTerZone.Save(tempDir))
                        {
                            MessageBox.Show("Готово!");
                        }
                    }
                   
                    return;
                }
                finally
                {
                    if (!String.IsNullOrEmpty(tempDir) && Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Преобразовать документы ODT из папки в PDF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Test2PathMenuItem_Click(object sender, EventArgs e)
        {
            string path = String.Empty;
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = @"C:\Users\user\AppData\Local\Temp\ASKI\Test";
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    path = fbd.SelectedPath;
                }
                else
                {
                    return;
                }
            }

            // Every .odt file under the folder, subfolders included, is converted beside itself.
            // The output keeps the old extension, so plan.odt becomes plan.odt.pdf.
            string[] names = Directory.GetFiles(path, "*.odt", SearchOption.AllDirectories);
            foreach (string name in names)
            {
                MSF.ConvertOO2PDF(name, name + ".pdf");
            }
        }

        private void Test3PathMenuItem_Click(object sender, EventArgs e)
        {
            using (FormTPsToXML form = new FormTPsToXML())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Загрузить шаблон условных обозначений межевого плана
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempMPAddMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = @"Файл условных обозначений|*.odt";
                ofd.Multiselect = false;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The template is stored under a fixed name. Deleting first keeps at most one
                    // tfile row for it.
                    string fileName = "symbolsMP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(ofd.FileName));
                }
            }
        }

        /// <summary>
        /// Редактировать шаблон условных обозначений межевого плана
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempMPEditMenuItem_Click(object sender, EventArgs e)
        {
            // The stored template is written into MSF.TempPath. If no file results, the upload
            // dialog opens instead.
            string name = MSF.SaveFileFromBD(MSF.TempPath, "symbolsMP.odt");
            if (!String.IsNullOrEmpty(name) && File.Exists(name))
            {
                // Polls once a second while the template's window reports itself enabled. The
                // handler returns only after that ends, and only then asks whether to store the
                // file.
                IntPtr value = MSF.GetWindowHandle("symbolsMP", ".odt");
                while (GetWindows.IsWindowEnabled(value))
                {
                    Thread.Sleep(1000);
                }

                if (System.Windows.Forms.MessageBox.Show(
                    "Сохранить изменения в БД?",
                    "Сохранение...",
                    MessageBoxButtons.YesNo
                    ) == DialogResult.Yes
                )
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsMP.odt", MSF.FileToBlob(name));
                }
                // The temp copy is deleted whatever the answer, and the host main window is
                // brought to the front.
                File.Delete(name);

                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                TempMPAddMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Загрузить шаблон условных обозначений технического плана
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempTPAddMenuItem_Click(object sender, EventArgs e)
        {
            // Same as the boundary plan template, under the name symbolsTP.odt.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = @"Файл условных обозначений|*.odt";
                ofd.Multiselect = false;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string fileName = "symbolsTP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(ofd.FileName));
                }
            }
        }

        /// <summary>
        /// Редактировать шаблон условных обозначений технического плана
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempTPEditMenuItem_Click(object sender, EventArgs e)
        {
            // Same edit cycle as the boundary plan template, for symbolsTP.odt.
            string name = MSF.SaveFileFromBD(MSF.TempPath, "symbolsTP.odt");
            if (!String.IsNullOrEmpty(name) && File.Exists(name))
            {
                IntPtr value = MSF.GetWindowHandle("symbolsTP", ".odt");
                while (GetWindows.IsWindowEnabled(value))
                {
                    Thread.Sleep(1000);
                }

                if (System.Windows.Forms.MessageBox.Show(
                    "Сохранить изменения в БД?",
                    "Сохранение...",
                    MessageBoxButtons.YesNo
                    ) == DialogResult.Yes
                )
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsTP.odt", MSF.FileToBlob(name));
                }
                File.Delete(name);

                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                TempTPAddMenuItem_Click(sender, e);
            }

        }

        /// <summary>
        /// Загрузить шаблон условных обозначений карты (плана)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempKPAddMenuItem_Click(object sender, EventArgs e)
        {
            // Same upload pattern, stored as symbolsKP.odt.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = @"Файл условных обозначений|*.odt";
                ofd.Multiselect = false;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string fileName = "symbolsKP.odt";
                    MSF.ExecNonQuery("delete from tfile where name = :0", fileName);
                    MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", fileName, MSF.FileToBlob(ofd.FileName));
                }
            }
        }

        /// <summary>
        /// Редактировать шаблон условных обозначений карты (плана)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempKPEditMenuItem_Click(object sender, EventArgs e)
        {
            // Same edit cycle, for symbolsKP.odt.
            string name = MSF.SaveFileFromBD(MSF.TempPath, "symbolsKP.odt");
            if (!String.IsNullOrEmpty(name) && File.Exists(name))
            {
                IntPtr value = MSF.GetWindowHandle("symbolsKP", ".odt");
                while (GetWindows.IsWindowEnabled(value))
                {
                    Thread.Sleep(1000);
                }

                if (System.Windows.Forms.MessageBox.Show(
                    "Сохранить изменения в БД?",
                    "Сохранение...",
                    MessageBoxButtons.YesNo
                    ) == DialogResult.Yes
                )
                {
                    MSF.ExecNonQuery("update tfile set body = :1 where name = :0", "symbolsKP.odt", MSF.FileToBlob(name));
                }
                File.Delete(name);

                GetWindows.SetForegroundWindow(MapWindow.HMainWindow);
            }
            else
            {
                TempKPAddMenuItem_Click(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Новости
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewsMenuItem_Click(object sender, EventArgs e)
        {
            // The news, sites and library forms are shown modeless and are not disposed here.
            FormNews form = new FormNews();
            form.Show();
        }

        /// <summary>
        /// Сайты
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SitesMenuItem_Click(object sender, EventArgs e)
        {
            FormSites form = new FormSites();
            form.Show();
        }
        /// <summary>
        /// Библиотека
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LibraryMenuItem_Click(object sender, EventArgs e)
        {
            FormLibrary form = new FormLibrary();
            form.Show();
        }

        /// <summary>
        /// Построение разности, пересечения, объединения и исключающего ИЛИ двух участков
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipMenuItem_Click(object sender, EventArgs e)
        {
            // Builds four objects from the first two parcels of MSF.MP9: difference, intersection,
            // union and exclusive or. Each is tagged as a parcel with a contour label naming the
            // operation. MSF.MP9 must hold at least two parcels.
            using (GpcWrapper gpc = new GpcWrapper())
            {
                if (gpc.Empty == false)
                {
                    List<SEMANTIC> sems = new List<SEMANTIC>();
                    sems.Add(new SEMANTIC(SemanticType.gObjType, ObjType.Parcel));
                    sems.Add(new SEMANTIC(SemanticType.gContourGUID, "Difference"));
                    PACH.CreateObjectOnPlan(
                        gpc.Clip(GpcOperation.GPC_DIFF, MSF.MP9.Parcels[0].Border, MSF.MP9.Parcels[1].Border),
                        sems);

                    sems = new List<SEMANTIC>();
                    sems.Add(new SEMANTIC(SemanticType.gObjType, ObjType.Parcel));
                    sems.Add(new SEMANTIC(SemanticType.gContourGUID, "Intersection"));
                    PACH.CreateObjectOnPlan(
                        gpc.Clip(GpcOperation.GPC_INT, MSF.MP9.Parcels[0].Border, MSF.MP9.Parcels[1].Border),
                        sems);

                    sems = new List<SEMANTIC>();
                    sems.Add(new SEMANTIC(SemanticType.gObjType, ObjType.Parcel));
                    sems.Add(new SEMANTIC(SemanticType.gContourGUID, "Union"));
                    PACH.CreateObjectOnPlan(
                        gpc.Clip(GpcOperation.GPC_UNION, MSF.MP9.Parcels[0].Border, MSF.MP9.Parcels[1].Border),
                        sems);

                    sems = new List<SEMANTIC>();
                    sems.Add(new SEMANTIC(SemanticType.gObjType, ObjType.Parcel));
                    sems.Add(new SEMANTIC(SemanticType.gContourGUID, "XOr"));
                    PACH.CreateObjectOnPlan(
                        gpc.Clip(GpcOperation.GPC_XOR, MSF.MP9.Parcels[0].Border, MSF.MP9.Parcels[1].Border),
                        sems);
                }
                else
                {
                    // An unusable clipping wrapper is only logged; nothing is drawn.
                    MSF.logWriter("Ошибка GpcWrapper (gpc.dll)", true);
                }
            }
        }

        /// <summary>
        /// Настройка модуля
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingMenuItem_Click(object sender, EventArgs e)
        {
            //передача подключения
            MSF.ACH = PACH;
            // The icon size is remembered before the dialog, so buttons are re-skinned only if it
            // changed.
            int ico = MSF.ICO;

            //параметры программы
            using (FrmSettingModule form = new FrmSettingModule(ExpTask.certs))
            {
                form.ShowDialog();
            }
            if (ico != MSF.ICO)
            {
                // The main panel is always re-skinned. Each sub-panel is re-skinned only when its
                // static ID is non-zero.
                switch (MSF.ICO)
                {
                    case 1:
                        //размер кнопки 24х24
                        SetButtonFace(MainPanelID, MainButtonArray[0], Properties.Resources.mp24);
                        SetButtonFace(MainPanelID, MainButtonArray[1], Properties.Resources.tp24);
                        SetButtonFace(MainPanelID, MainButtonArray[2], Properties.Resources.karta_plan24);
                        SetButtonFace(MainPanelID, MainButtonArray[3], Properties.Resources.Edit24);
                        SetButtonFace(MainPanelID, MainButtonArray[4], Properties.Resources.ImpExp24);
                        SetButtonFace(MainPanelID, MainButtonArray[5], Properties.Resources.Database24);
                        SetButtonFace(MainPanelID, MainButtonArray[6], Properties.Resources.Search24);
                        SetButtonFace(MainPanelID, MainButtonArray[7], Properties.Resources.Info24);
                        SetButtonFace(MainPanelID, MainButtonArray[8], Properties.Resources.Close24);
                        if (MPPanelID != 0)
                        {
                            SetButtonFace(MPPanelID, MPButtonArray[0], Properties.Resources.ground24);
                            SetButtonFace(MPPanelID, MPButtonArray[1], Properties.Resources.Web24);
                        }
                        if (KPPanelID != 0)
                        {
                            SetButtonFace(KPPanelID, KPButtonArray[0], Properties.Resources.ground24);
                            SetButtonFace(KPPanelID, KPButtonArray[1], Properties.Resources.Web24);
                        }
                        if (EditPanelID != 0)
                        {
                            SetButtonFace(EditPanelID, EditButtonArray[0], Properties.Resources.Add24);
                            SetButtonFace(EditPanelID, EditButtonArray[1], Properties.Resources.Stop24);
                        }
                        if (TPPanelID != 0)
                        {
                            SetButtonFace(TPPanelID, TPButtonArray[0], Properties.Resources.building24);
                            SetButtonFace(TPPanelID, TPButtonArray[1], Properties.Resources.constraction24);
                            SetButtonFace(TPPanelID, TPButtonArray[2], Properties.Resources.Uncompleted24);
                            SetButtonFace(TPPanelID, TPButtonArray[3], Properties.Resources.Flat24);
                            SetButtonFace(TPPanelID, TPButtonArray[4], Properties.Resources.Package24);
                            SetButtonFace(TPPanelID, TPButtonArray[5], Properties.Resources.Web24);
                        }
                        if (ImpExpPanelID != 0)
                        {
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[0], Properties.Resources.txt24);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[1], Properties.Resources.xml24);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[2], Properties.Resources.mif24);
                        }
                        break;
                    case 0:
                        //размер кнопки 48х48
                        SetButtonFace(MainPanelID, MainButtonArray[0], Properties.Resources.mp48);
                        SetButtonFace(MainPanelID, MainButtonArray[1], Properties.Resources.tp48);
                        SetButtonFace(MainPanelID, MainButtonArray[2], Properties.Resources.karta_plan48);
                        SetButtonFace(MainPanelID, MainButtonArray[3], Properties.Resources.Edit48);
                        SetButtonFace(MainPanelID, MainButtonArray[4], Properties.Resources.ImpExp48);
                        SetButtonFace(MainPanelID, MainButtonArray[5], Properties.Resources.Database48);
                        SetButtonFace(MainPanelID, MainButtonArray[6], Properties.Resources.Search48);
                        SetButtonFace(MainPanelID, MainButtonArray[7], Properties.Resources.Info48);
                        SetButtonFace(MainPanelID, MainButtonArray[8], Properties.Resources.Close48);
                        if (MPPanelID != 0)
                        {
                            SetButtonFace(MPPanelID, MPButtonArray[0], Properties.Resources.ground48);
                            SetButtonFace(MPPanelID, MPButtonArray[1], Properties.Resources.Web48);
                        }
                        if (KPPanelID != 0)
                        {
                            SetButtonFace(KPPanelID, KPButtonArray[0], Properties.Resources.ground48);
                            SetButtonFace(KPPanelID, KPButtonArray[1], Properties.Resources.Web48);
                        }
                        if (EditPanelID != 0)
                        {
                            SetButtonFace(EditPanelID, EditButtonArray[0], Properties.Resources.Add48);
                            SetButtonFace(EditPanelID, EditButtonArray[1], Properties.Resources.Stop48);
                        }
                        if (TPPanelID != 0)
                        {
                            SetButtonFace(TPPanelID, TPButtonArray[0], Properties.Resources.building48);
                            SetButtonFace(TPPanelID, TPButtonArray[1], Properties.Resources.constraction48);
                            SetButtonFace(TPPanelID, TPButtonArray[2], Properties.Resources.Uncompleted48);
                            SetButtonFace(TPPanelID, TPButtonArray[3], Properties.Resources.Flat48);
                            SetButtonFace(TPPanelID, TPButtonArray[4], Properties.Resources.Package48);
                            SetButtonFace(TPPanelID, TPButtonArray[5], Properties.Resources.Web48);
                        }
                        if (ImpExpPanelID != 0)
                        {
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[0], Properties.Resources.txt48);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[1], Properties.Resources.xml48);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[2], Properties.Resources.mif48);
                        }
                        break;
                    case 2:
                        //размер кнопки 36х36
                        SetButtonFace(MainPanelID, MainButtonArray[0], Properties.Resources.mp36);
                        SetButtonFace(MainPanelID, MainButtonArray[1], Properties.Resources.tp36);
                        SetButtonFace(MainPanelID, MainButtonArray[2], Properties.Resources.karta_plan36);
                        SetButtonFace(MainPanelID, MainButtonArray[3], Properties.Resources.Edit36);
                        SetButtonFace(MainPanelID, MainButtonArray[4], Properties.Resources.import_export36);
                        SetButtonFace(MainPanelID, MainButtonArray[5], Properties.Resources.Database36);
                        SetButtonFace(MainPanelID, MainButtonArray[6], Properties.Resources.Search36);
                        SetButtonFace(MainPanelID, MainButtonArray[7], Properties.Resources.Info36);
                        SetButtonFace(MainPanelID, MainButtonArray[8], Properties.Resources.Close36);
                        if (MPPanelID != 0)
                        {
                            SetButtonFace(MPPanelID, MPButtonArray[0], Properties.Resources.ground36);
                            SetButtonFace(MPPanelID, MPButtonArray[1], Properties.Resources.Web36);
                        }
                        if (KPPanelID != 0)
                        {
                            SetButtonFace(KPPanelID, KPButtonArray[0], Properties.Resources.ground36);
                            SetButtonFace(KPPanelID, KPButtonArray[1], Properties.Resources.Web36);
                        }
                        if (EditPanelID != 0)
                        {
                            SetButtonFace(EditPanelID, EditButtonArray[0], Properties.Resources.Add36);
                            SetButtonFace(EditPanelID, EditButtonArray[1], Properties.Resources.Stop36);
                        }
                        if (TPPanelID != 0)
                        {
                            SetButtonFace(TPPanelID, TPButtonArray[0], Properties.Resources.building36);
                            SetButtonFace(TPPanelID, TPButtonArray[1], Properties.Resources.constraction36);
                            SetButtonFace(TPPanelID, TPButtonArray[2], Properties.Resources.Uncompleted36);
                            SetButtonFace(TPPanelID, TPButtonArray[3], Properties.Resources.Flat36);
                            SetButtonFace(TPPanelID, TPButtonArray[4], Properties.Resources.Package36);
                            SetButtonFace(TPPanelID, TPButtonArray[5], Properties.Resources.Web36);
                        }
                        if (ImpExpPanelID != 0)
                        {
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[0], Properties.Resources.txt36);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[1], Properties.Resources.xml36);
                            SetButtonFace(ImpExpPanelID, ImpExpButtonArray[2], Properties.Resources.mif36);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Клиент
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientMenuItem_Click(object sender, EventArgs e)
        {
            // sender.ToString() returns the menu item's text, which becomes the list form's
            // caption; the second argument names the table.
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tclient"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Наименования документов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocNameMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tdocname"))
            {
                form.ShowDialog();
            }
        }
        
        /// <summary>
        /// Организации, выдавшие документ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IssueOrganMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tdocissueorgan"))
            {
                form.ShowDialog();
            }
        }
        /// <summary>
        /// Кадастровый инженер
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EngineMenuItem_Click(object sender, EventArgs e)
        {
            // Without a resolved engineer the editor does not open.
            if (PACH.Enginer == null)
            {
                return;
            }
            //передача подключения, заполнение (при выходе устанавливается)
            MSF.ACH = PACH;
            using (FormEngine form = new FormEngine(PACH.Enginer))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Категории и разрешенное использование
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UtilizationMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tutilization_doc"))
            {
                form.ShowDialog();
            }
        }
        
        /// <summary>
        /// Пункты геодезической сети
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeoBasesMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FrmGeoBases form = new FrmGeoBases())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Формулы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulaMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tformula"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Системы координат
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemCoordsMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormSystemCoords form = new FormSystemCoords())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Карты для СГП
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SGPMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tsgp"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Комплект приборов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceKitsMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormDeviceKits form = new FormDeviceKits())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Документы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void documentsMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            using (FormManual form = new FormManual(sender.ToString(), "tdocument"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// СРЗУ на КПТ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void srzuonkptMenuItem_Click(object sender, EventArgs e)
        {
            MSF.ACH = PACH;
            // Uses the tdocument table like Documents, with an extra argument 2.
            using (FormManual form = new FormManual(sender.ToString(), "tdocument", 2))
            {
                form.ShowDialog();
            }
        }


        /// <summary>
        /// Информация о задаче
        /// </summary>
        public void CmInfoTask()
        {
            using (AboutBox1 form = new AboutBox1(AssemblyTitle, AssemblyCopyright))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Заголовок сборки
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // The first title attribute wins when non-empty; otherwise the file name without
                // extension is taken from CodeBase.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (!string.IsNullOrEmpty(titleAttribute.Title))
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Версия сборки
        /// </summary>
        public string AssemblyVersion
        {
            // The constructor copies this into MSF.AssemblyVersion during first setup.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Продукт
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                // Returns an empty string when the attribute is absent.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        /// <summary>
        /// Авторские права
        /// </summary>
        public string AssemblyCopyright
        {
            get
            {
                // Returns an empty string when the attribute is absent.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
    }
}
