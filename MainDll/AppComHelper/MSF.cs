using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MainDll.KP;
using MainDll.MP_v09;
using MainDll.TP;
using MainDll.TP_v07;

namespace AppComHelper
{
    /// <summary>
    /// Общие функции библиотеки: текущие документы, пути, журнал, настройки, база данных,
    /// преобразования и файлы (части класса: MSF.cs, MSF.DB.cs, MSF.Files.cs).
    /// </summary>
    public static partial class MSF
    {
        /// <summary>Раздел реестра HKLM с настройками модуля (тот же, что читает и пишет ExpTask).</summary>
        public const string SettingsKey = "SOFTWARE\\AS-KI";

        #region Текущие документы

        /// <summary>Текущий межевой план (поле: передаётся по ref).</summary>
        public static ClassMP_v09 MP9;

        /// <summary>Текущий технический план (поле: передаётся по ref).</summary>
        public static ClassTP_v07 TP7;

        /// <summary>Текущая зона.</summary>
        public static ClassZone Zone { get; set; }

        /// <summary>Текущий набор зон (карта-план).</summary>
        public static ClassZones Zones { get; set; }

        /// <summary>Текущий публичный сервитут.</summary>
        public static ClassPublicEasement PublicEasement { get; set; }

        /// <summary>Текущая зона с особыми условиями и территория.</summary>
        public static ClassZoneAndTerritory ZoneAndTerritory { get; set; }

        /// <summary>Текущий акт обследования.</summary>
        public static ClassInspectionAct_v03 IA3 { get; set; }

        /// <summary>Сторона карты (модуль ГИС).</summary>
        public static IAppComHelper ACH { get; set; }

        /// <summary>
        /// Режим работы по открытому документу: технический план, межевой план, набор зон
        /// или одна зона (зона, зона и территория, публичный сервитут); без документа — MAP.
        /// </summary>
        public static VP GetVP
        {
            get
            {
                if (TP7 != null) return VP.TP;
                if (MP9 != null) return VP.MAP;
                if (Zones != null) return VP.Zones;
                if (Zone != null || ZoneAndTerritory != null || PublicEasement != null) return VP.OKS;
                return VP.MAP;
            }
        }

        #endregion

        #region Пути и сведения о модуле

        /// <summary>Временная папка модуля.</summary>
        public static string TempPath { get; set; }

        /// <summary>Папка библиотек модуля.</summary>
        public static string MainPath { get; set; }

        /// <summary>Файл журнала.</summary>
        public static string LogFile { get; set; }

        /// <summary>Версия модуля.</summary>
        public static string AssemblyVersion { get; set; }

        /// <summary>Наименование модуля.</summary>
        public static string AssemblyProduct { get; set; }

        /// <summary>Размер значков: 0 — 48, 1 — 24, 2 — 36 точек.</summary>
        public static int ICO { get; set; }

        /// <summary>
        /// Очистить временную папку (файлы и вложенные папки; занятые файлы остаются).
        /// </summary>
        public static void MSFClean()
        {
            if (string.IsNullOrEmpty(TempPath) || !Directory.Exists(TempPath))
                return;
            foreach (string file in Directory.GetFiles(TempPath))
            {
                try { File.Delete(file); }
                catch (Exception) { }
            }
            foreach (string dir in Directory.GetDirectories(TempPath))
            {
                try { Directory.Delete(dir, true); }
                catch (Exception) { }
            }
        }

        #endregion

        #region Журнал

        /// <summary>
        /// Записать сообщение в журнал (LogFile); show — показать его пользователю.
        /// </summary>
        public static void logWriter(string message, bool show = true)
        {
            try
            {
                if (!string.IsNullOrEmpty(LogFile))
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
            catch (Exception) { }
            if (show)
                MessageBox.Show(message, AssemblyProduct ?? string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Записать ошибку в журнал (с трассировкой); show — показать место и текст ошибки.
        /// </summary>
        public static void WriteError(string where, Exception ex, bool show = true)
        {
            string text = string.Format("Ошибка {0}: {1}", where, ex == null ? string.Empty : ex.Message);
            if (ex != null && ex.InnerException != null)
                text += " // " + ex.InnerException.Message;
            logWriter(text + (ex == null ? string.Empty : Environment.NewLine + ex.StackTrace), false);
            if (show)
                MessageBox.Show(text, AssemblyProduct ?? string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Настройки

        /// <summary>Имена значений подключения к базе данных в разделе настроек.</summary>
        private const string DBHOST = "DBHOST", DBPORT = "DBPORT", DBNAME = "DBNAME", DBUSER = "DBUSER", DBPASSWORD = "DBPASSWORD";

        /// <summary>
        /// Настройка модуля из HKLM\SOFTWARE\AS-KI; null, если раздела или значения нет.
        /// </summary>
        public static object GetSetting(string name)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SettingsKey))
            {
                return key == null ? null : key.GetValue(name, null);
            }
        }

        #endregion

        #region Учётная запись и обновления (сервисы недоступны)

        /// <summary>
        /// Права модуля на команду. Сервис учётных записей недоступен: ответ всегда «нет».
        /// </summary>
        public static bool AccessCCS(int commandId)
        {
            return false;
        }

        /// <summary>
        /// Срок действия учётной записи. Сервис недоступен: возвращается текст отказа.
        /// </summary>
        public static string GetDateValidity()
        {
            return "Срок действия учётной записи не подтверждён: сервис учётных записей недоступен. Модули межевого, технического планов и карты-плана не подключены.";
        }

        /// <summary>
        /// Есть ли новая версия модуля. Сервис обновлений недоступен: версии нет, адреса нет.
        /// </summary>
        public static bool NewVersion(out string updateUrl)
        {
            updateUrl = null;
            return false;
        }

        #endregion
    }
}
