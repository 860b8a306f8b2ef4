namespace MainDll.general
{
    /// <summary>
    /// Объект капитального строительства из выписки ГКН (здание, сооружение, ОНС).
    /// </summary>
    public class ClassSourceOKS
    {
        public ClassSourceOKS(string number, ClassBorder border)
        {
            Number = number;
            Border = border;
        }

        /// <summary>Кадастровый номер.</summary>
        public string Number { get; private set; }

        /// <summary>Контуры объекта.</summary>
        public ClassBorder Border { get; private set; }

        /// <summary>Наносит объект на карту; draftDef - подписать номер.</summary>
        public void DraftFromPlane(bool draftDef)
        {
            ClassCadastral.Draft(Border, Number, draftDef);
        }
    }
}
