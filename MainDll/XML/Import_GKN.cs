/*
 * Reads a cadastral XML extract into three lists: land parcels with their sub-parcels, capital
 * construction objects, and other objects such as zones, bounds and block spatial data. One pass
 * over every element sorts each one by its local name. Parcels get bordered contours built from
 * nested Contour or EntryParcel elements, or else from their own EntitySpatial. Other objects get
 * one contour per EntitySpatial found at any depth. Name and attribute lookups go through the
 * helpers at the end, which ignore namespace, case and underscores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppComHelper;
using MainDll.general;

namespace MainDll.XML
{
    /// <summary>
    /// Импорт сведений ГКН из XML (кадастровый план территории, выписки о земельном участке
    /// и об объекте капитального строительства). Элементы сравниваются по локальным именам
    /// без учёта регистра и знака "_", так что версии схем и пространства имён не важны.
    /// </summary>
    public class Import_GKN
    {
        private readonly string fileName;

        public Import_GKN(string file)
        {
            fileName = file;
        }

        /// <summary>Земельные участки с их частями.</summary>
        public List<ClassCadastral> Cadastrals { get; private set; }

        /// <summary>Прочие объекты: зоны, границы, кадастровые кварталы.</summary>
        public List<ClassOtherObject> OtherObject { get; private set; }

        /// <summary>Объекты капитального строительства.</summary>
        public List<ClassSourceOKS> Sources { get; private set; }

        /// <summary>
        /// Читает файл. Неверный файл (не XML, неверные координаты, нет сведений ГКН)
        /// даёт исключение с именем файла, и списки не заполняются.
        /// </summary>
        /// <param name="subParcels">читать части участков</param>
        /// <param name="otherObjects">читать ОКС и прочие объекты</param>
        public void ImportFromXML(bool subParcels, bool otherObjects)
        {
            // Results are collected in locals and published only after the whole file has been
            // read.
            List<ClassCadastral> cads = new List<ClassCadastral>();
            List<ClassSourceOKS> sources = new List<ClassSourceOKS>();
            List<ClassOtherObject> others = new List<ClassOtherObject>();
            // Set only by parcel or building-like elements; zones and bounds alone do not count.
            bool known = false;
            try
            {
                XElement root = XDocument.Load(fileName).Root;
                string document = ReadDocument(root);
                // DescendantsAndSelf visits nested elements at every depth, including the root
                // itself.
                foreach (XElement e in root.DescendantsAndSelf())
                {
                    if (Is(e, "Parcel"))
                    {
                        known = true;
                        ClassBorder border = ReadBorder(e, Attr(e, "CadastralNumber"));
                        // More than one contour marks the parcel as multi-contour; for example,
                        // two Contour elements with geometry give MultiContour.
                        ClassCadastral cad = new ClassCadastral(border.ContourCount > 1 ? ParcelType.MultiContour : ParcelType.SingleContour,
                            Attr(e, "CadastralNumber"), border) { Document = document };
                        if (subParcels)
                        {
                            foreach (XElement sub in Children(Child(e, "SubParcels"), "SubParcel"))
                            {
                                int number;
                                // A sub-parcel is kept only if NumberRecord parses to a positive
                                // integer; "0", text or a missing attribute skip it.
                                if (int.TryParse(Attr(sub, "NumberRecord"), out number) && number > 0)
                                {
                                    ClassSubCadastral subCad = new ClassSubCadastral(cad, number, null);
                                    subCad.Border = ReadBorder(sub, subCad.FullNumber);
                                    cad.SubCadastrals.Add(subCad);
                                }
                            }
                        }
                        cads.Add(cad);
                    }
                    else if (Is(e, "Building") || Is(e, "Construction") || Is(e, "Uncompleted"))
                    {
                        known = true;
                        // Building-like objects mark the file as known even when otherObjects is
                        // false and nothing is stored.
                        if (otherObjects)
                            sources.Add(new ClassSourceOKS(Attr(e, "CadastralNumber"), ReadAllSpatials(e)));
                    }
                    else if (Is(e, "Zone") || Is(e, "Bound") || (Is(e, "SpatialData") && Is(e.Parent, "CadastralBlock")))
                    {
                        if (otherObjects)
                            others.Add(new ClassOtherObject(ReadAllSpatials(e)));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("Ошибка чтения выписки ГКН {0}: {1}", fileName, ex.Message), ex);
            }
            // A readable file without a Parcel, Building, Construction or Uncompleted element is
            // rejected.
            if (!known)
                throw new InvalidDataException(string.Format("В файле {0} нет сведений ГКН об участках и объектах капитального строительства", fileName));
            Cadastrals = cads;
            Sources = sources;
            OtherObject = others;
        }

        /// <summary>Реквизиты выписки (CertificationDoc), иначе имя файла.</summary>
        private string ReadDocument(XElement root)
        {
            // Takes the first CertificationDoc at any depth below the root.
            XElement doc = root.Descendants().FirstOrDefault(p => Is(p, "CertificationDoc"));
            if (doc != null)
            {
                string number = Value(Child(doc, "Number"));
                string date = Value(Child(doc, "Date"));
                // If only one part is present, Trim drops the trailing space; number "12" with no
                // date gives "№ 12 от".
                if (!string.IsNullOrEmpty(number) || !string.IsNullOrEmpty(date))
                    return string.Format("№ {0} от {1}", number, date).Trim();
            }
            return Path.GetFileName(fileName);
        }

        /// <summary>
        /// Граница участка или части: контуры из Contours/Contour (или из состава ЕЗП
        /// CompositionEZ/EntryParcel) с номерами "номер(n)", иначе одно собственное EntitySpatial.
        /// </summary>
        private static ClassBorder ReadBorder(XElement obj, string number)
        {
            List<ClassContour> contours = new List<ClassContour>();
            // Contours from Contours/Contour come first, followed by those from
            // CompositionEZ/EntryParcel.
            foreach (XElement c in Children(Child(obj, "Contours"), "Contour").Concat(Children(Child(obj, "CompositionEZ"), "EntryParcel")))
            {
                ClassContour contour = ReadContour(Child(c, "EntitySpatial"));
                if (contour == null)
                    continue;
                int record;
                if (int.TryParse(Attr(c, "NumberRecord"), out record))
                    contour.IndexOrNumberRecord = record;
                string cn = Attr(c, "CadastralNumber");
                // Without its own cadastral number, a contour is named after the owner plus its
                // record, so "A" with record "2" gives "A(2)". A missing record gives "A()".
                contour.CadNumber = !string.IsNullOrEmpty(cn) ? cn : string.Format("{0}({1})", number, Attr(c, "NumberRecord"));
                contour.Definition = contour.CadNumber;
                contours.Add(contour);
            }
            // The object's own EntitySpatial is read only when no contour element yielded any
            // geometry; it then takes the whole number.
            if (contours.Count == 0)
            {
                ClassContour contour = ReadContour(Child(obj, "EntitySpatial"));
                if (contour != null)
                {
                    contour.CadNumber = number;
                    contour.Definition = number;
                    contours.Add(contour);
                }
            }
            return new ClassBorder(contours);
        }

        /// <summary>Граница из всех EntitySpatial внутри объекта, по контуру на каждое.</summary>
        private static ClassBorder ReadAllSpatials(XElement obj)
        {
            List<ClassContour> contours = new List<ClassContour>();
            // Descendants, not just children, so every EntitySpatial at any depth becomes its own
            // contour.
            foreach (XElement es in obj.Descendants().Where(p => Is(p, "EntitySpatial")))
            {
                ClassContour contour = ReadContour(es);
                if (contour != null)
                    contours.Add(contour);
            }
            return new ClassBorder(contours);
        }

        /// <summary>
        /// Контур из EntitySpatial: каждый SpatialElement - полигон из точек SpelementUnit/Ordinate
        /// (вид контура - площадь, линия или точка - ClassContour определяет по геометрии).
        /// </summary>
        private static ClassContour ReadContour(XElement entitySpatial)
        {
            if (entitySpatial == null)
                return null;
            List<ClassPolygon> polygons = new List<ClassPolygon>();
            foreach (XElement se in Children(entitySpatial, "SpatialElement"))
            {
                ClassPolygon polygon = new ClassPolygon();
                foreach (XElement unit in Children(se, "SpelementUnit"))
                {
                    // Units without an Ordinate are skipped instead of failing.
                    XElement ord = Child(unit, "Ordinate");
                    if (ord == null)
                        continue;
                    ClassPoint point = new ClassPoint(new DOUBLEPOINT(ToDouble(Attr(ord, "X")), ToDouble(Attr(ord, "Y"))));
                    string name = Attr(ord, "NumGeopoint");
                    // NumGeopoint takes priority over SuNmb as the point name.
                    point.Name = !string.IsNullOrEmpty(name) ? name : Attr(unit, "SuNmb");
                    polygon.Points.Add(point);
                }
                // Empty spatial elements add no polygon; with none left, the method returns null
                // and callers skip the contour.
                if (polygon.Points.Count > 0)
                    polygons.Add(polygon);
            }
            if (polygons.Count == 0)
                return null;
            return new ClassContour(polygons);
        }

        private static double ToDouble(string s)
        {
            if (s == null)
                throw new FormatException("нет координаты точки");
            // A decimal comma is accepted and parsed with the invariant culture, so "123,45" gives
            // 123.45. A null value throws and stops the whole import.
            return double.Parse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Имя элемента без учёта пространства имён, регистра и "_".</summary>
        private static bool Is(XElement e, string name)
        {
            // A null element gives false, which lets callers pass e.Parent for the root.
            // "Sub_Parcel" matches "SubParcel".
            return e != null && string.Equals(e.Name.LocalName.Replace("_", ""), name, StringComparison.OrdinalIgnoreCase);
        }

        private static XElement Child(XElement e, string name)
        {
            // A null parent gives null, so chained lookups need no null checks.
            return e == null ? null : e.Elements().FirstOrDefault(p => Is(p, name));
        }

        private static IEnumerable<XElement> Children(XElement e, string name)
        {
            // A null parent gives an empty sequence, so foreach over a missing section does
            // nothing.
            return e == null ? Enumerable.Empty<XElement>() : e.Elements().Where(p => Is(p, name));
        }

        private static string Attr(XElement e, string name)
        {
            // Attribute names are matched with the same rules as elements. A missing attribute
            // gives null, and a present one is trimmed.
            XAttribute a = e.Attributes().FirstOrDefault(p => string.Equals(p.Name.LocalName.Replace("_", ""), name, StringComparison.OrdinalIgnoreCase));
            return a == null ? null : a.Value.Trim();
        }

        private static string Value(XElement e)
        {
            return e == null ? null : e.Value.Trim();
        }
    }
}
