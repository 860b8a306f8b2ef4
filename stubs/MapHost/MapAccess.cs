// Stand-in for the GIS host: the host's map API (MapAccess) over the in-memory map of MapModel.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using AppComHelper;
using MainDll;

namespace IxroTor
{
    /// <summary>
    /// Функции карты хоста. Дескрипторы карт, пользовательских карт (site), объектов и контекстов
    /// поиска - целые числа из одного счётчика. Дескриптор самой карты служит и дескриптором её
    /// основного site и её классификатора.
    /// </summary>
    public static class MapAccess
    {
        /// <summary>
        /// Объект, загруженный в дескриптор, и документ, которому он принадлежит.
        /// </summary>
        private class ObjHandle
        {
            public MapDoc Doc;
            public MapObject Obj;
        }

        /// <summary>
        /// Контекст поиска: слои, локализации, условия на семантику и список отобранных объектов.
        /// </summary>
        private class SelectContext
        {
            public MapDoc Map;
            public MapDoc Site;
            public bool[] Layers;
            public readonly HashSet<OBJLOCAL> Locals = new HashSet<OBJLOCAL>();
            public bool AllCodes;
            public readonly List<KeyValuePair<SemHow, KeyValuePair<int, string>>> Conditions = new List<KeyValuePair<SemHow, KeyValuePair<int, string>>>();
            public bool LinkAnd;
            public readonly HashSet<string> Samples = new HashSet<string>();
            public List<KeyValuePair<MapDoc, int>> Found = new List<KeyValuePair<MapDoc, int>>();
            public int Cursor;

            public void Clear()
            {
                Layers = new bool[Map.Classifier.Layers.Count];
                for (int i = 0; i < Layers.Length; i++) Layers[i] = true;
                Locals.Clear();
                foreach (OBJLOCAL local in new[] { OBJLOCAL.LINE, OBJLOCAL.SQUARE, OBJLOCAL.POINT, OBJLOCAL.TITLE }) Locals.Add(local);
                AllCodes = true;
                Conditions.Clear();
                LinkAnd = false;
                Samples.Clear();
            }
        }

        /// <summary>
        /// Точек на дюйм в файлах PaintToBmp.
        /// </summary>
        public const int Dpi = 96;

        private static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
        private static int lastHandle;

        private static int NewHandle(object item)
        {
            handles[++lastHandle] = item;
            return lastHandle;
        }

        private static T Get<T>(int handle) where T : class
        {
            object item;
            return handles.TryGetValue(handle, out item) ? item as T : null;
        }

        private static MapDoc Map(int hMap)
        {
            MapDoc doc = Get<MapDoc>(hMap);
            return doc != null && doc.Owner == null ? doc : null;
        }

        /// <summary>
        /// Документ hSite карты hMap (hSite == hMap - сама карта).
        /// </summary>
        private static MapDoc Site(int hMap, int hSite)
        {
            MapDoc map = Map(hMap);
            MapDoc site = Get<MapDoc>(hSite);
            return map != null && site != null && (site == map || site.Owner == map) ? site : null;
        }

        private static MapObject Obj(int hObj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            return h != null ? h.Obj : null;
        }

        private static List<DOUBLEPOINT> Subject(int hObj, int subject)
        {
            MapObject obj = Obj(hObj);
            return obj != null && subject >= 0 && subject < obj.Subjects.Count ? obj.Subjects[subject] : null;
        }

        #region Карта и пользовательские карты

        /// <summary>
        /// Открыть файл карты (хост), её классификатор - файл rsc рядом с ней. 0 - не прочитан.
        /// </summary>
        public static int OpenMap(string path)
        {
            MapDoc doc = MapDoc.Read(path, null);
            if (doc == null) return 0;
            doc.Handle = NewHandle(doc);
            return doc.Handle;
        }

        /// <summary>
        /// Открытая карта (хост); null - нет такой.
        /// </summary>
        public static MapDoc GetMap(int hMap)
        {
            return Map(hMap);
        }

        /// <summary>
        /// Сохранить карту в её файл (хост).
        /// </summary>
        public static bool SaveMap(int hMap)
        {
            MapDoc map = Map(hMap);
            if (map == null) return false;
            map.Write();
            return true;
        }

        /// <summary>
        /// Выделить на карте объекты с этими ключами (хост); пустой список снимает выделение.
        /// Возвращает число выделенных объектов.
        /// </summary>
        public static int SetSelection(int hMap, IEnumerable<int> keys)
        {
            MapDoc map = Map(hMap);
            if (map == null) return 0;
            map.Selection.Clear();
            foreach (int key in keys)
            {
                if (map.Find(key) != null && !map.Selection.Contains(key)) map.Selection.Add(key);
            }
            return map.Selection.Count;
        }

        /// <summary>
        /// Документы, которые видны в окне карты, в порядке отображения.
        /// </summary>
        public static List<MapDoc> VisibleDocs(int hMap)
        {
            MapDoc map = Map(hMap);
            List<MapDoc> docs = new List<MapDoc>();
            if (map == null) return docs;
            if (map.View) docs.Add(map);
            foreach (MapDoc site in map.Sites)
            {
                if (site.View) docs.Add(site);
            }
            docs.Sort((a, b) => a.ViewOrder.CompareTo(b.ViewOrder));
            return docs;
        }

        public static int mapGetSiteCount(int hMap)
        {
            MapDoc map = Map(hMap);
            return map != null ? map.Sites.Count : 0;
        }

        /// <summary>
        /// Дескриптор пользовательской карты по номеру (с 1); 0 - нет такой.
        /// </summary>
        public static int mapGetSiteIdent(int hMap, int number)
        {
            MapDoc map = Map(hMap);
            return map != null && number >= 1 && number <= map.Sites.Count ? map.Sites[number - 1].Handle : 0;
        }

        public static string netGetSiteFileName(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null ? site.Path : string.Empty;
        }

        /// <summary>
        /// Имя листа карты (CREATESITE.MapName при создании).
        /// </summary>
        public static string mapGetSiteName(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null ? site.Name : string.Empty;
        }

        /// <summary>
        /// Имя листа карты по номеру (с 1); у карты хоста один лист.
        /// </summary>
        public static string netGetListName(int hMap, int list)
        {
            MapDoc map = Map(hMap);
            return map != null && list == 1 ? map.Name : string.Empty;
        }

        public static int mapGetSiteViewFlag(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null && site.View ? 1 : 0;
        }

        public static int mapSetSiteViewFlag(int hMap, int hSite, int flag)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null) return 0;
            site.View = flag != 0;
            return 1;
        }

        public static int mapGetSiteEditFlag(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null && site.Edit ? 1 : 0;
        }

        public static int mapSetSiteEditFlag(int hMap, int hSite, int flag)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null) return 0;
            site.Edit = flag != 0;
            return 1;
        }

        /// <summary>
        /// Яркость пользовательской карты при отображении (0 - обычная).
        /// </summary>
        public static int mapSetSiteBright(int hMap, int hSite, long bright)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null) return 0;
            site.Bright = bright;
            return 1;
        }

        /// <summary>
        /// Порядок отображения пользовательской карты с номером number: меньшие рисуются раньше (ниже).
        /// </summary>
        public static int mapSetSiteViewOrder(int hMap, int number, int order)
        {
            int hSite = mapGetSiteIdent(hMap, number);
            if (hSite == 0) return 0;
            Get<MapDoc>(hSite).ViewOrder = order;
            return 1;
        }

        /// <summary>
        /// Открыть файл пользовательской карты вместе с картой (классификатор - файл rsc рядом с
        /// ним, иначе классификатор карты); 0 - ошибка.
        /// </summary>
        public static int mapOpenSiteForMap(int hMap, string path, int mode = 0)
        {
            MapDoc map = Map(hMap);
            if (map == null || string.IsNullOrEmpty(path)) return 0;
            MapDoc open = map.Sites.Find(s => string.Equals(s.Path, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
            if (open != null) return open.Handle;
            MapDoc site = MapDoc.Read(path, map.Classifier);
            if (site == null) return 0;
            site.Owner = map;
            site.Handle = NewHandle(site);
            map.Sites.Add(site);
            return site.Handle;
        }

        /// <summary>
        /// Создать файл пользовательской карты (классификатор - файл rscPath, параметры parm) и
        /// открыть его с картой; 0 - ошибка (в том числе нет классификатора).
        /// </summary>
        public static int mapCreateAndAppendSite(int hMap, string sitePath, string rscPath, ref CREATESITE parm)
        {
            MapDoc map = Map(hMap);
            MapClassifier rsc = MapClassifier.Read(rscPath ?? string.Empty);
            if (map == null || rsc == null || string.IsNullOrEmpty(sitePath)) return 0;
            MapDoc site = new MapDoc
            {
                Path = Path.GetFullPath(sitePath),
                Name = parm.MapName ?? string.Empty,
                Rsc = Path.GetFileName(rscPath ?? string.Empty),
                Scale = parm.Scale > 0 ? parm.Scale : map.Scale
            };
            try
            {
                site.Write();
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
            int hSite = mapOpenSiteForMap(hMap, sitePath);
            if (hSite != 0) Get<MapDoc>(hSite).Classifier = rsc;
            return hSite;
        }

        /// <summary>
        /// Закрыть пользовательскую карту; файл остаётся на диске.
        /// </summary>
        public static int mapCloseSiteForMap(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null || site.Owner == null) return 0;
            site.Owner.Sites.Remove(site);
            handles.Remove(hSite);
            return 1;
        }

        public static int mapGetMapScale(int hMap)
        {
            MapDoc map = Map(hMap);
            return map != null ? map.Scale : 0;
        }

        /// <summary>
        /// Папка файла карты с разделителем в конце.
        /// </summary>
        public static string netGetMapPath(int hMap)
        {
            MapDoc map = Map(hMap);
            return map != null ? Path.GetDirectoryName(map.Path) + Path.DirectorySeparatorChar : string.Empty;
        }

        /// <summary>
        /// Классификатор пользовательской карты: его дескриптор - дескриптор самой карты.
        /// </summary>
        public static int mapGetRscIdent(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null ? site.Handle : 0;
        }

        /// <summary>
        /// Имя файла классификатора (без папки).
        /// </summary>
        public static string netGetRscName(int hRsc)
        {
            MapDoc doc = Get<MapDoc>(hRsc);
            return doc != null ? doc.Rsc : string.Empty;
        }

        /// <summary>
        /// Номер слоя классификатора по ключу; -1 - слоя нет.
        /// </summary>
        public static int mapGetRscSegmentByKey(int hRsc, string key)
        {
            MapDoc doc = Get<MapDoc>(hRsc);
            return doc != null ? doc.Classifier.LayerByKey(key) : -1;
        }

        /// <summary>
        /// Внутренний код объекта в классификаторе карты; 0 - такого объекта нет.
        /// </summary>
        public static int mapRscObjectCode(int hMap, int excode, OBJLOCAL local)
        {
            MapDoc map = Map(hMap);
            return map != null ? map.Classifier.ObjectCode(excode, local) : 0;
        }

        public static int mapGetLayerCount(int hMap)
        {
            MapDoc map = Map(hMap);
            return map != null ? map.Classifier.Layers.Count : 0;
        }

        /// <summary>
        /// Имя слоя по номеру (с 0).
        /// </summary>
        public static string netGetLayerName(int hMap, int number)
        {
            MapDoc map = Map(hMap);
            return map != null && number >= 0 && number < map.Classifier.Layers.Count ? map.Classifier.Layers[number].Value : string.Empty;
        }

        /// <summary>
        /// Установить тип отображения (3 - печатный, 6 - печатный растровый); возвращает прежний.
        /// </summary>
        public static int mapSetViewType(int hMap, int type)
        {
            MapDoc map = Map(hMap);
            if (map == null) return 0;
            int old = map.ViewType;
            map.ViewType = type;
            return old;
        }

        /// <summary>
        /// Масштаб изображения карты в окне (знаменатель).
        /// </summary>
        public static float mapGetViewScale(int hMap)
        {
            return Map(hMap) != null ? (float)MapWindow.FromDoc((IntPtr)hMap).ViewScale : 0;
        }

        /// <summary>
        /// Установить масштаб изображения карты в окне; x, y - положение окна в пикселях (не меняется).
        /// </summary>
        public static int mapSetViewScale(int hMap, ref int x, ref int y, float scale)
        {
            if (Map(hMap) == null || scale <= 0) return 0;
            MapWindow window = MapWindow.FromDoc((IntPtr)hMap);
            window.ViewScale = scale;
            window.UpdateWindow();
            return 1;
        }

        #endregion

        #region Объекты

        /// <summary>
        /// Новый пустой объект карты (text != 0 - подпись); 0 - ошибка.
        /// </summary>
        public static int mapCreateObject(int hMap, int sheet = 1, KIND kind = KIND.IDDOUBLE2, int text = 0)
        {
            return mapCreateSiteObject(hMap, hMap, kind, text);
        }

        /// <summary>
        /// Новый пустой объект пользовательской карты (text != 0 - подпись); 0 - ошибка.
        /// </summary>
        public static int mapCreateSiteObject(int hMap, int hSite, KIND kind = KIND.IDDOUBLE2, int text = 0)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null) return 0;
            MapObject obj = new MapObject { Kind = kind };
            if (text != 0) obj.Local = OBJLOCAL.TITLE;
            return NewHandle(new ObjHandle { Doc = site, Obj = obj });
        }

        /// <summary>
        /// Освободить дескриптор; объект на карте остаётся.
        /// </summary>
        public static void mapFreeObject(int hObj)
        {
            if (Get<ObjHandle>(hObj) != null) handles.Remove(hObj);
        }

        private static void Load(int hObj, MapDoc doc, MapObject obj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            h.Doc = doc;
            h.Obj = obj.Clone();
        }

        /// <summary>
        /// Записать объект на его карту: новый получает ключ. Файл пользовательской карты
        /// переписывается сразу. 0 - карта закрыта для редактирования.
        /// </summary>
        public static int mapCommitObject(int hObj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            if (h == null || !h.Doc.Edit) return 0;
            if (h.Obj.Key == 0) h.Obj.Key = ++h.Doc.LastKey;
            int i = h.Doc.Objects.FindIndex(o => o.Key == h.Obj.Key);
            if (i >= 0) h.Doc.Objects[i] = h.Obj.Clone();
            else h.Doc.Objects.Add(h.Obj.Clone());
            if (h.Doc.Owner != null) h.Doc.Write();
            return h.Obj.Key;
        }

        /// <summary>
        /// Удалить объект с карты.
        /// </summary>
        public static int mapDeleteObject(int hObj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            if (h == null || !h.Doc.Edit || h.Doc.Objects.RemoveAll(o => o.Key == h.Obj.Key) == 0) return 0;
            // The selection walk (mapTotalSeekObject) goes on with the object after the deleted one.
            int i = h.Doc.Selection.IndexOf(h.Obj.Key);
            if (i >= 0)
            {
                h.Doc.Selection.RemoveAt(i);
                if (i <= h.Doc.SelectionCursor) h.Doc.SelectionCursor--;
            }
            if (h.Doc.Owner != null) h.Doc.Write();
            return 1;
        }

        /// <summary>
        /// Карта (site), которой принадлежит объект; для самой карты - hMap.
        /// </summary>
        public static int mapGetObjectSiteIdent(int hMap, int hObj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            return h != null && Site(hMap, h.Doc.Handle) != null ? h.Doc.Handle : 0;
        }

        public static OBJLOCAL mapObjectLocal(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Local : OBJLOCAL.ALL;
        }

        public static int mapObjectKey(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Key : 0;
        }

        public static int mapObjectExcode(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Excode : 0;
        }

        public static KIND mapGetObjectKind(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Kind : KIND.IDDOUBLE2;
        }

        /// <summary>
        /// Габариты объекта в метрах.
        /// </summary>
        public static int mapObjectFrame(int hObj, ref DFrame frame)
        {
            MapObject obj = Obj(hObj);
            double x1, y1, x2, y2;
            if (obj == null || !obj.GetFrame(out x1, out y1, out x2, out y2)) return 0;
            frame = new DFrame { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
            return 1;
        }

        /// <summary>
        /// Имя слоя объекта по классификатору.
        /// </summary>
        public static string netSegmentName(int hObj)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            return h != null ? h.Doc.Classifier.LayerName(h.Obj.Excode) : string.Empty;
        }

        /// <summary>
        /// Задать объекту код и локализацию; 0 - кода нет в классификаторе (объект не изменён).
        /// </summary>
        public static int mapRegisterObject(int hObj, int excode, OBJLOCAL local)
        {
            ObjHandle h = Get<ObjHandle>(hObj);
            int code = h != null ? h.Doc.Classifier.ObjectCode(excode, local) : 0;
            if (code == 0) return 0;
            h.Obj.Excode = excode;
            h.Obj.Local = local;
            return code;
        }

        #endregion

        #region Метрика

        /// <summary>
        /// Число контуров объекта: основной и подобъекты.
        /// </summary>
        public static int mapPolyCount(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Subjects.Count : 0;
        }

        public static int mapPointCount(int hObj, int subject)
        {
            List<DOUBLEPOINT> points = Subject(hObj, subject);
            return points != null ? points.Count : 0;
        }

        /// <summary>
        /// Точка number (с 1) контура subject (с 0).
        /// </summary>
        public static DOUBLEPOINT mapPointPlane(int hObj, int number, int subject)
        {
            List<DOUBLEPOINT> points = Subject(hObj, subject);
            return points != null && number >= 1 && number <= points.Count ? points[number - 1] : new DOUBLEPOINT();
        }

        public static double mapXPlane(int hObj, int number = 1, int subject = 0)
        {
            return mapPointPlane(hObj, number, subject).X;
        }

        public static double mapYPlane(int hObj, int number = 1, int subject = 0)
        {
            return mapPointPlane(hObj, number, subject).Y;
        }

        /// <summary>
        /// Добавить точку в конец контура; возвращает число его точек (0 - нет контура).
        /// </summary>
        public static int mapAppendPointPlane(int hObj, DOUBLEPOINT point, int subject = 0)
        {
            List<DOUBLEPOINT> points = Subject(hObj, subject);
            if (points == null) return 0;
            points.Add(point);
            return points.Count;
        }

        public static int mapAppendPointPlane(int hObj, double x, double y, int subject = 0)
        {
            return mapAppendPointPlane(hObj, new DOUBLEPOINT(x, y), subject);
        }

        /// <summary>
        /// Добавить пустой подобъект; возвращает его номер.
        /// </summary>
        public static int mapCreateSubject(int hObj)
        {
            MapObject obj = Obj(hObj);
            if (obj == null) return 0;
            obj.Subjects.Add(new List<DOUBLEPOINT>());
            return obj.Subjects.Count - 1;
        }

        /// <summary>
        /// Удалить всю метрику объекта: подобъекты и точки основного контура.
        /// </summary>
        public static int mapDeleteSubject(int hObj)
        {
            MapObject obj = Obj(hObj);
            if (obj == null) return 0;
            obj.Subjects.Clear();
            obj.Subjects.Add(new List<DOUBLEPOINT>());
            return 1;
        }

        /// <summary>
        /// Удалить точку number (с 1) контура subject.
        /// </summary>
        public static int mapDeletePointPlane(int hObj, int number, int subject)
        {
            List<DOUBLEPOINT> points = Subject(hObj, subject);
            if (points == null || number < 1 || number > points.Count) return 0;
            points.RemoveAt(number - 1);
            return points.Count;
        }

        #endregion

        #region Семантика и подписи

        /// <summary>
        /// Номер (с 1) первой семантики с кодом code; 0 - нет.
        /// </summary>
        public static int mapSemanticNumber(int hObj, int code)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Semantics.FindIndex(s => s.Key == code) + 1 : 0;
        }

        public static int mapSemanticAmount(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Semantics.Count : 0;
        }

        /// <summary>
        /// Значение семантики с номером number (с 1).
        /// </summary>
        public static string netSemanticValue(int hObj, int number)
        {
            MapObject obj = Obj(hObj);
            return obj != null && number >= 1 && number <= obj.Semantics.Count ? obj.Semantics[number - 1].Value : string.Empty;
        }

        /// <summary>
        /// Значение семантики с номером number как целое (0 - не число).
        /// </summary>
        public static int netSemanticLongValue(int hObj, int number)
        {
            double value;
            return double.TryParse(netSemanticValue(hObj, number), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : 0;
        }

        private static string Cut(string value, int maxSize)
        {
            value = value ?? string.Empty;
            return maxSize > 0 && value.Length > maxSize ? value.Substring(0, maxSize) : value;
        }

        /// <summary>
        /// Заменить значение первой семантики с кодом code или добавить её.
        /// </summary>
        public static bool mapSemanticUpdate(int hObj, int code, string value, int maxSize)
        {
            MapObject obj = Obj(hObj);
            if (obj == null || code == 0) return false;
            int i = obj.Semantics.FindIndex(s => s.Key == code);
            KeyValuePair<int, string> sem = new KeyValuePair<int, string>(code, Cut(value, maxSize));
            if (i >= 0) obj.Semantics[i] = sem;
            else obj.Semantics.Add(sem);
            return true;
        }

        /// <summary>
        /// Добавить семантику; возвращает её номер (0 - ошибка).
        /// </summary>
        public static int mapAppendSemantic(int hObj, int code, string value, int maxSize = 256)
        {
            MapObject obj = Obj(hObj);
            if (obj == null || code == 0) return 0;
            obj.Semantics.Add(new KeyValuePair<int, string>(code, Cut(value, maxSize)));
            return obj.Semantics.Count;
        }

        /// <summary>
        /// Удалить семантику с номером number (с 1).
        /// </summary>
        public static int mapDeleteSemantic(int hObj, int number)
        {
            MapObject obj = Obj(hObj);
            if (obj == null || number < 1 || number > obj.Semantics.Count) return 0;
            obj.Semantics.RemoveAt(number - 1);
            return 1;
        }

        /// <summary>
        /// Удалить все семантики с кодом code; возвращает их число.
        /// </summary>
        public static int mapSemanticCleare(int hObj, int code)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.Semantics.RemoveAll(s => s.Key == code) : 0;
        }

        public static string netGetText(int hObj, int maxSize, int subject)
        {
            MapObject obj = Obj(hObj);
            string text;
            return obj != null && obj.Texts.TryGetValue(subject, out text) ? Cut(text, maxSize) : string.Empty;
        }

        public static int netPutText(int hObj, string text, int subject = 0)
        {
            MapObject obj = Obj(hObj);
            if (obj == null) return 0;
            obj.Texts[subject] = text ?? string.Empty;
            return 1;
        }

        public static int mapPutTextHorizontalAlign(int hObj, FA align, int subject = 0)
        {
            MapObject obj = Obj(hObj);
            if (obj == null) return 0;
            obj.HAlign = align;
            return 1;
        }

        public static int mapPutTextVerticalAlign(int hObj, FA align, int subject = 0)
        {
            MapObject obj = Obj(hObj);
            if (obj == null) return 0;
            obj.VAlign = align;
            return 1;
        }

        #endregion

        #region Запись объекта

        public static int mapGetObjectRecordLength(int hObj)
        {
            MapObject obj = Obj(hObj);
            return obj != null ? obj.ToRecord().Length : 0;
        }

        /// <summary>
        /// Скопировать объект (код, локализация, семантика, подписи, метрика) в buffer в формате
        /// файла карты; возвращает число байт.
        /// </summary>
        public static int mapGetObjectRecord(int hObj, byte[] buffer, int length)
        {
            MapObject obj = Obj(hObj);
            if (obj == null || buffer == null) return 0;
            byte[] record = obj.ToRecord();
            int count = Math.Min(Math.Min(length, buffer.Length), record.Length);
            Array.Copy(record, buffer, count);
            return count;
        }

        /// <summary>
        /// Создать на карте hSite объект по записи mapGetObjectRecord и записать его; возвращает
        /// дескриптор нового объекта (0 - ошибка).
        /// </summary>
        public static int mapPutObjectRecord(int hMap, int hSite, byte[] record, int length, int flag = 0)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null || record == null) return 0;
            MapObject obj = MapObject.FromRecord(record, Math.Min(length, record.Length));
            obj.Key = 0;
            int hObj = NewHandle(new ObjHandle { Doc = site, Obj = obj });
            if (mapCommitObject(hObj) == 0)
            {
                mapFreeObject(hObj);
                return 0;
            }
            return hObj;
        }

        #endregion

        #region Поиск и выделение

        /// <summary>
        /// Контекст поиска по карте и всем открытым с ней пользовательским картам.
        /// </summary>
        public static int mapCreateMapSelectContext(int hMap)
        {
            MapDoc map = Map(hMap);
            if (map == null) return 0;
            SelectContext context = new SelectContext { Map = map };
            context.Clear();
            return NewHandle(context);
        }

        /// <summary>
        /// Контекст поиска по одной карте (hSite == hMap - сама карта).
        /// </summary>
        public static int mapCreateSiteSelectContext(int hMap, int hSite)
        {
            MapDoc site = Site(hMap, hSite);
            if (site == null) return 0;
            SelectContext context = new SelectContext { Map = Map(hMap), Site = site };
            context.Clear();
            return NewHandle(context);
        }

        public static int mapDeleteSelectContext(int hSelect)
        {
            return Get<SelectContext>(hSelect) != null && handles.Remove(hSelect) ? 1 : 0;
        }

        /// <summary>
        /// Вернуть контекст в исходное состояние: все слои, локализации и объекты, без условий.
        /// </summary>
        public static int mapClearSelectContext(int hSelect)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.Clear();
            return 1;
        }

        /// <summary>
        /// Включить (check != 0) или выключить слой; layer = -1 - все слои.
        /// </summary>
        public static int mapSelectLayer(int hSelect, int layer, int check)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null || layer < -1 || layer >= context.Layers.Length) return 0;
            for (int i = 0; i < context.Layers.Length; i++)
            {
                if (layer == -1 || layer == i) context.Layers[i] = check != 0;
            }
            return 1;
        }

        /// <summary>
        /// Включить или выключить локализацию; ALL - все.
        /// </summary>
        public static int mapSelectLocal(int hSelect, OBJLOCAL local, int check)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            foreach (OBJLOCAL l in new[] { OBJLOCAL.LINE, OBJLOCAL.SQUARE, OBJLOCAL.POINT, OBJLOCAL.TITLE })
            {
                if (local != OBJLOCAL.ALL && local != l) continue;
                if (check != 0) context.Locals.Add(l);
                else context.Locals.Remove(l);
            }
            return 1;
        }

        /// <summary>
        /// Включить или выключить объекты по коду; code = -1 - все коды (отобранные образцы
        /// остаются в поиске).
        /// </summary>
        public static int mapSelectObject(int hSelect, int code, int check)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null || code != -1) return 0;
            context.AllCodes = check != 0;
            return 1;
        }

        public static int mapSelectSemanticAppend(int hSelect, SemHow how, int code, string value)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.Conditions.Add(new KeyValuePair<SemHow, KeyValuePair<int, string>>(how, new KeyValuePair<int, string>(code, value ?? string.Empty)));
            return context.Conditions.Count;
        }

        /// <summary>
        /// Связь условий на семантику: CMAND - все, иначе любое.
        /// </summary>
        public static int mapSelectSemanticLink(int hSelect, SemHow link)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.LinkAnd = link == SemHow.CMAND;
            return 1;
        }

        public static int mapSelectSemanticClear(int hSelect)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.Conditions.Clear();
            context.LinkAnd = false;
            return 1;
        }

        public static int mapClearSample(int hSelect)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.Samples.Clear();
            return 1;
        }

        /// <summary>
        /// Добавить в список отобранных объект листа listName с ключом key.
        /// </summary>
        public static int mapSelectSample(int hSelect, string listName, int key)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null) return 0;
            context.Samples.Add(listName + "\n" + key);
            return context.Samples.Count;
        }

        public static int mapUnselectSample(int hSelect, string listName, int key)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            return context != null && context.Samples.Remove(listName + "\n" + key) ? 1 : 0;
        }

        private static bool SemanticMatch(MapObject obj, SemHow how, int code, string value)
        {
            bool any = false;
            foreach (KeyValuePair<int, string> sem in obj.Semantics)
            {
                if (sem.Key != code) continue;
                if (how == SemHow.CMBAD && sem.Value.Length > 0) return false;
                if (how == SemHow.CMEQUAL && Regex.IsMatch(sem.Value, "^" + Regex.Escape(value).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase)) any = true;
            }
            return how == SemHow.CMBAD || any;
        }

        private static bool Match(SelectContext context, MapDoc doc, MapObject obj)
        {
            if (context.Samples.Contains(doc.Name + "\n" + obj.Key)) return true;
            if (!context.AllCodes || !context.Locals.Contains(obj.Local)) return false;
            int layer = doc.Classifier.LayerOf(obj.Excode);
            if (layer < 0 || layer >= context.Layers.Length ? Array.IndexOf(context.Layers, false) >= 0 : !context.Layers[layer]) return false;
            if (context.Conditions.Count == 0) return true;
            foreach (KeyValuePair<SemHow, KeyValuePair<int, string>> c in context.Conditions)
            {
                bool ok = SemanticMatch(obj, c.Key, c.Value.Key, c.Value.Value);
                if (ok && !context.LinkAnd) return true;
                if (!ok && context.LinkAnd) return false;
            }
            return context.LinkAnd;
        }

        /// <summary>
        /// Объекты, подходящие под контекст, на карте hSite (0 - на картах контекста).
        /// </summary>
        private static List<KeyValuePair<MapDoc, int>> FindAll(SelectContext context, MapDoc site)
        {
            List<MapDoc> docs = new List<MapDoc>();
            if (site != null) docs.Add(site);
            else if (context.Site != null) docs.Add(context.Site);
            else
            {
                docs.Add(context.Map);
                docs.AddRange(context.Map.Sites);
            }
            List<KeyValuePair<MapDoc, int>> found = new List<KeyValuePair<MapDoc, int>>();
            foreach (MapDoc doc in docs)
            {
                foreach (MapObject obj in doc.Objects)
                {
                    if (Match(context, doc, obj)) found.Add(new KeyValuePair<MapDoc, int>(doc, obj.Key));
                }
            }
            return found;
        }

        /// <summary>
        /// Загрузить в hObj первый (FIRST) или следующий (NEXT) найденный объект; 0 - больше нет.
        /// </summary>
        private static int Seek(int hObj, SelectContext context, MapDoc site, SEEKTYPE flag, Predicate<MapObject> filter)
        {
            if (context == null || Get<ObjHandle>(hObj) == null) return 0;
            if (flag == SEEKTYPE.FIRST)
            {
                context.Found = FindAll(context, site).FindAll(f => filter == null || filter(f.Key.Find(f.Value)));
                context.Cursor = 0;
            }
            else context.Cursor++;
            for (; context.Cursor < context.Found.Count; context.Cursor++)
            {
                MapObject obj = context.Found[context.Cursor].Key.Find(context.Found[context.Cursor].Value);
                if (obj != null)
                {
                    Load(hObj, context.Found[context.Cursor].Key, obj);
                    return hObj;
                }
            }
            return 0;
        }

        public static int mapSeekSelectObjectCount(int hMap, int hSelect)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            return context != null && Map(hMap) != null ? FindAll(context, null).Count : 0;
        }

        public static int mapSeekSelectObject(int hMap, int hObj, int hSelect, SEEKTYPE flag)
        {
            return Map(hMap) != null ? Seek(hObj, Get<SelectContext>(hSelect), null, flag, null) : 0;
        }

        public static int mapSeekSiteSelectCount(int hMap, int hSite, int hSelect)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            MapDoc site = Site(hMap, hSite);
            return context != null && site != null ? FindAll(context, site).Count : 0;
        }

        public static int mapSeekSiteSelectObject(int hMap, int hSite, int hObj, int hSelect, SEEKTYPE flag)
        {
            MapDoc site = Site(hMap, hSite);
            return site != null ? Seek(hObj, Get<SelectContext>(hSelect), site, flag, null) : 0;
        }

        /// <summary>
        /// Загрузить в hObj объект карты hSite с ключом key; 0 - нет такого.
        /// </summary>
        public static int mapSeekSiteObject(int hMap, int hSite, int hObj, int key)
        {
            MapDoc site = Site(hMap, hSite);
            MapObject obj = site != null ? site.Find(key) : null;
            if (obj == null || Get<ObjHandle>(hObj) == null) return 0;
            Load(hObj, site, obj);
            return hObj;
        }

        /// <summary>
        /// Найти объект контекста, габариты которого накрывают рамку frame (метры).
        /// </summary>
        public static int mapWhatObjectBySelect(int hMap, int hObj, ref DFrame frame, int hSelect, SEEKTYPE flag, PPLACE place)
        {
            if (Map(hMap) == null) return 0;
            DFrame f = frame;
            return Seek(hObj, Get<SelectContext>(hSelect), null, flag, obj =>
            {
                double x1, y1, x2, y2;
                return obj.GetFrame(out x1, out y1, out x2, out y2) && x1 <= f.X2 && f.X1 <= x2 && y1 <= f.Y2 && f.Y1 <= y2;
            });
        }

        /// <summary>
        /// Показать объекты контекста в окне hWnd цветом color (0x00BBGGRR); возвращает их число.
        /// </summary>
        public static int mapViewSelect(int hMap, IntPtr hWnd, ref DOUBLEPOINT point, int hSelect, int color, PPLACE place)
        {
            SelectContext context = Get<SelectContext>(hSelect);
            if (context == null || Map(hMap) == null) return 0;
            List<MapObject> objects = FindAll(context, null).ConvertAll(f => f.Key.Find(f.Value));
            MapWindow.FromDoc(hWnd).ShowSelect(objects, ColorTranslator.FromWin32(color));
            return objects.Count;
        }

        /// <summary>
        /// 1 - на карте есть выделенные объекты.
        /// </summary>
        public static int mapGetTotalSelectFlag(int hMap)
        {
            return mapTotalSeekObjectCount(hMap) > 0 ? 1 : 0;
        }

        public static int mapTotalSeekObjectCount(int hMap)
        {
            MapDoc map = Map(hMap);
            return map != null ? map.Selection.FindAll(key => map.Find(key) != null).Count : 0;
        }

        /// <summary>
        /// Загрузить в hObj первый (FIRST) или следующий (NEXT) выделенный объект; 0 - больше нет.
        /// </summary>
        public static int mapTotalSeekObject(int hMap, int hObj, SEEKTYPE flag)
        {
            MapDoc map = Map(hMap);
            if (map == null || Get<ObjHandle>(hObj) == null) return 0;
            map.SelectionCursor = flag == SEEKTYPE.FIRST ? 0 : map.SelectionCursor + 1;
            for (; map.SelectionCursor < map.Selection.Count; map.SelectionCursor++)
            {
                MapObject obj = map.Find(map.Selection[map.SelectionCursor]);
                if (obj != null)
                {
                    Load(hObj, map, obj);
                    return hObj;
                }
            }
            return 0;
        }

        #endregion

        #region Рисование

        /// <summary>
        /// Нарисовать видимые карты в масштабе 1:scale с центром в центре рамки frame на листе
        /// paper/orient и записать рисунок в fileBase + ".jpg". Возвращает пути файлов; null - в
        /// рамке нет ни одного объекта или ошибка.
        /// </summary>
        public static string[] PaintToBmp(CustomPaperSize paper, CustomPaperOrientation orient, int hMap, string fileBase, DFrame frame, int scale, int angle = 0)
        {
            if (Map(hMap) == null || scale <= 0 || string.IsNullOrEmpty(fileBase)) return null;
            Size mm = MSF.GetSize(paper, orient);
            Size size = new Size((int)(mm.Width * Dpi / 25.4), (int)(mm.Height * Dpi / 25.4));
            if (size.Width <= 0 || size.Height <= 0) return null;
            DOUBLEPOINT centre = new DOUBLEPOINT((frame.X1 + frame.X2) / 2, (frame.Y1 + frame.Y2) / 2);
            using (Bitmap bmp = new Bitmap(size.Width, size.Height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                double pixelsPerMetre = 1000.0 / scale * Dpi / 25.4;
                int drawn = MapPainter.Draw(g, VisibleDocs(hMap), centre, pixelsPerMetre, size, angle, null, Color.Empty);
                if (drawn == 0) return null;
                string path = fileBase + ".jpg";
                try
                {
                    bmp.Save(path, ImageFormat.Jpeg);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    return null;
                }
                return new[] { path };
            }
        }

        #endregion
    }
}
