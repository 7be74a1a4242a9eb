namespace Telrirex.Services
{
    /// <summary>
    /// Kinds of group stored in GroupEntity.Type.
    /// </summary>
    internal enum GroupType
    {
        Standard,
        Built_in,
        Developers
    }

    /// <summary>
    /// Failure recorded on a scheduled task (ScheduledTaskEntity.ErrorStatus).
    /// </summary>
    internal enum ServiceRunError
    {
        None,
        Authentication,
        Email
    }

    /// <summary>
    /// Field type codes of the data engine's schema members; they are the ADO data type codes.
    /// </summary>
    internal enum JetDataType
    {
        jdtDate = 7,
        jdtDate2 = 133,
        jdtTime = 134,
        jdtDateTime = 135,
        jdtTime2 = 145,
        jdtDateTime2 = 146,
        jdtUserDefinedHierarchy = 1000
    }
}
