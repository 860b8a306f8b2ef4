using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using AppComHelper;
using MainDll.general;

namespace MainDll.KP
{
    /// <summary>
    /// Выгрузка зон и территорий в XML: файл на зону в папке, просмотр файлов пользователем
    /// и сохранение их в БД (tfile).
    /// </summary>
    public static class ClassTerZone
    {
        /// <summary>
        /// Пишет зону в файл папки dir (имя — учетный номер, «:» и недопустимые знаки заменены
        /// на «_»). В файл идут учетный номер, кадастровый район, система координат, виды
        /// разрешенного использования и площадные контуры границы (кольца с точками: имя, X, Y,
        /// способ определения). Контур, который не является замкнутым площадным, пропускается,
        /// как и зона без таких контуров (файл не пишется); отсутствие видов разрешенного
        /// использования тоже отмечается. Все пропущенное пишется строкой в log и добавляется
        /// в notConverted в виде «учетный номер: что».
        /// </summary>
        /// <returns>зона преобразована целиком</returns>
        public static bool CreateXML(ClassZoneAndTerritory z, string dir, ref StringBuilder log, ref List<string> notConverted)
        {
            bool ok = true;
            XElement contours = new XElement("Contours");
            int points = 0;
            for (int i = 0; i < z.Border.Contours.Count; i++)
            {
                ClassContour contour = z.Border.Contours[i];
                if (contour.Empty || contour.TypeContour != ContourType.Internal)
                {
                    ok = false;
                    NotConverted(z, string.Format("контур {0} не площадной", i + 1), log, notConverted);
                    continue;
                }
                XElement xContour = new XElement("Contour", new XAttribute("Number", i + 1));
                foreach (ClassPolygon poly in contour.Polygons)
                {
                    XElement ring = new XElement("Ring");
                    foreach (ClassPoint pt in poly.Points)
                    {
                        ring.Add(new XElement("Point",
                            new XAttribute("Name", pt.Name ?? string.Empty),
                            new XAttribute("X", pt.Coord.X.ToString("F2", CultureInfo.InvariantCulture)),
                            new XAttribute("Y", pt.Coord.Y.ToString("F2", CultureInfo.InvariantCulture)),
                            new XAttribute("Opred", pt.Opred ?? string.Empty)));
                        points++;
                    }
                    xContour.Add(ring);
                }
                contours.Add(xContour);
            }
            if (z.PermittedUses == null || z.PermittedUses.Count == 0)
            {
                ok = false;
                NotConverted(z, "нет видов разрешенного использования", log, notConverted);
            }
            if (!contours.HasElements)
            {
                NotConverted(z, "нет площадных контуров, файл не создан", log, notConverted);
                return false;
            }

            XElement uses = new XElement("PermittedUses");
            foreach (ClassPermittedUse use in z.PermittedUses ?? new List<ClassPermittedUse>())
                uses.Add(new XElement("PermittedUse",
                    new XAttribute("Code", use.Code ?? string.Empty),
                    new XAttribute("Kind", use.Kind ?? string.Empty),
                    new XAttribute("Name", use.Name ?? string.Empty),
                    use.Text ?? string.Empty));
            XElement root = new XElement("TerritorialZone",
                new XAttribute("Account", z.Account ?? string.Empty),
                new XAttribute("CadDistrict", z.CadDistrict ?? string.Empty),
                new XAttribute("GUID", z.GUID));
            if (z.SystemCoord != null)
                root.Add(new XElement("CoordSystem",
                    new XAttribute("Name", z.SystemCoord.Name ?? string.Empty),
                    new XAttribute("Region", z.SystemCoord.Region),
                    new XAttribute("Zone", z.SystemCoord.Zone)));
            root.Add(uses, contours);

            string name = z.Account ?? z.GUID.ToString();
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { ':' }))
                name = name.Replace(c, '_');
            string file = Path.Combine(dir, name + ".xml");
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(file);
            log.AppendLine(string.Format("{0}: {1}, контуров {2}, точек {3}, ВРИ {4}",
                z.Account, Path.GetFileName(file), contours.Elements().Count(), points, uses.Elements().Count()));
            return ok;
        }

        private static void NotConverted(ClassZoneAndTerritory z, string what, StringBuilder log, List<string> notConverted)
        {
            string text = string.Format("{0}: {1}", z.Account, what);
            log.AppendLine(text);
            notConverted.Add(text);
        }

        /// <summary>
        /// Показывает записанные в dir файлы XML (список и текст выбранного файла) и то, что не
        /// удалось преобразовать. OK — оставить файлы, Отмена — отказаться от них.
        /// </summary>
        /// <param name="err">при преобразовании были ошибки</param>
        /// <returns>пользователь нажал OK</returns>
        public static bool ManualEditXML(bool err, string dir, List<string> notConverted)
        {
            string[] files = Directory.GetFiles(dir, "*.xml");
            using (Form form = new Form())
            {
                form.Text = err ? "Файлы XML (есть ошибки преобразования)" : "Файлы XML";
                form.Size = new Size(800, 600);
                form.StartPosition = FormStartPosition.CenterScreen;

                ListBox list = new ListBox { Dock = DockStyle.Left, Width = 220 };
                list.Items.AddRange(files.Select(f => (object)Path.GetFileName(f)).ToArray());
                TextBox text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
                list.SelectedIndexChanged += (s, e) =>
                    text.Text = list.SelectedIndex < 0 ? string.Empty : File.ReadAllText(files[list.SelectedIndex]);
                TextBox errors = new TextBox
                {
                    Dock = DockStyle.Bottom, Height = 100, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                    Text = notConverted == null || notConverted.Count == 0 ? "Все преобразовано"
                        : "Не преобразовано:" + Environment.NewLine + string.Join(Environment.NewLine, notConverted)
                };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                form.Controls.Add(text);
                form.Controls.Add(list);
                form.Controls.Add(errors);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (files.Length > 0)
                    list.SelectedIndex = 0;
                return form.ShowDialog() == DialogResult.OK;
            }
        }

        /// <summary>
        /// Сохраняет файлы XML папки dir в tfile (файл с тем же именем заменяется).
        /// </summary>
        /// <returns>в папке есть файлы, и все они сохранены</returns>
        public static bool Save(string dir)
        {
            string[] files = Directory.GetFiles(dir, "*.xml");
            bool ok = files.Length > 0;
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                MSF.ExecNonQuery("delete from tfile where name = :0", name);
                if (MSF.ExecNonQuery("insert into tfile (name, body) values (:0, :1)", name, MSF.FileToBlob(file)) <= 0)
                {
                    MSF.logWriter(string.Format("Файл {0} не сохранен в БД", name), false);
                    ok = false;
                }
            }
            return ok;
        }
    }
}
