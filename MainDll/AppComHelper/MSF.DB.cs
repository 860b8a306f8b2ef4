using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace AppComHelper
{
    public static partial class MSF
    {
        /// <summary>Строка подключения к базе данных (CCS); пустая, пока не вызван CreateCCS.</summary>
        private static string ccs = string.Empty;

        /// <summary>Подключение удавалось хотя бы раз.</summary>
        private static bool wasConnected;

        /// <summary>Последняя попытка подключения после удачной не удалась.</summary>
        private static bool lost;

        /// <summary>
        /// Составить строку подключения к базе данных кадастрового инженера num по настройкам
        /// DBHOST, DBPORT (по умолчанию 3306), DBNAME, DBUSER, DBPASSWORD.
        /// </summary>
        /// <returns>"" — готово, иначе текст ошибки</returns>
        public static string CreateCCS(string num)
        {
            ccs = string.Empty;
            if (string.IsNullOrEmpty(num))
                return "Не определён номер кадастрового инженера в сертификате";
            try
            {
                string host = ConvertToString(GetSetting(DBHOST));
                string name = ConvertToString(GetSetting(DBNAME));
                string user = ConvertToString(GetSetting(DBUSER));
                if (host.Length == 0 || name.Length == 0 || user.Length == 0)
                    return string.Format("Не заданы настройки подключения к базе данных ({0}, {1}, {2}) в HKLM\\{3}", DBHOST, DBNAME, DBUSER, SettingsKey);
                int port = ConvertToInt32(GetSetting(DBPORT));
                MySqlConnectionStringBuilder sb = new MySqlConnectionStringBuilder
                {
                    Server = host,
                    Port = (uint)(port > 0 ? port : 3306),
                    Database = name,
                    UserID = user,
                    Password = ConvertToString(GetSetting(DBPASSWORD)),
                    CharacterSet = "utf8mb4"
                };
                ccs = sb.ConnectionString;
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "Ошибка настроек подключения к базе данных: " + ex.Message;
            }
        }

        /// <summary>Строка подключения не задана.</summary>
        public static bool GetCCSEmpty()
        {
            return string.IsNullOrEmpty(ccs);
        }

        /// <summary>Проверить подключение к базе данных.</summary>
        public static bool TestMySqlConnection()
        {
            try
            {
                using (MySqlConnection con = Open())
                    return true;
            }
            catch (Exception ex)
            {
                WriteError("TestMySqlConnection", ex, false);
                return false;
            }
        }

        /// <summary>База данных доступна сейчас.</summary>
        public static bool IsConnect
        {
            get
            {
                try
                {
                    using (MySqlConnection con = Open())
                        return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>Подключение было, но последняя попытка подключиться не удалась.</summary>
        public static bool LostConnection
        {
            get { return lost; }
        }

        /// <summary>Открыть подключение; отмечает потерю подключения.</summary>
        private static MySqlConnection Open()
        {
            MySqlConnection con = new MySqlConnection(ccs);
            try
            {
                con.Open();
            }
            catch (Exception)
            {
                con.Dispose();
                lost = wasConnected;
                throw;
            }
            wasConnected = true;
            lost = false;
            return con;
        }

        /// <summary>
        /// Команда с позиционными параметрами: :0, :1 … в тексте (вне строк в кавычках)
        /// становятся @p0, @p1 …, значения args привязываются как параметры.
        /// </summary>
        private static MySqlCommand Command(MySqlConnection con, string sql, object[] args)
        {
            string text = Regex.Replace(sql, @"'(?:[^'\\]|\\.)*'|:(\d+)",
                m => m.Groups[1].Success ? "@p" + m.Groups[1].Value : m.Value);
            MySqlCommand cmd = new MySqlCommand(text, con);
            for (int i = 0; args != null && i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>Первое значение первой строки запроса; null — нет строки, NULL или ошибка.</summary>
        public static object SelectObj(string sql, params object[] args)
        {
            try
            {
                using (MySqlConnection con = Open())
                using (MySqlCommand cmd = Command(con, sql, args))
                {
                    object value = cmd.ExecuteScalar();
                    return value is DBNull ? null : value;
                }
            }
            catch (Exception ex)
            {
                WriteError("SelectObj: " + sql, ex, false);
                return null;
            }
        }

        /// <summary>Первое значение запроса как целое; 0 — нет значения или ошибка.</summary>
        public static int SelectInt32(string sql, params object[] args)
        {
            return ConvertToInt32(SelectObj(sql, args));
        }

        /// <summary>Значения столбцов первой строки запроса; null — нет строки или ошибка.</summary>
        public static object[] SelectColums(string sql, params object[] args)
        {
            try
            {
                using (MySqlConnection con = Open())
                using (MySqlCommand cmd = Command(con, sql, args))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    return values;
                }
            }
            catch (Exception ex)
            {
                WriteError("SelectColums: " + sql, ex, false);
                return null;
            }
        }

        /// <summary>Строка таблицы table с idColumn = id (значения столбцов); null — нет строки или ошибка.</summary>
        public static object SelectObjByID(string idColumn, string table, int id)
        {
            return SelectColums(string.Format("select * from `{0}` where `{1}` = :0", table.Replace("`", ""), idColumn.Replace("`", "")), id);
        }

        /// <summary>Выполнить команду; число затронутых строк, -1 — ошибка.</summary>
        public static int ExecNonQuery(string sql, params object[] args)
        {
            try
            {
                using (MySqlConnection con = Open())
                using (MySqlCommand cmd = Command(con, sql, args))
                    return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                WriteError("ExecNonQuery: " + sql, ex, false);
                return -1;
            }
        }

        /// <summary>Выполнить вставку; ID новой строки (автоинкремент), 0 — ошибка.</summary>
        public static int SelectSeq(string sql, params object[] args)
        {
            try
            {
                using (MySqlConnection con = Open())
                using (MySqlCommand cmd = Command(con, sql, args))
                {
                    cmd.ExecuteNonQuery();
                    return (int)cmd.LastInsertedId;
                }
            }
            catch (Exception ex)
            {
                WriteError("SelectSeq: " + sql, ex, false);
                return 0;
            }
        }

        /// <summary>
        /// Записать файл name из таблицы tfile в папку dir.
        /// </summary>
        /// <returns>путь к файлу; "" — файла в базе нет или ошибка</returns>
        public static string SaveFileFromBD(string dir, string name)
        {
            byte[] body = ConvertToBytes(SelectObj("select body from tfile where name = :0", name));
            if (body == null)
                return string.Empty;
            string path = System.IO.Path.Combine(dir, name);
            return SaveFile(path, body) ? path : string.Empty;
        }

        /// <summary>Создать таблицу реестра Росреестра tregistryroszem, если её нет.</summary>
        public static void TableRosreestr()
        {
            ExecNonQuery(@"create table if not exists tregistryroszem (
  ID int not null auto_increment primary key,
  CADNUMBER varchar(40) not null,
  REQUEST_DATE datetime null,
  BODY longblob null,
  key (CADNUMBER)) default charset = utf8mb4");
        }

        /// <summary>
        /// Заполнить справочники модуля (filter — часть имени справочника, "" — все).
        /// </summary>
        public static void fillByTables(string filter)
        {
            if (string.IsNullOrEmpty(filter) || "dParcels_v1".IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Классификатор видов земельных участков (dParcels, вер. 1) из схем XML Росреестра.
                dParcels = new ClassDictionary
                {
                    { "01", "Землепользование" },
                    { "02", "Единое землепользование" },
                    { "03", "Обособленный участок" },
                    { "04", "Условный участок" },
                    { "05", "Многоконтурный участок" },
                    { "06", "Значение отсутствует" }
                };
            }
        }

        private static ClassDictionary dParcels;

        /// <summary>Справочник видов земельных участков (код → наименование).</summary>
        public static ClassDictionary dParcels_v1
        {
            get
            {
                if (dParcels == null)
                    fillByTables("dParcels_v1");
                return dParcels;
            }
        }

        /// <summary>
        /// Вид участка по коду справочника dParcels_v1: единое землепользование и многоконтурный —
        /// MultiContour, землепользование, обособленный и условный — SingleContour, иначе FootPrint
        /// (вид не определён).
        /// </summary>
        public static ParcelType GetParcelType(string id)
        {
            switch (id)
            {
                case "01":
                case "03":
                case "04":
                    return ParcelType.SingleContour;
                case "02":
                case "05":
                    return ParcelType.MultiContour;
                default:
                    return ParcelType.FootPrint;
            }
        }
    }

    /// <summary>
    /// Справочник: код → наименование.
    /// </summary>
    public class ClassDictionary : Dictionary<string, string>
    {
        /// <summary>Код по наименованию (или сам код); "" — нет такого.</summary>
        public string GetIDByValue(string value)
        {
            if (value != null && ContainsKey(value))
                return value;
            foreach (KeyValuePair<string, string> item in this)
            {
                if (string.Equals(item.Value, value, StringComparison.OrdinalIgnoreCase))
                    return item.Key;
            }
            return string.Empty;
        }
    }
}
