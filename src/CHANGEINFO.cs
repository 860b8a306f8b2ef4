using System;
using System.Collections.Generic;

namespace IxroTor
{
    /// <summary>
    /// Структура CHANGEINFO определяет, что изменилось в базе данных.
    /// </summary>
    public struct CHANGEINFO
    {
        /// <summary>
        /// SITEH - Pointer на информацию об объекте.
        /// </summary>
        public Int32 SITEH;
        /// <summary>
        /// List - Пересоздать список.
        /// </summary>
        public Int32 List;
        /// <summary>
        /// TypeOb - адрес массива. Пересоздать список по типу объекта.
        /// </summary>
        public IntPtr TypeOb;
        /// <summary>
        /// Maskarray - адрес массива. Пересоздать список по маске/типу объекта.
        /// </summary>
        public IntPtr Maskarray;
        /// <summary>
        /// Key - Пересоздать список по ключу.
        /// </summary>
        public Int32 Key;
        /// <summary>
        /// ObjectList - Выбрать список.
        /// </summary>
        public Int32 ObjectList;
        /// <summary>
        /// Resets every field to zero.
        /// </summary>
        public void Init()
        {
            List = 0;
            SITEH = 0;
            TypeOb = IntPtr.Zero;
            Maskarray = IntPtr.Zero;
            Key = 0;
            ObjectList = 0;
        }
    }



}
