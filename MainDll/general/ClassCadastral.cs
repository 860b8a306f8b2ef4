using System.Collections.Generic;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Кадастровый участок (из карты или из выписки ГКН).
    /// </summary>
    public class ClassCadastral
    {
        /// <summary>Для чтения из XML (участки хранятся в планах).</summary>
        public ClassCadastral()
        {
            SubCadastrals = new List<ClassSubCadastral>();
        }

        public ClassCadastral(ParcelType type, string number, ClassBorder border)
            : this()
        {
            Type = type;
            Number = number;
            Border = border;
        }

        /// <summary>Вид участка.</summary>
        public ParcelType Type { get; set; }

        /// <summary>Кадастровый номер.</summary>
        public string Number { get; set; }

        /// <summary>Площадь, кв. м.</summary>
        public int Area { get; set; }

        /// <summary>Граница участка.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Документ (выписка), из которого прочитан участок; пусто для участков с карты.</summary>
        public string Document { get; set; }

        public bool DocumentSpecified
        {
            get { return !string.IsNullOrEmpty(Document); }
        }

        /// <summary>Многоконтурный участок.</summary>
        public bool IsMulty
        {
            get { return Type == ParcelType.MultiContour; }
        }

        /// <summary>Контуры границы.</summary>
        public IEnumerable<ClassContour> Contours
        {
            get { return Border.Contours; }
        }

        /// <summary>Части участка.</summary>
        public List<ClassSubCadastral> SubCadastrals { get; set; }

        public bool SubCadastralsSpecified
        {
            get { return SubCadastrals.Count > 0; }
        }

        /// <summary>Часть участка по её учётному номеру; null, если её нет.</summary>
        public ClassSubCadastral GetSubCadastralByNumber(int number)
        {
            return SubCadastrals.Find(p => p.Number == number);
        }

        /// <summary>
        /// Наносит участок на карту: объект на каждый контур с кадастровым номером;
        /// draftDef - подписать номер на карте.
        /// </summary>
        public void DraftFromPlane(bool draftDef)
        {
            Draft(Border, Number, draftDef);
        }

        /// <summary>
        /// Наносит объект выписки на карту через MSF.ACH. Многоконтурному объекту номер
        /// даётся по контурам (номер контура в ClassContour.CadNumber), одноконтурному - весь.
        /// </summary>
        internal static void Draft(ClassBorder border, string number, bool draftDef)
        {
            if (border == null || border.Empty)
                return;
            List<SEMANTIC> semantics = new List<SEMANTIC>();
            semantics.Add(new SEMANTIC(SemanticType.OBJECT_TYPE, ObjType.OTHER));
            if (border.ContourCount <= 1 && !string.IsNullOrEmpty(number))
                semantics.Add(new SEMANTIC(SemanticType.INVENTORY_NUMBER, number));
            MSF.ACH.CreateObjectOnPlan(border, semantics, draftDef);
        }
    }
}
