using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.MP_v09
{
    /// <summary>
    /// Земельный участок межевого плана.
    /// </summary>
    public class ClassParcel_v09
    {
        /// <summary>Для загрузки из XML.</summary>
        public ClassParcel_v09()
        {
            this.Border = new ClassBorder();
            this.SubParcels = new List<ClassSubParcel_v09>();
            this.PrevWithRedistributes = new List<ClassPrevWithRedistribute_v09>();
        }

        /// <summary>
        /// Новый (образуемый) участок плана mp с GUID guid.
        /// </summary>
        public ClassParcel_v09(ClassMP_v09 mp, Guid guid) : this()
        {
            this.MP = mp;
            this.GUID = guid;
        }

        /// <summary>GUID участка (он же семантика объекта карты).</summary>
        public Guid GUID { get; set; }

        /// <summary>Межевой план участка.</summary>
        [XmlIgnore]
        public ClassMP_v09 MP { get; set; }

        /// <summary>Состояние участка.</summary>
        public MPObjectState State { get; set; }

        /// <summary>Обозначение участка (например «:ЗУ1»).</summary>
        public string Definition { get; set; }

        /// <summary>Кадастровый квартал.</summary>
        public string CadastralBlock { get; set; }

        /// <summary>Площадь, кв. м.</summary>
        public int Area { get; set; }

        /// <summary>Граница участка.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Граница задана (не пуста).</summary>
        [XmlIgnore]
        public bool BorderSpecified
        {
            get { return this.Border != null && !this.Border.Empty; }
        }

        /// <summary>Части участка.</summary>
        public List<ClassSubParcel_v09> SubParcels { get; set; }

        /// <summary>Исходные участки, из которых при перераспределении включены части.</summary>
        public List<ClassPrevWithRedistribute_v09> PrevWithRedistributes { get; set; }

        /// <summary>Есть ли часть с этим GUID.</summary>
        public bool SubParcelContains(Guid g)
        {
            return this.GetSubByGuid(g) != null;
        }

        /// <summary>Часть по GUID или null.</summary>
        public ClassSubParcel_v09 GetSubByGuid(Guid g)
        {
            return this.SubParcels.FirstOrDefault(s => s.GUID == g);
        }
    }

    /// <summary>
    /// Часть земельного участка.
    /// </summary>
    public class ClassSubParcel_v09
    {
        /// <summary>Для загрузки из XML.</summary>
        public ClassSubParcel_v09()
        {
            this.Border = new ClassBorder();
        }

        /// <summary>
        /// Новая часть участка parcel с GUID guid.
        /// </summary>
        public ClassSubParcel_v09(ClassParcel_v09 parcel, Guid guid) : this()
        {
            this.Parcel = parcel;
            this.GUID = guid;
        }

        /// <summary>GUID части.</summary>
        public Guid GUID { get; set; }

        /// <summary>Участок, которому принадлежит часть.</summary>
        [XmlIgnore]
        public ClassParcel_v09 Parcel { get; set; }

        /// <summary>Обозначение части (например «чзу1»).</summary>
        public string Definition { get; set; }

        /// <summary>Полное обозначение: обозначение участка/обозначение части.</summary>
        [XmlIgnore]
        public string FullDefinition
        {
            get { return this.Parcel == null ? this.Definition : this.Parcel.Definition + "/" + this.Definition; }
        }

        /// <summary>Площадь, кв. м.</summary>
        public int Area { get; set; }

        /// <summary>Граница части.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Граница задана (не пуста).</summary>
        [XmlIgnore]
        public bool BorderSpecified
        {
            get { return this.Border != null && !this.Border.Empty; }
        }
    }

    /// <summary>
    /// Исходный участок, части которого включены в участок при перераспределении.
    /// </summary>
    public class ClassPrevWithRedistribute_v09
    {
        public ClassPrevWithRedistribute_v09()
        {
            this.IncludedParts = new List<ClassIncludedPart_v09>();
        }

        /// <summary>Включенные части.</summary>
        public List<ClassIncludedPart_v09> IncludedParts { get; set; }
    }

    /// <summary>
    /// Включенная часть исходного участка.
    /// </summary>
    public class ClassIncludedPart_v09
    {
        /// <summary>Обозначение части.</summary>
        public string Definition { get; set; }

        /// <summary>Место подписи обозначения на чертеже.</summary>
        public DOUBLEPOINT Centre { get; set; }
    }
}
