using System;
using System.IO;

namespace MainDll.KP
{
    /// <summary>
    /// Вид разрешенного использования территориальной зоны.
    /// </summary>
    public class ClassPermittedUse
    {
        /// <summary>Код вида по классификатору (например «2.1»).</summary>
        public string Code { get; set; }

        /// <summary>Вид использования: основной, условно разрешенный или вспомогательный.</summary>
        public string Kind { get; set; }

        /// <summary>Наименование вида.</summary>
        public string Name { get; set; }

        /// <summary>Описание (параметры использования).</summary>
        public string Text { get; set; }

        /// <summary>
        /// Читает вид разрешенного использования из файла .vri — текст UTF-8, строки
        /// «ключ=значение»: Код, Вид, Наименование, Описание (строки Описание складываются через
        /// перевод строки). Пустые строки, строки с «#» в начале, строки без «=» и с другими
        /// ключами пропускаются. Без Наименования видом называется имя файла.
        /// </summary>
        /// <param name="vriFile">путь к файлу .vri</param>
        public static ClassPermittedUse ImportFromDisk(string vriFile)
        {
            ClassPermittedUse use = new ClassPermittedUse();
            foreach (string line in File.ReadAllLines(vriFile))
            {
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq <= 0)
                    continue;
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, eq).Trim())
                {
                    case "Код": use.Code = value; break;
                    case "Вид": use.Kind = value; break;
                    case "Наименование": use.Name = value; break;
                    case "Описание": use.Text = use.Text == null ? value : use.Text + Environment.NewLine + value; break;
                }
            }
            if (string.IsNullOrEmpty(use.Name))
                use.Name = Path.GetFileNameWithoutExtension(vriFile);
            return use;
        }
    }
}
