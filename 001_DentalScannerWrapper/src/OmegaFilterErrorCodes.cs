/// <summary>
/// Numeric codes: OMEGA_OK is 0, the next three are implicitly 1 to 3, and OMEGA_ERROR is
/// explicitly 99.
/// </summary>
internal enum OmegaFilterErrorCodes
{
    OMEGA_OK = 0,
    OMEGA_E_PARAM,
    OMEGA_E_IMAGESIZE,
    OMEGA_E_XMLREAD,
    OMEGA_ERROR = 99
}
