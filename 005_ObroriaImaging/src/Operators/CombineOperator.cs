using System;
using System.Drawing;
using System.Threading;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base class for various images combining operators.
    /// </summary>
    /// 
    /// <remarks><para>The class is a base for operators, which combine two images of the same
    /// size by doing some math operation on pixel values of both images.
    /// </para>
    /// </remarks>
    /// 
    /// <seealso cref="IImagingImageOperator"/>
    /// 
    public abstract class CombineOperator : ImagingImageOperatorBase
    {
        /// <summary>
        /// The maximum valid value for the source images.
        /// It is set during pre-processing; <see cref="Int32.MaxValue"/> is used for non grayscale images.
        /// </summary>
        protected int Max;

        /// <summary>
        /// Compute pixels values.
        /// </summary>
        /// 
        /// <param name="buffer1">Pixel values of the first source image.</param>
        /// <param name="buffer2">Pixel values of the second source image.</param>
        /// <param name="destBuffer">Destination images which should be filled
        /// with computed pixels values.</param>
        /// 
        /// <remarks>The abstract methods must be overridden by inherited classes to
        /// provide the actual code, which computes new pixels values out of pixel
        /// values of source images.</remarks>
        ///
        protected abstract void ComputePixels( int[] buffer1, int[] buffer2, int[] destBuffer );

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="image2">Second source image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        /// 
        /// <remarks><para>If <paramref name="image1"/> is a color image, then the method applies
        /// combine operator to each color plane (R, G, B).</para>
        /// </remarks>
        /// 
        /// <exception cref="ArgumentNullException"><paramref name="image1"/> equals to <see langword="null"/>.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image1, IImagingImage image2 )
        {
            // Only image1 is checked here; image2 is checked by the overload this call reaches.
            if ( image1 == null )
                throw new ArgumentNullException( "image1" );
            // The destination is allocated at the full size of image1, so results land at the same
            // coordinates as in the source.
            return Apply( image1, image2, image1.CreateFromTemplate( image1.Size ) );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="destinationImage">Destination Image to combine results into</param>
        /// 
        /// <returns>Return <paramref name="destinationImage"/> with the image applied</returns>
        /// 
        /// <remarks><para>If <paramref name="image1"/> is a color image, then the method applies
        /// combine operator to each color plane (R, G, B).</para>
        /// </remarks>
        /// 
        /// <exception cref="ArgumentNullException"><paramref name="image1"/> or
        /// <paramref name="image2"/> equal to <see langword="null"/>.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image1, IImagingImage image2, IImagingImage destinationImage )
        {
            if ( image1 == null )
                throw new ArgumentNullException( "image1" );
            if ( image2 == null )
                throw new ArgumentNullException( "image2" );
            // Both ROIs cover their whole image, so the size check below also requires the two
            // images to be the same size.
            return Apply( image1, new RegionOfInterest( Point.Empty, image1.Size ),
                image2, new RegionOfInterest( Point.Empty, image2.Size ), destinationImage );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="roi1">Region of interest of the first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="roi2">Region of interest of the second source image</param>
        /// 
        /// <returns>Return image with it applied to</returns>
        /// 
        /// <remarks><para>If <paramref name="image1"/> is a color image, then the method applies
        /// combine operator to each color plane (R, G, B).</para>
        /// </remarks>
        /// 
        /// <exception cref="ArgumentNullException"><paramref name="image1"/> is <see langword="null"/>
        /// or <paramref name="roi1"/> is <see langword="null"/>.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image1, RegionOfInterest roi1,
            IImagingImage image2, RegionOfInterest roi2 )
        {
            if ( image1 == null )
                throw new ArgumentNullException( "image1" );
            if ( roi1 == null )
                throw new ArgumentNullException( "roi1" );

            // The destination is only as large as the ROI, so Process shifts output rows up by
            // roi1.Y and columns left by roi1.X.
            return Apply( image1, roi1, image2, roi2, image1.CreateFromTemplate( roi1.Size ) );
        }

        /// <summary>
        /// Apply the operator to image
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="roi1">Region of interest of the first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="roi2">Region of interest of the second source image</param>
        /// <param name="destinationImage">Destination Image to combine results into</param>
        /// 
        /// <returns>Returns <paramref name="destinationImage"/> with the image applied</returns>
        /// 
        /// <remarks><para>If <paramref name="image1"/> is a color image, then the method applies
        /// combine operator to each color plane (R, G, B).</para>
        /// </remarks>
        /// 
        /// <exception cref="ArgumentNullException"><paramref name="image1"/> or
        /// <paramref name="roi1"/> or <paramref name="image2"/> or <paramref name="roi2"/>
        /// or <paramref name="destinationImage"/> equal to <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="image1"/> is different from
        /// <paramref name="image2"/>, or <paramref name="roi1"/> is different from
        /// <paramref name="roi2"/>.</exception>
        /// 
        public IImagingImage Apply( IImagingImage image1, RegionOfInterest roi1,
            IImagingImage image2, RegionOfInterest roi2, IImagingImage destinationImage )
        {
            // check for null arguments
            if ( image1 == null )
                throw new ArgumentNullException( "image1" );
            // All four source arguments are checked before any work so that no worker is queued
            // with a null reference.
            if ( roi1 == null )
                throw new ArgumentNullException( "roi1" );
            if ( image2 == null )
                throw new ArgumentNullException( "image2" );
            if ( roi2 == null )
                throw new ArgumentNullException( "roi2" );

            // check images
            if ( image1.GetType( ) != image2.GetType( ) )
                throw new ArgumentException( "Different type of images" );
            // check ROIs
            if ( roi1.Size != roi2.Size )
                throw new ArgumentException( "Different size of ROIs" );

            // The destination is checked after the type and size checks, so a mismatch is reported
            // before a missing destination.
            if ( destinationImage == null )
                throw new ArgumentNullException( "destinationImage" );

            // pre-process source images
            PreProcess( image1, roi1, image2, roi2 );

            // GetThreadCount must return at least 1, or the division below fails.
            int threadCount = GetThreadCount( roi1 );
            // Integer division: for example 10 rows on 3 threads gives partitions of 3, and the
            // last part, run on the calling thread, takes the remaining 4.
            int partitionHeight = roi1.Height / threadCount;
            // Counts only the queued workers; the calling thread's own part is not counted.
            int done = threadCount - 1;
            // The event stays null when a single thread is used, which also skips the wait at the
            // end.
            ManualResetEvent mre = null;
            Object locker = new Object( );
            // An exception of a queued part, thrown to the caller after the wait.
            Exception error = null;

            // queue worker tasks
            if ( threadCount > 1 )
            {
                // The event starts unsignalled; the last worker to finish sets it.
                mre = new ManualResetEvent( false );

                // queue user items
                for ( int part = 0; part < threadCount - 1; part++ )
                {
                    // Each iteration declares a fresh yStart inside the block, so every closure
                    // captures its own value rather than the loop variable.
                    lock ( locker )
                    {
                        // Offset relative to the ROI top; the same offset is applied to both ROIs
                        // because they have equal sizes.
                        int yStart = part * partitionHeight;

                        // The closure shares image, ROI and destination references with every
                        // worker, so they all write disjoint row bands of the same destination.
                        WaitCallback callback = delegate ( object state )
                        {
                            // Every queued part has exactly partitionHeight rows; the remainder
                            // rows go only to the calling thread.
                            try { Process( image1, roi1, image2, roi2, destinationImage,
                                roi1.Y + yStart, roi2.Y + yStart, partitionHeight ); }
                            catch ( Exception e ) { error = e; }

                            // Interlocked keeps concurrent decrements exact; only the decrement
                            // that reaches zero sets the event.
                            if ( Interlocked.Decrement( ref done ) == 0 )
                                mre.Set( );
                        };

                        // create thread
                        ThreadPool.QueueUserWorkItem( callback );
                    }
                }
            }

            // The first row not taken by a queued worker; the calling thread processes from here
            // down to the ROI bottom.
            int processed = ( threadCount - 1 ) * partitionHeight;

            // process in the current thread
            Process( image1, roi1, image2, roi2, destinationImage,
                roi1.Y + processed, roi2.Y + processed, roi1.Height - processed );

            // wait for worker tasks to complete
            if ( mre != null )
            {
                // Blocks until every queued worker has finished, also one whose part threw.
                mre.WaitOne( );
                // Closed only after the wait returns, so no worker can still call Set on it.
                mre.Close( );
                if ( error != null )
                    throw error;
            }

            // The destination is returned only after all row bands are written.
            return destinationImage;
        }

        /// <summary>
        /// Process pre-processing stage according to general image types
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="roi1">Region of interest of the first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="roi2">Region of interest of the second source image</param>
        /// 
        /// <remarks><para>Sets <see cref="Max"/> value only.</para></remarks>
        /// 
        protected virtual void PreProcess( IImagingImage image1, RegionOfInterest roi1, IImagingImage image2, RegionOfInterest roi2 )
        {
            // set supported maximum value
            if ( image1 is IGrayscaleImage )
                Max = ( (IGrayscaleImage) image1 ).MaxValue;
            else
                Max = Int32.MaxValue;
        }

        /// <summary>
        /// Process combing stage according to general image types
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="roi1">Region of interest of the first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="roi2">Region of interest of the second source image</param>
        /// <param name="destinationImage">Destination Image</param>
        /// <param name="yStart1">Top line for source image one</param>
        /// <param name="yStart2">Top line for source image two</param>
        /// <param name="yHeight">Height of end image</param>
        /// 
        /// <remarks><para>Calls <see cref="ProcessOperator(IImagingImage, int, int, IImagingImage, int, int, int, int, IImagingImage, int, int)"/> method,
        /// which does the real work.</para>
        /// </remarks>
        /// 
        protected virtual void Process( IImagingImage image1, RegionOfInterest roi1,
            IImagingImage image2, RegionOfInterest roi2,
            IImagingImage destinationImage, int yStart1, int yStart2, int yHeight )
        {
            // All pixel coordinates below are absolute positions in the source images.
            int left1   = roi1.X;
            int left2   = roi2.X;
            int top1    = yStart1;
            int top2    = yStart2;
            // Both ROIs have the same size, so one width serves both sources.
            int width   = roi1.Width;
            int height  = yHeight;

            // In-place operation writes back at the ROI position; otherwise the destination is
            // assumed to be ROI-sized and starts at column 0.
            int destLeft    = ( image1 == destinationImage ) ? roi1.X : 0;
            // Example: roi1.Y = 50 and yStart1 = 80 give destination row 30 when the destination
            // is ROI-sized.
            int destTop     = ( image1 == destinationImage ) ? yStart1 : yStart1 - roi1.Y;

            // call the process method
            ProcessOperator(
                image1, left1, top1,
                image2, left2, top2,
                width, height,
                destinationImage,
                destLeft, destTop );
        }

        /// <summary>
        /// Process images combining filter
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="left1">Left coordinate for first source image</param>
        /// <param name="top1">Top coordinate for first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="left2">Left coordinate for second source image</param>
        /// <param name="top2">Top coordinate for second source image</param>
        /// <param name="width">Width of both source images</param>
        /// <param name="height">Height of both source images</param>
        /// <param name="destImage">Resulting image</param>
        /// <param name="destLeft">Left for resulting image</param>
        /// <param name="destTop">Top for resulting image</param>
        /// 
        /// <exception cref="NotImplementedException">One of source images is of <b>Float</b> type.</exception>
        /// <exception cref="NotSupportedException">Source images are of <b>non Grayscale</b> type.</exception>
        /// 
        protected virtual void ProcessOperator(
            IImagingImage image1, int left1, int top1,
            IImagingImage image2, int left2, int top2,
            int width, int height,
            IImagingImage destImage, int destLeft, int destTop )
        {
            // check pixel format
            if ( image1 is GrayscaleImage8Bps )
            {
                // image2 and the destination must be the same concrete type or the cast throws.
                ProcessOperator<byte>(
                    (GrayscaleImage8Bps) image1, left1, top1,
                    (GrayscaleImage8Bps) image2, left2, top2,
                    width, height,
                    (GrayscaleImage8Bps) destImage,
                    destLeft, destTop );
            }
            else if ( image1 is GrayscaleImage16Bps )
            {
                // 16-bit images take the ushort path; the pixel values still travel through int
                // buffers.
                ProcessOperator<ushort>(
                    (GrayscaleImage16Bps) image1, left1, top1,
                    (GrayscaleImage16Bps) image2, left2, top2,
                    width, height,
                    (GrayscaleImage16Bps) destImage,
                    destLeft, destTop );
            }
            else if ( image1 is GrayscaleImage31Bps )
            {
                // The 31 bit type keeps values within a non-negative int range.
                ProcessOperator<int>(
                    (GrayscaleImage31Bps) image1, left1, top1,
                    (GrayscaleImage31Bps) image2, left2, top2,
                    width, height,
                    (GrayscaleImage31Bps) destImage,
                    destLeft, destTop );
            }
            else if ( image1 is GrayscaleImageFloat )
                throw new NotImplementedException( );
            else
                throw new NotSupportedException( );
        }

        /// <summary>
        /// Process images combining filter
        /// </summary>
        /// 
        /// <param name="image1">First source image</param>
        /// <param name="left1">Left coordinate for first source image</param>
        /// <param name="top1">Top coordinate for first source image</param>
        /// <param name="image2">Second source image</param>
        /// <param name="left2">Left coordinate for second source image</param>
        /// <param name="top2">Top coordinate for second source image</param>
        /// <param name="width">Width of both source images</param>
        /// <param name="height">Height of both source images</param>
        /// <param name="destImage">Resulting image</param>
        /// <param name="destLeft">Left for resulting image</param>
        /// <param name="destTop">Top for resulting image</param>
        /// 
        /// <remarks>Uses <see cref="ComputePixels(int[], int[], int[])"/> method.</remarks>
        /// 
        protected virtual void ProcessOperator<T>(
            GrayscaleImage<T> image1, int left1, int top1,
            GrayscaleImage<T> image2, int left2, int top2,
            int width, int height,
            GrayscaleImage<T> destImage, int destLeft, int destTop )
            where T : struct, IComparable, IComparable<T>, IConvertible
        {
            // create buffers
            int[] buffer1   = new int[width];
            // The buffers are allocated once per call and reused for every row, so each worker has
            // its own and none are shared.
            int[] buffer2   = new int[width];
            // ComputePixels must fill all width entries, because the whole buffer is written back
            // on every row.
            int[] dest      = new int[width];

            // process line pixels
            for ( int i = 0; i < height; i++ )
            {
                // get values
                image1.GetPixels( left1, top1 + i, buffer1 );
                // Rows from both images are read at the same relative offset i, keeping the two
                // ROIs aligned line by line.
                image2.GetPixels( left2, top2 + i, buffer2 );

                // compute values of destination buffer
                ComputePixels( buffer1, buffer2, dest );

                // set result
                destImage.SetPixels( destLeft, destTop + i, dest );
            }
        }
    }
}
