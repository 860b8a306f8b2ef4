using System.IO;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Карта, хранимая в документе: файлы .sit/.sda/.shd/.sse листа и файл классификатора.
    /// Сохраняется в XML вместе с документом.
    /// </summary>
    public class ClassMap
    {
        public ClassMap()
        {
        }

        /// <summary>
        /// Карта из таблицы tmap (строка mapId), как ее читает MPLF.MapSaveFile.
        /// </summary>
        /// <param name="mapId">ID строки tmap</param>
        /// <param name="type">имя файлов карты</param>
        /// <param name="number">номер экземпляра: 0 - файлы называются type, иначе type_number</param>
        public ClassMap(int mapId, string type, int number)
        {
            this.Type = number == 0 ? type : type + "_" + number;
            object[] vals = MSF.SelectColums("select sit, sda, shd, sse from tmap where id = :0", mapId);
            if (vals != null && vals[0] != System.DBNull.Value)
            {
                this.Sit = MSF.ConvertToBytes(vals[0]);
                this.Sda = MSF.ConvertToBytes(vals[1]);
                this.Shd = MSF.ConvertToBytes(vals[2]);
                this.Sse = MSF.ConvertToBytes(vals[3]);
            }
        }

        /// <summary>Карта в XML для столбца документа в БД (null - карты нет).</summary>
        public static byte[] ToXml(ClassMap map)
        {
            return map == null ? null : MSF.SerializeObj2XML(map, false, false);
        }

        /// <summary>Карта из столбца документа в БД (null - карты нет).</summary>
        public static ClassMap FromXml(object body)
        {
            byte[] bytes = MSF.ConvertToBytes(body);
            return bytes == null ? null : MSF.DeserializeXML2Obj(bytes, typeof(ClassMap), false, false) as ClassMap;
        }

        /// <summary>Имя файлов карты без расширения (draft, schema, geodesic, other...).</summary>
        public string Type { get; set; }

        public byte[] Sit { get; set; }
        public byte[] Sda { get; set; }
        public byte[] Shd { get; set; }
        public byte[] Sse { get; set; }

        /// <summary>Имя файла классификатора, который кладется рядом с картой.</summary>
        public string Rsc_Name { get; set; }

        /// <summary>Файл классификатора.</summary>
        public byte[] Rsc { get; set; }

        /// <summary>Карты нет: нет файла .sit.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Empty
        {
            get { return this.Sit == null || this.Sit.Length == 0 || string.IsNullOrEmpty(this.Type); }
        }

        /// <summary>
        /// Записывает файлы карты в папку dir: dir\Type.sit/.sda/.shd/.sse и dir\Rsc_Name.
        /// </summary>
        /// <param name="dir">папка</param>
        /// <param name="number">номер экземпляра: 0 - файлы называются Type, иначе Type_number</param>
        /// <returns>все файлы записаны</returns>
        public bool SaveFile(string dir, int number = 0)
        {
            if (this.Empty)
                return false;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            string name = this.FileName(number);
            if (!this.Write(Path.Combine(dir, name + ".sit"), this.Sit) ||
                !this.Write(Path.Combine(dir, name + ".sda"), this.Sda) ||
                !this.Write(Path.Combine(dir, name + ".shd"), this.Shd) ||
                !this.Write(Path.Combine(dir, name + ".sse"), this.Sse))
                return false;
            if (!string.IsNullOrEmpty(this.Rsc_Name) && this.Rsc != null)
                return this.Write(Path.Combine(dir, this.Rsc_Name), this.Rsc);
            return true;
        }

        /// <summary>
        /// Удаляет файлы карты из временной папки MSF.TempPath.
        /// </summary>
        public void DeleteFile()
        {
            this.DeleteFile(MSF.TempPath);
        }

        /// <summary>
        /// Удаляет файлы карты (.sit/.sda/.shd/.sse) из папки dir.
        /// </summary>
        public void DeleteFile(string dir)
        {
            foreach (string ext in new[] { ".sit", ".sda", ".shd", ".sse" })
            {
                string file = Path.Combine(dir, this.Type + ext);
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        private string FileName(int number)
        {
            return number == 0 ? this.Type : this.Type + "_" + number;
        }

        private bool Write(string file, byte[] data)
        {
            // Пустой файл листа допустим (например, .sse без объектов).
            return MSF.SaveFile(file, data ?? new byte[0]);
        }
    }
}
