/*
 * Declares internal grayscale statistics: mean, a histogram with a chosen bin count, and unsigned
 * minimum and maximum.
 */
namespace Obroria.Imaging {
  internal interface IGrayscaleImageStatistics {
    float Mean { get; }
    Histogram GetHistogram(int binCount);
    uint Max { get; }
    uint Min { get; }
  }
}
