using System;
using System.Collections.Generic;
using System.Globalization;
using AppComHelper;
using MainDll.general;

namespace MainDll.KP
{
    /// <summary>
    /// Общие действия документов зон над границами: отпечаток координат, перенос видов точек
    /// с чертежа, восстановление ссылок контуров на границу.
    /// </summary>
    internal static class KPCommon
    {
        /// <summary>Ключ координаты точки (до сантиметра).</summary>
        internal static string CoordKey(DOUBLEPOINT p)
        {
            return Math.Round(p.X, 2).ToString(CultureInfo.InvariantCulture) + " " +
                   Math.Round(p.Y, 2).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Отпечаток координат всех точек границы (null для пустой границы).</summary>
        internal static string BorderSign(ClassBorder border)
        {
            return border == null ? null : ClassBorder.Sign(new[] { border });
        }

        /// <summary>
        /// Граница изменилась после сохранения чертежа: чертеж есть, и отпечаток на момент его
        /// сохранения не совпадает с текущим.
        /// </summary>
        internal static bool IsChange(ClassBorder border, ClassMap draft, string draftSign)
        {
            return draft != null && !draft.Empty && draftSign != BorderSign(border);
        }

        /// <summary>
        /// Переносит в точки границы вид и имя, вычисленные при построении чертежа (точки
        /// сопоставляются по координатам).
        /// </summary>
        internal static void SetPointType<TKey>(ClassBorder border, IDictionary<TKey, PointDraft> pointNT)
        {
            if (border == null || pointNT == null)
                return;
            Dictionary<string, PointDraft> byCoord = new Dictionary<string, PointDraft>();
            foreach (PointDraft pd in pointNT.Values)
                byCoord[CoordKey(pd.Point)] = pd;
            foreach (ClassPolygon poly in border.Polys)
                foreach (ClassPoint pt in poly.Points)
                {
                    PointDraft pd;
                    if (byCoord.TryGetValue(CoordKey(pt.Coord), out pd))
                    {
                        pt.Type = pd.Type;
                        pt.Name = pd.Definition;
                    }
                }
        }

        /// <summary>
        /// Ставит контурам ссылку на их границу (после чтения из XML она пуста).
        /// </summary>
        internal static ClassBorder Link(ClassBorder border)
        {
            if (border == null)
                return new ClassBorder();
            foreach (ClassContour contour in border.Contours)
                contour.Border = border;
            return border;
        }

        /// <summary>
        /// Записывает документ (публичный сервитут 'PE', зону и территорию 'ZT') в tkpdoc.
        /// </summary>
        internal static void SaveDoc(Guid guid, string kind, object doc)
        {
            MSF.ExecNonQuery("delete from tkpdoc where GUID = :0", guid.ToString());
            MSF.ExecNonQuery("insert into tkpdoc (GUID, KIND, BODY) values (:0, :1, :2)",
                guid.ToString(), kind, MSF.SerializeObj2XML(doc, false, false));
        }
    }
}
