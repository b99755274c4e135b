using System;

namespace Obroria.Imaging {
  /// <summary>
  /// Arguments of the <see cref="ImageChangedEventHandler"/>.
  /// </summary>
  public class ImageChangedEventArgs : EventArgs {
  }
}
