using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Пункт геодезической основы (опорный пункт или станция съемки).
    /// </summary>
    public class ClassGeodesic
    {
        /// <summary>Название пункта.</summary>
        public string PName { get; set; }

        /// <summary>Тип пункта (ГГС, ОМС...).</summary>
        public string PType { get; set; }

        /// <summary>Вид пункта.</summary>
        public string PKind { get; set; }

        /// <summary>Класс пункта.</summary>
        public string PKlass { get; set; }

        /// <summary>Координата X.</summary>
        public decimal OrdX { get; set; }

        /// <summary>Координата Y.</summary>
        public decimal OrdY { get; set; }

        /// <summary>Состояние наружного знака (-1 - нет сведений).</summary>
        public int ExternalSign { get; set; }

        /// <summary>Состояние центра (-1 - нет сведений).</summary>
        public int Centre { get; set; }

        /// <summary>Состояние марки (-1 - нет сведений).</summary>
        public int Mark { get; set; }

        /// <summary>Пункт опорной сети.</summary>
        public bool Strong { get; set; }

        /// <summary>Пункт, с которого выполнялась съемка.</summary>
        public bool Survey { get; set; }

        /// <summary>Координаты пункта.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public DOUBLEPOINT Ord
        {
            get { return new DOUBLEPOINT((double)this.OrdX, (double)this.OrdY); }
        }

        /// <summary>
        /// Записывает пункт в справочник пунктов БД: пункт с тем же названием обновляется,
        /// иначе добавляется.
        /// </summary>
        public void UpdateInBase()
        {
            object id = MSF.SelectObj("select ID from tgeodesic where PNAME = :0", this.PName ?? string.Empty);
            if (id != null)
                MSF.ExecNonQuery("update tgeodesic set PTYPE = :0, PKIND = :1, PKLASS = :2, ORDX = :3, ORDY = :4, EXTERNALSIGN = :5, CENTRE = :6, MARK = :7, STRONG = :8, SURVEY = :9 where ID = :10",
                    this.PType, this.PKind, this.PKlass, this.OrdX, this.OrdY, this.ExternalSign, this.Centre, this.Mark, this.Strong, this.Survey, id);
            else
                MSF.SelectSeq("insert into tgeodesic (PNAME, PTYPE, PKIND, PKLASS, ORDX, ORDY, EXTERNALSIGN, CENTRE, MARK, STRONG, SURVEY) values (:0, :1, :2, :3, :4, :5, :6, :7, :8, :9, :10)",
                    this.PName ?? string.Empty, this.PType, this.PKind, this.PKlass, this.OrdX, this.OrdY, this.ExternalSign, this.Centre, this.Mark, this.Strong, this.Survey);
        }
    }
}
