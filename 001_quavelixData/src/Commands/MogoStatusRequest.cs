namespace quavelix.Data.Commands
{
    /// <summary>
    /// Outcome of posting the financing request to Mogo, reported with AddMogoDataCommand.
    /// None is zero, so an unset RequestStatus reads as None.
    /// </summary>
    public enum MogoStatusRequest
    {
        None = 0,
        Success = 1,
        Failed = 2
    }
}
