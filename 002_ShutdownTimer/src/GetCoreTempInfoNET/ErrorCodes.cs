namespace GetCoreTempInfoNET
{
    /// <summary>
    /// Actual error types that will occur
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Kinds of failure reported through the ErrorOccured delegate.
        /// </summary>
        DataRetrieveFailed,
        AccessDenied,
        CoreTempNotFound
    }
}
