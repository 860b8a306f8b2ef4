using System;
using AppComHelper;

namespace MainDll.general
{
    /// <summary>
    /// Сохраненные технические планы 6 версии.
    /// </summary>
    public static class ClassSaveTPs_v06
    {
        /// <summary>
        /// Есть ли в БД технический план 6 версии с этим GUID.
        /// </summary>
        public static bool Exists(Guid tpGuid)
        {
            return MSF.SelectObj("select GUID from ttp_v06 where GUID = :0", tpGuid.ToString()) != null;
        }
    }
}
