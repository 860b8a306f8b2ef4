// Stand-in for the GIS host: the in-memory map (documents, objects, classifier) and its plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Классификатор карты (файл .rsc рядом с картой): слои (ключ, имя) и объекты (код,
    /// локализация, слой). Строки файла: "layer KEY NAME" (номер слоя - по порядку) и
    /// "class EXCODE LOCAL KEY".
    /// </summary>
    public class MapClassifier
    {
        public readonly List<KeyValuePair<string, string>> Layers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<int, KeyValuePair<OBJLOCAL, int>>> classes = new List<KeyValuePair<int, KeyValuePair<OBJLOCAL, int>>>();

        /// <summary>
        /// Прочитать классификатор; null - файла нет или он не в этом формате.
        /// </summary>
        public static MapClassifier Read(string path)
        {
            if (!File.Exists(path)) return null;
            MapClassifier rsc = new MapClassifier();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Trim().Split(new[] { ' ' }, 4);
                if (parts[0] == "layer" && parts.Length > 2)
                {
                    rsc.Layers.Add(new KeyValuePair<string, string>(parts[1], line.Trim().Split(new[] { ' ' }, 3)[2]));
                }
                else if (parts[0] == "class" && parts.Length == 4)
                {
                    int excode, layer = rsc.LayerByKey(parts[3]);
                    OBJLOCAL local;
                    if (!int.TryParse(parts[1], out excode) || !Enum.TryParse(parts[2], out local) || layer < 0) return null;
                    rsc.classes.Add(new KeyValuePair<int, KeyValuePair<OBJLOCAL, int>>(excode, new KeyValuePair<OBJLOCAL, int>(local, layer)));
                }
                else if (parts[0].Length > 0 && !parts[0].StartsWith("#")) return null;
            }
            return rsc;
        }

        /// <summary>
        /// Внутренний код (номер строки класса с 1) объекта с кодом excode и локализацией local;
        /// 0 - такого объекта в классификаторе нет.
        /// </summary>
        public int ObjectCode(int excode, OBJLOCAL local)
        {
            return classes.FindIndex(c => c.Key == excode && c.Value.Key == local) + 1;
        }

        /// <summary>
        /// Номер слоя объектов с кодом excode; -1 - кода нет в классификаторе.
        /// </summary>
        public int LayerOf(int excode)
        {
            int i = classes.FindIndex(c => c.Key == excode);
            return i >= 0 ? classes[i].Value.Value : -1;
        }

        /// <summary>
        /// Номер слоя по ключу; -1 - нет такого слоя.
        /// </summary>
        public int LayerByKey(string key)
        {
            return Layers.FindIndex(l => l.Key == key);
        }

        /// <summary>
        /// Имя слоя объектов с кодом excode; пусто - кода нет в классификаторе.
        /// </summary>
        public string LayerName(int excode)
        {
            int layer = LayerOf(excode);
            return layer >= 0 ? Layers[layer].Value : string.Empty;
        }
    }

    /// <summary>
    /// Объект карты: ключ, код, локализация, подобъекты с точками (0 - основной контур),
    /// семантики (код, значение) и текст подписи.
    /// </summary>
    public class MapObject
    {
        public int Key;
        public int Excode;
        public OBJLOCAL Local = OBJLOCAL.LINE;
        public KIND Kind = KIND.IDDOUBLE2;
        public List<List<DOUBLEPOINT>> Subjects = new List<List<DOUBLEPOINT>> { new List<DOUBLEPOINT>() };
        public List<KeyValuePair<int, string>> Semantics = new List<KeyValuePair<int, string>>();
        public Dictionary<int, string> Texts = new Dictionary<int, string>();
        public FA HAlign = FA.START;
        public FA VAlign = FA.START;

        public MapObject Clone()
        {
            MapObject copy = (MapObject)MemberwiseClone();
            copy.Subjects = Subjects.ConvertAll(s => new List<DOUBLEPOINT>(s));
            copy.Semantics = new List<KeyValuePair<int, string>>(Semantics);
            copy.Texts = new Dictionary<int, string>(Texts);
            return copy;
        }

        /// <summary>
        /// Габариты объекта: X1..X2, Y1..Y2; false - у объекта нет точек.
        /// </summary>
        public bool GetFrame(out double x1, out double y1, out double x2, out double y2)
        {
            x1 = y1 = double.MaxValue;
            x2 = y2 = double.MinValue;
            foreach (List<DOUBLEPOINT> subject in Subjects)
            {
                foreach (DOUBLEPOINT p in subject)
                {
                    x1 = Math.Min(x1, p.X); x2 = Math.Max(x2, p.X);
                    y1 = Math.Min(y1, p.Y); y2 = Math.Max(y2, p.Y);
                }
            }
            return x1 <= x2;
        }

        /// <summary>
        /// Запись объекта в формате файла карты (блок "object ...").
        /// </summary>
        public void Write(TextWriter w)
        {
            w.WriteLine("object {0} {1} {2} {3}", Key, Excode, Local, Kind);
            foreach (KeyValuePair<int, string> sem in Semantics) w.WriteLine("sem {0} {1}", sem.Key, Escape(sem.Value));
            foreach (KeyValuePair<int, string> text in Texts) w.WriteLine("text {0} {1}", text.Key, Escape(text.Value));
            if (Local == OBJLOCAL.TITLE) w.WriteLine("align {0} {1}", HAlign, VAlign);
            for (int i = 0; i < Subjects.Count; i++)
            {
                if (i > 0) w.WriteLine("subject");
                foreach (DOUBLEPOINT p in Subjects[i])
                {
                    w.WriteLine("point {0} {1}", p.X.ToString("R", CultureInfo.InvariantCulture), p.Y.ToString("R", CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Разобрать строку блока объекта; false - строка не относится к объекту.
        /// </summary>
        public bool ReadLine(string word, string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2);
            switch (word)
            {
                case "object":
                    string[] head = rest.Split(' ');
                    Key = int.Parse(head[0]);
                    Excode = int.Parse(head[1]);
                    Local = (OBJLOCAL)Enum.Parse(typeof(OBJLOCAL), head[2]);
                    if (head.Length > 3) Kind = (KIND)Enum.Parse(typeof(KIND), head[3]);
                    return true;
                case "sem":
                    Semantics.Add(new KeyValuePair<int, string>(int.Parse(parts[0]), parts.Length > 1 ? Unescape(parts[1]) : ""));
                    return true;
                case "text":
                    Texts[int.Parse(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
                    return true;
                case "align":
                    HAlign = (FA)Enum.Parse(typeof(FA), parts[0]);
                    VAlign = (FA)Enum.Parse(typeof(FA), parts[1]);
                    return true;
                case "subject":
                    Subjects.Add(new List<DOUBLEPOINT>());
                    return true;
                case "point":
                    Subjects[Subjects.Count - 1].Add(new DOUBLEPOINT(
                        double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
                    return true;
            }
            return false;
        }

        public byte[] ToRecord()
        {
            StringWriter w = new StringWriter();
            Write(w);
            return Encoding.UTF8.GetBytes(w.ToString());
        }

        public static MapObject FromRecord(byte[] record, int length)
        {
            MapObject obj = new MapObject();
            foreach (string line in Encoding.UTF8.GetString(record, 0, length).Split('\n'))
            {
                string[] parts = line.TrimEnd('\r').Split(new[] { ' ' }, 2);
                if (parts[0].Length > 0) obj.ReadLine(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            return obj;
        }

        private static string Escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n");
        }

        private static string Unescape(string value)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    sb.Append(value[i] == 'n' ? '\n' : value[i]);
                }
                else sb.Append(value[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Документ: карта или пользовательская карта (site), открытая с ней. Один файл на диске.
    /// </summary>
    public class MapDoc
    {
        public int Handle;
        public string Path;
        public string Name = "";
        public string Rsc = "";
        public MapClassifier Classifier;
        public int Scale = 500;
        public int LastKey;
        public readonly List<MapObject> Objects = new List<MapObject>();
        public bool View = true;
        public bool Edit = true;
        public long Bright;
        public int ViewOrder = 1;

        /// <summary>
        /// Карта, с которой открыт документ (null - это сама карта).
        /// </summary>
        public MapDoc Owner;
        /// <summary>
        /// Открытые с картой пользовательские карты (номера с 1).
        /// </summary>
        public readonly List<MapDoc> Sites = new List<MapDoc>();
        /// <summary>
        /// Выделенные на карте объекты (ключи) и позиция обхода mapTotalSeekObject.
        /// </summary>
        public readonly List<int> Selection = new List<int>();
        public int SelectionCursor;
        public int ViewType;

        public MapObject Find(int key)
        {
            return Objects.Find(o => o.Key == key);
        }

        /// <summary>
        /// Прочитать документ из файла и его классификатор (файл rsc в той же папке; если его там
        /// нет - classifier); null - файла нет, он не в этом формате или нет классификатора.
        /// </summary>
        public static MapDoc Read(string path, MapClassifier classifier)
        {
            if (!File.Exists(path)) return null;
            MapDoc doc = new MapDoc { Path = System.IO.Path.GetFullPath(path) };
            MapObject obj = null;
            try
            {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                    string rest = parts.Length > 1 ? parts[1] : "";
                    switch (parts[0])
                    {
                        case "map": doc.Name = rest; break;
                        case "rsc": doc.Rsc = rest; break;
                        case "scale": doc.Scale = int.Parse(rest); break;
                        case "object":
                            obj = new MapObject();
                            obj.ReadLine(parts[0], rest);
                            doc.Objects.Add(obj);
                            doc.LastKey = Math.Max(doc.LastKey, obj.Key);
                            break;
                        default:
                            if (obj == null || !obj.ReadLine(parts[0], rest)) return null;
                            break;
                    }
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            doc.Classifier = MapClassifier.Read(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(doc.Path), doc.Rsc)) ?? classifier;
            return doc.Classifier != null ? doc : null;
        }

        /// <summary>
        /// Записать документ в его файл.
        /// </summary>
        public void Write()
        {
            using (StreamWriter w = new StreamWriter(Path, false, new UTF8Encoding(false)))
            {
                w.WriteLine("map {0}", Name);
                w.WriteLine("rsc {0}", Rsc);
                w.WriteLine("scale {0}", Scale);
                foreach (MapObject obj in Objects) obj.Write(w);
            }
        }
    }
}
