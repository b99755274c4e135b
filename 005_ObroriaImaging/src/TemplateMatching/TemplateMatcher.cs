using System;
using System.Threading;
using System.Drawing;

namespace Obroria.Imaging.TemplateMatching {
  /// <summary>
  /// Matches a template IImagingImage in a specified IImagingImage
  /// </summary>
  public abstract class TemplateMatcher : ITempalteMatcher {

    #region Abstract and Virtuals
    /// <summary>
    /// Procesing interface for derived classes.
    /// Subclasses are provided to match different similartity measures
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="roi">Region of Interest in the original image that will be tested</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <param name="templateRoi">Region of Interest in the template that will be used</param>
    /// <param name="resultImage">result image with matching grade of every possible match</param>
    /// <param name="yStart">first row of the original image to be processed</param>
    /// <param name="yHeight">number of rows to be processed</param>
    protected abstract void ProcessMatcher(IGrayscaleImage image, RegionOfInterest roi, IGrayscaleImage template, RegionOfInterest templateRoi, GrayscaleImageFloat resultImage, int yStart, int yHeight);
    #endregion
    #region ITempalteMatcher Members

    /// <summary>
    /// Template matching using the whole Image section
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <returns>result image with the maximum matching index (grade) of every possible match</returns>
    public IImagingImage Apply(IImagingImage image, IImagingImage template) {
      if (image == null) throw new ArgumentNullException("image");
      if (template == null) throw new ArgumentNullException("template");
      return Apply(image, new RegionOfInterest(image.Bounds), template, new RegionOfInterest(template.Bounds));
    }

    /// <summary>
    /// Template matching using only the Region of Interest roi of the original image.
    /// The whole template image is used
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="roi">Region of Interest in the original image that will be tested</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <returns>result image with the maximum matching index (grade) of every possible match</returns>
    public IImagingImage Apply(IImagingImage image, RegionOfInterest roi, IImagingImage template) {
      if (template == null) throw new ArgumentNullException("template");
      return Apply(image, roi, template, new RegionOfInterest(template.Bounds));
    }

    /// <summary>
    /// Template matching using only the Region of Interest roi of the original image
    /// and the Region of Interest templateRoi of the template image.
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="roi">Region of Interest in the original image that will be tested</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <param name="templateRoi">Region of Interest in the template that will be used</param>
    /// <returns>result image with the maximum matching index (grade) of every possible match</returns>
    public IImagingImage Apply(IImagingImage image, RegionOfInterest roi, IImagingImage template, RegionOfInterest templateRoi) {
	  if (image == null) throw new ArgumentNullException("image");
      if (roi == null) throw new ArgumentNullException("roi");
      if (template == null) throw new ArgumentNullException("template");
      if (templateRoi == null) throw new ArgumentNullException("templateRoi");

      // This runs before any worker is queued, so state it sets is complete before ProcessMatcher
      // reads it concurrently.
      PreProcessMatcher(image, roi, template, templateRoi);
      // One score exists for every position where the whole template fits inside the ROI. For
      // example, a 100x80 ROI and a 10x8 template give 91x73 scores.
      Size resultSize = new Size(roi.Width - templateRoi.Width + 1, roi.Height - templateRoi.Height + 1);
      // The result image has the ROI's size, not resultSize, and values range from -1 to 1. Scores
      // are written at the template centre, so a border of about half the template size stays
      // unwritten.
      GrayscaleImageFloat resultImage = new GrayscaleImageFloat(roi.Size, -1.0f, 1.0f);

      // Determine number of partitions (threads)
      int threadCount = Math.Min(resultSize.Height, Environment.ProcessorCount);

      // Each worker gets an equal band of rows, and the main thread takes the last band plus the
      // remainder. For example, 73 rows on 4 threads give bands of 18, 18, 18 and 19.
      int partitionHeight = resultSize.Height / threadCount;
      // This counts only the pool workers, because the main thread processes its own band and does
      // not decrement. The last worker to finish gets zero and signals the event.
      int done = threadCount - 1;
      ManualResetEvent mre = null;
      object locker = new object();
      Exception workerError = null;

      // start threads (if threadCount > 1, main thread will be extra (+1) thread
      if (threadCount > 1) {
        mre = new ManualResetEvent(false);
        for (int t = 0; t < threadCount - 1; t++) {
          // yStart is declared inside the loop, so each delegate captures its own copy rather than
          // the shared loop variable.
          int yStart = roi.Top + t * partitionHeight;
          // Capturing the values is indispensible otherwise all threads would use the same y value
          lock (locker) ThreadPool.QueueUserWorkItem(delegate(object param) {
            try {
              ProcessMatcher(image, roi, template, templateRoi, resultImage, yStart, partitionHeight);
            } catch (Exception ex) {
              workerError = ex;
            } finally {
              // Interlocked keeps the countdown correct when workers finish at the same time.
              if (Interlocked.Decrement(ref done) == 0) mre.Set();
            }
          });
        }
      }

        // main thread
      int lastYStart = roi.Top + (threadCount - 1) * partitionHeight;
      // The height runs up to roi.Top + resultSize.Height, so this band also covers rows left over
      // by the integer division.
      ProcessMatcher(image, roi, template, templateRoi, resultImage, lastYStart, (roi.Top + resultSize.Height - lastYStart));

      // The event exists only when workers were queued, so a single-threaded run returns without
      // waiting.
      if (mre != null) {
        mre.WaitOne();
        // The event is closed only after every worker has signalled it, so no worker can call Set
        // on a closed handle.
        mre.Close();
        if (workerError != null) throw workerError;
      }

      return resultImage;
    }

    /// <summary>
    /// this method needs to be overriden if a derived class wants to prepare some
    /// data for concurrent, read only access.It is executed in the main thread before all Matcher threads are started.
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="roi">Region of Interest in the original image that will be tested</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <param name="templateRoi">Region of Interest in the template that will be used</param>
    protected virtual void PreProcessMatcher(IImagingImage image, RegionOfInterest roi, IImagingImage template, RegionOfInterest templateRoi) { }

    /// <summary>
    /// handles the general case of generic IImagingImage classes.
    /// TemplateMatchers can be only implemented for GrayscaleImages.
    /// thus the basic implementation throws a NotSupported Exception
    /// </summary>
    /// <param name="image">original image</param>
    /// <param name="roi">Region of Interest in the original image that will be tested</param>
    /// <param name="template">template image with the pattern to be found in the original image</param>
    /// <param name="templateRoi">Region of Interest in the template that will be used</param>
    protected virtual void ProcessMatcher(IImagingImage image, RegionOfInterest roi, IImagingImage template,
      RegionOfInterest templateRoi, GrayscaleImageFloat resultImage, int yStart, int yHeight) {
      // This dispatches generic images to the grayscale overload. Mixed or non-grayscale inputs
      // end in NotSupportedException.
      if (image is IGrayscaleImage && template is IGrayscaleImage) {
        ProcessMatcher((IGrayscaleImage)image, roi, (IGrayscaleImage)template, templateRoi, resultImage, yStart, yHeight);
      } else {
        throw new NotSupportedException("The TemplateMatcher is only implemented for IGrayscaleImages (discrete Pixel Values)");
      }
    }


    #endregion
  }
}
