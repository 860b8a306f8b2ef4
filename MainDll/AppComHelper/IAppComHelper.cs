/*
 * Declares what the library's documents and forms call on the map side. Members fall into groups:
 * reading and writing borders and contours by object type and guids, pulling map selection into
 * document objects, selecting on the map, building document drafts and sheet pictures, and moving
 * geodesic bases and SGP maps between map and files. Callers get the engineer through Enginer, a
 * ClassEngine built from the signing certificate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MainDll;
using MainDll.general;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;

namespace AppComHelper
{
    /// <summary>
    /// Сторона карты: документы и формы библиотеки работают с картой ГИС через этот интерфейс
    /// (MSF.ACH); его реализует модуль ГИС.
    /// </summary>
    public interface IAppComHelper
    {
        ClassEngine Enginer { get; }
        void StrartAction();

        /// <summary>
        /// Borders are addressed by ObjType together with the object and sub-object guids; each
        /// string overload takes the first identifier as text instead of a Guid.
        /// </summary>
        ClassBorder GetMultiContour(int id, ObjType type, int index);
        ClassBorder GetBorder(ObjType type, Guid guid, Guid guid_obj, Guid guid_sub);
        ClassBorder GetBorder(ObjType type, string id, Guid guid_obj, Guid guid_sub);
        void SetBorder(ObjType type, Guid guid, Guid guid_obj, Guid guid_sub, ClassBorder border);
        void SetBorder(ObjType type, string guid, Guid guid_obj, Guid guid_sub, ClassBorder border);
        void SetMultiContour(object id, ClassBorder border, ObjType type, int index);

        void GetSelectObjects(ProgressBar progressBar);
        /// <summary>
        /// The technical plan is passed by ref, so the implementation may replace the caller's
        /// instance, not only fill it; the three overloads differ only by plan class.
        /// </summary>
        void GetSelectParents(ref ClassTP techPlan);
        void GetSelectParents(ref ClassTP_v06 techPlan);
        void GetSelectParents(ref ClassTP_v07 techPlan);
        /// <summary>
        /// Returns the selected contours as an array for the object given by type and the three
        /// guids.
        /// </summary>
        ClassContour[] GetSelectContours(ObjType type, Guid _guid, Guid _guid_obj, Guid _guid_sub);
        void CleareObject(Guid guid_object, Guid guid_sub, Guid guid_contour);
        /// <summary>
        /// The zone goes by ref, so the caller's variable may point to a new ClassZone after the
        /// call.
        /// </summary>
        void GetSelectObjects(ref ClassZone zone);
        void GetSelectObjects();
        bool ZoneAppendSemantic(Guid guid, int selObj);
        void GetSelectSubObjects(ref ClassParcel_v09 parcel);
        void SetSemantic(int aObj, ObjType type, Guid guid, Guid objGuid, Guid subGuid, Guid conGuid);
        void UpdateTPGUID(ClassTP_v07 tp);
        void UpdateTPName(ClassTP_v07 tp);
        void UpdateMPGUID(ClassMP_v09 mp);
        void UpdateMPName(ClassMP_v09 mp);
        ClassCadastral GetCadastarlMultyContour(string number);
        ClassCadastral GetCadastarlMultyContour_v06(string number);
        void GetSubCadastarlMultyContour(ref ClassCadastral cadastral);

        void SelectObjectsOnMap();
        void SelectContoursOnMap(ClassStartForm sf);
        void ClearSelected();
        void SelectPointOnPlan(DOUBLEPOINT dpoint);

        /// <summary>
        /// Each drafting call takes the whole document object; the zone overloads differ only by
        /// zone class and also take a ProgressBar.
        /// </summary>
        bool CreateDraftMP(ClassMP_v09 mp);
        bool CreateSchemaMP(ClassMP_v09 mp);
        bool CreateGeodesicMP(ClassMP_v09 ground);
        bool CreateRedistribution(ClassMP_v09 ground);
        bool CreateSRZUonKPT(ClassMP_v09 ground);
        bool CreateDraftTP(ClassTP_v07 techPlan);
        bool CreateSchemaTP_ENK(ClassTP_v07 techPlan);
        bool CreateSchemaTP(ClassTP_v07 techPlan);
        bool CreateGeodesicTP(ClassTP_v07 techPlan);
        bool CreateDraftTP_B(ClassOKSDraft b);
        bool CreateSchemaTP_B(ClassOKSDraft b);
        bool CreateGeodesicTP_B(ClassOKSDraft build);
        bool CreateDraftZone(ClassZoneAndTerritory zone, ProgressBar progressBar);
        bool CreateDraftZone(ClassPublicEasement zone, ProgressBar progressBar);
        bool CreateDraftZone(ClassZone zone, ProgressBar progressBar);
        bool CreateDraftZones(ClassZones zones, ProgressBar progressBar);

        /// <summary>
        /// Paper size and orientation go by ref, so the implementation can change the paper the
        /// caller asked for; each call returns its result as a string array.
        /// </summary>
        string[] CreateDraftPicture(ClassMap map, DOUBLEPOINT dp, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool visibleMaps = false);
        string[] CreateSchemaPicture(VP vp, string typeMap, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation);
        /// <summary>
        /// Overloads with ClassMap and DFrame name the map and frame explicitly, for example a
        /// frame from DOUBLEPOINT.GetFrameFromSheet; the VP overloads take the working mode
        /// instead.
        /// </summary>
        string[] CreateSchemaPicture(ClassMap map, DFrame frame, string typeMap, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation);
        string[] CreateGeodesicPicture(VP vp, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation);
        string[] CreateGeodesicPicture(ClassOKSDraft oks, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation);
        string[] CreateGeodesicPicture(ClassMap map, DFrame frame, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation);
        /// <summary>
        /// isA4 is passed to both redistribution overloads.
        /// </summary>
        string[] CreateRedistributionPicture(ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool isA4);
        string[] CreateRedistributionPicture(ClassMap map, DFrame frame, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool isA4);

        void AddGeoBasesFromMap();
        ClassGeodesic[] GetGeoBasesFromMap(string fileName);
        void CreateObjectOnPlan(ClassBorder border, List<SEMANTIC> semantics, bool draftDef);
        /// <summary>
        /// Unlike CreateObjectOnPlan, this call also takes integer map and site handles.
        /// </summary>
        void CreateCadastralOnPlan(int hMap, int hSite, ClassBorder border, List<SEMANTIC> semantics, bool draftDef);
        /// <summary>
        /// SaveSGPMap gives back a string for the map id; InsertSGPMap takes a name and a file name
        /// and returns a bool.
        /// </summary>
        string SaveSGPMap(int id);
        bool InsertSGPMap(int id, string name, string fileName);
    }
}
