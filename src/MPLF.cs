/*
 * Static helpers that move geometry and attributes between map objects reached through MapAccess
 * handles and the ClassBorder, ClassContour and ClassPolygon model. The reader methods walk an
 * object's paths, indexed from 0, and its points, numbered from 1. They round coordinates to two
 * decimals and log and skip paths with too few points. The CreateObject… writers create a site
 * object, append semantics, register an excode and localization, append points path by path,
 * commit, read the key and free the handle in a finally block. GetExcode turns object, contour and
 * land types into the excode these writers register, and CreateObjectOnPlan runs that per contour;
 * other helpers compute scales and frames, compare segments, build select contexts, save or delete
 * map files, and close and reopen sites.
 */
using System;
using System.Collections.Generic;
using AppComHelper;
using MainDll.general;

namespace IxroTor
{
    /// <summary>
    /// Has no instance members; everything is static and used through the type name, and viewX and
    /// viewY are the only state kept between calls.
    /// </summary>
    public class MPLF
    {
        #region Поля

        /// <summary>
        /// viewX and viewY are shared by every caller of mapSetScale and are passed by reference to
        /// mapSetViewScale.
        /// </summary>
        public static int viewX;
        public static int viewY;

        #endregion

        #region Методы

        /// <summary>
        /// Scales each frame dimension by 1000 and k, divides by the matching pixel size, rounds,
        /// and returns the larger of the two. Example: a frame 500 high and 800 wide in a 1000 by
        /// 1000 area with the default k gives 600 and 960, so 960 is returned. The default k is the
        /// float literal 1.2f widened to double, which is slightly above 1.2.
        /// </summary>
        public static int GetScale(DFrame frame, System.Drawing.Size size, double k = 1.2f)
        {
            var heightScale = (int)Math.Round((frame.Height * 1000 * k / size.Height));
            var widthScale = (int)Math.Round((frame.Width * 1000 * k / size.Width));
            
            if(heightScale > widthScale)
            {
                return heightScale;
            }
            else
            {
                return widthScale;
            }
        }

        /// <summary>
        /// 
        /// <remarks>Функция возвращает ФИО из строки эл.подписи.</remarks>
        /// </summary>
        /// <param name="subject">Строка эл.подписи.</param>
        /// <returns>Возвращает ФИО из строки эл.подписи.</returns>
        public static string GetCertFIO(string subject)
        {
            // All three start empty, so an SN, G or CN entry that never appears contributes
            // nothing to the result.
            string lastName = string.Empty;
            string firstName = string.Empty;
            string cn = string.Empty;
            string[] parts;

            // Splits on every comma, so a value that itself contains a comma is cut and its tail
            // is read as a separate token; a null subject throws here.
            foreach (string val in subject.Split(new char[] {','}))
            {
                // parts[0] is the text before the first '=' and parts[1] the text between the
                // first and any second '='; a token named SN, G or CN with no '=' makes the
                // parts[1] read below throw IndexOutOfRangeException.
                parts = val.Trim().Split(new char[] {'='});
                // Keys are matched case-sensitively after trimming; other keys are ignored, and a
                // key seen twice keeps its last value.
                switch (parts[0].Trim())
                {
                    case "SN":
                        lastName = parts[1].Trim();
                        break;
                    case "G":
                        firstName = parts[1].Trim();
                        break;
                    case "CN":
                        cn = parts[1].Trim();
                        break;
                }
            }

            // A non-empty CN always wins; otherwise surname and given name are joined by one
            // space. Example: "SN=A, G=B" gives "A B", "CN=C, SN=A" gives "C", and a subject with
            // none of the three keys gives a single space.
            return string.IsNullOrEmpty(cn) ? string.Format("{0} {1}", lastName, firstName) : cn;
        }

        /// <summary>
        /// Функция создания многоконтурного объекта из объекта карты для
        ///  объектов переопределения
        /// </summary>
        /// 
        ///<param name="aObj">Объект карты</param> 
        ///<param name="cadastral">Объект кадастрового квартала</param>
        public static ClassBorder CreateMultiContour(int aObj, bool cadastral = false)
        {
            // mapPolyCount gives the number of paths; a result of 0 or less skips all the work and
            // returns an empty ClassBorder.
            int contOutCount = MapAccess.mapPolyCount(aObj);
			if (contOutCount > 0)
			{
				// The localization is read once and decides both the point-count rule for every
				// path and, at the end, whether GetMultiContourByPolys or a single contour builds
				// the result.
				OBJLOCAL local = MapAccess.mapObjectLocal(aObj);
				List<ClassPolygon> contoursOut = new List<ClassPolygon>(contOutCount);

				// Paths are indexed from 0 here, while points inside a path are read below as j +
				// 1, so point numbering starts at 1.
				for (int i = 0; i < contOutCount; i++)
				{
				    // Area paths need at least 4 points, line paths at least 2 and point paths
				    // exactly 1; a path that fails is logged with its 0-based index and left out,
				    // and the loop goes on, so the result holds only paths that passed. Other
				    // localizations are not checked.
				    int pointCount = MapAccess.mapPointCount(aObj, i);
                    //  Если участок или КвЗУ
					if (local == OBJLOCAL.SQUARE && pointCount < 4)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", i), true);
					}
                    //  Если сущ границы
                    else if (local == OBJLOCAL.LINE && pointCount < 2)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", i), true);
                    }
                    else if (local == OBJLOCAL.POINT && pointCount != 1)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", i), true);
                    }
					else
					{
						ClassPolygon cntOut = new ClassPolygon();

                        for (int j = 0; j < pointCount; j++)
						{
							// Each coordinate pair is rounded to two decimals before it becomes a
							// ClassPoint, so everything built from this border works on rounded
							// values.
							cntOut.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, j + 1, i).Round(2)));
						} 
                        // Area paths are reoriented clockwise unless cadastral is true, in which
                        // case the direction read from the map is kept.
                        if (local == OBJLOCAL.SQUARE && !cadastral)
                        {
                            cntOut.SetDirection(DIRECTION.CLOCKWISE);
                        }
						contoursOut.Add(cntOut);
					}
				}
                // Выбранные объекты - это одиночные контуры
                if (local == OBJLOCAL.SQUARE)
                {
                    // For area objects the accepted paths go to MSF.GetMultiContourByPolys, which
                    // groups them into the border; if every path was rejected it receives an empty
                    // list.
                    return MSF.GetMultiContourByPolys(contoursOut);
  
                }
                else
                {
                    // Line, point and any other localization put all accepted paths into one
                    // ClassContour inside a one-element border.
                    ClassContour singleContour = new ClassContour(contoursOut);
                    List<ClassContour> listContour = new List<ClassContour>();

                    listContour.Add(singleContour);

                    return new ClassBorder(listContour);
                }
                
			}
			return new ClassBorder();
        }

        public static List<ClassContour> CreateListContour(int aObj, bool cadastral = false)
        {
            // Unlike CreateMultiContour, each accepted path becomes its own ClassContour, so the
            // list length equals the number of paths that pass the checks, and the list is empty
            // when the object has no paths.
            List<ClassContour> listContour = new List<ClassContour>();

            int contOutCount = MapAccess.mapPolyCount(aObj);

            if (contOutCount > 0)
            {
                OBJLOCAL local = MapAccess.mapObjectLocal(aObj);

                for (int i = 0; i < contOutCount; i++)
                {
                    // The same per-localization point-count rules as CreateMultiContour apply,
                    // with one exception for point objects below.
                    int pointCount = MapAccess.mapPointCount(aObj, i);
                    //  Если участок или КвЗУ
                    if (local == OBJLOCAL.SQUARE && pointCount < 4)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", i), true);
                    }
                    //  Если сущ границы
                    else if (local == OBJLOCAL.LINE && pointCount < 2)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", i), true);
                    }
                    else if (local == OBJLOCAL.POINT && pointCount != 1 && contOutCount != 1)
                    {
                        // This rejection applies only when the object has more than one path; a
                        // point object with a single path is accepted whatever its point count.
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", i), true);
                    }
                    else
                    {
                        ClassPolygon cntOut = new ClassPolygon();

                        for (int j = 0; j < pointCount; j++)
                        {
                            cntOut.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, j + 1, i).Round(2)));
                        }
                        if (local == OBJLOCAL.SQUARE && !cadastral)
                        {
                            cntOut.SetDirection(DIRECTION.CLOCKWISE);
                        }

                        // The contour holds just this one polygon; its LType is taken from the
                        // object's excode, so every contour built from one object gets the same
                        // LType.
                        ClassContour cont = new ClassContour(cntOut);
                       
                        // Определяем категория/тип/вид
                        switch (MapAccess.mapObjectExcode(aObj))
                        {
                            // Only the excodes listed here are mapped; any other gives
                            // (LandType)(-1), which the landType switches in GetExcode handle
                            // through their default cases. CreateContour maps a longer list of
                            // codes.
                            case 20001001: // * Без деления *
                            case 20001002: // * Без деления * 
                                cont.LType = LandType.None;
                                break;
                            case 20001004: // * Тип * 
                                cont.LType = LandType.Type;
                                break;
                            case 20001005: // * Вид *
                                cont.LType = LandType.Kind;
                                break;
                            default:
                                cont.LType = (LandType)(-1);
                                break;
                        }

                        listContour.Add(cont);
                    }
                }
            }
            return listContour;
        }

        /// <summary>
        /// Функция добавления информации о типе объекта и ссылок на родителя, подчиненного и контур
        /// </summary>
        /// 
        ///<param name="aObj">Объект карты</param>
        ///<param name="type">Тип объекта КПТ</param>
        ///<param name="guid">Новый идентификатор объекта КПТ</param>
        ///<param name="objGuid">Идентификатор родительского объекта</param>
        ///<param name="subGuid">Идентификатор связанного объекта</param>
        ///<param name="conGuid">Идентификатор контура</param>
        ///<param name="k">Количество контуров</param>
        public static void SetSemantic(int aObj, ObjType type, Guid guid, Guid objGuid, Guid subGuid, Guid conGuid, int k = 0)
        {
            // Идентификатор объекта
            if (guid != Guid.Empty)
            {
                // semCod picks the semantic under which guid is stored: one code for the BOUNDARY,
                // PARCEL, KV and ZZ types and another for the two contour types.
                int semCod = 0;
                switch (type)
                {
                    case ObjType.BOUNDARY:      // * Часть границы между субъектами 
                    case ObjType.PARCEL:        // * Земельный участок 
                    case ObjType.KV:            // * Кадастровый квартал
                    case ObjType.ZZ:
                    {
                        semCod = 34010;
                        break;
                    }
                    case ObjType.CONTOURS_EL:       // * Контура ЕЗ
                    case ObjType.CONTOURS_LESH:     // * Контура лесных выделов
                    {
                        semCod = 34011;
                        break;
                    }
                }
                // The identifier is written as Guid.ToString() text, the hyphenated 36-character
                // form; every mapSemanticUpdate call in this class passes 256 as its last
                // argument.
                MapAccess.mapSemanticUpdate(aObj, semCod, guid.ToString(), 256);
            }

            // Идентификатор родительского объекта
            if (objGuid != Guid.Empty)
            {
                // Each link is written only when its Guid is non-empty, so passing Guid.Empty
                // makes no call for that semantic.
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralObject, objGuid.ToString(), 256);
            }

            // Идентификатор связанного объекта
            if (subGuid != Guid.Empty)
            {
                // Same rule as the parent link: an empty subGuid writes nothing.
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralObjectPart, subGuid.ToString(), 256);
            }

            // Идентификатор контура
            if (conGuid != Guid.Empty)
            {
                // conGuid takes precedence over k: the contour semantic gets the Guid text when
                // one is given, otherwise the number k when it is positive, and nothing when k is
                // 0 or negative. Example: an empty conGuid with k = 3 writes "3".
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralBound, conGuid.ToString(), 256);
            }
            else if (k > 0)
            {
                MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralBound, k.ToString(), 256);
            }

            // One commit at the end saves all updates above; it runs even when every argument was
            // empty and nothing was updated.
            MapAccess.mapCommitObject(aObj);
        }

        /// <summary>
        /// Функция создания контура из активного объекта
        /// </summary>
        /// 
        ///<param name="aObj">Объект карты</param>
        /// 
        ///<returns>Контур объекта МГП</returns>
        public static ClassContour CreateContour(int aObj, out int index)
        {
            // index stays 0 unless the contour semantic holds text that isn't a Guid; then it gets
            // that text converted to an int.
            index = 0;
            // The new contour's GUID is what gets written back to the object below when the object
            // carries no contour semantic or a non-Guid one.
            ClassContour cont = new ClassContour();

            int pathCount = MapAccess.mapPolyCount(aObj);
            if (pathCount > 0)
            {
                // The excode sets LType once for the whole contour; unlisted codes give
                // (LandType)(-1).
                int excode = MapAccess.mapObjectExcode(aObj);
                switch (excode)
                {
                    case 20001001: // * Без деления *
                    case 20000001: // * Без деления *
                    case 20001002: // * Без деления *
                    case 20001003: // * Без деления *
                    case 20002001:
                        cont.LType = LandType.None;
                        break;
                    case 20000003: // * Категории *
                    case 20001004: // * Тип *
                        cont.LType = LandType.Type;
                        break;
                    case 20000004: // * Виды *
                    case 20001005: // * Вид *
                        cont.LType = LandType.Kind;
                        break;
                    default:
                        cont.LType = (LandType)(-1);
                        break;
                }

                OBJLOCAL local = MapAccess.mapObjectLocal(aObj);
                for (int j = 0; j < pathCount; j++)
                {
                    // Same point-count rules as CreateMultiContour; rejected paths are logged and
                    // left out of the contour.
                    int pointCount = MapAccess.mapPointCount(aObj, j);
                    //  Если участок или КвЗУ
                    if (local == OBJLOCAL.SQUARE && pointCount < 4)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", j), true);
                    }
                    //  Если сущ границы
                    else if (local == OBJLOCAL.LINE && pointCount < 2)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", j), true);
                    }
                    else if (local == OBJLOCAL.POINT && pointCount != 1)
                    {
                        MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", j), true);
                    }
                    else
                    {
                        ClassPolygon cntOut = new ClassPolygon();

                        for (int k = 0; k < pointCount; k++)
                        {
                            cntOut.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, k + 1, j).Round(2)));
                        } 
                        // Orientation follows the order of accepted polygons, not the path index:
                        // the first polygon that reaches this point is set counterclockwise and
                        // every later one clockwise. If path 0 is rejected, path 1 becomes the
                        // counterclockwise one.
                        if (local == OBJLOCAL.SQUARE)
                        {
                            if (cont.Polygons.Count == 0)
                            {
                                cntOut.SetDirection(DIRECTION.COUNTERCLOCKWISE);
                            }
                            else
                            {
                                cntOut.SetDirection(DIRECTION.CLOCKWISE);
                            }
                        }
                        cont.Polygons.Add(cntOut);
                    }
                }
                
              
                // Читаем Само GUID контура из объекта
                int num = MapAccess.mapSemanticNumber(aObj, (int)IDS.CadastralBound);
				// mapSemanticNumber gives the position of the contour semantic, with 0 taken as
				// absent; the value is then read by that position.
				if (num != 0)
				{
                    // A value that parses as a Guid becomes the contour's GUID, and the object
                    // itself is not changed.
                    if (Guid.TryParse(MapAccess.netSemanticValue(aObj, num), out var temp))
                    {
                        cont.GUID = temp;
                    }
                    else
                    {
                        // A non-Guid value is kept as index through MSF.ConvertToInt32 and then
                        // replaced on the object by the contour's GUID. After a successful update
                        // and commit, a second call on the same object takes the Guid branch and
                        // returns index 0.
                        index = MSF.ConvertToInt32(MapAccess.netSemanticValue(aObj, num));
                        // Устанавливаем новый идентификатор объекта
						if (MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralBound, cont.GUID.ToString(), 256))
					    {
						        MapAccess.mapCommitObject(aObj);
						}
                    }
				}
                else
                {
                    // Устанавливаем новый идентификатор объекта
					if (MapAccess.mapSemanticUpdate(aObj, (int)IDS.CadastralBound, cont.GUID.ToString(), 256))
					{
						// With no contour semantic the GUID is added; the commit runs only when
						// the update reports success.
						MapAccess.mapCommitObject(aObj);
					}
                }
                // The contour is returned even if every path was rejected, in which case it has no
                // polygons.
                return cont;
            }

            // Only an object with no paths reaches here; the caller gets null, not an empty
            // contour.
            MSF.logWriter("Ошибка CreateContour", true);
            return null;
        }

        /// <summary>
        /// Функция создания объекта Title для грецкой съемки и
        /// Функция создания объекта Title для маркировки привязок
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="semantic">Семантика объекта</param>
        ///<param name="line">Координаты объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectTitle(int hMap, int hSite, int excode, SEMANTIC semantic, EDGE line)
        {
            // Wraps the one semantic in an array; the array overload does all the work.
            return CreateObjectTitle(hMap, hSite, excode, new SEMANTIC[] { semantic }, line);
        }

        /// <summary>
        /// Функция создания объекта Title для грецкой съемки и
        /// Функция создания объекта Title для маркировки привязок
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="line">Координаты объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectTitle(int hMap, int hSite, int excode, SEMANTIC[] semantics, EDGE line)
        {
            // The last argument is 1 here, where the point, line and square creators pass 0. The
            // handle is freed in finally whether the body returns or throws, so only the returned
            // key outlives the call.
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 1);

            try
            {
                // A null array is allowed and creates a title with no semantics.
                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        // Code 0 is skipped for the append but is still checked against 9 below.
                        if (sem.Code != 0)
                        {
							MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
						}

						// A code 9 entry has already been appended as a semantic above; here the
						// same value also becomes the object's text, centred horizontally and
						// vertically.
						if (sem.Code == 9) // * Значение подписи *
						{
							// Задаем текст для подписи
							MapAccess.netPutText(aObj, MSF.ConvertToString(sem.Value));
							MapAccess.mapPutTextHorizontalAlign(aObj, FA.CENTER);
							MapAccess.mapPutTextVerticalAlign(aObj, FA.MIDDLE);
						}
                    }
                }

                // Registration comes after the semantics and before the points, the order used by
                // every creator here except CopyObject.
                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.TITLE);

                // Устанавливаем координаты
                MapAccess.mapAppendPointPlane(aObj, line.point1);
                // A title takes exactly two points, the ends of line; callers that pass the same
                // point twice, as CreateObject does, get a zero-length title line.
                MapAccess.mapAppendPointPlane(aObj, line.point2);

                MapAccess.mapCommitObject(aObj);

                // The key is read before the finally block frees the handle.
                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция создания точечного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantic">Семантика объекта</param>
        ///<param name="point">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectPoint(int hMap, int hSite, int excode, SEMANTIC semantic, DOUBLEPOINT point, int gangKey = -1)
        {
            // Wraps the one semantic in an array and passes gangKey on unchanged.
            return CreateObjectPoint(hMap, hSite, excode, new SEMANTIC[] { semantic }, point, gangKey);
        }

        /// <summary>
        /// Функция создания точечного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="point">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectPoint(int hMap, int hSite, int excode, SEMANTIC[] semantics, DOUBLEPOINT point, int gangKey = -1)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        // * Квартальный номер *
                        if (sem.Type == SemanticType.CADASTRAL_NUMBER_CODE)
                        {   
                            // A CADASTRAL_NUMBER_CODE semantic also produces a separate title
                            // object, created and committed before this point is registered and
                            // placed on the edge between two points derived from point by
                            // PointInc. The same semantic is still appended below if its code is
                            // non-zero.
                            CreateObjectTitle(hMap, hSite, 40105002, sem, new EDGE(point.PointInc(1, 1), point.PointInc(1, 2)));
                        }

                        if (sem.Code != 0)
                        {
                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                    }
                }

                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.POINT);
                MapAccess.mapAppendPointPlane(aObj, point);

                MapAccess.mapCommitObject(aObj);

                // gangKey controls the link semantic: -1, the default, adds none; 0 links the
                // object to its own key; any other value is stored as given. The link needs the
                // key, which is read only after the first commit, so a second append and commit
                // follow.
                if (gangKey != -1)
                {
                    if (gangKey == 0)
                    {
                        gangKey = MapAccess.mapObjectKey(aObj);
                    }
                    MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey)); // * Связанный объект *
                    MapAccess.mapCommitObject(aObj);
                }

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция создания линейного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="points">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectLine(int hMap, int hSite, int excode, SEMANTIC semantic, List<ClassPoint> points, int gangKey = -1)
        {
            // Wraps the one semantic in an array and passes gangKey on unchanged.
            SEMANTIC[] semantics = new SEMANTIC[1] { semantic };
            return CreateObjectLine(hMap, hSite, excode, semantics, points, gangKey);
        }

        /// <summary>
        /// Функция создания линейного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="points">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectLine(int hMap, int hSite, int excode, SEMANTIC[] semantics, List<ClassPoint> points, int gangKey = -1)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        if (sem.Code != 0)
                        {
                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                    }
                }

                // Points are appended in list order with no rounding; an empty list registers a
                // line with no points.
                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.LINE);
                for (int i = 0; i < points.Count; i++)
                {
                    MapAccess.mapAppendPointPlane(aObj, points[i].Coord);
                }

                MapAccess.mapCommitObject(aObj);

                // Same gangKey rules as CreateObjectPoint: -1 no link, 0 own key, any other value
                // stored as given, each needing a second commit.
                if (gangKey != -1)
                {
                    if (gangKey == 0)
                    {
                        gangKey = MapAccess.mapObjectKey(aObj);
                    }
                    MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey)); // * Связанный объект *
                    MapAccess.mapCommitObject(aObj);
                }

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция создания площадного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="points">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC semantic, List<ClassPoint> points, int gangKey = -1)
        {
            // Wraps the one semantic in an array and passes gangKey on unchanged.
            SEMANTIC[] semantics = new SEMANTIC[1] { semantic };
            return CreateObjectSquare(hMap, hSite, excode, semantics, points, gangKey);
        }

        /// <summary>
        /// Функция создания площадного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="points">Координаты объекта</param>
        ///<param name="gangKey">Номер объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, List<ClassPoint> points, int gangKey = -1)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        if (sem.Code != 0)
                        {
                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                    }
                }

                // Unlike the ClassContour overload below, mapCreateSubject is never called here;
                // every point is appended in list order without a path index.
                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);
                foreach (ClassPoint point in points)
                {
                    MapAccess.mapAppendPointPlane(aObj, point.Coord);
                }

                MapAccess.mapCommitObject(aObj);

                // Same gangKey rules as CreateObjectPoint, including the second commit after the
                // link is added.
                if (gangKey != -1)
                {
                    if (gangKey == 0)
                    {
                        gangKey = MapAccess.mapObjectKey(aObj);
                    }
                    MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey)); // * Связанный объект *
                    MapAccess.mapCommitObject(aObj);
                }

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция определения Excode
        /// </summary>
        /// 
        ///<param name="objType">Тип объекта из КПТ</param>
        ///<param name="contype">Тип контура</param>
        ///<param name="landType">Категория/Тип/Вид землепользования</param>
        ///
        ///<returns>Обменный код объекта</returns>
        public static int GetExcode(ObjType objType, ContourType conType, LandType landType)
        {
            // The outer switch selects by object type, the inner ones by contour type and, for
            // BOUNDARY, PARCEL and KV, by land type. A combination with no matching inner case
            // breaks out and reaches the final return 0.
            switch (objType) // * Тип объекта *
            {
                case ObjType.CONTOURS_EL: // * Контура ЕЗ * 
                {
                    switch (conType) // * Тип контура *
                    {
                        case ContourType.Internal: // * Внутренний * -> * Внутренний *
                        {
                            return 40011000;
                        }
                        case ContourType.External:
                        {
                            return 40051000;
                        }
                        case ContourType.Single:
                        {
                            return 40061000;
                        }
                    }
                    break;
                }
                // Differs from CONTOURS_EL only in the Internal code; External and Single give the
                // same codes.
                case ObjType.CONTOURS_LESH:
                {
                    switch (conType)
                    {
                        case ContourType.Internal:
                        {
                            return 40021000;
                        }
                        case ContourType.External:
                        {
                            return 40051000;
                        }
                        case ContourType.Single:
                        {
                            return 40061000;
                        }
                    }
                    break;
                }
                // CONTOURS_LANDS and OTHER share one mapping, and CreateObjectOnPlan treats the
                // same two types as cadastral.
                case ObjType.CONTOURS_LANDS:
				case ObjType.OTHER:
                {
                    switch (conType)
                    {
                        case ContourType.Internal:
                        {
                            return 72351001;
                        }
                        case ContourType.External:
                        {
                            return 40071001;
                        }
                        case ContourType.Single:
                        {
                            return 40062200;
                        }
                    }
                    break;
                }
                // Only Internal looks at landType here; External and Single return fixed codes.
                case ObjType.BOUNDARY: // * Часть границы между субъектами *
                {
                    switch (conType) // * Тип контура * -> * Тип/вид границы *
                    {
                        case ContourType.Internal: // * Внутренний * -> * Категория границы *
                        {
                            switch (landType)
                            {
                                case LandType.None:
                                {
                                    return 20000001; // * Без деления *
                                }
                                case LandType.Type:
                                {
                                    return 20000003; // * Категории *
                                }
                                case LandType.Kind:
                                {
                                    return 20000004; // * Виды *
                                }
                                // Any landType outside None, Type and Kind, including the
                                // (LandType)(-1) set by the contour readers, falls back to the
                                // None code.
                                default:
                                {
                                    return 20000001;
                                }
                            }
                        }
                        case ContourType.External: // * Внешний * -> * Тип границы *
                        {
                            return 20001002; // * Без деления *
                        }
                        case ContourType.Single: // * Одиночный * -> * Вид границы *
                        {
                            return 20001003; // * Без деления *
                        }
                    }
                    break;
                }
                // Example: PARCEL with External and Kind returns 20001005; with Internal and an
                // unlisted landType it returns 20001001, the None code.
                case ObjType.PARCEL: // * Земельный участок * 
                {
                    switch (conType) // * Тип контура * -> * Категория/тип/вид землепользования *
                    {
                        case ContourType.Internal:
                        {
                            switch (landType)
                            {
                                case LandType.None:
                                {
                                    return 20001001; // * Без деления *
                                }
                                case LandType.Type:
                                {
                                    return 20000003; // * Категории *
                                }
                                case LandType.Kind:
                                {
                                    return 20000004; // * Виды *
                                }
                                default:
                                {
                                    return 20001001;
                                }
                            }
                        }
                        case ContourType.External:
                        {
                            switch (landType)
                            {
                                case LandType.None:
                                {
                                    return 20001002; // * Без деления *
                                }
                                case LandType.Type:
                                {
                                    return 20001004; // * Тип *
                                }
                                case LandType.Kind:
                                {
                                    return 20001005; // * Вид *
                                }
                                default:
                                {
                                    return 20001002;
                                }
                            }
                        }
                        case ContourType.Single:
                        {
                            return 20001003; // * Без деления *
                        }
                    }
                    break;
                }
                // Same shape as PARCEL; only the Internal None and default code differs.
                case ObjType.KV: // * Кадастровый квартал *
                {
                    switch (conType)
                    {
                        case ContourType.Internal:
                        {
                            switch (landType)
                            {
                                case LandType.None:
                                {
                                    return 20002001; // * Без деления *
                                }
                                case LandType.Type:
                                {
                                    return 20000003; // * Категории *
                                }
                                case LandType.Kind:
                                {
                                    return 20000004; // * Виды *
                                }
                                default:
                                {
                                    return 20002001;
                                }
                            }
                        }
                        case ContourType.External:
                        {
                            switch (landType)
                            {
                                case LandType.None:
                                {
                                    return 20001002; // * Без деления *
                                }
                                case LandType.Type:
                                {
                                    return 20001004; // * Тип *
                                }
                                case LandType.Kind:
                                {
                                    return 20001005; // * Вид *
                                }
                                default:
                                {
                                    return 20001002;
                                }
                            }
                        }
                        case ContourType.Single:
                        {
                            return 20001003; // * Без деления *
                        }
                    }
                    break;
                }
                // SUBJECT and POINT_NEW ignore conType and landType.
                case ObjType.SUBJECT:
                {
                    return 40120;
                }
                case ObjType.POINT_NEW:
                {
                    return 43200000;
                }

                // GP_OMS, SP_OMS and OGRAN_ZONE share one External code and differ only for
                // Internal; Single has no case and yields 0.
                case ObjType.GP_OMS:
                {
                    switch (conType)
                    {
                        case ContourType.External:
                            return 2000000049;
                        case ContourType.Internal:
                            return 41000000;
                    }
                    break;
                }

                case ObjType.SP_OMS:
                {
                    switch (conType)
                    {
                        case ContourType.External:
                            return 2000000049;
                        case ContourType.Internal:
                            return 41100000;
                    }
                    break;
                }

                case ObjType.OGRAN_ZONE:
                {
                    switch (conType)
                    {
                        case ContourType.External:
                            return 2000000049;
                        case ContourType.Internal:
                            return 41200000;
                    }
                    break;
                }
                // These five types return fixed codes whatever the contour and land type.
                case ObjType.CADASTRAL_ENGINEERS:
                    return 45400000;

                case ObjType.WORK_PLAN:
                    return 43300000;

                case ObjType.REQUEST:
                    return 43100000;

                case ObjType.CONTOURS_FIRE:
                    return 40061000;

                case ObjType.POINT_SEARCH:
                    return 43400000;

                // Any other type gets a generic code chosen by contour type alone.
                default:
                {
                    switch (conType) // * Тип контура *
                    {
                        case ContourType.Internal:
                        {
                            return 1000000002;
                        }
                        case ContourType.External:
                        {
                            return 1000000000;
                        }
                        case ContourType.Single:
                        {
                            return 1000000003;
                        }
                    }
                    break;
                }
            }
            // Reached only when an inner contour-type switch found no case; the caller then
            // receives 0 as the excode.
            return 0;
        }

        /// <summary>
        /// Функция определения Excode
        /// </summary>
        /// 
        ///<param name="objType">Тип объекта из КПТ</param>
        ///<param name="contype">Тип контура</param>
        ///<param name="landType">Категория/Тип/Вид землепользования</param>
        ///
        ///<returns>Обменный код объекта</returns>
        public static int GetExcode(List<SEMANTIC> semantics, ContourType conType, LandType landType = LandType.None)
        {
            // (ObjType)(-1) stands for no OBJECT_TYPE semantic and is passed on to the other
            // overload unchanged.
            ObjType objtype = (ObjType)(-1);

            // Every entry is scanned, so if several OBJECT_TYPE entries are present the last one
            // wins.
            foreach (SEMANTIC semantic in semantics)
            {
                if (semantic.Type == SemanticType.OBJECT_TYPE)
                {
                    objtype = (ObjType)MSF.ConvertToInt32(semantic.Value);
                }
            }

            return GetExcode(objtype, conType, landType);
        }

        /// <summary>
        /// Функция создания контурного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="local">Тип объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="contour">Контур объекта</param>
        ///<param name="draftDef">Флаг является ли объект объектом переопределения</param>
        ///<param name="k">Количество контуров</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObject(int hMap, int hSite, int excode, OBJLOCAL local, List<SEMANTIC> semantics, ClassContour contour, bool draftDef, int k)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
                // The title excode has a default value and changes only for the excode 45400000;
                // it is used by the inventory-number title below.
                int semTitle = 40105002; // * Грецкая сьемка *
                if (excode == 45400000)  // * Кадастровый инженер *
                {
                    semTitle = 40105005;
                }

                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        // Only positive codes are handled, so a semantic with code 0 or below
                        // neither produces a title nor is appended.
                        if (sem.Code > 0)
                        {
                            // A title is made only when draftDef is true; otherwise the inventory
                            // number is just appended as a semantic.
                            if (sem.Type == SemanticType.INVENTORY_NUMBER && draftDef) // * Инвентарный номер *
                            {
                                // Добавляем грецкую съемку
                                string temp = MSF.ConvertToString(sem.Value);
                                // The title is anchored at the centre of the contour's frame,
                                // which is passed as both ends of the edge.
                                DOUBLEPOINT point = contour.Frame.Centre;
                                string text = temp;
                                // Strings of 14 or more characters are cut at a colon found at
                                // index 12 or, failing that, at 13, and the colon stays at the
                                // start. Example: "ABCDEFGHIJKL:123" (16 characters, colon at
                                // index 12) gives ":123". A 13-character string is kept whole even
                                // with a colon at index 12.
                                if (temp.Length > 13)
                                {
                                    if (temp.Substring(12, 1) == ":")
                                    {
                                        text = temp.Substring(12);
                                    }
                                    else if (temp.Substring(13, 1) == ":")
                                    {
                                        text = temp.Substring(13);
                                    }
                                }

                                // Добавляем k-значение контура к грецкой съемке
                                if (k > 0) 
                                {
                                    // Example: text ":123" with k = 2 becomes ":123(2)"; k of 0 or
                                    // less adds nothing.
                                    text = string.Format("{0}({1})", text, k);
                                }

                                // A separate title object is created and committed for each such
                                // semantic, before this object is registered.
                                CreateObjectTitle(hMap, hSite, semTitle, new SEMANTIC(SemanticType.NONE, text), new EDGE(point, point));
                            }

                            // The semantic stores the original, uncut value, not the title text.
                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                    }
                }

                // Регистрируем объект
                MapAccess.mapRegisterObject(aObj, excode, local);

                int pathNumber = 0;

                // Разбиваем контур на полигон/подполигоны
                foreach (ClassPolygon polygon in contour.Polygons)
                {
                    // The first polygon goes into path 0. Each later one needs mapCreateSubject
                    // first, so that path pathNumber exists before points are appended to it.
                    if (pathNumber > 0)
                    {
                        MapAccess.mapCreateSubject(aObj);
                    }

                    foreach (ClassPoint point in polygon.Points)
                    {
                        // Each point is appended to path pathNumber explicitly, so polygon n of
                        // the contour becomes path n of the object.
                        MapAccess.mapAppendPointPlane(aObj, point.Coord, pathNumber);
                    }
                    ++pathNumber;
                }

                MapAccess.mapCommitObject(aObj);

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция обновления контуров объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="aObj">Ссылка на созданный объект</param>
        ///<param name="border">Кейс объекта мгп</param>
        ///
        public static void UpdateObject(int hMap, int aObj, ClassBorder border)
        {
            // mapDeleteSubject is called once before rewriting; every polygon of every contour is
            // then written into consecutive paths of the same object.
            MapAccess.mapDeleteSubject(aObj);
            // j is the path index and keeps counting across contours. Example: contours with 2 and
            // 1 polygons fill paths 0, 1 and 2.
            int j = 0;
            int i = 0;
            foreach (ClassContour contour in border.Contours)
            {
                foreach (ClassPolygon polygon in contour.Polygons)
                {
                    if (j > 0)
                    {
                        // A subject is created for every polygon after the first, so path j exists
                        // before its points are appended.
                        MapAccess.mapCreateSubject(aObj);
                    }
                    // VertexCount bounds the loop, so Points must hold at least that many items.
                    for (i = 0; i < polygon.VertexCount; i++)
                    {
                        MapAccess.mapAppendPointPlane(aObj, polygon.Points[i].Coord, j);
                    }
                    j++;
                }
                
            }
            // One commit after all paths; polygon directions are written as they are, with no
            // reorientation, unlike the ClassContour overload below.
            MapAccess.mapCommitObject(aObj);
        }

        /// <summary>
        /// Фукнция обновления контеров объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="aObj">Ссылка на созданный объект</param>
        ///<param name="contour">Контура объекта</param>
        ///
        public static void UpdateObject(int hMap, int aObj, ClassContour contour)
        {
            MapAccess.mapDeleteSubject(aObj);
            int j = 0;
            int i = 0;
            foreach (ClassPolygon polygon in contour.Polygons)
            {
                // Sets polygon 0 counterclockwise and every later one clockwise before writing,
                // the same order CreateContour applies when it reads an area object.
                if (j == 0)
                {
                    polygon.SetDirection(DIRECTION.COUNTERCLOCKWISE);
                }
                else
                {
                    polygon.SetDirection(DIRECTION.CLOCKWISE);
                }
                if (j > 0)
                {
                    MapAccess.mapCreateSubject(aObj);
                }
                for (i = 0; i < polygon.VertexCount; i++)
                {
                    MapAccess.mapAppendPointPlane(aObj, polygon.Points[i].Coord, j);
                }
                j++;
            }
            MapAccess.mapCommitObject(aObj);
        }

        /// <summary>
        /// Функция создания многоконтурного объекта площадного типа
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="excode">Обменный код объекта</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="mc">Многоконтурный объект</param>
        ///<param name="draftDef">Флаг является ли объект объектом переопределения</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateMultyObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, ClassBorder mc, bool draftDef)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
                if (semantics != null)
                {
                    foreach (SEMANTIC sem in semantics)
                    {
                        // Only positive codes are handled; code 0 or below is neither appended nor
                        // turned into a title.
                        if (sem.Code > 0)
                        {
                            if (sem.Type == SemanticType.INVENTORY_NUMBER && draftDef) // * Инвентарный номер *
                            {
                                // Добавляем грецкую съемку
                                string temp = MSF.ConvertToString(sem.Value);
                                // Unlike CreateObject, the title sits at the centre of the whole
                                // border's frame, always uses excode 40105002 and gets no (k)
                                // suffix.
                                DOUBLEPOINT point = mc.Frame.Centre;
                                string text = temp;
                                // Same cut as in CreateObject: at a colon at index 12, else at 13,
                                // only for strings longer than 13 characters, keeping the colon.
                                if (temp.Length > 13)
                                {
                                    if (temp.Substring(12, 1) == ":")
                                    {
                                        text = temp.Substring(12);
                                    }
                                    else if (temp.Substring(13, 1) == ":")
                                    {
                                        text = temp.Substring(13);
                                    }
                                }

                                CreateObjectTitle(hMap, hSite, 40105002, new SEMANTIC(SemanticType.NONE, text), new EDGE(point, point));
                            }

                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                    }
                }

                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);

                int pathNumber = 0;

                //  Разбиваем контур на полигон/подполигоны
                foreach (ClassContour contour in mc.Contours)
                {
                    // pathNumber runs across all contours, so every polygon of the border becomes
                    // one path of a single area object, with a subject created before each path
                    // after the first.
                    foreach (ClassPolygon polygon in contour.Polygons)
                    {
                        if (pathNumber > 0)
                        {
                            MapAccess.mapCreateSubject(aObj);
                        }

                        foreach (ClassPoint point in polygon.Points)
                        {
                            MapAccess.mapAppendPointPlane(aObj, point.Coord, pathNumber);
                        }
                        ++pathNumber;
                    }
                }

                MapAccess.mapCommitObject(aObj);

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция создания контурного объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="contour">Контур объекта</param>
        ///
        ///<returns>Ключ созданного объекта</returns>
        public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, ClassContour contour)
        {
            int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

            try
            {
				if (semantics != null)
				{
                    // quarterNumber 0 and objectType -1 mean not found; both must be found for a
                    // quarter semantic to be added.
                    int quarterNumber = 0;
                    ObjType objectType = (ObjType)(-1);
					foreach (SEMANTIC sem in semantics)
					{
                        // Positive codes are appended directly; an entry with code 0 or below is
                        // only read for the quarter number or object type and never appended.
                        if (sem.Code > 0)
                        {
                            MapAccess.mapAppendSemantic(aObj, sem.Code, MSF.ConvertToString(sem.Value));
                        }
                        else
                        {
                            if (sem.Type == SemanticType.CADASTRAL_QUARTER)
                            {
                                quarterNumber = MSF.ConvertToInt32(sem.Value);
                            }
                            if (sem.Type == SemanticType.OBJECT_TYPE)
                            {
                                objectType = (ObjType)MSF.ConvertToInt32(sem.Value);
                            }
                        }       
					}

                    if (objectType != (ObjType)(-1) && quarterNumber != 0)
                    {
                        int quarterSemantic = 0;
                        // The quarter semantic code depends on object type; any type not listed
                        // gets 0 and no quarter semantic is written.
                        switch (objectType)
                        {
                            case ObjType.CONTOURS_EL:
                                quarterSemantic = 34200;
                                break;
                            case ObjType.CONTOURS_LESH:
                                quarterSemantic = 34201;
                                break;
                            case ObjType.PARCEL:
                            case ObjType.BOUNDARY:
                            case ObjType.KV:
                                quarterSemantic = (int)IDS.CadastralBlock;
                                break;
                            default:
                                quarterSemantic = 0;
                                break;
                        }

                        if (quarterSemantic > 0)
                        {
                            // The quarter number is written as the text of the converted int, so
                            // it carries no leading zeros.
                            MapAccess.mapAppendSemantic(aObj, quarterSemantic, MSF.ConvertToString(quarterNumber));
                        }
                    }
				}

                MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);

                // k is the path index; unlike UpdateObject(ClassContour), polygon directions are
                // not changed here.
                int k = 0;
                foreach (ClassPolygon polygon in contour.Polygons)
                {
                    if (k > 0)
                    {
                        MapAccess.mapCreateSubject(aObj);
                    }
                    foreach (var point in polygon.Points)
                    {
                        MapAccess.mapAppendPointPlane(aObj, point.Coord, k);
                    }
                    k++;
                }

                MapAccess.mapCommitObject(aObj);

                return MapAccess.mapObjectKey(aObj);
            }
            finally
            {
                MapAccess.mapFreeObject(aObj);
            }
        }

        /// <summary>
        /// Функция определяющая направление замыкающей линии контура при троичной схеме
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="point">Точка начала линии</param>
        /// 
        ///<returns>В какую сторону уезжает замыкающаяя линия</returns>
        public static bool SearchLineDirection(int hMap, ref DOUBLEPOINT point)
        {
            bool def = false;
            // A map object receives the first hit of the search; it and the select context are
            // released in finally.
            int aObj = MapAccess.mapCreateObject(hMap);
            // The site argument is hMap itself, so the context and the layer lookup both use the
            // map's own resource; only area objects on the ZEMKADUCH layer are selected.
            int hSelect = CreateSiteSelectContext(hMap, hMap, OBJLOCAL.SQUARE, "ZEMKADUCH");
            try
            {
                // The search frame is built from the single point.
                DFrame sFrame = new DFrame(point);
                // Only the first object found is examined; a return of 0 means no match, and point
                // and the result stay unchanged.
                if (MapAccess.mapWhatObjectBySelect(hMap, aObj, ref sFrame, hSelect, SEEKTYPE.FIRST, PPLACE.PLANE) != 0)
                {
                    // Only the first two points of path 0 are compared with point.
                    DOUBLEPOINT point1 = MapAccess.mapPointPlane(aObj, 1, 0);
                    DOUBLEPOINT point2 = MapAccess.mapPointPlane(aObj, 2, 0);
                    // When point equals one of these ends it is replaced by the other end and true
                    // is returned; if it equals neither, false is returned and point is left as it
                    // was.
                    if (point.Equals(point1)) 
                    {
                        point = point2;
                        def = true;
                    }
                    else if (point.Equals(point2))
                    {
                        point = point1;
                        def = true;
                    }
                }
            }
            finally 
            {
                MapAccess.mapDeleteSelectContext(hSelect);
                MapAccess.mapFreeObject(aObj);
            }
            return def;
        }
		
		/// <summary>
		/// Returns the union of the frames of all objects found by a site select context. Example:
		/// frames X 0..10, Y 0..5 and X -2..4, Y 3..8 give X -2..10, Y 0..8. A site with no objects
		/// returns new DFrame() unchanged.
		/// </summary>
		public static DFrame mapSiteDimensions(int hMap, int hSite)
        {
             DFrame frame = new DFrame();

			 // The context and the object are released in finally, the object first, even when a
			 // seek or frame call throws.
			 int hSelect = MapAccess.mapCreateSiteSelectContext(hMap, hSite);
             int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

             try
             {
                 SEEKTYPE act = SEEKTYPE.FIRST;
                 // The first seek uses FIRST and every later one NEXT; the loop ends when the seek
                 // returns 0 or less.
                 while (MapAccess.mapSeekSiteSelectObject(hMap, hSite, aObj, hSelect, act) > 0)
                 {
                     DFrame objFrame = default(DFrame);
                     MapAccess.mapObjectFrame(aObj, ref objFrame);
                     // The first object's frame is copied whole, because widening the initial
                     // empty frame would keep its zero corners inside the result.
                     if (act == SEEKTYPE.FIRST)
                     {
                         frame.X1 = objFrame.X1;
                         frame.X2 = objFrame.X2;
                         frame.Y1 = objFrame.Y1;
                         frame.Y2 = objFrame.Y2;
                     }                  
                     else
                     {
                         if (objFrame.X1 < frame.X1) { frame.X1 = objFrame.X1; }
                         if (objFrame.X2 > frame.X2) { frame.X2 = objFrame.X2; }
                         if (objFrame.Y1 < frame.Y1) { frame.Y1 = objFrame.Y1; }
                         if (objFrame.Y2 > frame.Y2) { frame.Y2 = objFrame.Y2; }
                     }

					 act = SEEKTYPE.NEXT;
                 }
             }
             finally
             {			 
                 MapAccess.mapFreeObject(aObj);
				 MapAccess.mapDeleteSelectContext(hSelect);
             }
             return frame;
        }
        /// <summary>
        /// Returns the view scale read before any change, so the result is the previous scale, not
        /// the one just set.
        /// </summary>
        public static float mapSetScale(int hMap, float scale)
        {
            float lastScale = MapAccess.mapGetViewScale(hMap);
        
            // A requested value of 5 or less is replaced by 3 on a map whose scale is 500 and by 5
            // on any other map. The shared viewX and viewY are reset to 0 first.
            if (scale <= 5)
            {
                // Example: a request of 2 becomes 3 on a map of scale 500 and 5 on a map of scale
                // 25000; a request of 6 is passed through as given and viewX and viewY keep their
                // last values.
                if (MapAccess.mapGetMapScale(hMap) == 500)
                {
                    scale = 3;
                }
                else
                {
                    scale = 5;
                }
                viewX = 0;
                viewY = 0;
            }

            // viewX and viewY are passed by reference, so the call may change them. They keep their
            // values between calls whenever the scale is above 5.
            MapAccess.mapSetViewScale(hMap, ref viewX, ref viewY, scale);
         
            return lastScale;
        }

        /// <summary>
        /// Функция создания фрейма точки
        /// </summary>
        /// 
        ///<param name="aObj">Ссылка на объект</param>
        ///<param name="j">Индекс вершины</param>
        ///<param name="i">Индекс полигона</param>
        ///
        ///<returns>Созданный фрейм</returns>
        public static DFrame framePoint(int aObj, int j, int i)
        {
            double value;
            // Both corners get the same value, so the frame is a single point. Each coordinate is
            // rounded to two decimals and then cast to int, which drops the fraction toward zero:
            // 123.456 gives 123.46 and then 123, and -5.7 gives -5. value carries X2 to X1 and
            // then Y2 to Y1, in initializer order.
            return new DFrame()
            {
                X2 = value = (int)System.Math.Round(MapAccess.mapXPlane(aObj, j, i), 2),
                X1 = value,
                Y2 = value = (int)System.Math.Round(MapAccess.mapYPlane(aObj, j, i), 2),
                Y1 = value
            };
        }

        /// <summary>
        /// Функция создания фрейма линии
        /// </summary>
        /// 
        ///<param name="aObj">Ссылка на объект</param>
        ///<param name="j">Индекс вершины</param>
        ///<param name="i">Индекс субъекта</param>
        /// 
        ///<returns>Созданный фрейм</returns>
        public static DFrame frameLine(int aObj, int j, int i)
        {
            double value;
            // The frame collapses to the midpoint of the segment from vertex j to j+1 in path i,
            // cast to int. Example: X values 10.004 and 20.996 round to 10 and 21, average 15.5
            // and give 15. Vertex j+1 must exist in path i.
            return new DFrame()
            {
                X2 = value = (int)((System.Math.Round(MapAccess.mapXPlane(aObj, j, i), 2) + System.Math.Round(MapAccess.mapXPlane(aObj, j + 1, i), 2)) / 2),
                X1 = value,
                Y2 = value = (int)((System.Math.Round(MapAccess.mapYPlane(aObj, j, i), 2) + System.Math.Round(MapAccess.mapYPlane(aObj, j + 1, i), 2)) / 2),
                Y1 = value
            };
        }

        /// <summary>
        /// Функция проверки является ли участок два объекта одной линией
        /// </summary>
        /// 
        ///<param name="aObj1">Ссылка на объект первый</param>
        ///<param name="j">Индекс вершины</param>
        ///<param name="i">Индекс субъекта</param>
        ///<param name="aObj2">Ссылка на объект второй</param>
        ///<param name="m">Индекс вершины</param>
        ///<param name="l">Индекс субъекта</param>
        /// 
        ///<returns>Является ли участок общим линией</returns>
        public static bool IsLine(int aObj1, int j, int i, int aObj2, int m, int l)
        {
            // All eight coordinates are rounded to two decimals and then compared exactly: 1.004
            // and 1.001 both give 1.0 and match, while 1.004 and 1.006 give 1.0 and 1.01 and do
            // not, though they are closer.
            double XfromAObj1 = System.Math.Round(MapAccess.mapXPlane(aObj1, j, i), 2);
            double YfromAObj1 = System.Math.Round(MapAccess.mapYPlane(aObj1, j, i), 2);
            double XToAObj1 = System.Math.Round(MapAccess.mapXPlane(aObj1, j + 1, i), 2);
            double YToAObj1 = System.Math.Round(MapAccess.mapYPlane(aObj1, j + 1, i), 2);
            double XfromAObj2 = System.Math.Round(MapAccess.mapXPlane(aObj2, m, l), 2);
            double YfromAObj2 = System.Math.Round(MapAccess.mapYPlane(aObj2, m, l), 2);
            double XToAObj2 = System.Math.Round(MapAccess.mapXPlane(aObj2, m + 1, l), 2);
            double YToAObj2 = System.Math.Round(MapAccess.mapYPlane(aObj2, m + 1, l), 2);
            // The segments match when they have the same ends in the same order or in reverse
            // order; both paths need a vertex after j and after m.
            if ((XfromAObj1 == XfromAObj2 && YfromAObj1 == YfromAObj2 && XToAObj1 == XToAObj2 && YToAObj1 == YToAObj2) || (XfromAObj1 == XToAObj2 && YfromAObj1 == YToAObj2 && XToAObj1 == XfromAObj2 && YToAObj1 == YfromAObj2))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Функция создания контекста выбора
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="local">Тип объекта</param>
        ///<param name="keyName">KEY для слоя</param>
        ///
        ///<returns>Созданный контекст</returns>
        public static int CreateMapSelectContext(int hMap, OBJLOCAL local, string keyName)
        {
            // The context is returned without being released; SearchLineDirection, for one,
            // releases its own with mapDeleteSelectContext.
            int aSelect = MapAccess.mapCreateMapSelectContext(hMap);
            // Every localization is switched off and then only local is switched on, so the
            // context selects one localization.
            MapAccess.mapSelectLocal(aSelect, OBJLOCAL.ALL, 0);
            MapAccess.mapSelectLocal(aSelect, local, 1);
            // Every layer is switched off with -1 and then only the segment that
            // mapGetRscSegmentByKey finds for keyName in the map's resource is switched on.
            MapAccess.mapSelectLayer(aSelect, -1, 0);
            MapAccess.mapSelectLayer(aSelect, MapAccess.mapGetRscSegmentByKey(MapAccess.mapGetRscIdent(hMap, hMap), keyName), 1);
            return aSelect;
        }

        /// <summary>
        /// Функция создания контекста выбора
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Объект карты</param>
        ///<param name="local">Тип объекта</param>
        ///<param name="keyName">KEY для слоя</param>
        ///
        ///<returns>Созданный контекст</returns>
        public static int CreateSiteSelectContext(int hMap, int hSite, OBJLOCAL local, string keyName)
        {
            // Same steps as CreateMapSelectContext, but the context and the resource lookup both
            // use hSite.
            int aSelect = MapAccess.mapCreateSiteSelectContext(hMap, hSite);
            MapAccess.mapSelectLocal(aSelect, OBJLOCAL.ALL, 0);
            MapAccess.mapSelectLocal(aSelect, local, 1);
            MapAccess.mapSelectLayer(aSelect, -1, 0);
            MapAccess.mapSelectLayer(aSelect, MapAccess.mapGetRscSegmentByKey(MapAccess.mapGetRscIdent(hMap, hSite), keyName), 1);
            return aSelect;
        }

        /// <summary>
        /// Функция загрузки файла из БД
        /// </summary>
        /// 
        ///<param name="tempPath">Путь для временных файлов</param>
        ///<param name="fileName">Имя файла</param>
        ///<param name="id">Номер типа карты</param>
        ///
        /// <returns>Признак успешности операции открытия карты</returns>
        public static bool MapSaveFile(string tempPath, string fileName, int id)
        {
            // An id of 0 returns false without running the query.
            if (id != 0)
            {
                // The id is passed as the :0 bind parameter, not inserted into the SQL text; the
                // columns come back in the order sit, sda, shd, sse and are written under the
                // matching extensions.
                object[] vals = MSF.SelectColums("select sit, sda, shd, sse from tmap where id = :0", new object[] { id });
                if (vals != null)
                {
                    // Only the first column is checked for DBNull; the other three are converted
                    // as they come.
                    if (vals[0] != System.DBNull.Value)
                    {
                        // The && chain stops at the first failed save, so earlier files can stay
                        // written; true is returned only when all four saves succeed.
                        // MapDeleteFile removes the same four names.
                        if (MSF.SaveFile(System.IO.Path.Combine(tempPath, fileName + ".sit"), MSF.ConvertToBytes(vals[0])) &&
                            MSF.SaveFile(System.IO.Path.Combine(tempPath, fileName + ".sda"), MSF.ConvertToBytes(vals[1])) &&
                            MSF.SaveFile(System.IO.Path.Combine(tempPath, fileName + ".shd"), MSF.ConvertToBytes(vals[2])) &&
                            MSF.SaveFile(System.IO.Path.Combine(tempPath, fileName + ".sse"), MSF.ConvertToBytes(vals[3])))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Функция удаления всех файлов карты из выбранного типа
        /// </summary>
        /// 
        ///<param name="tempPath">Путь для временных файлов</param>
        ///<param name="type">Тип карты</param>
        public static void MapDeleteFile(string tempPath, string type)
        {
            // Each of the four files is deleted only if it exists, so a partial set is cleared too
            // and an absent file is not an error; any exception from File.Delete reaches the
            // caller.
            if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, type + ".sda")))
            {
                System.IO.File.Delete(System.IO.Path.Combine(tempPath, type + ".sda"));
            }

            if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, type + ".shd")))
            {
                System.IO.File.Delete(System.IO.Path.Combine(tempPath, type + ".shd"));
            }

            if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, type + ".sit")))
            {
                System.IO.File.Delete(System.IO.Path.Combine(tempPath, type + ".sit"));
            }

            if (System.IO.File.Exists(System.IO.Path.Combine(tempPath, type + ".sse")))
            {
                System.IO.File.Delete(System.IO.Path.Combine(tempPath, type + ".sse"));
            }
        }

        /// <summary>
        /// Функция закрытия всех связаных с картой участков
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        /// 
        ///<returns>Список имён, статусов View|Edit</returns>
        public static object[] CloseSiteForMap(int hMap)
        {
            // Everything runs inside one try; any exception is logged through MSF.WriteError and
            // null is returned, so null means either no sites or a failure.
            try
            {
                List<object> sites = new List<object>();
                // Site idents are fetched by 1-based position i + 1; the count is read again on
                // each pass and stays the same because nothing is closed in this loop.
                for (int i = 0; i < MapAccess.mapGetSiteCount(hMap); i++)
                {
                    // Each entry is an object[] of file name, view flag and edit flag, the shape
                    // OpenSiteForMap reads back.
                    object[] vals = new object[3];
                    vals[0] = MapAccess.netGetSiteFileName(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
                    vals[1] = MapAccess.mapGetSiteViewFlag(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
                    vals[2] = MapAccess.mapGetSiteEditFlag(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
                    sites.Add(vals);
                }

                // One close per recorded site, each call passing the ident found at position 1 at
                // that moment.
                for (int i = 0; i < sites.Count; i++)
                {
                    MapAccess.mapCloseSiteForMap(hMap, MapAccess.mapGetSiteIdent(hMap, 1));
                }
                // An empty list turns into null rather than an empty array, which OpenSiteForMap
                // also accepts.
                return (sites.Count > 0) ? sites.ToArray() : null;
            }
            catch (Exception ex)
            {
                MSF.WriteError("CloseSiteForMap", ex, false);
                return null;
            }
        }

        /// <summary>
        /// Функция открытия всех связаных с картой участков
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="maps">Список имён, статусов View|Edit</param>
        ///
        public static void OpenSiteForMap(int hMap, object[] maps)
        {
            // A null maps array, as CloseSiteForMap returns for no sites or an error, opens
            // nothing.
            if (maps != null)
            {
                foreach (var map in maps)
                {
                    // Each element must be an object[] holding a string name and two boxed ints;
                    // any other shape throws InvalidCastException, which is not caught here.
                    object[] values = (object[])map;
                    // Sites are reopened in the recorded order, each with mode 0, and get their
                    // saved view and edit flags back.
                    int hSite = MapAccess.mapOpenSiteForMap(hMap, (string)values[0], 0);
                    MapAccess.mapSetSiteViewFlag(hMap, hSite, (int)values[1]);
                    MapAccess.mapSetSiteEditFlag(hMap, hSite, (int)values[2]);
                }
            }
        }

        /// <summary>
        /// Функция копирования объекта
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSiteIn">Участок входной</param>
        ///<param name="hSiteOut">Участок выходной</param>
        ///<param name="hobjIn">Ссылка на карту входящую</param>
        ///
        public static bool CopyObject(int hMap, int hSiteIn, int hSiteOut, int hobjIn)
        {
            // The copy is created in the target selected below and always takes the object kind of
            // hobjIn.
            int hModifyObj = 0;

            // When hSiteOut equals hMap the copy is made as an object of the map itself; otherwise
            // it is made in site hSiteOut.
            if (hMap == hSiteOut)
            {
                hModifyObj = MapAccess.mapCreateObject(hMap, 1, MapAccess.mapGetObjectKind(hobjIn), 0);
            }
            else
            {
                hModifyObj = MapAccess.mapCreateSiteObject(hMap, hSiteOut, MapAccess.mapGetObjectKind(hobjIn), 0);
            }

            try
            {
                // A zero handle skips the copy and false is returned after finally runs.
                if (hModifyObj != 0)
                {
                    // Paths are copied in order; a subject is created for every path after the
                    // first so that path i exists before its points are appended.
                    for (int i = 0; i < MapAccess.mapPolyCount(hobjIn); i++)
                    {
                        if (i > 0)
                        {
                            MapAccess.mapCreateSubject(hModifyObj);
                        }

                        // Points are read by number from 1 up to the path's point count and
                        // appended without rounding.
                        for (int j = 1; j <= MapAccess.mapPointCount(hobjIn, i); j++)
                        {
                            DOUBLEPOINT t = new DOUBLEPOINT(MapAccess.mapXPlane(hobjIn, j, i), MapAccess.mapYPlane(hobjIn, j, i));

                            MapAccess.mapAppendPointPlane(hModifyObj, t.X,t.Y, i);
                        }
                    }
                    // Registration with the source's excode and localization comes after the
                    // geometry here; only geometry, excode and localization are carried over, and
                    // no semantics are read from hobjIn.
                    MapAccess.mapRegisterObject(hModifyObj, MapAccess.mapObjectExcode(hobjIn), MapAccess.mapObjectLocal(hobjIn));
                    MapAccess.mapCommitObject(hModifyObj);

                    return true;
                }
            }
            finally
            {
                MapAccess.mapFreeObject(hModifyObj);
            }

            return false;
        }

        /// <summary>
        /// Функция создания объектов в зависимости от его типа
        /// </summary>
        /// 
        ///<param name="hMap">Инфо о таблице</param>
        ///<param name="hSite">Ссылка на участок</param>
        ///<param name="border">Многоконтурный объект</param>
        ///<param name="semantics">Семантика объекта</param>
        ///<param name="draftDef">Является ли участок объектом переопределения</param>
        ///
        public static void CreateObjectOnPlan(int hMap, int hSite, ClassBorder border, List<SEMANTIC> semantics, bool draftDef)
        {
            // The try covers the whole method; an exception is logged and the remaining contours
            // are not created, while objects already made are kept.
            try
            {
                // An empty border creates nothing.
                if (border.Empty)
                {
                    return;
                }

                // The per-contour numbering below applies only when the border has more than one
                // contour.
                bool isMultyContour = border.ContourCount > 1;
                bool isCadastral = false;
                // The value of the OBJECT_TYPE semantic gives objType, which decides the cadastral
                // and work-plan branches.
                var item = semantics.Find(p => p.Type == SemanticType.OBJECT_TYPE);
                ObjType objType = (ObjType)item.Value;
                // CONTOURS_LANDS and OTHER count as cadastral here, which adds each contour's own
                // numbers to its semantics.
                if (objType == ObjType.CONTOURS_LANDS || objType == ObjType.OTHER)
                {
                    isCadastral = true;
                }

                bool isWorkPlan = false;
                if (objType == ObjType.WORK_PLAN)
                {
                    isWorkPlan = true;
                }

                int k = 0;
                foreach (ClassContour contour in border.Contours)
                {
                    // Each contour starts from a fresh copy of the shared semantics, so numbers
                    // added for one contour don't carry into the next.
                    SEMANTIC[] semantic = new SEMANTIC[semantics.Count];
                    semantics.CopyTo(semantic);

                    List<SEMANTIC> semList = new List<SEMANTIC>(semantic);
                    if (isMultyContour)
                    {
                        if (isCadastral)
                        {
                            // Each number is added only when the contour marks it as specified.
                            if (contour.CadNumberSpecified)
                            {
                                semList.Add(new SEMANTIC(SemanticType.INVENTORY_NUMBER, contour.CadNumber));
                            }
                            if (contour.NumberRecordSpecified)
                            {
                                semList.Add(new SEMANTIC(SemanticType.NUMBER_INDATASET_REGISTRATION, contour.IndexOrNumberRecord));
                            }
                        }

                       
                        // For work plans the inventory-number entry gets "(IndexOrNumberRecord)"
                        // appended. Example: value "A" and record 2 give "A(2)". The changed entry
                        // is stored back at its index; with no inventory-number entry these steps
                        // throw and the outer catch ends the loop.
                        if (isWorkPlan)
                        {
                            var tmpContour = semList.Find(p => p.Type == SemanticType.INVENTORY_NUMBER);
                            var tmpIndex = semList.IndexOf(tmpContour);
                            tmpContour.Value = tmpContour.Value + "(" + contour.IndexOrNumberRecord + ")";
                            semList[tmpIndex] = tmpContour;
                        }
                    }

                    // The excode comes from the OBJECT_TYPE in semList, the contour type and the
                    // contour's LType.
                    int excode = GetExcode(semList, contour.TypeContour, contour.LType);

                    OBJLOCAL local = OBJLOCAL.ALL;

                    // The contour type also picks the localization: External a line, Single a
                    // point, Internal an area; any other type leaves ALL and the contour is
                    // skipped.
                    switch (contour.TypeContour)
                    {
                        case ContourType.External:
                        {
                            local = OBJLOCAL.LINE;
                            break;
                        }
                        case ContourType.Single:
                        {
                            local = OBJLOCAL.POINT;
                            break;
                        }
                        case ContourType.Internal:
                        {
                            local = OBJLOCAL.SQUARE;
                            break;
                        }
                    }
                    if (local != OBJLOCAL.ALL)
                    {
                        // Each contour becomes its own map object; draftDef decides whether its
                        // inventory number also yields a title object.
                        CreateObject(hMap, hSite, excode, local, semList, contour, draftDef, k);
                    }
                }
            }
            catch (Exception ex)
            {
                MSF.WriteError("CreateObjectOnPlan", ex, false);
            }
        } 

        #endregion

    }
}
