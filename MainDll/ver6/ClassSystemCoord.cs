namespace MainDll.ver6
{
    /// <summary>
    /// Система координат: название, номер региона и зона.
    /// </summary>
    public class ClassSystemCoord
    {
        /// <summary>Название системы координат (например «МСК-16»).</summary>
        public string Name { get; set; }

        /// <summary>Номер региона.</summary>
        public int Region { get; set; }

        /// <summary>Номер зоны.</summary>
        public int Zone { get; set; }
    }
}
