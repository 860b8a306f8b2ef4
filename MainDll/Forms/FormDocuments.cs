/*
 * Each form here shows one document held in a static MSF slot (MP9, TP7, IA3, Zone, Zones,
 * PublicEasement or ZoneAndTerritory) on top of FormDocument. A constructor reads the slot,
 * optionally brings in the map selection, lists the document's values through AddField and
 * registers layer builders. Those builders read the MSF slot again when they run, not the local
 * copy. SaveDocument calls the document's Save; the boundary and technical plan forms then add ACH
 * update calls. Most forms override MakeCurrent to set other MSF document slots to null, and the
 * set they clear differs per form.
 */
using System;
using MainDll.general;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;

namespace AppComHelper
{
    /// <summary>
    /// Межевой план MSF.MP9.
    /// </summary>
    public class FormMegPlan_v09 : FormDocument
    {
        /// <param name="sf">стартовая форма: IsDraft - открыть на вкладке отчетов</param>
        public FormMegPlan_v09(ClassStartForm sf)
            : base("Межевой план", true)
        {
            // mp is read once for the listed fields; the map and layer lambdas below use MSF.MP9
            // itself.
            ClassMP_v09 mp = MSF.MP9;
            // После "Выбрать на карте" выделенные участки и кадастровые участки входят в план.
            if (sf != null && sf.IsSelect)
            {
                // The map selection is read before the borders and fields below, so selected
                // parcels are already in mp.Parcels when they are listed.
                MSF.ACH.GetSelectObjects(this.progressBar);
                // UpdateMPGUID is the same call SaveDocument makes after saving.
                MSF.ACH.UpdateMPGUID(mp);
            }
            // Участок и часть без границы (новые) берут ее с карты.
            foreach (ClassParcel_v09 p in mp.Parcels)
            {
                // A parcel with a stored, non-empty border keeps its stored Area; only null or
                // empty borders are fetched and have Area recomputed from them.
                if (p.Border == null || p.Border.Empty)
                {
                    // Guid.Empty stands in the sub-parcel position because the border belongs to
                    // the parcel itself.
                    p.Border = MSF.ACH.GetBorder(ObjType.Parcel, mp.GUID, p.GUID, Guid.Empty);
                    p.Area = MSF.ConvertToInt32(p.Border.Area);
                }
                // Sub-parcels are checked even when the parent already had a border.
                foreach (ClassSubParcel_v09 s in p.SubParcels)
                    if (s.Border == null || s.Border.Empty)
                    {
                        // A part's border is looked up by plan, parent parcel and its own GUID
                        // under ObjType.ParcelSub.
                        s.Border = MSF.ACH.GetBorder(ObjType.ParcelSub, mp.GUID, p.GUID, s.GUID);
                        s.Area = MSF.ConvertToInt32(s.Border.Area);
                    }
            }
            // Fields are added only after borders are filled, so the areas shown below are the
            // freshly computed ones.
            this.AddField("GUID", mp.GUID);
            this.AddField("Номер", mp.Number);
            this.AddField("Вид работ", mp.WT);
            this.AddField("СНИЛС инженера", mp.Engine_SNILS);
            foreach (ClassParcel_v09 p in mp.Parcels)
            {
                // The row label joins the definition, and the value joins block, area and part
                // count. For example, a parcel with two parts and Area 1500 shows "<block>, 1500
                // кв. м, частей: 2". The tag carries the parcel GUID for the map buttons.
                this.AddField("Участок " + p.Definition, p.CadastralBlock + ", " + p.Area + " кв. м, частей: " + p.SubParcels.Count, new ClassStartForm { ObjGuid = p.GUID });
                foreach (ClassSubParcel_v09 s in p.SubParcels)
                    this.AddField("Часть " + s.FullDefinition, s.Area + " кв. м", new ClassStartForm { ObjGuid = p.GUID, SubGuid = s.GUID });
            }
            // Fields added without a tag, such as GUID or Номер, give null here because of the
            // as-cast.
            this.AddMapButtons(tag => tag as ClassStartForm);
            // Each layer builder runs later and uses whatever plan MSF.MP9 holds at that moment.
            this.AddLayer("Чертеж", () => MSF.ACH.CreateDraftMP(MSF.MP9));
            this.AddLayer("Схема", () => MSF.ACH.CreateSchemaMP(MSF.MP9));
            this.AddLayer("СГП", () => MSF.ACH.CreateGeodesicMP(MSF.MP9));
            this.AddLayer("Перераспределение", () => MSF.ACH.CreateRedistribution(MSF.MP9));
            this.AddLayer("СРЗУ на КПТ", () => MSF.ACH.CreateSRZUonKPT(MSF.MP9));
            // The report tab is selected last, after every layer is registered.
            if (sf != null && sf.IsDraft) this.tabControl.SelectedTab = this.tabPageReport;
        }

        /// <summary>
        /// The plan is saved first; the GUID and name updates follow in that order.
        /// </summary>
        protected override void SaveDocument()
        {
            MSF.MP9.Save();
            MSF.ACH.UpdateMPGUID(MSF.MP9);
            MSF.ACH.UpdateMPName(MSF.MP9);
        }

        /// <summary>
        /// Only the technical plan slot is cleared; other document slots are left as they are.
        /// </summary>
        protected override void MakeCurrent()
        {
            MSF.TP7 = null;
        }
    }

    /// <summary>
    /// Технический план MSF.TP7.
    /// </summary>
    public class FormTP_v07 : FormDocument
    {
        /// <param name="sf">стартовая форма: IsDraft - открыть на вкладке отчетов</param>
        public FormTP_v07(ClassStartForm sf)
            : base("Технический план", true)
        {
            // GetSelectParents takes MSF.TP7 by reference, so it may put another object in that
            // slot. The fields below read tp, captured before the call, while the layer builders
            // read MSF.TP7 when they run.
            ClassTP_v07 tp = MSF.TP7;
            // После "Выбрать на карте" выделенные кадастровые участки становятся исходными.
            if (sf != null && sf.IsSelect)
                MSF.ACH.GetSelectParents(ref MSF.TP7);
            this.AddField("GUID", tp.GUID);
            this.AddField("Наименование", tp.Name);
            this.AddField("Кадастровый номер", tp.Number);
            this.AddField("Вид объекта", tp.Type);
            this.AddField("СНИЛС инженера", tp.Engine_SNILS);
            // Each object row shows its GUID as the value and carries the same GUID as ObjGuid for
            // the map buttons.
            foreach (ClassOKS_v07 o in tp.Objects)
                this.AddField("Объект " + o.Type, o.GUID, new ClassStartForm { ObjGuid = o.GUID });
            this.AddMapButtons(tag => tag as ClassStartForm);
            this.AddLayer("Чертеж", () => MSF.ACH.CreateDraftTP(MSF.TP7));
            this.AddLayer("Схема", () => MSF.ACH.CreateSchemaTP(MSF.TP7));
            this.AddLayer("СГП", () => MSF.ACH.CreateGeodesicTP(MSF.TP7));
            if (sf != null && sf.IsDraft) this.tabControl.SelectedTab = this.tabPageReport;
        }

        /// <summary>
        /// After saving, only UpdateTPName is called; this form has no GUID update step.
        /// </summary>
        protected override void SaveDocument()
        {
            MSF.TP7.Save();
            MSF.ACH.UpdateTPName(MSF.TP7);
        }

        protected override void MakeCurrent()
        {
            MSF.MP9 = null;
        }
    }

    /// <summary>
    /// Акт обследования MSF.IA3.
    /// </summary>
    public class FormInspectionAct_v03 : FormDocument
    {
        /// <summary>
        /// Takes no start form and adds no map buttons or layers; without a MakeCurrent override it
        /// clears no other slot.
        /// </summary>
        public FormInspectionAct_v03()
            : base("Акт обследования", true)
        {
            ClassInspectionAct_v03 ia = MSF.IA3;
            this.AddField("GUID", ia.GUID);
            this.AddField("Номер", ia.Number);
            this.AddField("СНИЛС инженера", ia.Engine_SNILS);
        }

        protected override void SaveDocument()
        {
            MSF.IA3.Save();
        }
    }

    /// <summary>
    /// Зона MSF.Zone.
    /// </summary>
    public class FormZone : FormDocument
    {
        /// <param name="isSave">OK сохраняет зону</param>
        public FormZone(bool isSave)
            : base("Зона", isSave)
        {
            // GetSelectObjects receives the local z by reference, so a replacement object reaches
            // the fields below but not MSF.Zone. The map button and layer lambdas read MSF.Zone.
            ClassZone z = MSF.Zone;
            // После "Выбрать на карте" выделенные объекты зон становятся контурами зоны.
            if (this.IsSelect)
                MSF.ACH.GetSelectObjects(ref z);
            this.AddField("GUID", z.GUID);
            this.AddField("Номер", z.Index);
            this.AddField("Контуров", z.Border.ContourCount);
            // The tag is ignored; every map button starts from the current zone's GUID.
            this.AddMapButtons(tag => new ClassStartForm { ObjGuid = MSF.Zone.GUID });
            this.AddLayer("Чертеж", () => MSF.ACH.CreateDraftZone(MSF.Zone, this.progressBar));
        }

        protected override void SaveDocument()
        {
            MSF.Zone.Save();
        }

        protected override void MakeCurrent()
        {
            MSF.MP9 = null;
            MSF.TP7 = null;
        }

        /// <summary>Закрытая (не для выбора на карте) форма зоны возвращает старт к набору зон</summary>
        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            // When the form closes for a map pick (ToMap), the zone stays in MSF.Zone. Otherwise
            // the slot is cleared before the base handler runs.
            if (!this.ToMap)
                MSF.Zone = null;
            base.OnFormClosed(e);
        }
    }

    /// <summary>
    /// Зоны (сведения для ГКН) MSF.Zones.
    /// </summary>
    public class FormZoneToGKN : FormDocument
    {
        /// <summary>Вкладка отчетов (так ее называют вызывающие)</summary>
        public System.Windows.Forms.TabPage tabPageReports;

        /// <param name="isSave">OK сохраняет зоны</param>
        public FormZoneToGKN(bool isSave)
            : base("Зоны", isSave)
        {
            // Both names refer to the same TabPage object.
            this.tabPageReports = this.tabPageReport;
            ClassZones zs = MSF.Zones;
            // После "Выбрать на карте" каждый выделенный объект зон становится новой зоной.
            if (this.IsSelect)
                MSF.ACH.GetSelectObjects();
            this.AddField("Номер", zs.ID);
            this.AddField("Тип", zs.Type);
            // Each zone row is tagged with the ClassZone object itself, which the map lambda below
            // unwraps.
            foreach (ClassZone z in zs.Zones)
                this.AddField("Зона " + z.Index, z.GUID, z);
            // Контуры идут в выбранную зону (MSF.Zone).
            this.AddMapButtons(tag =>
            {
                // Rows without a zone tag, such as Номер and Тип, yield null.
                ClassZone z = tag as ClassZone;
                if (z == null) return null;
                // Choosing a zone row makes it the current MSF.Zone as a side effect, before the
                // start form is returned.
                MSF.Zone = z;
                return new ClassStartForm { ObjGuid = z.GUID };
            });
            this.AddLayer("Карта (план)", () => MSF.ACH.CreateDraftZones(MSF.Zones, this.progressBar));
        }

        protected override void SaveDocument()
        {
            MSF.Zones.Save();
        }

        /// <summary>
        /// MSF.Zone is not cleared here, because the map lambda above sets it.
        /// </summary>
        protected override void MakeCurrent()
        {
            MSF.MP9 = null;
            MSF.TP7 = null;
        }
    }

    /// <summary>
    /// Публичный сервитут MSF.PublicEasement.
    /// </summary>
    public class FormPublicEasement : FormDocument
    {
        /// <param name="isSave">OK сохраняет сервитут</param>
        public FormPublicEasement(bool isSave)
            : base("Публичный сервитут", isSave)
        {
            ClassPublicEasement pe = MSF.PublicEasement;
            this.AddField("GUID", pe.GUID);
            // A null border counts as zero contours.
            this.AddField("Контуров", pe.Border == null ? 0 : pe.Border.ContourCount);
            // The easement is drawn by the same CreateDraftZone call the zone form uses.
            this.AddLayer("Чертеж", () => MSF.ACH.CreateDraftZone(MSF.PublicEasement, this.progressBar));
        }

        protected override void SaveDocument()
        {
            MSF.PublicEasement.Save();
        }

        /// <summary>
        /// Clears both plan slots and both zone slots; the inspection act and zone-and-territory
        /// slots are kept.
        /// </summary>
        protected override void MakeCurrent()
        {
            MSF.MP9 = null;
            MSF.TP7 = null;
            MSF.Zones = null;
            MSF.Zone = null;
        }
    }

    /// <summary>
    /// Зона и территория MSF.ZoneAndTerritory.
    /// </summary>
    public class FormZoneAndTerritory : FormDocument
    {
        /// <param name="isSave">OK сохраняет документ</param>
        public FormZoneAndTerritory(bool isSave)
            : base("Зона и территория", isSave)
        {
            ClassZoneAndTerritory zt = MSF.ZoneAndTerritory;
            this.AddField("GUID", zt.GUID);
            this.AddField("Учетный номер", zt.Account);
            this.AddField("Кадастровый район", zt.CadDistrict);
            // With no PermittedUses list, no use rows are added. Otherwise each use gets its own
            // row under the same label, with the object itself as value.
            if (zt.PermittedUses != null)
                foreach (ClassPermittedUse u in zt.PermittedUses)
                    this.AddField("Разрешенное использование", u);
            this.AddLayer("Чертеж", () => MSF.ACH.CreateDraftZone(MSF.ZoneAndTerritory, this.progressBar));
        }

        protected override void SaveDocument()
        {
            MSF.ZoneAndTerritory.Save();
        }

        /// <summary>
        /// Clears the same slots as the easement form plus MSF.PublicEasement.
        /// </summary>
        protected override void MakeCurrent()
        {
            MSF.MP9 = null;
            MSF.TP7 = null;
            MSF.Zones = null;
            MSF.Zone = null;
            MSF.PublicEasement = null;
        }
    }
}
