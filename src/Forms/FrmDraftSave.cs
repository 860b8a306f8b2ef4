/*
 * Shows a small always-on-top panel for a map layer opened for editing and ends that editing once.
 * Finish closes the layer's site and, on save, gathers the layer files and classifier from the
 * temp folder into a ClassMap. Store places that map into the document chosen by vp and the draft
 * type, copies point types when the draft has points, and saves the document. The done flag is
 * shared by both buttons and FormClosed, so only the first finish runs, and that finish resets
 * HSite and restarts the task in draft mode.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;

namespace IxroTor
{
    /// <summary>
    /// Панель слоя документа (чертеж, схема, СГП...), открытого на карте для правки. «Сохранить»
    /// записывает правленый слой в карту документа и сохраняет документ, «Отмена» слой отбрасывает;
    /// в обоих случаях слой закрывается и задача возвращается к стартовой форме документа
    /// (на вкладку отчетов).
    /// </summary>
    public class FrmDraftSave : Form
    {
        private readonly MyTask task;
        private readonly VP vp;
        private readonly CreateDraft draft;
        /// <summary>
        /// Set on the first Finish call. Save and Cancel each call Finish and then Close, and Close
        /// raises FormClosed, which calls Finish(false) again. This flag makes that second call
        /// return at once instead of closing the site and restarting the task twice.
        /// </summary>
        private bool done;

        /// <param name="task">задача: открытый слой (HSite, typemap)</param>
        /// <param name="vp">документ слоя: MP - MSF.MP9, TP - MSF.TP7 (объект 6 версии - по draft), OKS - зона, ZONES - MSF.Zones</param>
        /// <param name="draft">данные построенного чертежа (null - не строился)</param>
        public FrmDraftSave(MyTask task, VP vp, CreateDraft draft)
        {
            this.task = task;
            this.vp = vp;
            this.draft = draft;
            this.Text = "Слой \"" + task.typemap + "\"";
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ClientSize = new System.Drawing.Size(220, 40);
            this.Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Right - this.Width - 8, Screen.PrimaryScreen.WorkingArea.Top + 8);
            Button save = new Button { Text = "Сохранить", Location = new System.Drawing.Point(8, 8), Width = 98 };
            Button cancel = new Button { Text = "Отмена", Location = new System.Drawing.Point(114, 8), Width = 98 };
            this.Controls.Add(save);
            this.Controls.Add(cancel);
            save.Click += (s, e) => { this.Finish(true); this.Close(); };
            cancel.Click += (s, e) => { this.Finish(false); this.Close(); };
            // Closing the window any other way counts as Cancel.
            this.FormClosed += (s, e) => this.Finish(false);
        }

        /// <summary>
        /// Закрывает слой (при save - сначала записывает его в документ) и перезапускает задачу.
        /// </summary>
        private void Finish(bool save)
        {
            if (this.done) return;
            this.done = true;
            this.Hide();
            try
            {
                int hMap = this.task.HMap;
                // The classifier name is looked up through task.HSite, so it must be read before
                // the next line closes that site.
                string rscName = MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, this.task.HSite));
                MapAccess.mapCloseSiteForMap(hMap, this.task.HSite);
                if (save)
                {
                    string rsc = Path.Combine(MSF.TempPath, rscName);
                    // The classifier is taken from the temp folder if it is there, otherwise from
                    // the folder reported for hMap.
                    if (!File.Exists(rsc)) rsc = MapAccess.netGetMapPath(hMap) + rscName;
                    // For typemap "draft", the files draft.sit, draft.sda, draft.shd and draft.sse
                    // are read from MSF.TempPath.
                    string name = Path.Combine(MSF.TempPath, this.task.typemap);
                    this.Store(new ClassMap
                    {
                        Type = this.task.typemap,
                        Sit = MSF.FileToBlob(name + ".sit"),
                        Sda = MSF.FileToBlob(name + ".sda"),
                        Shd = MSF.FileToBlob(name + ".shd"),
                        Sse = MSF.FileToBlob(name + ".sse"),
                        Rsc_Name = rscName,
                        Rsc = MSF.FileToBlob(rsc)
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the lines below still run, so the task restarts
                // even if the layer was not stored.
                MSF.WriteError("FrmDraftSave", ex, true);
            }
            // HSite is cleared in every case, saved or not, before the task restarts at the draft
            // start form.
            this.task.HSite = 0;
            this.task.StartForm = new ClassStartForm { IsDraft = true };
            this.task.StrartAction();
        }

        /// <summary>
        /// Слой в карту документа по его виду (typemap), точки чертежа - в границы; документ сохраняется.
        /// </summary>
        private void Store(ClassMap map)
        {
            // Point types are copied only when a draft was built and holds at least one point.
            bool points = this.draft != null && this.draft.PointNT.Count > 0;
            DraftKP kp = this.draft as DraftKP;
            switch (this.vp)
            {
                case VP.MP:
                    ClassMP_v09 mp = MSF.MP9;
                    // The layer name picks the map slot, and "other" goes into Redistribution. A
                    // name not listed here stores nothing, but the document is still saved.
                    switch (map.Type)
                    {
                        case "draft": mp.Draft = map; break;
                        case "schema": mp.Schema = map; break;
                        case "geodesic": mp.Geodesic = map; break;
                        case "other": mp.Redistribution = map; break;
                        case "srzuonkpt": mp.SRZUonKPT = map; break;
                    }
                    if (points) mp.SetPointType(this.draft.PointNT);
                    mp.Save();
                    break;
                case VP.TP:
                    // Слой объекта плана 6 версии - в сам объект.
                    CreateDraftTP_v06 v06 = this.draft as CreateDraftTP_v06;
                    // A 6th-version plan object takes the layer itself and is saved through its
                    // parent, skipping the TP7 document below.
                    if (v06 != null)
                    {
                        switch (map.Type)
                        {
                            case "draft": v06.OKS.Draft = map; break;
                            case "schema": v06.OKS.Schema = map; break;
                            case "geodesic": v06.OKS.Geodesic = map; break;
                        }
                        if (points) v06.OKS.SetPointType(v06.PointNT);
                        v06.OKS.Parent.Save();
                        break;
                    }
                    ClassTP_v07 tp = MSF.TP7;
                    switch (map.Type)
                    {
                        case "draft": tp.Draft = map; break;
                        case "schema": tp.Schema = map; break;
                        case "geodesic": tp.Geodesic = map; break;
                    }
                    // Point properties are set only for a CreateDraftTP_v07 draft; other draft
                    // types save the plan without them.
                    if (points && this.draft is CreateDraftTP_v07) ((CreateDraftTP_v07)this.draft).SetPropertyPoint();
                    tp.Save();
                    break;
                default:
                    // Зона, зона и территория, сервитут, набор зон - тот документ, для которого строился чертеж.
                    if (kp == null) break;
                    // Only the first non-null document, in the order Z_T, P_E, Zone, zones,
                    // receives the layer; the zone set gets no point types.
                    if (kp.Z_T != null)
                    {
                        kp.Z_T.Draft = map;
                        if (points) kp.Z_T.SetPointType(kp.PointNT);
                        kp.Z_T.Save();
                    }
                    else if (kp.P_E != null)
                    {
                        kp.P_E.Draft = map;
                        if (points) kp.P_E.SetPointType(kp.PointNT);
                        kp.P_E.Save();
                    }
                    else if (kp.Zone != null)
                    {
                        kp.Zone.Draft = map;
                        if (points) kp.Zone.SetPointType(kp.PointNT);
                        kp.Zone.Save();
                    }
                    else if (kp.zones != null)
                    {
                        kp.zones.Draft = map;
                        kp.zones.Save();
                    }
                    break;
            }
        }
    }
}
