using System;
using System.Collections.Generic;
using AppComHelper;
using MainDll.general;
using MainDll.ver6;

namespace MainDll.KP
{
    /// <summary>
    /// Зона (территория) с учетным номером: граница, прежняя граница (объекты слоя границ
    /// с тем же учетным номером), система координат и виды разрешенного использования.
    /// Хранится в tkpdoc (KIND = 'ZT') по GUID.
    /// </summary>
    public class ClassZoneAndTerritory
    {
        private ClassMap draft;

        public ClassZoneAndTerritory()
        {
            this.GUID = Guid.NewGuid();
            this.Border = new ClassBorder();
            this.OldBorder = new ClassBorder();
            this.PermittedUses = new List<ClassPermittedUse>();
        }

        public Guid GUID { get; set; }

        /// <summary>Учетный номер зоны (семантика 32900), может быть пустым.</summary>
        public string Account { get; set; }

        /// <summary>Учетный номер задан.</summary>
        public bool AccountSpecified
        {
            get { return !string.IsNullOrEmpty(this.Account); }
        }

        /// <summary>Система координат.</summary>
        public ClassSystemCoord SystemCoord { get; set; }

        /// <summary>Кадастровый округ и район («16:52»).</summary>
        public string CadDistrict { get; set; }

        /// <summary>Граница зоны.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Прежняя граница.</summary>
        public ClassBorder OldBorder { get; set; }

        /// <summary>Виды разрешенного использования.</summary>
        public List<ClassPermittedUse> PermittedUses { get; set; }

        /// <summary>Чертеж. При присвоении запоминается отпечаток границы.</summary>
        public ClassMap Draft
        {
            get { return this.draft; }
            set
            {
                this.draft = value;
                this.DraftSign = value == null ? null : KPCommon.BorderSign(this.Border);
            }
        }

        /// <summary>Отпечаток границы на момент сохранения чертежа.</summary>
        public string DraftSign { get; set; }

        /// <summary>Переносит в точки границы вид и имя, вычисленные чертежом.</summary>
        public void SetPointType<TKey>(IDictionary<TKey, PointDraft> pointNT)
        {
            KPCommon.SetPointType(this.Border, pointNT);
        }

        /// <summary>Сохраняет зону в БД.</summary>
        public void Save()
        {
            KPCommon.SaveDoc(this.GUID, "ZT", this);
        }
    }
}
