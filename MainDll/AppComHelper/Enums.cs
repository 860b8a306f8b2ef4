namespace AppComHelper
{
    /// <summary>
    /// Тип объекта (документа, слоя КПТ, объекта техплана). Приводится к int и обратно;
    /// -1 означает «не задан». Имена одного смысла, записанные по-разному, имеют одно значение.
    /// </summary>
    public enum ObjType
    {
        /// <summary>Тип не выбран</summary>
        Non = 0,
        Unknown = Non,

        // * объекты КПТ (MPLF.GetExcode) *
        BOUNDARY = 1,
        PARCEL = 2,
        Parcel = PARCEL,
        KV = 3,
        ZZ = 4,
        CONTOURS_EL = 5,
        CONTOURS_LESH = 6,
        CONTOURS_LANDS = 7,
        OTHER = 8,
        SUBJECT = 9,
        POINT_NEW = 10,
        GP_OMS = 11,
        SP_OMS = 12,
        OGRAN_ZONE = 13,
        CADASTRAL_ENGINEERS = 14,
        WORK_PLAN = 15,
        REQUEST = 16,
        CONTOURS_FIRE = 17,
        POINT_SEARCH = 18,
        ZONE_PZZ = 19,
        IDENT_PRED = 20,

        // * объекты карты и документов *
        ParcelSub = 30,
        SubParcel = ParcelSub,
        ChildObjectParcel = 31,
        CommonParcel = 32,
        Zone = 33,
        ZoneSub = 34,
        SpatialData = 35,
        /// <summary>Исходный (кадастровый) участок, семантика 32900</summary>
        Source = 36,
        CadastralNumberOKS = Source,
        SourceSub = 37,
        SUBCARDASTRAL = SourceSub,
        Point = 38,
        Line = 39,
        spcel = 40,

        // * объекты технического плана *
        /// <summary>Здание</summary>
        OKS = 50,
        Building = OKS,
        /// <summary>Сооружение</summary>
        SOO = 51,
        Construction = SOO,
        /// <summary>Объект незавершенного строительства</summary>
        OKN = 52,
        Uncompleted = OKN,
        // The map side names the three kinds of objects of a technical plan so as well.
        ConstructionProject = OKN,
        ExistingBuilding = SOO,
        RealtyOKS = OKS,
        BoundaryOfObjectRealty = 56,
        spenk = 57
    }

    /// <summary>
    /// Тип контура: внешний (линия), одиночный (точка), внутренний (площадь).
    /// </summary>
    public enum ContourType
    {
        External = 0,
        Edge = External,
        Line = External,
        Single = 1,
        Node = Single,
        Point = Single,
        Internal = 2,
        Mass = Internal,
        Square = Internal
    }

    /// <summary>
    /// Категория/Тип/Вид землепользования контура.
    /// </summary>
    public enum LandType
    {
        /// <summary>Не определено ((LandType)(-1) у вызывающих)</summary>
        Unknown = -1,
        None = 0,
        Type = 1,
        Kind = 2
    }

    /// <summary>
    /// Состояние контура в документе.
    /// </summary>
    public enum ContourStatus
    {
        /// <summary>Не задано</summary>
        None = 0,
        /// <summary>Существующий контур, взятый с карты</summary>
        Exist = 1
    }

    /// <summary>
    /// Тип точки чертежа.
    /// </summary>
    public enum PointType
    {
        /// <summary>Существующая точка (знак 40102002)</summary>
        Exist = 0,
        V = Exist,
        УДАЛИТЬ = Exist,
        /// <summary>Проектная точка (знак 40102001)</summary>
        Projected = 1,
        P = Projected,
        НОВЫЙ = Projected,
        /// <summary>Измененная точка</summary>
        Change = 2,
        G = Change,
        УДАЛИТЬЧЕРЕЗ = Change,
        OLD = 3,
        New = 4,
        Changed = 5,
        cPoint = 6,
        defPoint = 7,
        addPoint = 8
    }

    /// <summary>
    /// Тип части границы на чертеже.
    /// </summary>
    public enum EdgeType
    {
        /// <summary>Сплошная, не рисуется</summary>
        Solid = 0,
        SPZ = Solid,
        БАЙПА = Solid,
        /// <summary>Существующая граница (40103002)</summary>
        Exist = 1,
        Граница_ТЗ = Exist,
        НОВЫЙ = Exist,
        /// <summary>Проектная граница (40103001)</summary>
        Projected = 2,
        Граница_ЗУ = Projected,
        УДАЛИТЬ = Projected,
        AxisRoad = 3,
        BorderRoad = 4,
        ProjAxisRoad = 5,
        ProjBorderRoad = 6,
        Defect = 7,
        UntoughtEdge = 8,
        New = 9,
        Point = 10,
        none = 11,
        refKV = 12,
        refZone = 13,
        existParcel = 14,
        applied = 15,
        orBorder = 16,
        RiverOrSea = 17
    }

    /// <summary>
    /// Тип подписи чертежа.
    /// </summary>
    public enum ExistenceType
    {
        /// <summary>Подпись земельного участка (40105002)</summary>
        Exist = 0,
        Земельный_участок = Exist,
        УДАЛИТЬ = Exist,
        /// <summary>Подпись пункта ГГС или МГС (40105001)</summary>
        Projected = 1,
        Пункт_ГГС_или_МГС = Projected,
        НОВЫЙ = Projected,
        PERMANENT = 2,
        REMOVABLE = 3,
        TERRITORY = 4,
        light = 5,
        aerial = 6
    }

    /// <summary>
    /// Режим работы (текущий документ) и вид панели чертежей.
    /// </summary>
    public enum VP
    {
        /// <summary>Межевой план</summary>
        MAP = 0,
        MP = MAP,
        MP_OKS = MAP,
        _800 = MAP,
        /// <summary>Технический план</summary>
        TP = 1,
        TP_CS = TP,
        _700 = TP,
        TEXTVISIBLE = TP,
        KPT = TP,
        /// <summary>Зона, зона и территория, публичный сервитут</summary>
        OKS = 2,
        KPZ = OKS,
        ВсегдаЧЧПоВопросам = OKS,
        /// <summary>Набор зон (карта-план)</summary>
        Zones = 3,
        ZP = Zones,
        ВопросыЧЧ_МММ = Zones
    }

    /// <summary>
    /// Тип зоны.
    /// </summary>
    public enum ZoneType
    {
        ЗОУИТ = 1, // зона с особыми условиями использования территории
        Non = 0
    }

    /// <summary>
    /// Тип семантики объекта. Положительное значение — код семантики карты; NONE и
    /// CADASTRAL_NUMBER_CODE дают код подписи 9; прочие отрицательные и нулевые на карту не пишутся.
    /// </summary>
    public enum SemanticType
    {
        /// <summary>Значение подписи (код 9)</summary>
        NONE = -1,
        None = NONE,
        UEGRN32 = NONE,
        undefined = NONE,
        CKOU_OU = NONE,
        /// <summary>Кадастровый номер, подписываемый у точки (код 9)</summary>
        CADASTRAL_NUMBER_CODE = -3,
        /// <summary>Тип объекта (ObjType), на карту не пишется</summary>
        OBJECT_TYPE = 0,
        Type = OBJECT_TYPE,
        obj_species = OBJECT_TYPE,
        gObjType = OBJECT_TYPE,
        LAYER = OBJECT_TYPE,
        /// <summary>Номер кадастрового квартала, на карту не пишется</summary>
        CADASTRAL_QUARTER = -2,
        /// <summary>Инвентарный (условный) номер; подписывается на чертеже</summary>
        INVENTORY_NUMBER = 32900,
        constNumber = INVENTORY_NUMBER,
        CADNUMBER = INVENTORY_NUMBER,
        SKGUID = 32900,
        NUMBER_INDATASET_REGISTRATION = 34002,
        UNDERSIGN = 34002,
        OBJECT = 34002,
        Part = 34001,
        ReferenceParcelGUID = 34005,
        ReferenceParcelSubGUID = 34006,
        ObjectGUID = 34007,
        gContourGUID = ObjectGUID,
        ZONEGUID = 34008,
        PARCELGUID = 34009,
        ParcelID = 34300,
        TITLE_LINK = 32803
    }

    /// <summary>
    /// Коды семантик объектов карты.
    /// </summary>
    public enum IDS
    {
        CadastralBlock = 34100,
        CadastralNumber = 32900,
        CategoryParcelKPT = 32901,
        Area = 32902,
        MagistralArea = 32903,
        KadastrNumberOKS = 32904,
        Number = 32905,
        CadastralObject = 34005,
        CadastralObjectPart = 34006,
        CadastralBound = 34007,
        TP_GUID = 34010,
        MP_GUID = 34011,
        KP_GUID = 34012,
        Zone_KP = 34301,
        GroupBordersZone = 34001,
        IndexInGroupBorderZone = 34002
    }

    /// <summary>
    /// Коды семантик пунктов геодезической основы (классификатор СГП).
    /// </summary>
    public enum SemanticCode
    {
        EXSIGN = 34401,
        CENTRE = 34402,
        MARK = 34403,
        ISSTRONG = 34404,
        PNAME = 34405,
        PTYPE = 34406,
        PKIND = 34407,
        PKLASS = 34408
    }

    /// <summary>
    /// Вид земельного участка из КПТ.
    /// </summary>
    public enum ParcelType
    {
        SingleContour = 0,
        MultiContour = 1,
        FootPrint = 2,
        Clarify = 3
    }

    /// <summary>
    /// Направление обхода полигона.
    /// </summary>
    public enum DIRECTION
    {
        CLOCKWISE = 0,
        COUNTERCLOCKWISE = 1
    }
}
