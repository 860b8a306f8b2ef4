namespace MainDll.GP_v10
{
    /// <summary>
    /// Документы версии 10. PanAppComHelper.BoundaryPlanLayers.cs подключает это пространство имён; своих типов,
    /// которые вызывались бы, у него нет.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
