using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.TP
{
    /// <summary>
    /// Технический план ранних версий: исходные участки.
    /// </summary>
    public class ClassTP
    {
        public ClassTP()
        {
            this.Parents = new List<ClassCadastral>();
        }

        /// <summary>Исходные земельные участки.</summary>
        public List<ClassCadastral> Parents { get; set; }

        /// <summary>Исходный участок по кадастровому номеру; null, если его нет.</summary>
        public ClassCadastral GetParentByNumber(string number)
        {
            return this.Parents.Find(p => p.Number == number);
        }
    }

    /// <summary>
    /// Технический план 6 версии (таблица ttp_v06): объекты, исходные участки и геодезическая основа.
    /// </summary>
    public class ClassTP_v06
    {
        public ClassTP_v06()
        {
            this.Objects = new List<ClassOKSDraft>();
            this.Parents = new List<ClassCadastral>();
        }

        /// <summary>GUID плана.</summary>
        public Guid GUID { get; set; }

        /// <summary>Объекты плана.</summary>
        public List<ClassOKSDraft> Objects { get; set; }

        /// <summary>Исходные земельные участки.</summary>
        public List<ClassCadastral> Parents { get; set; }

        /// <summary>Пункты геодезической основы.</summary>
        public List<ClassGeodesic> Geodesics { get; set; }

        /// <summary>Карта геодезической основы.</summary>
        public ClassMap SGP { get; set; }

        [XmlIgnore]
        public bool GeodesicsSpecified
        {
            get { return this.Geodesics != null && this.Geodesics.Count > 0; }
        }

        [XmlIgnore]
        public bool SGPSpecified
        {
            get { return this.SGP != null; }
        }

        /// <summary>Граница какого-либо объекта изменена после сохранения чертежа.</summary>
        [XmlIgnore]
        public bool IsChangeBorder
        {
            get { return this.Objects.Exists(o => o.BorderSpecified && o.Border.IsChange); }
        }

        /// <summary>Исходный участок по кадастровому номеру; null, если его нет.</summary>
        public ClassCadastral GetParentByNumber(string number)
        {
            return this.Parents.Find(p => p.Number == number);
        }

        /// <summary>Сохраняет план в его строку таблицы ttp_v06.</summary>
        public void Save()
        {
            MSF.ExecNonQuery("update ttp_v06 set BODY = :0 where GUID = :1", MSF.SerializeObj2XML(this, false, false), this.GUID.ToString());
        }
    }

    /// <summary>
    /// Акт обследования 3 версии. Хранится в таблице tia_v03 (акт в XML) по своему GUID.
    /// </summary>
    public class ClassInspectionAct_v03
    {
        /// <summary>GUID акта.</summary>
        public Guid GUID { get; set; }

        /// <summary>Номер акта.</summary>
        public string Number { get; set; }

        /// <summary>СНИЛС кадастрового инженера, составившего акт.</summary>
        public string Engine_SNILS { get; set; }

        /// <summary>Сохраняет акт в БД (новая строка или замена строки с тем же GUID).</summary>
        public void Save()
        {
            MSF.ExecNonQuery("replace into tia_v03 (GUID, NUMBER, SNILS, BODY) values (:0, :1, :2, :3)",
                this.GUID.ToString(), this.Number ?? string.Empty, this.Engine_SNILS, MSF.SerializeObj2XML(this, false, false));
        }
    }
}
