namespace Zenbevel.MsSql
{
    public enum AuthenticationMode
    {
        WindowsAuthentication,
        SQLServerAuthentication
    };

    /// <summary>
    /// Error numbers for lost connections, compared against the numbers SqlException reports.
    /// </summary>
    public enum SqlExceptionNumber
    {
        TransportLevelSending = 10054,
        TransportLevelSendingSharedMemoryProvider = 233
    }

    public enum DatabaseStatus
    {
        /// <summary>
        /// Member names are spliced into ALTER DATABASE SET, so renaming them changes the generated
        /// T-SQL.
        /// </summary>
        UNKNOW,
        ONLINE,
        OFFLINE,
        RESTORING,
        RECOVERING,
        SUSPECT,
        EMERGENCY
    }

    public enum DatabaseUpdateability
    {
        UNKNOW,
        READ_ONLY,
        READ_WRITE
    }

    public enum DatabaseUserAccess
    {
        SINGLE_USER,
        RESTRICTED_USER,
        MULTI_USER,
        /// <summary>
        /// Never returned by DATABASEPROPERTYEX, so a mode read from the server is always restored.
        /// </summary>
        Default
    }
}
