namespace Obroria.Imaging {
  /// <summary>
  /// Represents the method that handles an event that a bitmap has changed.
  /// </summary>
  /// <param name="sender">The sender of the event.</param>
  /// <param name="e">The arguments of the event.</param>
  public delegate void ImageChangedEventHandler(object sender, ImageChangedEventArgs e);

}
