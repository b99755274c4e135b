using System;

namespace Obroria.Imaging {
  /// <summary>
  /// Defines the resolution of a pixel sample
  /// </summary>
  public enum SampleResolution {

    /// <summary>
    /// 1 bit per sample.
    /// </summary>
    One = 1,

    /// <summary>
    /// Enum values equal the bits per sample, except Float, which is 128.
    /// </summary>
    Byte = 8,

    /// <summary>
    /// 16 bits per sample.
    /// </summary>
    Word = 16,

    /// <summary>
    /// 22bit grayscale sample resolution
    /// </summary>
    TwentyTwoBits = 22,

    /// <summary>
    /// 31 bit samples
    /// </summary>
    ThirtyOne = 31,

    /// <summary>
    /// 32 bits per sample.
    /// </summary>
    ThirtyTwo = 32,

    /// <summary>
    /// Floating Point samples
    /// </summary>
    Float = 128

  }
}
