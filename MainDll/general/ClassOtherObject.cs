namespace MainDll.general
{
    /// <summary>
    /// Прочий объект выписки ГКН (зона, граница, кадастровый квартал): только его граница.
    /// </summary>
    public class ClassOtherObject
    {
        public ClassOtherObject(ClassBorder border)
        {
            Border = border;
        }

        public ClassBorder Border { get; private set; }
    }
}
