namespace MainDll.general
{
    /// <summary>
    /// Логические значения флагов API карты.
    /// </summary>
    public static class Constants
    {
        public const int TRUE = 1;
        public const int FALSE = 0;
    }
}
