// Stand-in for the GIS host: the host's enums and structs that the plug-in passes to MapAccess.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Формат хранения метрики объекта.
    /// </summary>
    public enum KIND
    {
        IDDOUBLE2 = 0x7FFC7FFC,
        IDFLOAT2 = 0x7FFD7FFD
    }

    /// <summary>
    /// Порядок поиска: первый объект или следующий.
    /// </summary>
    public enum SEEKTYPE
    {
        FIRST = 0,
        NEXT = 4
    }

    /// <summary>
    /// Локализация объекта; ALL - все локализации (и «не задана»).
    /// </summary>
    public enum OBJLOCAL
    {
        ALL = -1,
        LINE = 0,
        SQUARE = 1,
        POINT = 2,
        TITLE = 3
    }

    /// <summary>
    /// Условие на семантику в контексте поиска и связь условий.
    /// CMBAD - семантики с этим кодом у объекта нет; CMEQUAL - значение равно (допускает '*');
    /// CMAND - все условия должны выполняться (без связи достаточно одного).
    /// </summary>
    public enum SemHow
    {
        CMBAD = 0,
        CMEQUAL = 2,
        CMAND = 32
    }

    /// <summary>
    /// Слои карты, которые ищет модуль.
    /// </summary>
    public enum LAYERTYPE
    {
        Source,
        Parcel,
        SubParcel,
        OKS,
        Zone
    }

    /// <summary>
    /// Система координат точки: PLANE - прямоугольные координаты на местности (метры).
    /// </summary>
    public enum PPLACE
    {
        PLANE = 3
    }

    /// <summary>
    /// Выравнивание текста подписи.
    /// </summary>
    public enum FA
    {
        START = 0,
        CENTER = 6,
        MIDDLE = 4120
    }

    /// <summary>
    /// Тип создаваемой карты.
    /// </summary>
    public enum MAPTYPE
    {
        LARGESCALE = 16
    }

    /// <summary>
    /// Параметры создания пользовательской карты (mapCreateAndAppendSite).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CREATESITE
    {
        public int Length;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string MapName;
        public MAPTYPE MapType;
        public int MaterialProjection;
        public int Scale;
        public double FirstMainParallel;
        public double SecondMainParallel;
        public double AxisMeridian;
        public double MainPointParallel;
    }

    /// <summary>
    /// Вызовы окна документа хоста.
    /// </summary>
    public static class ImpClass
    {
        /// <summary>
        /// Показать точку карты в центре окна документа; screenPt - её положение в окне (пиксели).
        /// </summary>
        public static int panViewMapPoint(IntPtr hMapDoc, ref DOUBLEPOINT point, ref Point screenPt)
        {
            MapWindow window = MapWindow.FromDoc(hMapDoc);
            window.Centre = point;
            screenPt = window.ToScreen(point);
            window.UpdateWindow();
            return 1;
        }
    }
}
