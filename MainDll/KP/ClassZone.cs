using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using AppComHelper;
using MainDll.general;

namespace MainDll.KP
{
    /// <summary>
    /// Зона набора зон (карты-плана): группа объектов слоя «ЗОНЫ» с семантиками
    /// 34301 = ID набора и 34001 = номер группы (Index). Хранится в tzoneitem.
    /// </summary>
    public class ClassZone
    {
        private ClassMap draft;

        public ClassZone()
        {
            this.GUID = Guid.NewGuid();
            this.Border = new ClassBorder();
        }

        public Guid GUID { get; set; }

        /// <summary>Номер группы в наборе (семантика 34001) — индекс зоны в ClassZones.Zones.</summary>
        public int Index { get; set; }

        /// <summary>Граница зоны.</summary>
        public ClassBorder Border { get; set; }

        /// <summary>Чертеж зоны. При присвоении запоминается отпечаток границы.</summary>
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

        /// <summary>
        /// Перечитывает границу зоны с карты (объекты группы Index набора zonesId) и сохраняет
        /// зону в БД.
        /// </summary>
        /// <param name="zonesId">ID набора зон (tzone)</param>
        public void UpdateBorderBD(int zonesId)
        {
            if (MSF.ACH != null)
            {
                ClassBorder border = MSF.ACH.GetMultiContour(zonesId, ObjType.ChildObjectParcel, this.Index);
                if (border != null && !border.Empty)
                    this.Border = KPCommon.Link(border);
            }
            this.Save(zonesId);
        }

        /// <summary>ID набора, в котором зона сохранена или из которого прочитана.</summary>
        internal int ZonesID { get; set; }

        /// <summary>Сохраняет зону в ее наборе (ZonesID).</summary>
        public void Save()
        {
            this.Save(this.ZonesID);
        }

        /// <summary>Записывает зону в tzoneitem набора zonesId под ее номером группы.</summary>
        internal void Save(int zonesId)
        {
            this.ZonesID = zonesId;
            MSF.ExecNonQuery("delete from tzoneitem where ZONES_ID = :0 and IDX = :1", zonesId, this.Index);
            MSF.ExecNonQuery("insert into tzoneitem (ZONES_ID, IDX, GUID, BODY) values (:0, :1, :2, :3)",
                zonesId, this.Index, this.GUID.ToString(), MSF.SerializeObj2XML(this, false, false));
        }
    }

    /// <summary>
    /// Зоны набора: добавленная зона получает номер группы, равный ее месту в списке.
    /// </summary>
    public class ClassZoneList : Collection<ClassZone>
    {
        protected override void InsertItem(int index, ClassZone item)
        {
            base.InsertItem(index, item);
            for (int i = index; i < this.Count; i++)
                this[i].Index = i;
        }
    }

    /// <summary>
    /// Набор зон (карта-план): строка tzone (ID, СНИЛС инженера), ее тип, чертеж и зоны.
    /// </summary>
    public class ClassZones
    {
        public ClassZones()
        {
            this.Zones = new ClassZoneList();
        }

        /// <summary>ID строки tzone (семантика 34301 объектов набора).</summary>
        public int ID { get; set; }

        /// <summary>Тип зоны.</summary>
        public ZoneType Type { get; set; }

        /// <summary>СНИЛС кадастрового инженера набора (из tzone).</summary>
        [XmlIgnore]
        public string SNILS { get; set; }

        /// <summary>Зоны набора.</summary>
        [XmlIgnore]
        public ClassZoneList Zones { get; private set; }

        /// <summary>Чертеж набора.</summary>
        public ClassMap Draft { get; set; }

        /// <summary>Общая рамка границ зон.</summary>
        [XmlIgnore]
        public DFrame Frame
        {
            get
            {
                DFrame frame = new DFrame();
                foreach (ClassZone zone in this.Zones)
                    if (zone.Border != null && !zone.Border.Empty)
                        frame.Unite(zone.Border.Frame);
                return frame;
            }
        }

        /// <summary>
        /// Текущий кадастровый инженер (MSF.ACH.Enginer), если набор начат им (совпадает СНИЛС);
        /// иначе null.
        /// </summary>
        [XmlIgnore]
        public ClassEngine Engine
        {
            get
            {
                ClassEngine engine = MSF.ACH == null ? null : MSF.ACH.Enginer;
                if (engine == null || string.IsNullOrEmpty(this.SNILS) || engine.ShotSnils != this.SNILS)
                    return null;
                return engine;
            }
        }

        /// <summary>Сохраняет набор (tzonebody) и все его зоны (tzoneitem).</summary>
        public void Save()
        {
            MSF.ExecNonQuery("delete from tzonebody where ZONE_ID = :0", this.ID);
            MSF.ExecNonQuery("insert into tzonebody (ZONE_ID, BODY) values (:0, :1)", this.ID, MSF.SerializeObj2XML(this, false, false));
            MSF.ExecNonQuery("delete from tzoneitem where ZONES_ID = :0", this.ID);
            foreach (ClassZone zone in this.Zones)
                zone.Save(this.ID);
        }

        /// <summary>
        /// Читает набор зон zoneId или начинает его. Строка tzone должна существовать (иначе
        /// null). Новый набор получает тип type и первую зону — группу 0 с границей с карты —
        /// и сразу сохраняется.
        /// </summary>
        public static ClassZones Create(int zoneId, bool isNew, ZoneType type)
        {
            object[] row = MSF.SelectColums("select SNILS from tzone where ID = :0", zoneId);
            if (row == null)
                return null;
            ClassZones zones = null;
            if (!isNew)
            {
                byte[] body = MSF.ConvertToBytes(MSF.SelectObj("select BODY from tzonebody where ZONE_ID = :0", zoneId));
                if (body != null)
                    zones = MSF.DeserializeXML2Obj(body, typeof(ClassZones), false, false) as ClassZones;
            }
            if (zones == null)
                zones = new ClassZones { Type = type };
            zones.ID = zoneId;
            zones.SNILS = MSF.ConvertToString(row[0]);
            if (isNew)
            {
                ClassZone first = new ClassZone();
                zones.Zones.Add(first);
                first.UpdateBorderBD(zoneId);
                zones.Save();
                return zones;
            }
            for (int i = 0; ; i++)
            {
                byte[] body = MSF.ConvertToBytes(MSF.SelectObj("select BODY from tzoneitem where ZONES_ID = :0 and IDX = :1", zoneId, i));
                ClassZone zone = body == null ? null : MSF.DeserializeXML2Obj(body, typeof(ClassZone), false, false) as ClassZone;
                if (zone == null)
                    break;
                string sign = zone.DraftSign;
                zone.Border = KPCommon.Link(zone.Border);
                zone.DraftSign = sign;
                zone.ZonesID = zoneId;
                zones.Zones.Add(zone);
            }
            return zones;
        }
    }
}
