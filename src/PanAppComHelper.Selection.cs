/*
 * Copies objects the user has selected on the main map into the in-memory survey-plan (MP9),
 * technical-plan and zone models, and writes model GUIDs and numbers back into the map objects'
 * semantics. Each selection method runs the same way: return early when nothing is selected,
 * create one scratch object handle, save the array returned by MPLF.CloseSiteForMap, and walk the
 * selection with FIRST and then NEXT. Each object is sorted by its segment name and read through
 * the semantic codes in AppComHelper.IDS. In finally, the saved array goes back to
 * MPLF.OpenSiteForMap and the handle is freed. The Update methods instead build semantic select
 * contexts, rewrite the matching objects and commit each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AppComHelper;
using MainDll;
using MainDll.MP_v09;
using MainDll.general;
using MainDll.KP;

namespace IxroTor
{
    public partial class PanAppComHelper : AppComHelper.IAppComHelper
    {
        #region Add Objects

        #region Ground

        /// <summary>
        /// Builds the survey model from the current selection. "УЧАСТОК" objects become parcels of
        /// MP9, and "КАДАСТРОВЫЙ_УЧАСТОК" objects become cadastral entries, or contours added to a
        /// cadastral block. Only areal (SQUARE) objects on the main map are used. The progress bar
        /// moves one step per selected object, whatever its kind.
        /// </summary>
        public void GetSelectObjects(ProgressBar progressBar)
        {
            // The bar is reset before the early return, so a call with nothing selected still
            // leaves it at 0.
            progressBar.Value = 0;

            // Nothing is read when there is no MP9 model to fill or when the map has no selection.
            if (AppComHelper.MSF.MP9 == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;
            // создаем новый объект под выделение
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            // The returned array is the only thing that lets the finally block reopen the sites,
            // so it must be kept until then.
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                // The maximum is the total count of selected objects. Each pass of the loop adds
                // one, so the bar reaches the maximum only if every object is walked.
                progressBar.Maximum = MapAccess.mapTotalSeekObjectCount(hMap);

                // The same handle hObj is moved onto each selected object in turn. The loop ends
                // when the seek returns 0 or less.
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    progressBar.Value++;
                    
                    // An object that belongs to another site shows a message and is skipped by the
                    // else-if chain. With several such objects, the message appears once for each.
                    if (MapAccess.mapGetObjectSiteIdent(hMap, hObj) != hMap)
                    {
                        MessageBox.Show("Выделяйте объекты только на основной карте");
                    }
                    else if (MapAccess.mapObjectLocal(hObj) == OBJLOCAL.SQUARE) // если площадной объект то это может быть наш участок
                    {
                       
                        // Parcel objects are matched by segment name. Their GUID comes from myTask
                        // using the MP9 GUID, so the same map object always resolves to the same
                        // parcel.
                        if (MapAccess.netSegmentName(hObj) == "УЧАСТОК")
                        {
                            Guid guidP = this.myTask.GetParcelGUID(hObj, AppComHelper.MSF.MP9.GUID);

                            // A parcel is added only if MP9 does not already hold this GUID, so
                            // selecting an object again does not duplicate it.
                            if (!AppComHelper.MSF.MP9.ParcelContains(guidP))
                            {
                                ClassParcel_v09 parcel = new ClassParcel_v09(AppComHelper.MSF.MP9, guidP);
                                AppComHelper.MSF.MP9.Parcels.Add(parcel);
                            }
                        }
                        else if (MapAccess.netSegmentName(hObj) == "КАДАСТРОВЫЙ_УЧАСТОК")
                        {
                            // Both values stay empty when their semantic is missing, and that
                            // decides which branch further down runs, if any.
                            int iSemNumber = 0;
                            string cad_block = string.Empty;

                            // cad_block holds the CadastralBlock semantic, and cad_number_read
                            // holds the CadastralNumber semantic. Which one is present decides the
                            // branch below.
                            iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralBlock);
                            if (iSemNumber > 0)
                                cad_block = MapAccess.netSemanticValue(hObj, iSemNumber);

                            string cad_number_read = string.Empty;

                            iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralNumber);
                            if (iSemNumber > 0)
                            {
                                cad_number_read = MapAccess.netSemanticValue(hObj, iSemNumber);
                                // A number with '/' and no 'П' skips the object entirely; continue
                                // still advances the seek. Otherwise, any text from '(' on is cut
                                // off and trimmed, so "12:34:5 (2)" becomes "12:34:5".
                                if (cad_number_read.Contains('/') && !cad_number_read.Contains('П'))
                                    continue;
                                else if (cad_number_read.Contains('('))
                                    cad_number_read = cad_number_read.Substring(0, cad_number_read.IndexOf('(')).Trim();
                            }
                                

                            // The border is collected by the cleaned number. If the number
                            // semantic was missing, an empty string is passed.
                            ClassBorder border_cad = GetBorder(ObjType.CadastralNumberOKS, cad_number_read, Guid.Empty, Guid.Empty);

                            // The contour count sets the default type: 3 contours give
                            // MultiContour, 1 gives SingleContour.
                            ParcelType type = border_cad.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour;
                            iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CategoryParcelKPT);
                            if (iSemNumber > 0)
                            {
                                // The category value is turned into an ID through dParcels_v1 and
                                // then into a ParcelType. It replaces the contour-based type
                                // unless it comes out as FootPrint.
                                ParcelType parcelType = AppComHelper.MSF.GetParcelType(AppComHelper.MSF.dParcels_v1.GetIDByValue(MapAccess.netSemanticValue(hObj, iSemNumber)).ToString());
                                if (parcelType != ParcelType.FootPrint)
                                    type = parcelType;
                            }

                            // The area is cast to int and stays 0 when the semantic is absent.
                            // Later code only applies it when it is above 0.
                            int iArea = 0;
                            iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.Area);
                            if (iSemNumber > 0)
                                iArea = (int)MapAccess.netSemanticLongValue(hObj, iSemNumber);

                            // A block number takes priority. When both a block and a number are
                            // present, the object's contours go into the block, and no cadastral
                            // entry is made for the number itself.
                            if (!String.IsNullOrEmpty(cad_block))
                            {
                                ClassCadastral cadastral = AppComHelper.MSF.MP9.GetCadastralByNumber(cad_block);

                                if (cadastral == null)
                                {
                                    // A block not yet in MP9 is created with type Clarify and an
                                    // empty border. It gets the MagistralArea value as its area
                                    // only when that value is positive.
                                    cadastral = new ClassCadastral(ParcelType.Clarify, cad_block, new ClassBorder());
                                    iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.MagistralArea);
                                    if (iSemNumber > 0)
                                    {
                                        int iMagArea = (int)MapAccess.netSemanticLongValue(hObj, iSemNumber);
                                        if (iMagArea > 0)
                                            cadastral.Area = iMagArea;
                                    }
                                    AppComHelper.MSF.MP9.Cadastrals.Add(cadastral);
                                }
                                // Each contour is stamped with the object's own number and area
                                // before being appended to the block. There is no check for
                                // contours already in the block border.
                                if (cadastral != null)
                                {
                                    for (int i = 0; i < border_cad.ContourCount; i++ )
                                    {
                                        border_cad.Contours[i].CadNumber = cad_number_read;
                                        border_cad.Contours[i].Area = iArea;
                                    }
                                    cadastral.Border.Contours.AddRange(border_cad.Contours);
                                }
                                    
                            }
                            else if (!String.IsNullOrEmpty(cad_number_read))
                            {
                                // Without a block, the number is looked up in MP9. An existing
                                // entry is left unchanged, and a new one is built from the border
                                // and the type chosen above.
                                ClassCadastral cadastral = AppComHelper.MSF.MP9.GetCadastralByNumber(cad_number_read);
                                //создаем новый элемент
                                if (cadastral == null)
                                {
                                    // GetSubCadastarlMultyContour receives the new entry by ref
                                    // before any area is set and before it is added to MP9.
                                    cadastral = new ClassCadastral(type, cad_number_read, border_cad);
                                    GetSubCadastarlMultyContour(ref cadastral);
                                    if (iArea > 0)
                                        cadastral.Area = iArea;
                                    AppComHelper.MSF.MP9.Cadastrals.Add(cadastral);
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the walk at the current object. Objects already added stay in
                // MP9, and finally still restores the sites.
                AppComHelper.MSF.WriteError("GetSelectObjects Ground", e);
            }
            finally
            {
                // The sites are reopened with the saved array first; only then is the scratch
                // handle released.
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Orients the polygons of every contour. Polygon 0 of each contour is set clockwise and
        /// every later polygon counterclockwise. The border is changed in place through the ref
        /// parameter.
        /// </summary>
        private void BorderDirection(ref ClassBorder border)
        {
            for (int contourIndex = 0; contourIndex < border.ContourCount; contourIndex++)
            {
                for (int polyIndex = 0; polyIndex < border.Contours[contourIndex].PolyCount; polyIndex++)
                {
                    border.Contours[contourIndex].Polygons[polyIndex].SetDirection(polyIndex == 0 ? AppComHelper.DIRECTION.CLOCKWISE : AppComHelper.DIRECTION.COUNTERCLOCKWISE);
                }
            }
        }
       
        #endregion

        #region Parent

        /// <summary>
        /// Fills techPlan.Parents with the selected "КАДАСТРОВЫЙ_УЧАСТОК" objects. The two
        /// overloads below repeat this logic exactly for ClassTP_v06 and ClassTP_v07.
        /// </summary>
        public void GetSelectParents(ref MainDll.TP.ClassTP techPlan)
        {
            // A null plan or an empty selection returns before any handle is created, so there is
            // nothing to release.
            if (techPlan == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;

            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    // Unlike the ground selection, there is no SQUARE check here. Objects from
                    // other sites show the message and are skipped with continue.
                    if (MapAccess.mapGetObjectSiteIdent(hMap, hObj) != hMap)
                    {
                        MessageBox.Show("Выделяйте объекты только на основной карте");
                        continue;
                    }

                    if (MapAccess.netSegmentName(hObj) == "КАДАСТРОВЫЙ_УЧАСТОК")
                    {
                        // проверяем по классу
                        string cad_number = String.Empty;

                        int iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralNumber);
                        if (iSemNumber > 0)
                        {
                            cad_number = MapAccess.netSemanticValue(hObj, iSemNumber);
                            // Here any '/' skips the object; the 'П' exception used in the ground
                            // selection does not apply. A "(" suffix is cut off as it is there.
                            if (cad_number.Contains("/")) // это многоконтурный
                                continue;
                            else if (cad_number.Contains("("))
                                cad_number = cad_number.Substring(0, cad_number.IndexOf("(")).Trim();

                        }

                        // When the number semantic is missing, cad_number stays empty and the
                        // object adds nothing.
                        if (!String.IsNullOrEmpty(cad_number))
                        {
                            // Parents are de-duplicated by number, so reselecting a parcel, or
                            // selecting two objects with the same number, adds only one parent.
                            ClassCadastral parent = techPlan.GetParentByNumber(cad_number);

                            if (parent == null)
                            {
                                ClassBorder border_cad = GetBorder(ObjType.CadastralNumberOKS, cad_number, Guid.Empty, Guid.Empty);
                                // The parent's type comes only from its contour count: more than
                                // one contour gives MultiContour.
                                ClassCadastral cad = new ClassCadastral(border_cad.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour, cad_number, border_cad);
                                techPlan.Parents.Add(cad);
                            }
                        }
                    }
                   
                }
            }
            catch (Exception e)
            {
                // Errors are logged under the name "GetSelectObjects", the same label the other
                // selection methods use.
                AppComHelper.MSF.WriteError("GetSelectObjects", e);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Same logic as the ClassTP overload, applied to a ClassTP_v06 plan.
        /// </summary>
        public void GetSelectParents(ref MainDll.TP.ClassTP_v06 techPlan)
        {
            if (techPlan == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;

            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    if (MapAccess.mapGetObjectSiteIdent(hMap, hObj) != hMap)
                    {
                        MessageBox.Show("Выделяйте объекты только на основной карте");
                        continue;
                    }

                    if (MapAccess.netSegmentName(hObj) == "КАДАСТРОВЫЙ_УЧАСТОК")
                    {
                        // проверяем по классу
                        string cad_number = String.Empty;

                        int iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralNumber);
                        if (iSemNumber > 0)
                        {
                            cad_number = MapAccess.netSemanticValue(hObj, iSemNumber);
                            if (cad_number.Contains("/")) // это многоконтурный
                                continue;
                            else if (cad_number.Contains("("))
                                cad_number = cad_number.Substring(0, cad_number.IndexOf("(")).Trim();

                        }

                        if (!String.IsNullOrEmpty(cad_number))
                        {
                            ClassCadastral parent = techPlan.GetParentByNumber(cad_number);

                            if (parent == null)
                            {
                                ClassBorder border_cad = GetBorder(ObjType.CadastralNumberOKS, cad_number, Guid.Empty, Guid.Empty);
                                ClassCadastral cad = new ClassCadastral(border_cad.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour, cad_number, border_cad);
                                techPlan.Parents.Add(cad);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AppComHelper.MSF.WriteError("GetSelectObjects", e);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Same logic as the ClassTP overload, applied to a ClassTP_v07 plan.
        /// </summary>
        public void GetSelectParents(ref MainDll.TP_v07.ClassTP_v07 techPlan)
        {
            if (techPlan == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;

            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    if (MapAccess.mapGetObjectSiteIdent(hMap, hObj) != hMap)
                    {
                        MessageBox.Show("Выделяйте объекты только на основной карте");
                        continue;
                    }

                    if (MapAccess.netSegmentName(hObj) == "КАДАСТРОВЫЙ_УЧАСТОК")
                    {
                        // проверяем по классу
                        string cad_number = String.Empty;

                        int iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralNumber);
                        if (iSemNumber > 0)
                        {
                            cad_number = MapAccess.netSemanticValue(hObj, iSemNumber);
                            if (cad_number.Contains("/")) // это многоконтурный
                                continue;
                            else if (cad_number.Contains("("))
                                cad_number = cad_number.Substring(0, cad_number.IndexOf("(")).Trim();

                        }

                        if (!String.IsNullOrEmpty(cad_number))
                        {
                            ClassCadastral parent = techPlan.GetParentByNumber(cad_number);

                            if (parent == null)
                            {
                                ClassBorder border_cad = GetBorder(ObjType.CadastralNumberOKS, cad_number, Guid.Empty, Guid.Empty);
                                ClassCadastral cad = new ClassCadastral(border_cad.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour, cad_number, border_cad);
                                techPlan.Parents.Add(cad);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AppComHelper.MSF.WriteError("GetSelectObjects", e);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        #endregion

        #region Contour

        /// <summary>
        /// Turns the selected objects into contours for one owner, given by _guid, and one object,
        /// given by _guid_obj, with an optional part given by _guid_sub. Selected objects are first
        /// filtered and their map keys collected. Each key is then sought again, made into a
        /// contour, stamped with the GUIDs and committed. The method returns the contours in index
        /// order. It returns null when nothing is selected, the type is not handled, the user
        /// cancels, no contour is built, or an exception is logged.
        /// </summary>
        public MainDll.general.ClassContour[] GetSelectContours(AppComHelper.ObjType type, Guid _guid, Guid _guid_obj, Guid _guid_sub)
        {
            if (MapAccess.mapGetTotalSelectFlag(hMap) > 0)
            {
                // создаем новый объект под выделение
                int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
                // Saved here and restored in finally. Even the Cancel return inside the try still
                // reopens the sites and frees hObj.
                object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

                try
                {
                    int semanticNumber = 0;
                    string typeName = String.Empty;
                    // Each owner type picks the semantic that stores the owner GUID and a noun for
                    // the prompt. Types not listed leave semanticNumber at 0, and the method falls
                    // through to return null.
                    switch (type)
                    {
                        case ObjType.ConstructionProject:
                        case ObjType.ExistingBuilding:
                        case ObjType.RealtyOKS:
                        case ObjType.BoundaryOfObjectRealty:
                            semanticNumber = (int)AppComHelper.IDS.TP_GUID;
                            typeName = "Технического плана";
                            break;
                        case ObjType.Parcel:
                        case ObjType.CommonParcel:
                            semanticNumber = (int)AppComHelper.IDS.MP_GUID;
                            typeName = "Межевого плана";
                            break;
                        case ObjType.Zone:
                            semanticNumber = (int)AppComHelper.IDS.KP_GUID;
                            typeName = "Зона";
                            break;
                    }

                    if (semanticNumber > 0)
                    {
                        List<int> listObjKey = new List<int>();
                        Dictionary<int, ClassContour> dObjKeyContour = new Dictionary<int,ClassContour>();
                        List<ClassContour> listContours = new List<ClassContour>();

                        for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                        {
                            // The object's layer must match the owner kind: "ЗДАНИЯ, СООРУЖЕНИЯ"
                            // for technical plans, "УЧАСТОК" or "ЧАСТИ_УЧАСТКА" for survey plans,
                            // and "ЗОНЫ" for zones. Any other object is ignored silently.
                            if ((semanticNumber == (int)AppComHelper.IDS.TP_GUID && MapAccess.netSegmentName(hObj) == "ЗДАНИЯ, СООРУЖЕНИЯ") ||  // контур для объекта
                                (semanticNumber == (int)AppComHelper.IDS.MP_GUID && (MapAccess.netSegmentName(hObj) == "УЧАСТОК" || MapAccess.netSegmentName(hObj) == "ЧАСТИ_УЧАСТКА")) ||  // контур для участка или его части
                                (semanticNumber == (int)AppComHelper.IDS.KP_GUID && MapAccess.netSegmentName(hObj) == "ЗОНЫ"))      // контур для зоны
                            {
                                int cadObjKey = MapAccess.mapObjectKey(hObj);
                                // Without a part GUID, the object-link semantic is checked; with
                                // one, the part-link semantic is checked. An object with no such
                                // semantic is added without asking.
                                if (_guid_sub == Guid.Empty)
                                {
                                    int cadSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralObject);
                                    if (cadSemNumber > 0)
                                    {
                                        // A link that parses to the same GUID as the target means
                                        // the object is already attached here, so it is skipped
                                        // without a prompt. A different or unparsable value leads
                                        // to the prompt.
                                        Guid guidObj = new Guid();
                                        // чекаем на наличие контура в объекте
                                        if (Guid.TryParse(MapAccess.netSemanticValue(hObj, cadSemNumber), out guidObj) && _guid_obj.Equals(guidObj))
                                            continue;

                                        // Yes keeps the object, No skips it, and Cancel abandons
                                        // the whole call with null. Nothing is written to the map
                                        // before this point, so cancelling leaves no partial
                                        // changes.
                                        DialogResult res = MessageBox.Show(String.Format("Объект с номером на карте {0}уже входит в состав другого {1}.\nДля добавления данного Объекта нажмите \"Да\".\nДля продолжения (Пропустить) нажмите \"Нет\".", cadObjKey, typeName), "Внимание!", MessageBoxButtons.YesNoCancel);

                                        if (res == DialogResult.Cancel)
                                            return null;
                                        if (res == DialogResult.No)
                                            continue;
                                    }
                                }
                                else
                                {
                                    int cadSubSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.CadastralObjectPart);
                                    if (cadSubSemNumber > 0)
                                    {
                                        Guid guidObjPart = new Guid();
                                        //чекаем на наличие контура в части
                                        if (Guid.TryParse(MapAccess.netSemanticValue(hObj, cadSubSemNumber), out guidObjPart) && _guid_sub.Equals(guidObjPart))
                                            continue;

                                        // Same three-way choice as above, applied to the part
                                        // link.
                                        DialogResult res2 = MessageBox.Show(String.Format("Объект с номером на карте {0}уже входит в состав другого {1}.\nДля добавления данного Объекта нажмите \"Да\".\nДля продолжения (Пропустить) нажмите \"Нет\".", cadObjKey, typeName), "Внимание!", MessageBoxButtons.YesNoCancel);

                                        if (res2 == DialogResult.Cancel)
                                            return null;
                                        if (res2 == DialogResult.No)
                                            continue;
                                    }
                                }
                                
                                // Only keys are kept in this pass, because hObj is being moved by
                                // the seek. Geometry is read and semantics written in the second
                                // pass.
                                listObjKey.Add(cadObjKey);
                            }
                        }

                        // mapSeekSiteObject moves hObj onto the object with this key on the main
                        // site. A key that can no longer be found is skipped.
                        foreach (int key in listObjKey)
                        {
                            if (MapAccess.mapSeekSiteObject(hMap, hMap, hObj, key) > 0)
                            {
                                int indexContour = 0;
                                // пытаемся создать контур
                                ClassContour contour = MPLF.CreateContour(hObj, out indexContour);
                                if (contour != null)
                                {
                                    // The owner GUID goes into the type's semantic, and the object
                                    // GUID into CadastralObject. The part link is set when a part
                                    // GUID was given and cleared otherwise, so an object moved
                                    // from a part to the whole object loses its old part link.
                                    MapAccess.mapSemanticUpdate(hObj, semanticNumber, _guid.ToString(), 256);
                                    MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.CadastralObject, _guid_obj.ToString(), 256);
                                    if (_guid_sub != Guid.Empty)
                                        MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.CadastralObjectPart, _guid_sub.ToString(), 256);
                                    else
                                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.CadastralObjectPart);

                                    // Each object is committed right after its semantics change,
                                    // so objects processed before a later exception keep their new
                                    // links.
                                    MapAccess.mapCommitObject(hObj);
                                    // Positioned contours are keyed by index. Two contours with
                                    // the same index make Add throw, which is logged, and the
                                    // method then returns null.
                                    if (indexContour > 0)
                                        dObjKeyContour.Add(indexContour, contour);
                                    else
                                        listContours.Add(contour);
                                }
                            }
                        }

                        if (dObjKeyContour.Count > 0)
                        {
                            // Positioned contours are merged in ascending index and inserted at
                            // index-1, or appended when that is past the end. Example:
                            // unpositioned [A,B] with {1:X, 3:Y} gives [X,A,B], then 3 ≤ 3 inserts
                            // Y at 2, giving [X,A,Y,B].
                            foreach (KeyValuePair<int, ClassContour> pair in dObjKeyContour.OrderBy(p => p.Key))
                            {
                                if (pair.Key <= listContours.Count)
                                    listContours.Insert(pair.Key - 1, pair.Value);
                                else
                                    listContours.Add(pair.Value);
                            }
                        }

                        // An empty list is not returned as an empty array; control falls through
                        // to return null.
                        if (listContours.Count > 0)
                            return listContours.ToArray();
                    }
                }
                catch (Exception e)
                {
                    AppComHelper.MSF.WriteError("GetSelectObjects", e);
                }
                finally
                {
                    MPLF.OpenSiteForMap(hMap, arrShiftData);

                    MapAccess.mapFreeObject(hObj);
                }
            }

            return null;
        }

        /// <summary>
        /// Removes contour links from map objects that match the given object, part and contour
        /// GUIDs. Each match loses its object, part, contour, plan-GUID and two numerically coded
        /// semantics, and is committed. Exceptions are not caught here; finally only frees the
        /// handle and the context.
        /// </summary>
        public void CleareObject(Guid guid_object, Guid guid_sub, Guid guid_contour)
        {
            // чистим объекты от контура
            int hSelCon = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            // The select context is created on the main site only, so objects in other sites are
            // never cleared.
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);

            try
            {
                // Counts the conditions added so the code knows whether they need an AND link.
                int conditionCount = 0;
                // объект по guidу объекта
                if (guid_object != Guid.Empty)
                {
                    // An empty object GUID adds no condition. Clearing then is not limited to one
                    // object.
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.CadastralObject, guid_object.ToString());
                    conditionCount++;
                }

                if (guid_sub != Guid.Empty)
                {
                    conditionCount++;
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.CadastralObjectPart, guid_sub.ToString());
                }
                else // чистим только то что по классу родителя
                {
                    conditionCount++;
                    // Without a part GUID, this condition on the part semantic keeps clearing to
                    // objects selected by the parent alone. conditionCount is therefore always at least 1
                    // past this point.
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMBAD, (int)AppComHelper.IDS.CadastralObjectPart, "");
                }

                if (guid_contour != Guid.Empty)
                {
                    conditionCount++;
                    // объект по guidу контура
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.CadastralBound, guid_contour.ToString());
                }

                // With several conditions, all must hold. With only the part condition, when both
                // the object and contour GUIDs are empty, no link is set.
                if (conditionCount > 1)
                    MapAccess.mapSelectSemanticLink(hSelCon, SemHow.CMAND);

                // The count is checked first, so the seek loop does not start when nothing
                // matches.
                if (MapAccess.mapSeekSelectObjectCount(hMap, hSelCon) > 0)
                {

                    for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(hMap, hObj, hSelCon, flag) > 0; flag = SEEKTYPE.NEXT)
                    {
                        // The same seven semantics are cleared whichever condition matched.
                        // Clearing an absent semantic is part of the same call for every object.
                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.CadastralObject);
                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.CadastralObjectPart);
                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.CadastralBound);
                        MapAccess.mapSemanticCleare(hObj, 34008);
                        MapAccess.mapSemanticCleare(hObj, 34009);
                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.TP_GUID);
                        MapAccess.mapSemanticCleare(hObj, (int)AppComHelper.IDS.MP_GUID);
                        MapAccess.mapCommitObject(hObj);
                    }
                }
            }
            finally
            {
                // The handle is freed before the context is deleted; both are released even if a
                // call above throws.
                MapAccess.mapFreeObject(hObj);
                MapAccess.mapDeleteSelectContext(hSelCon);
            }
        }

        #endregion

        #region Zone

        /// <summary>
        /// Attaches every selected "ЗОНЫ" object to the given zone as a new contour. Unlike the
        /// other selection methods, objects from other sites are not rejected here.
        /// </summary>
        public void GetSelectObjects(ref MainDll.KP.ClassZone zone)
        {
            // A null zone or an empty selection returns before the handle and site data are
            // created.
            if (zone == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;

            // создаем новый объект под выделение
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    if (MapAccess.netSegmentName(hObj) == "ЗОНЫ")
                    {

                        //удаляем все семантики "ЗОН"
                        int iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.Zone_KP);
                        // All Zone_KP semantics are deleted one by one, because an object may
                        // carry several. The loop re-queries after each delete until none is left.
                        while (iSemNumber > 0)
                        {
                            MapAccess.mapDeleteSemantic(hObj, iSemNumber);
                            iSemNumber = MapAccess.mapSemanticNumber(hObj, (int)AppComHelper.IDS.Zone_KP);
                        }

                        // The object is relinked to the current Zones collection by its ID,
                        // replacing whatever zone it pointed to before.
                        MapAccess.mapAppendSemantic(hObj, (int)AppComHelper.IDS.Zone_KP, AppComHelper.MSF.Zones.ID.ToString(), 18);
                        int indexContour = 0;
                        //создаем контуры для объекта
                        ClassContour contour = MPLF.CreateContour(hObj, out indexContour);

                        if (contour != null)
                        {
                            // The group number is the zone's Index; the position in the group is
                            // the contour count before the add. With 2 contours already in the
                            // border, the new contour gets "2" and becomes the third.
                            MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.GroupBordersZone, zone.Index.ToString(), 18);
                            MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.IndexInGroupBorderZone, zone.Border.Contours.Count.ToString(), 18);

                            // The contour is added only after its position was written, which
                            // keeps the stored position equal to its list index.
                            zone.Border.Contours.Add(contour);
                        }
                        // The commit runs even when no contour was built, so the Zone_KP
                        // replacement above is kept in that case too.
                        MapAccess.mapCommitObject(hObj);
                    }
                }
            }
            catch (Exception e)
            {
                AppComHelper.MSF.WriteError("GetSelectObjects", e);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Makes a new zone in MSF.Zones for each selected zone object. The layer check is left to
        /// ZoneAppendSemantic, so a contour GUID is fetched for every selected object, including
        /// non-zone ones.
        /// </summary>
        public void GetSelectObjects()
        {
            // Without a Zones collection there is nothing to add to, so the selection is not
            // walked.
            if (AppComHelper.MSF.Zones == null || MapAccess.mapGetTotalSelectFlag(hMap) <= 0)
                return;

            // создаем новый объект под выделение
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

            try
            {
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    Guid guidZ = myTask.GetZoneConturGUID(hObj, AppComHelper.MSF.Zones.ID);
                    
                    // The returned bool is not checked. Objects from other layers are simply
                    // skipped.
                    ZoneAppendSemantic(guidZ, hObj);
                }
            }
            catch (Exception e)
            {
                AppComHelper.MSF.WriteError("GetSelectObjects", e);
            }
            finally
            {
                MPLF.OpenSiteForMap(hMap, arrShiftData);

                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Registers the map object as a new zone with the given GUID and returns true. It returns
        /// false without changes when the object is not on the "ЗОНЫ" layer. The object is relinked
        /// to the current Zones collection and given a group number equal to its list position.
        /// </summary>
        public bool ZoneAppendSemantic(Guid guid, int selObj)
        {
            if (MapAccess.netSegmentName(selObj) == "ЗОНЫ")
            {
                // The current Zone_KP value is read into zoneID before the semantic is deleted
                // below.
                int iSemNumber = MapAccess.mapSemanticNumber(selObj, (int)AppComHelper.IDS.Zone_KP);
                string zoneID = string.Empty;
                if (iSemNumber > 0)
                    zoneID = MapAccess.netSemanticValue(selObj, iSemNumber);

                ClassZone zone = new ClassZone();
                zone.GUID = guid;

                //удаляем все семантики "ЗОН"
                iSemNumber = MapAccess.mapSemanticNumber(selObj, (int)AppComHelper.IDS.Zone_KP);
                // Same repeated delete as in the zone overload: every Zone_KP occurrence goes
                // before one fresh value is appended.
                while (iSemNumber > 0)
                {
                    MapAccess.mapDeleteSemantic(selObj, iSemNumber);
                    iSemNumber = MapAccess.mapSemanticNumber(selObj, (int)AppComHelper.IDS.Zone_KP);
                }

                MapAccess.mapAppendSemantic(selObj, (int)AppComHelper.IDS.Zone_KP, AppComHelper.MSF.Zones.ID.ToString(), 18);
                // The group number is the zone count before Add. With 4 zones, the object gets "4"
                // and the new zone sits at index 4.
                MapAccess.mapSemanticUpdate(selObj, (int)AppComHelper.IDS.GroupBordersZone, AppComHelper.MSF.Zones.Zones.Count.ToString(), 18);
                MapAccess.mapCommitObject(selObj);

                // The zone is added before UpdateBorderBD is called with the collection ID.
                AppComHelper.MSF.Zones.Zones.Add(zone);

                // обновляем зону в базе
                zone.UpdateBorderBD(AppComHelper.MSF.Zones.ID);

                // проставляем новую семантику
                MapAccess.mapCommitObject(selObj);
                // The object is committed twice, once before and once after the model and database
                // update.
                return true;
            }

            return false;
        }

        #endregion
        #region subParcel

        /// <summary>
        /// Adds to the parcel a sub-parcel for each selected areal "ЧАСТИ_УЧАСТКА" object. The GUID
        /// comes from myTask using the plan and parcel GUIDs, and a sub-parcel already in the
        /// parcel is not added again.
        /// </summary>
        public void GetSelectSubObjects(ref MainDll.MP_v09.ClassParcel_v09 parcel)
        {
            // With nothing selected, no handle is created and the parcel is left unchanged.
            if (MapAccess.mapGetTotalSelectFlag(hMap) > 0)
            {
                // создаем новый объект под выделение
                int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
                object[] arrShiftData = MPLF.CloseSiteForMap(hMap);

                try
                {
                    for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(hMap, hObj, flag) > 0; flag = SEEKTYPE.NEXT)
                    {
                        // Only areal objects on the parts layer count; the site of the object is
                        // not checked here.
                        if (MapAccess.mapObjectLocal(hObj) == OBJLOCAL.SQUARE && MapAccess.netSegmentName(hObj) == "ЧАСТИ_УЧАСТКА") // если площадной объект то это может быть подучасток
                        {
                            Guid guidSP = myTask.GetSubParcelGUID(hObj, parcel.MP.GUID, parcel.GUID);

                            if (!parcel.SubParcelContains(guidSP))
                            {
                                MainDll.MP_v09.ClassSubParcel_v09 subParcel = new MainDll.MP_v09.ClassSubParcel_v09(parcel, guidSP);
                                parcel.SubParcels.Add(subParcel);
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and the walk stops, but sub-parcels already added stay in
                    // the parcel.
                    AppComHelper.MSF.WriteError("GetSelectSubObjects", e);
                }
                finally
                {
                    MPLF.OpenSiteForMap(hMap, arrShiftData);

                    MapAccess.mapFreeObject(hObj);
                }
            }
        }

        #endregion

        #endregion

        #region Update

        // записываем обновленные семантики
        public void SetSemantic(int aObj, AppComHelper.ObjType type, Guid guid, Guid objGuid, Guid subGuid, Guid conGuid)
        {
            // Passes every GUID through to MPLF.SetSemantic, with 0 as its last argument.
            MPLF.SetSemantic(aObj, type, guid, objGuid, subGuid, conGuid, 0);
        }

        // обновляем состав частей объекта во всех его контурах
        public void UpdateTPGUID(MainDll.TP_v07.ClassTP_v07 tp)
        {
            // создаем набор выбора всех объектов у нас в карте с нужной нам семантикой
            int hSelCon = MapAccess.mapCreateMapSelectContext(hMap);
            // объект под выделение
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);

            // For every building-type object of the plan, finds the map objects linked to that
            // object's GUID and writes the plan's number and GUID into them. One select context is
            // shared by all objects, and each one appends another CadastralObject condition to it.
            try
            {
                foreach (MainDll.TP_v07.ClassOKS_v07 obj in tp.Objects)
                {
                    if (obj.Type == ObjType.RealtyOKS || obj.Type == ObjType.ConstructionProject || obj.Type == ObjType.ExistingBuilding)
                    {
                        // The context is not cleared between objects, so conditions from earlier
                        // objects are still in it when the next one is searched.
                        MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.CadastralObject, obj.GUID.ToString());
                        SEEKTYPE flag = SEEKTYPE.FIRST;
                        int count_feat = MapAccess.mapSeekSelectObjectCount(hMap, hSelCon);
                        // The loop runs as many times as the count reported. A failed seek leaves
                        // flag unchanged, so the next pass retries the same seek.
                        for (int i = 0; i < count_feat; i++)
                        {
                            if (MapAccess.mapSeekSelectObject(hMap, hObj, hSelCon, flag) != 0)
                            {

                                // The plan number goes into KadastrNumberOKS and the plan GUID
                                // into TP_GUID. UpdateTPName later searches by that TP_GUID value.
                                MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.KadastrNumberOKS, tp.Number, 256);
                                MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.TP_GUID, tp.GUID.ToString(), 256);

                                MapAccess.mapCommitObject(hObj);
                                flag = SEEKTYPE.NEXT;
                            }
                        }
                    }
                }
            }
            finally
            {
                // The context and handle are released whether or not a seek or update throws.
                MapAccess.mapDeleteSelectContext(hSelCon);
                MapAccess.mapFreeObject(hObj);
            }
        }

        //обновляем состав частей только гуид тп
        public void UpdateTPName(MainDll.TP_v07.ClassTP_v07 tp)
        {
            // Uses myTask.HMap rather than hMap and a site-level context and object on that map's
            // own site.
            int hSelCon = MapAccess.mapCreateSiteSelectContext(myTask.HMap, myTask.HMap);
            int hObj = MapAccess.mapCreateSiteObject(myTask.HMap, myTask.HMap, KIND.IDDOUBLE2, 0);
            
            try
            {
                // A single equality condition on TP_GUID selects every object already linked to
                // this plan by UpdateTPGUID.
                MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.TP_GUID, tp.GUID.ToString());
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(myTask.HMap, myTask.HMap, hObj, hSelCon, flag) > 0; flag = SEEKTYPE.NEXT)
                {

                    // Only the number semantic is rewritten, so renaming the plan updates its
                    // objects without touching their GUID links.
                    MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.KadastrNumberOKS, tp.Number, 256);
                    MapAccess.mapCommitObject(hObj);
                }
            }
            finally
            {
                MapAccess.mapDeleteSelectContext(hSelCon);
                MapAccess.mapFreeObject(hObj);
            }
        }

        // обновляем состав частей участка во всех его контурах
        public void UpdateMPGUID(MainDll.MP_v09.ClassMP_v09 mp)
        {
            // создаем набор выбора всех объектов у нас в карте с нужной нам семантикой
            int hSelCon = MapAccess.mapCreateMapSelectContext(hMap);
            // объект под выделение
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
            
            // Same pattern as UpdateTPGUID, run over the survey plan's parcels, with the context
            // shared and growing across parcels.
            try
            {
                foreach (ClassParcel_v09 par in mp.Parcels)
                {
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.CadastralObject, par.GUID.ToString());
                    SEEKTYPE flag = SEEKTYPE.FIRST;
                    int count_feat = MapAccess.mapSeekSelectObjectCount(hMap, hSelCon);
                    for (int i = 0; i < count_feat; i++)
                    {
                        if (MapAccess.mapSeekSelectObject(hMap, hObj, hSelCon, flag) != 0)
                        {

                            // The survey plan's number and GUID go into the same KadastrNumberOKS
                            // and TP_GUID semantics that the technical-plan update uses.
                            // UpdateMPName selects by that TP_GUID value.
                            MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.KadastrNumberOKS, mp.Number, 256);
                            MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.TP_GUID, mp.GUID.ToString(), 256);

                            MapAccess.mapCommitObject(hObj);
                            flag = SEEKTYPE.NEXT;
                        }
                    }
                }
            }
            finally
            {
                MapAccess.mapDeleteSelectContext(hSelCon);
                MapAccess.mapFreeObject(hObj);
            }
        }

        /// <summary>
        /// Rewrites the Number semantic on every object whose TP_GUID equals the survey plan's
        /// GUID. This is a different semantic from the KadastrNumberOKS that UpdateMPGUID writes.
        /// </summary>
        public void UpdateMPName(MainDll.MP_v09.ClassMP_v09 mp)
        {
            int hSelCon = MapAccess.mapCreateSiteSelectContext(myTask.HMap, myTask.HMap);
            int hObj = MapAccess.mapCreateSiteObject(myTask.HMap, myTask.HMap, KIND.IDDOUBLE2, 0);
            
            try
            {
                MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, (int)AppComHelper.IDS.TP_GUID, mp.GUID.ToString());
                for (SEEKTYPE flag = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(myTask.HMap, myTask.HMap, hObj, hSelCon, flag) > 0; flag = SEEKTYPE.NEXT)
                {
                    // Each object is committed on its own, so objects before a failure keep the
                    // new number.
                    MapAccess.mapSemanticUpdate(hObj, (int)AppComHelper.IDS.Number, mp.Number, 256);
                    MapAccess.mapCommitObject(hObj);
                }
            }
            finally
            {
                MapAccess.mapDeleteSelectContext(hSelCon);
                MapAccess.mapFreeObject(hObj);
            }
        }
        #endregion

        #region enother

        /// <summary>
        /// Returns the result of seeking the single map object whose link semantic equals guid, or
        /// 0. Object and building types are searched through CadastralObject, and CommonParcel and
        /// BoundaryOfObjectRealty through CadastralObjectPart.
        /// </summary>
        private int GetHObjByGUID(AppComHelper.ObjType objType, Guid guid)
        {
            int hSelCon = MapAccess.mapCreateSiteSelectContext(hMap, hMap);
            int hObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);

            try
            {
                int semanticNumber = 0;
                // Point and Line, like any type not listed, leave semanticNumber at 0, so the
                // method returns 0 without searching.
                switch (objType)
                {
                    case ObjType.ConstructionProject:
                    case ObjType.ExistingBuilding:
                    case ObjType.RealtyOKS:
                    case ObjType.Parcel:
                        semanticNumber = (int)AppComHelper.IDS.CadastralObject;
                        break;
                    case ObjType.CommonParcel:
                    case ObjType.BoundaryOfObjectRealty:
                        semanticNumber = (int)AppComHelper.IDS.CadastralObjectPart;
                        break;
                    case ObjType.Point:
                        break;
                    case ObjType.Line:
                        break;
                }

                if (semanticNumber != 0)
                {
                    MapAccess.mapSelectSemanticAppend(hSelCon, SemHow.CMEQUAL, semanticNumber, guid.ToString());
                    // Only an exact count of 1 returns a result; zero or several matches fall
                    // through to 0. On this path hObj is not freed here.
                    if (MapAccess.mapSeekSelectObjectCount(hMap, hSelCon) == 1)
                        return MapAccess.mapSeekSelectObject(hMap, hObj, hSelCon, SEEKTYPE.FIRST);
                }
                // The handle is freed only on the not-found path; finally deletes the context on
                // both paths.
                MapAccess.mapFreeObject(hObj);
                return 0;
            }
            finally
            {
                MapAccess.mapDeleteSelectContext(hSelCon);
            }
        }

        /// <summary>
        /// Always returns null; the number is not used.
        /// </summary>
        public MainDll.general.ClassCadastral GetCadastarlMultyContour(string number)
        {
            return null;
        }

        /// <summary>
        /// Builds a cadastral entry for the number from its map border, but only when MP9 is absent
        /// or does not yet hold that number. Otherwise it returns null. The result is not added to
        /// MP9 here.
        /// </summary>
        public MainDll.general.ClassCadastral GetCadastarlMultyContour_v06(string number)
        {
            try
            {
                if (AppComHelper.MSF.MP9 == null || AppComHelper.MSF.MP9.GetCadastralByNumber(number) == null)
                {
                    ClassBorder borderCad = GetBorder(ObjType.CadastralNumberOKS, number, Guid.Empty, Guid.Empty);

                    // Same rule as in the ground selection: more than one contour gives
                    // MultiContour.
                    ParcelType type = borderCad.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour;

                    ClassCadastral cadastral = new ClassCadastral(type, number, borderCad);
                    GetSubCadastarlMultyContour(ref cadastral);
                    // The sub-cadastral step runs on the entry before it is returned, as in the
                    // ground selection.
                    return cadastral;
                }
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the method falls through to return null,
                // the same result as for a number already present.
                AppComHelper.MSF.WriteError("GetCadastarlMultyContour_v06", e);
            }
            
            return null;
        }
        #endregion
    }
}
