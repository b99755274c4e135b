using System;
using System.Drawing;
using System.Threading;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Represents the base class of all image operators.
    /// </summary>
    public abstract class ImagingImageOperator : ImagingImageOperatorBase, IImagingImageOperator
    {
        /// <summary>
        /// Process a user-defined operator using parallel processing.
        /// </summary>
        /// <param name="image">The source image.</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        /// <param name="destinationImage">The destination image. Can be <see langword="null"/>.</param>
        /// <param name="yStart">The Y coordinate to start processing on.</param>
        /// <param name="yHeight">The height of the user area to process on.</param>
        protected abstract void Process( IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight );

        #region IImagingImageOperator

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image">Source image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        /// 
        /// <remarks><para><note>The method keeps the source image unchanged
        /// and returns the result of applying the filter to the source image as a new
        /// image (allocated using the <see cref="IImagingImage.CreateFromTemplate"/>
        /// method.</note></para>
        /// 
        /// <para>If <paramref name="image"/> is a color image, then the method applies
        /// filter to each color plane (R, G, B, A).</para>
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">Source image is not specified.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image )
        {
            // Checked here because image.Size is read before the full overload runs its own
            // checks.
            if ( image == null )
                throw new ArgumentNullException( "image" );
            // The ROI covers the whole image.
            return Apply( image, new RegionOfInterest( Point.Empty, image.Size ) );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image">Source image</param>
        /// <param name="roi">The region of interest in which to process the image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        /// 
        /// <remarks><para><note>The method keeps the source image unchanged
        /// and returns the result of applying the filter to the source image as a new
        /// image (allocated using the <see cref="IImagingImage.CreateFromTemplate"/>
        /// method.</note></para>
        /// 
        /// <para>If <paramref name="image"/> is a color image, then the method applies
        /// filter to each color plane (R, G, B, A).</para>
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">Source image is not specified.</exception>
        /// 
        public virtual IImagingImage Apply( IImagingImage image, RegionOfInterest roi )
        {
            // image and roi are dereferenced here before the null checks of the called overload,
            // so null fails with NullReferenceException.
            return Apply( image, roi, image.CreateFromTemplate( roi.Size ) );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image">Source image</param>
        /// <param name="destinationImage">Destination image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        ///
        /// <remarks><para><note>The method keeps the source image unchanged
        /// and returns the result of applying the filter to the destination image.</note></para>
        /// 
        /// <para>If <paramref name="image"/> is a color image, then the method applies
        /// filter to each color plane (R, G, B, A).</para>
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">Source image or destination image is not specified.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image, IImagingImage destinationImage )
        {
            // image is dereferenced before any null check, so a null image fails with
            // NullReferenceException.
            return Apply( image, new RegionOfInterest( Point.Empty, image.Size ), destinationImage );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image">Source image</param>
        /// <param name="roi">The region of interest in which to process the image</param>
        /// <param name="destinationImage">Destination image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        ///
        /// <remarks><para><note>The method keeps the source image unchanged
        /// and returns the result of applying the filter to the destination image.</note></para>
        /// 
        /// <para>If <paramref name="image"/> is a color image, then the method applies
        /// filter to each color plane (R, G, B, A).</para>
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">Source image or destination image is not specified.</exception>
        /// 
        public virtual IImagingImage Apply( IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage )
        {
            // check for null arguments
            if ( image == null )
                throw new ArgumentNullException( "image" );
            // The ROI is needed for sizing and partitioning, so it must be present before
            // PreProcess runs.
            if ( roi == null )
                throw new ArgumentNullException( "roi" );
            // The destination is checked before PreProcess so nothing is computed for a call that
            // will fail.
            if ( destinationImage == null )
                throw new ArgumentNullException( "destinationImage" );

            // pre-process source image
            PreProcess( image, roi );

            // Filters lower this count so every part has enough rows for a kernel; the result must
            // be at least 1.
            int threadCount = GetThreadCount( roi );
            // Example: 100 rows on 4 threads gives 25 rows each, and the calling thread takes rows
            // 75 to 99.
            int partitionHeight = roi.Height / threadCount;
            // Counts only the queued workers, not the calling thread.
            int done = threadCount - 1;
            // Stays null when only one thread is used, so no wait happens.
            ManualResetEvent mre = null;
            Object locker = new Object( );
            // An exception of a queued band, thrown to the caller after the wait.
            Exception error = null;

            // queue worker tasks
            if ( threadCount > 1 )
            {
                // Unsignalled until the last queued worker decrements done to zero.
                mre = new ManualResetEvent( false );

                // queue user items
                for ( int part = 0; part < threadCount - 1; part++ )
                {
                    // A new yStart is declared in each iteration, so every closure keeps its own
                    // band start.
                    lock ( locker )
                    {
                        // Offset relative to roi.Y; the worker adds roi.Y to get the absolute row.
                        int yStart = part * partitionHeight;

                        // All workers share the destination image and write to disjoint row bands
                        // of it.
                        WaitCallback callback = delegate ( object state )
                        {
                            // The band passed in is a range of output rows; filters read beyond it
                            // into neighbouring rows only.
                            try { Process( image, roi, destinationImage, roi.Y + yStart, partitionHeight ); }
                            catch ( Exception e ) { error = e; }

                            // Only the worker whose decrement reaches zero signals the event.
                            if ( Interlocked.Decrement( ref done ) == 0 )
                                mre.Set( );
                        };

                        // create thread
                        ThreadPool.QueueUserWorkItem( callback );
                    }
                }
            }

            // The first row left for the calling thread, which also takes the division remainder.
            int processed = ( threadCount - 1 ) * partitionHeight;

            // process in the current thread
            Process( image, roi, destinationImage, roi.Y + processed, roi.Height - processed );

            // wait for worker tasks to complete
            if ( mre != null )
            {
                // Waits for all queued bands; the calling thread's own band is already done.
                mre.WaitOne( );
                // Closed only after the wait, when no worker can still call Set.
                mre.Close( );
                if ( error != null )
                    throw error;
            }

            // The destination is returned only after all bands are written.
            return destinationImage;
        }

        #endregion

        /// <summary>
        /// Pre-process the image if needed. The default implementation is to do nothing.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        protected virtual void PreProcess( IImagingImage image, RegionOfInterest roi )
        {

        }
    }
}
