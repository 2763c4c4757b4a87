namespace GetCoreTempInfoNET
{
    /// <summary>
    /// Set up an Error received event 
    /// </summary>
    public delegate void ErrorOccured(ErrorCodes ErrCode, string ErrMsg);
}
