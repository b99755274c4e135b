namespace DentalScannerWrapper
{
    /// <summary>
    /// Kind of service image chosen by GetServiceImageTitle; UNDEFINED until a title was asked
    /// for, and then handled like a constancy test.
    /// </summary>
    public enum ServiceImageType
    {
        UNDEFINED = 0,
        ACCEPTANCE,
        CONSTANCY,
        SERVICE
    }
}
