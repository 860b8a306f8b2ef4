using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP_v07
{
    /// <summary>
    /// Объект технического плана 7 версии (здание, сооружение, ОНС, ЕНК).
    /// </summary>
    [XmlInclude(typeof(ClassBuilding_v07))]
    [XmlInclude(typeof(ClassConstruction_v07))]
    [XmlInclude(typeof(ClassUncompleted_v07))]
    [XmlInclude(typeof(ClassENK_v07))]
    public abstract class ClassOKS_v07
    {
        protected ClassOKS_v07()
        {
        }

        /// <summary>
        /// Объект с GUID контура на карте (семантика 34005 объекта карты).
        /// </summary>
        protected ClassOKS_v07(Guid contourGuid)
        {
            this.GUID = contourGuid;
        }

        /// <summary>GUID объекта: им помечены объекты карты (семантика CadastralObject).</summary>
        public Guid GUID { get; set; }

        /// <summary>Вид объекта.</summary>
        [XmlIgnore]
        public abstract ObjType Type { get; }

        /// <summary>Граница (контур) объекта; у ЕНК нет.</summary>
        public ClassBorder Border { get; set; }
    }

    /// <summary>
    /// Часть объекта технического плана.
    /// </summary>
    public class ClassSubProperty_v07
    {
        public ClassSubProperty_v07()
        {
            this.Border = new ClassBorder();
        }

        /// <summary>GUID части.</summary>
        public Guid GUID { get; set; }

        /// <summary>Граница части.</summary>
        public ClassBorder Border { get; set; }
    }

    /// <summary>
    /// Здание.
    /// </summary>
    public class ClassBuilding_v07 : ClassOKS_v07
    {
        public ClassBuilding_v07()
        {
            this.SubProperties = new List<ClassSubProperty_v07>();
        }

        public ClassBuilding_v07(Guid contourGuid)
            : base(contourGuid)
        {
            this.SubProperties = new List<ClassSubProperty_v07>();
        }

        public override ObjType Type
        {
            get { return ObjType.Building; }
        }

        /// <summary>Части здания.</summary>
        public List<ClassSubProperty_v07> SubProperties { get; set; }

        /// <summary>Часть по GUID; null, если её нет.</summary>
        public ClassSubProperty_v07 GetSubByGuid(Guid guid)
        {
            return this.SubProperties.Find(s => s.GUID == guid);
        }
    }

    /// <summary>
    /// Сооружение.
    /// </summary>
    public class ClassConstruction_v07 : ClassOKS_v07
    {
        public ClassConstruction_v07()
        {
            this.SubProperties = new List<ClassSubProperty_v07>();
        }

        public ClassConstruction_v07(Guid contourGuid)
            : base(contourGuid)
        {
            this.SubProperties = new List<ClassSubProperty_v07>();
        }

        public override ObjType Type
        {
            get { return ObjType.Construction; }
        }

        /// <summary>Части сооружения.</summary>
        public List<ClassSubProperty_v07> SubProperties { get; set; }

        /// <summary>Часть по GUID; null, если её нет.</summary>
        public ClassSubProperty_v07 GetSubByGuid(Guid guid)
        {
            return this.SubProperties.Find(s => s.GUID == guid);
        }
    }

    /// <summary>
    /// Объект незавершенного строительства.
    /// </summary>
    public class ClassUncompleted_v07 : ClassOKS_v07
    {
        public ClassUncompleted_v07()
        {
        }

        public ClassUncompleted_v07(Guid contourGuid)
            : base(contourGuid)
        {
        }

        public override ObjType Type
        {
            get { return ObjType.Uncompleted; }
        }
    }

    /// <summary>
    /// Единый недвижимый комплекс: объекты со своими техническими планами.
    /// </summary>
    public class ClassENK_v07 : ClassOKS_v07
    {
        public ClassENK_v07()
        {
            this.ObjectsENK = new List<ClassENKObject>();
        }

        public override ObjType Type
        {
            get { return ObjType.spenk; }
        }

        /// <summary>Объекты комплекса.</summary>
        public List<ClassENKObject> ObjectsENK { get; set; }
    }

    /// <summary>
    /// Объект ЕНК: ссылка на технический план объекта.
    /// </summary>
    public class ClassENKObject
    {
        private ClassTP_v07 tp;

        /// <summary>GUID технического плана объекта.</summary>
        public Guid TP_GUID { get; set; }

        /// <summary>Технический план объекта; читается из БД при первом обращении.</summary>
        [XmlIgnore]
        public ClassTP_v07 TP_v07
        {
            get
            {
                if (this.tp == null)
                    this.tp = ClassTP_v07.Create(this.TP_GUID, null);
                return this.tp;
            }
        }
    }
}
