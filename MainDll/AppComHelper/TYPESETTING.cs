namespace AppComHelper
{
    /// <summary>
    /// Имена настроек модуля и вариант сборки.
    /// </summary>
    public static class TYPESETTING
    {
        /// <summary>Вариант модуля ("W" — модуль ГИС).</summary>
        public static string Version { get; set; }

        /// <summary>Настройка: шаг прореживания подписей точек на чертеже.</summary>
        public const string PASSPOINT = "PASSPOINT";
    }
}
