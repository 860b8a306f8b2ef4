namespace MainDll
{
    /// <summary>
    /// Формат листа; значение пишется числом в имя карты чертежа.
    /// </summary>
    public enum CustomPaperSize
    {
        A4 = 0,
        A0Paper = 1
    }

    /// <summary>
    /// Ориентация листа; значение пишется числом в имя карты чертежа.
    /// </summary>
    public enum CustomPaperOrientation
    {
        Portrait = 0,
        Horizontal = 1
    }
}
