using System.Collections.Generic;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP
{
    /// <summary>
    /// Объект технического плана 6 версии с его чертежом, схемой и схемой геодезических построений.
    /// </summary>
    public class ClassOKSDraft
    {
        public ClassOKSDraft()
        {
            this.ParentCadastralNumbers = new List<string>();
        }

        /// <summary>План, которому принадлежит объект.</summary>
        [XmlIgnore]
        public ClassTP_v06 Parent { get; set; }

        /// <summary>Граница объекта.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Кадастровые номера участков, на которых расположен объект.</summary>
        public List<string> ParentCadastralNumbers { get; set; }

        /// <summary>Чертеж.</summary>
        public ClassMap Draft { get; set; }

        /// <summary>Схема расположения.</summary>
        public ClassMap Schema { get; set; }

        /// <summary>Схема геодезических построений.</summary>
        public ClassMap Geodesic { get; set; }

        [XmlIgnore]
        public bool BorderSpecified
        {
            get { return this.Border != null && !this.Border.Empty; }
        }

        [XmlIgnore]
        public bool ParentCadastralNumbersSpecified
        {
            get { return this.ParentCadastralNumbers.Count > 0; }
        }

        [XmlIgnore]
        public bool DraftSpecified
        {
            get { return this.Draft != null; }
        }

        /// <summary>Рамка границы объекта.</summary>
        [XmlIgnore]
        public DFrame Frame
        {
            get { return this.BorderSpecified ? this.Border.Frame : new DFrame(); }
        }

        /// <summary>
        /// Записывает в точки границы номера и типы, вычисленные для чертежа.
        /// </summary>
        public void SetPointType(Dictionary<DOUBLEPOINT, PointDraft> pointNT)
        {
            if (this.BorderSpecified)
                DraftTP.SetPoints(this.Border, pointNT);
        }
    }
}
