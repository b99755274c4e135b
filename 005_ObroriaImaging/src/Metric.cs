namespace Obroria.Imaging
{
    /// <summary>
    /// The length unit of a magnification.
    /// </summary>
    public enum Metric
    {
        Empty,
        Angstroem,
        Nano,
        Micro,
        Milli
    }
}
