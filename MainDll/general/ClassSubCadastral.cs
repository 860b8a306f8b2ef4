namespace MainDll.general
{
    /// <summary>
    /// Часть кадастрового участка ("номер/n").
    /// </summary>
    public class ClassSubCadastral
    {
        /// <summary>Для чтения из XML.</summary>
        public ClassSubCadastral()
        {
        }

        public ClassSubCadastral(ClassCadastral parent, int number, ClassBorder border)
        {
            ParentNumber = parent.Number;
            Number = number;
            Border = border;
        }

        /// <summary>Кадастровый номер участка, которому принадлежит часть.</summary>
        public string ParentNumber { get; set; }

        /// <summary>Учётный номер части.</summary>
        public int Number { get; set; }

        /// <summary>Полный номер части: "кадастровый номер/n".</summary>
        public string FullNumber
        {
            get { return string.Format("{0}/{1}", ParentNumber, Number); }
        }

        /// <summary>Граница части.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Наносит часть на карту с подписью её номера.</summary>
        public void DraftFromPlane()
        {
            ClassCadastral.Draft(Border, FullNumber, true);
        }
    }
}
