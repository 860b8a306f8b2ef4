using System;

namespace MainDll.general
{
    /// <summary>
    /// Выбор стартовой формы: объект документа и его часть, режим работы.
    /// </summary>
    public class ClassStartForm
    {
        /// <summary>Работа с чертежом</summary>
        public bool IsDraft { get; set; }

        /// <summary>Выбор контуров на карте</summary>
        public bool IsSelect { get; set; }

        /// <summary>Выбранный объект документа</summary>
        public Guid ObjGuid { get; set; }

        /// <summary>Выбранная часть объекта</summary>
        public Guid SubGuid { get; set; }
    }
}
