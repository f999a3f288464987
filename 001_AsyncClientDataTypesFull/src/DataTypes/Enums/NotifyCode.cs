namespace AsyncClient.DataTypes.Enums
{
    /// <summary>
    /// Notifications of the engine. Names of the older console code that mean the same event share the value:
    /// Attached is NTFY_FILE_OPENED, NdrReason is NTFY_BUILDING_TREE (no data to recover: damaged or unknown file),
    /// DataClosed is NTFY_CLEAR_FILE_INFO, OperationAborted is AsyncOperationCancelled.
    /// </summary>
    public enum NotifyCode
    {
        NTFY_STARTED,
        NTFY_FILE_OPENED,
        Attached = NTFY_FILE_OPENED,
        NTFY_BUILDING_TREE,
        NdrReason = NTFY_BUILDING_TREE,
        NTFY_FILE_OPENED_SAVED,
        NTFY_INIT_INFO,
        NTFY_SAVING_OPERATIONS,
        NTFY_SAVING_ACQUIRING_OPERATIONS,
        NTFY_CONNECT_LOST,
        NTFY_CONNECT_RESTORED,
        NTFY_TEST_CONNECT_FAILED,
        NTFY_NEED_LOGS,
        NTFY_LOGS_NOT_MATCHED,
        NTFY_CLEAR_FILE_INFO,
        DataClosed = NTFY_CLEAR_FILE_INFO,
        AsyncOperationCancelled,
        OperationAborted = AsyncOperationCancelled,
        DataModified,
        IndexComplete
    }
}
