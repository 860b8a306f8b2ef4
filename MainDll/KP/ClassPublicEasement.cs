using System;
using System.Collections.Generic;
using AppComHelper;
using MainDll.general;

namespace MainDll.KP
{
    /// <summary>
    /// Публичный сервитут: граница и чертеж. Хранится в tkpdoc (KIND = 'PE') по GUID.
    /// </summary>
    public class ClassPublicEasement
    {
        private ClassMap draft;

        public ClassPublicEasement()
        {
            this.GUID = Guid.NewGuid();
            this.Border = new ClassBorder();
        }

        public Guid GUID { get; set; }

        /// <summary>Граница сервитута.</summary>
        public ClassBorder Border { get; set; }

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

        /// <summary>Сохраняет сервитут в БД.</summary>
        public void Save()
        {
            KPCommon.SaveDoc(this.GUID, "PE", this);
        }
    }
}
