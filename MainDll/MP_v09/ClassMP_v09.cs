using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.MP_v09
{
    /// <summary>
    /// Вид кадастровых работ межевого плана.
    /// </summary>
    public enum WorkTypeMP
    {
        /// <summary>Выдел</summary>
        ALLOCATION = 0,
        /// <summary>Объединение</summary>
        MERGE,
        /// <summary>Раздел</summary>
        SPLIT,
        /// <summary>Раздел с сохранением исходного участка в измененных границах</summary>
        DIVIDED,
        // Образование по формам 4, 7, 21, 22: условный номер участка пишется с кадастровым кварталом.
        Form4,
        Form7,
        Form21,
        Form22
    }

    /// <summary>
    /// Состояние участка в межевом плане.
    /// </summary>
    public enum MPObjectState
    {
        /// <summary>Образуемый</summary>
        New = 0,
        /// <summary>Изменяемый (уточняемый)</summary>
        Changed
    }

    /// <summary>
    /// Межевой план (версия 09). Хранится в БД (таблица tmp9, с картами) по своему GUID.
    /// </summary>
    public class ClassMP_v09
    {
        private ClassMap draft;

        /// <summary>
        /// Новый межевой план с новым GUID.
        /// </summary>
        public ClassMP_v09()
        {
            this.GUID = Guid.NewGuid();
            this.Parcels = new List<ClassParcel_v09>();
            this.Cadastrals = new List<ClassCadastral>();
        }

        /// <summary>GUID плана.</summary>
        public Guid GUID { get; set; }

        /// <summary>Номер (название) плана.</summary>
        public string Number { get; set; }

        /// <summary>СНИЛС кадастрового инженера, выполняющего план.</summary>
        public string Engine_SNILS { get; set; }

        /// <summary>Вид кадастровых работ.</summary>
        public WorkTypeMP WT { get; set; }

        /// <summary>Участки плана.</summary>
        public List<ClassParcel_v09> Parcels { get; set; }

        /// <summary>Исходные и смежные кадастровые участки.</summary>
        public List<ClassCadastral> Cadastrals { get; set; }

        /// <summary>Пункты геодезической основы (может быть null).</summary>
        public List<ClassGeodesic> Geodesics { get; set; }

        /// <summary>Отпечаток границ участков на момент присвоения чертежа (для isChange).</summary>
        public string DraftSign { get; set; }

        /// <summary>
        /// Текущий кадастровый инженер (MSF.ACH.Enginer), если план выполнен им (совпадает СНИЛС);
        /// иначе null.
        /// </summary>
        [XmlIgnore]
        public ClassEngine Engine
        {
            get
            {
                ClassEngine engine = MSF.ACH == null ? null : MSF.ACH.Enginer;
                if (engine == null || string.IsNullOrEmpty(this.Engine_SNILS) || engine.ShotSnils != this.Engine_SNILS)
                    return null;
                return engine;
            }
        }

        /// <summary>Чертеж. При присвоении запоминается состояние границ для isChange.</summary>
        [XmlIgnore]
        public ClassMap Draft
        {
            get { return this.draft; }
            set
            {
                this.draft = value;
                this.DraftSign = value == null ? null : this.BorderSign();
            }
        }

        /// <summary>Схема расположения.</summary>
        [XmlIgnore]
        public ClassMap Schema { get; set; }

        /// <summary>Схема геодезических построений.</summary>
        [XmlIgnore]
        public ClassMap Geodesic { get; set; }

        /// <summary>Чертеж перераспределения.</summary>
        [XmlIgnore]
        public ClassMap Redistribution { get; set; }

        /// <summary>Схема расположения участков на КПТ.</summary>
        [XmlIgnore]
        public ClassMap SRZUonKPT { get; set; }

        /// <summary>Карта для СГП.</summary>
        [XmlIgnore]
        public ClassMap SGP { get; set; }

        /// <summary>Карта для СГП задана.</summary>
        [XmlIgnore]
        public bool SGPSpecified
        {
            get { return this.SGP != null && !this.SGP.Empty; }
        }

        /// <summary>Границы участков изменились после сохранения чертежа.</summary>
        [XmlIgnore]
        public bool isChange
        {
            get { return this.DraftSign != this.BorderSign(); }
        }

        /// <summary>Общая рамка участков, частей и кадастровых участков плана.</summary>
        [XmlIgnore]
        public DFrame Frame
        {
            get
            {
                DFrame frame = new DFrame();
                foreach (ClassParcel_v09 p in this.Parcels)
                {
                    if (p.BorderSpecified)
                        frame.Unite(p.Border.Frame);
                    foreach (ClassSubParcel_v09 s in p.SubParcels)
                        if (s.BorderSpecified)
                            frame.Unite(s.Border.Frame);
                }
                foreach (ClassCadastral c in this.Cadastrals)
                    if (c.Border != null && !c.Border.Empty)
                        frame.Unite(c.Border.Frame);
                return frame;
            }
        }

        /// <summary>Есть ли в плане участок с этим GUID.</summary>
        public bool ParcelContains(Guid g)
        {
            return this.GetParcelByGuid(g) != null;
        }

        /// <summary>Участок по GUID или null.</summary>
        public ClassParcel_v09 GetParcelByGuid(Guid g)
        {
            return this.Parcels.FirstOrDefault(p => p.GUID == g);
        }

        /// <summary>Участки в заданном состоянии.</summary>
        public ClassParcel_v09[] GetParcels(MPObjectState state)
        {
            return this.Parcels.Where(p => p.State == state).ToArray();
        }

        /// <summary>Кадастровый участок по номеру или null.</summary>
        public ClassCadastral GetCadastralByNumber(string number)
        {
            return this.Cadastrals.FirstOrDefault(c => c.Number == number);
        }

        /// <summary>
        /// Восстанавливает ссылки участков на план и частей на участки.
        /// </summary>
        public void UpdateParent()
        {
            foreach (ClassParcel_v09 p in this.Parcels)
            {
                p.MP = this;
                foreach (ClassSubParcel_v09 s in p.SubParcels)
                    s.Parcel = p;
            }
        }

        /// <summary>
        /// Переносит в точки границ участков и частей номера и типы, вычисленные при построении
        /// чертежа.
        /// </summary>
        public void SetPointType(Dictionary<DOUBLEPOINT, PointDraft> pointNT)
        {
            foreach (ClassBorder b in this.Borders())
                MainDll.TP.DraftTP.SetPoints(b, pointNT);
        }

        /// <summary>
        /// Сохраняет план и его карты в БД (новая строка или замена строки с тем же GUID).
        /// </summary>
        public void Save()
        {
            MSF.ExecNonQuery("replace into tmp9 (GUID, NAME, SNILS, BODY, DRAFT, SCHEMA_MAP, GEODESIC, REDISTRIBUTION, SRZUONKPT, SGP) values (:0, :1, :2, :3, :4, :5, :6, :7, :8, :9)",
                this.GUID.ToString(), this.Number, this.Engine_SNILS, MSF.SerializeObj2XML(this, false, false),
                ClassMap.ToXml(this.Draft), ClassMap.ToXml(this.Schema), ClassMap.ToXml(this.Geodesic), ClassMap.ToXml(this.Redistribution), ClassMap.ToXml(this.SRZUonKPT), ClassMap.ToXml(this.SGP));
        }

        /// <summary>
        /// Загружает сохраненный план с его картами по GUID (null, если его нет). name становится
        /// номером плана, если номер не задан.
        /// </summary>
        public static ClassMP_v09 Create(Guid guid, string name)
        {
            object[] cols = MSF.SelectColums("select BODY, DRAFT, SCHEMA_MAP, GEODESIC, REDISTRIBUTION, SRZUONKPT, SGP from tmp9 where GUID = :0", guid.ToString());
            if (cols == null)
                return null;
            ClassMP_v09 mp = MSF.DeserializeXML2Obj(MSF.ConvertToBytes(cols[0]), typeof(ClassMP_v09), false, false) as ClassMP_v09;
            if (mp == null)
                return null;
            string sign = mp.DraftSign;
            mp.Draft = ClassMap.FromXml(cols[1]);
            mp.DraftSign = sign;
            mp.Schema = ClassMap.FromXml(cols[2]);
            mp.Geodesic = ClassMap.FromXml(cols[3]);
            mp.Redistribution = ClassMap.FromXml(cols[4]);
            mp.SRZUonKPT = ClassMap.FromXml(cols[5]);
            mp.SGP = ClassMap.FromXml(cols[6]);
            if (string.IsNullOrEmpty(mp.Number))
                mp.Number = name;
            mp.UpdateParent();
            return mp;
        }

        /// <summary>
        /// Закрывает план: при save сохраняет его, затем обнуляет ссылку.
        /// </summary>
        public static void Close(ref ClassMP_v09 mp, bool save)
        {
            if (mp != null && save)
                mp.Save();
            mp = null;
        }

        private IEnumerable<ClassBorder> Borders()
        {
            foreach (ClassParcel_v09 p in this.Parcels)
            {
                if (p.BorderSpecified)
                    yield return p.Border;
                foreach (ClassSubParcel_v09 s in p.SubParcels)
                    if (s.BorderSpecified)
                        yield return s.Border;
            }
        }

        // Отпечаток координат всех точек границ участков и частей.
        private string BorderSign()
        {
            return ClassBorder.Sign(this.Borders());
        }
    }

    /// <summary>
    /// Сохраненные межевые планы 09 версии.
    /// </summary>
    public static class ClassSaveMPs_v09
    {
        /// <summary>Есть ли в БД межевой план с этим GUID.</summary>
        public static bool Exists(Guid guid)
        {
            return MSF.SelectObj("select ID from tmp9 where GUID = :0", guid.ToString()) != null;
        }
    }
}
