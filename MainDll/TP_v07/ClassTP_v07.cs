using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP_v07
{
    /// <summary>
    /// Технический план 7 версии. Хранится в таблице ttp_v07: сам план в XML (BODY)
    /// и его карты (чертеж, схема, СГП, карта геодезической основы) отдельными полями.
    /// </summary>
    public class ClassTP_v07
    {
        private ClassMap draft;

        public ClassTP_v07()
        {
            this.Objects = new List<ClassOKS_v07>();
            this.Parents = new List<ClassCadastral>();
        }

        /// <summary>
        /// Новый план с GUID (семантика 34010 объекта карты).
        /// </summary>
        public ClassTP_v07(Guid guid)
            : this()
        {
            this.GUID = guid;
        }

        /// <summary>GUID плана.</summary>
        public Guid GUID { get; set; }

        /// <summary>Наименование объекта (семантика 9 объекта карты).</summary>
        public string Name { get; set; }

        /// <summary>Кадастровый номер объекта.</summary>
        public string Number { get; set; }

        /// <summary>СНИЛС кадастрового инженера, составившего план.</summary>
        public string Engine_SNILS { get; set; }

        /// <summary>Вид объекта, выбранный при создании плана.</summary>
        public ObjType Type { get; set; }

        /// <summary>Объекты плана.</summary>
        public List<ClassOKS_v07> Objects { get; set; }

        /// <summary>Исходные земельные участки.</summary>
        public List<ClassCadastral> Parents { get; set; }

        /// <summary>Пункты геодезической основы; null, если не заданы.</summary>
        public List<ClassGeodesic> Geodesics { get; set; }

        /// <summary>Отпечаток границ объектов на момент сохранения чертежа.</summary>
        public string DraftSign { get; set; }

        /// <summary>Чертеж. При присвоении запоминается отпечаток границ для IsChangeBorder.</summary>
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

        /// <summary>Карта геодезической основы.</summary>
        [XmlIgnore]
        public ClassMap SGP { get; set; }

        [XmlIgnore]
        public bool DraftSpecified
        {
            get { return this.Draft != null; }
        }

        [XmlIgnore]
        public bool SchemaSpecified
        {
            get { return this.Schema != null; }
        }

        [XmlIgnore]
        public bool GeodesicSpecified
        {
            get { return this.Geodesic != null; }
        }

        [XmlIgnore]
        public bool SGPSpecified
        {
            get { return this.SGP != null; }
        }

        [XmlIgnore]
        public bool ParentsSpecified
        {
            get { return this.Parents.Count > 0; }
        }

        /// <summary>
        /// Текущий кадастровый инженер, если план составлен им (по СНИЛС); иначе null.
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

        /// <summary>Границы объектов плана.</summary>
        [XmlIgnore]
        public ICollection<ClassBorder> ObjectBorders
        {
            get
            {
                List<ClassBorder> borders = new List<ClassBorder>();
                foreach (ClassOKS_v07 obj in this.Objects)
                {
                    if (obj.Border != null)
                        borders.Add(obj.Border);
                }
                return borders;
            }
        }

        /// <summary>Рамка, охватывающая границы объектов.</summary>
        [XmlIgnore]
        public DFrame Frame
        {
            get
            {
                DFrame frame = new DFrame();
                foreach (ClassBorder border in this.ObjectBorders)
                {
                    if (!border.Empty)
                        frame.Unite(border.Frame);
                }
                return frame;
            }
        }

        /// <summary>Границы объектов изменены после сохранения чертежа.</summary>
        [XmlIgnore]
        public bool IsChangeBorder
        {
            get { return this.DraftSpecified && this.DraftSign != this.BorderSign(); }
        }

        /// <summary>Добавляет объект в план.</summary>
        public void AddObject(ClassOKS_v07 obj)
        {
            this.Objects.Add(obj);
        }

        /// <summary>Объект плана по GUID; null, если его нет.</summary>
        public object GetObjectByGuid(Guid guid)
        {
            return this.Objects.Find(o => o.GUID == guid);
        }

        /// <summary>Вид объекта плана по GUID; ObjType.Non, если его нет.</summary>
        public ObjType GetObjTypeByGuid(Guid guid)
        {
            ClassOKS_v07 obj = this.Objects.Find(o => o.GUID == guid);
            return obj == null ? ObjType.Non : obj.Type;
        }

        /// <summary>Исходный участок по кадастровому номеру; null, если его нет.</summary>
        public ClassCadastral GetParentByNumber(string number)
        {
            return this.Parents.Find(p => p.Number == number);
        }

        /// <summary>
        /// Сохраняет план и его карты в БД (новая строка или замена строки с тем же GUID).
        /// </summary>
        public void Save()
        {
            MSF.ExecNonQuery("replace into ttp_v07 (GUID, NAME, SNILS, BODY, DRAFT, SCHEME, GEODESIC, SGP) values (:0, :1, :2, :3, :4, :5, :6, :7)",
                this.GUID.ToString(), this.Name ?? string.Empty, this.Engine_SNILS, MSF.SerializeObj2XML(this, false, false),
                ClassMap.ToXml(this.Draft), ClassMap.ToXml(this.Schema), ClassMap.ToXml(this.Geodesic), ClassMap.ToXml(this.SGP));
        }

        /// <summary>
        /// Читает сохраненный план по GUID; null, если его нет.
        /// </summary>
        /// <param name="guid">GUID плана</param>
        /// <param name="name">наименование объекта на карте; пустое оставляет сохраненное</param>
        public static ClassTP_v07 Create(Guid guid, string name)
        {
            object[] cols = MSF.SelectColums("select BODY, DRAFT, SCHEME, GEODESIC, SGP from ttp_v07 where GUID = :0", guid.ToString());
            if (cols == null)
                return null;
            ClassTP_v07 tp = MSF.DeserializeXML2Obj(MSF.ConvertToBytes(cols[0]), typeof(ClassTP_v07), false, false) as ClassTP_v07;
            if (tp == null)
                return null;
            string sign = tp.DraftSign;
            tp.Draft = ClassMap.FromXml(cols[1]);
            tp.DraftSign = sign;
            tp.Schema = ClassMap.FromXml(cols[2]);
            tp.Geodesic = ClassMap.FromXml(cols[3]);
            tp.SGP = ClassMap.FromXml(cols[4]);
            if (!string.IsNullOrEmpty(name))
                tp.Name = name;
            return tp;
        }

        /// <summary>
        /// Закрывает план: при save сохраняет его, затем обнуляет ссылку.
        /// </summary>
        public static void Close(ref ClassTP_v07 tp, bool save = false)
        {
            if (tp != null && save)
                tp.Save();
            tp = null;
        }

        // Отпечаток координат всех точек границ объектов.
        private string BorderSign()
        {
            return ClassBorder.Sign(this.ObjectBorders);
        }

    }

    /// <summary>
    /// Технические планы 7 версии, сохраненные в БД.
    /// </summary>
    public static class ClassSaveTPs_v07
    {
        /// <summary>Есть ли в БД технический план 7 версии с этим GUID.</summary>
        public static bool Exists(Guid tpGuid)
        {
            return MSF.SelectObj("select GUID from ttp_v07 where GUID = :0", tpGuid.ToString()) != null;
        }
    }
}
