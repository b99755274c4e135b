using System;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Represents the base class of all image filter operators.
    /// </summary>
    public abstract class ImagingImageFilter : ImagingImageOperator, IImagingImageFilter
    {
        /// <summary>
        /// Filter's rank (size of the filter kernel's side).
        /// </summary>
        public abstract int Rank
        {
            // Kernel side length; the subclasses shown keep it odd and at least 3.
            get;
        }

        /// <summary>
        /// Returns the maximun number of threads to use to apply the image filter.
        /// </summary>
        /// <param name="roi">The filter's ROI.</param>
        /// <returns></returns>
        protected override int GetThreadCount( RegionOfInterest roi )
        {
            // Example: a 5-row ROI with rank 3 allows at most 3 threads. A ROI shorter than Rank -
            // 1 rows gives 0 or fewer, which breaks the row division.
            return Math.Min( roi.Height - Rank + 1, base.GetThreadCount( roi ) );
        }

        #region Internal methods

        /// <summary>
        /// Process the source pixels to affect the destination image (filtering).
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        /// <param name="destinationImage">Destination image to contain results of the processing</param>
        /// <param name="yStart">The Y coordinate to start processing on.</param>
        /// <param name="yHeight">The height of the user area to process on.</param>
        ///
        protected override void Process( IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight )
        {
            // Called once per band, so each thread receives its own scratch data and never shares
            // it.
            object threadLocalData = PreProcessFilter( image, roi, destinationImage, yStart, yHeight );
            // The scratch object is passed through to every ComputePixel call in this band.
            ProcessFilter( image, roi, destinationImage, yStart, yHeight, threadLocalData );
        }

        /// <summary>
        /// PPreprocess source image before filtering the source image.
        /// </summary>
        /// <param name="image">Source image to process</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        /// <param name="destinationImage">Destination image to contain results of the processing</param>
        /// <param name="yStart">The Y coordinate to start processing on.</param>
        /// <param name="yHeight">The height of the user area to process on.</param>
        ///
        protected virtual object PreProcessFilter( IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight )
        {
            // Default: no per-thread data. Subclasses that need scratch space must override this.
            return null;
        }

        /// <summary>
        /// Process the image.
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        /// <param name="filteredImage">Destination image to contain results of the filtering</param>
        /// <param name="yStart">The Y coordinate to start processing on.</param>
        /// <param name="yHeight">The height of the user area to process on.</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>The method is called as a result of the <see cref="ImagingImageOperator.Apply(IImagingImage, RegionOfInterest, IImagingImage)"/>
        /// method.</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter( IImagingImage image, RegionOfInterest roi, IImagingImage filteredImage, int yStart, int yHeight, object threadLocalData )
        {
            // processing start and stop X,Y positions
            int startX  = Math.Max( roi.X, Rank / 2 );
            // Rows closer than Rank/2 to the image top are never processed, because the kernel
            // would read above row 0.
            int startY  = Math.Max( yStart, Rank / 2 );
            // Example: width 10 and rank 3 give stopX 8 at most, so the kernel's right column
            // stays inside the image.
            int stopX   = Math.Min( roi.Right - 1, image.Width - 1 - Rank / 2 );
            // stopY is inclusive: for a band starting at row 0 with height 4 it allows rows 0
            // to 3.
            int stopY   = Math.Min( yStart + yHeight - 1, image.Height - 1 - Rank / 2 );

            // Inclusive bounds, so one is added; example: startX 1 and stopX 8 give width 8.
            int width   = stopX - startX + 1;
            // Inclusive bounds, so one is added to the difference.
            int height  = stopY - startY + 1;

            // A band lying entirely in the bottom border has nothing to filter.
            if ( height <= 0 )
                return;

            // Converts to ROI-relative output coordinates; border rows and columns of the
            // destination are left unwritten.
            int destX = Math.Max( startX - roi.X, 0 );
            // Example: roi.Y 0 and startY 1 give destination row 1, so destination row 0 keeps
            // whatever it held.
            int destY = Math.Max( startY - roi.Y, 0 );

            // From here on, left and top are centre coordinates of kernels fully inside the image.
            ProcessFilter( image, startX, startY, width, height, filteredImage, destX, destY, threadLocalData );
        }

        /// <summary>
        /// Process the image.
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        ///
        protected virtual void ProcessFilter( IImagingImage image, int left, int top, int width, int height, IImagingImage filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // for 3x3 (often uses) filters use special filtering method
            if ( Rank == 3 )
            {
                // The 3x3 path calls the nine-argument ComputePixel, so a filter that overrides
                // only the array form fails here with NotSupportedException.
                if ( image is GrayscaleImage8Bps )
                { // 8 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter3X3( (GrayscaleImage8Bps) image,
                        left, top, width, height,
                        (GrayscaleImage8Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else if ( image is GrayscaleImage16Bps )
                { // 16 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter3X3( (GrayscaleImage16Bps) image,
                        left, top, width, height,
                        (GrayscaleImage16Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else if ( image is GrayscaleImage31Bps )
                { // 32 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter3X3( (GrayscaleImage31Bps) image,
                        left, top, width, height,
                        (GrayscaleImage31Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else
                    throw new NotSupportedException( );
            }
            else
            {
                // Any rank other than 3 uses the array-based ComputePixel.
                if ( image is GrayscaleImage8Bps )
                { // 8 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter( (GrayscaleImage8Bps) image,
                        left, top, width, height,
                        (GrayscaleImage8Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else if ( image is GrayscaleImage16Bps )
                { // 16 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter( (GrayscaleImage16Bps) image,
                        left, top, width, height,
                        (GrayscaleImage16Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else if ( image is GrayscaleImage31Bps )
                { // 32 bpp grayscale image
                    // The cast of filteredImage throws when its type differs from the source.
                    ProcessFilter( (GrayscaleImage31Bps) image,
                        left, top, width, height,
                        (GrayscaleImage31Bps) filteredImage, destLeft, destTop,
                        threadLocalData );
                }
                else
                    throw new NotSupportedException( );
            }
        }

        /// <summary>
        /// Process 8 bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 8 bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter( GrayscaleImage8Bps image, int left, int top, int width, int height, GrayscaleImage8Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            byte[] src  = image.RawData;
            // Raw arrays are row-major, with each image's own width as stride.
            byte[] dst  = filteredImage.RawData;

            // m is the kernel side and mc the offset from the kernel centre to its edge.
            int m       = Rank;
            int mc      = Rank / 2;

            // image width
            int wid     = image.Width;
            // The source and destination may have different widths, so each keeps its own stride.
            int wid2    = filteredImage.Width;

            // Skip from the end of one kernel row to the start of the next; example: width 10 and
            // rank 3 give 7.
            int dif     = image.Width - Rank;

            // Rank x Rank window, reused for every pixel of this band.
            int[] rgb = new int[Rank * Rank];

            // do the job
            int srcOffset   = ( top - mc ) * wid + left - mc;
            // offset indexes the destination; srcOffset is the top-left kernel corner in the
            // source.
            int offset      = destTop * wid2 + destLeft;

            // processing lines
            for ( int x = 0; x < width; x++ )
            {
                // elements of filter's rank
                int elements    = srcOffset + x;
                // Refilled row by row, so the first window is stored in row order.
                int k           = 0;

                // Fills the whole window for the first output row of this column.
                for ( int i = 0; i < m; i++ )
                {
                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;
                }
                // The cast truncates whatever ComputePixel returns to the 8-bit range.
                dst[offset + x] = (byte) ComputePixel( rgb, threadLocalData );

                // loop while not border pixels
                elements = srcOffset + m * wid + x;

                // Walks down the column one output row at a time; y is the destination index.
                for ( int y = ( destTop + 1 ) * wid2 + destLeft + x, i = 1; i < height; i++, y += wid2 )
                {
                    // Moves the kernel rows up by one and reads the new bottom row, so the window
                    // keeps its spatial order for position-weighted filters.
                    Array.Copy( rgb, m, rgb, 0, m * ( m - 1 ) );
                    k = ( m - 1 ) * m;

                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;

                    // operator
                    dst[y] = (byte) ComputePixel( rgb, threadLocalData );
                }
            }
        }

        /// <summary>
        /// Process 16 bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 16 bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter( GrayscaleImage16Bps image, int left, int top, int width, int height, GrayscaleImage16Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            ushort[] src    = image.RawData;
            // Raw arrays are row-major, with each image's own width as stride.
            ushort[] dst    = filteredImage.RawData;

            // m is the kernel side and mc the offset from the kernel centre to its edge.
            int m       = Rank;
            int mc      = Rank / 2;

            // image width
            int wid     = image.Width;
            // The source and destination may have different widths, so each keeps its own stride.
            int wid2    = filteredImage.Width;

            // Skip from the end of one kernel row to the start of the next source row.
            int dif     = image.Width - Rank;

            // Rank x Rank window, reused for every pixel of this band.
            int[] rgb   = new int[Rank * Rank];

            // do the job
            int srcOffset   = ( top - mc ) * wid + left - mc;
            // offset indexes the destination; srcOffset is the top-left kernel corner in the
            // source.
            int offset      = destTop * wid2 + destLeft;

            // processing lines
            for ( int x = 0; x < width; x++ )
            {
                // elements of filter's rank
                int elements    = srcOffset + x;
                // Refilled row by row, so the first window is stored in row order.
                int k           = 0;

                // Fills the whole window for the first output row of this column.
                for ( int i = 0; i < m; i++ )
                {
                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;
                }
                // The cast truncates the result to the 16-bit range.
                dst[offset + x] = (ushort) ComputePixel( rgb, threadLocalData );

                // loop while not border pixels
                elements = srcOffset + m * wid + x;

                // Walks down the column one output row at a time; y is the destination index.
                for ( int y = ( destTop + 1 ) * wid2 + destLeft + x, i = 1; i < height; i++, y += wid2 )
                {
                    // Moves the kernel rows up by one and reads the new bottom row, keeping the
                    // spatial order.
                    Array.Copy( rgb, m, rgb, 0, m * ( m - 1 ) );
                    k = ( m - 1 ) * m;

                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;

                    // operator
                    dst[y] = (ushort) ComputePixel( rgb, threadLocalData );
                }
            }
        }

        /// <summary>
        /// Process 32 bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 32 bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter( GrayscaleImage31Bps image, int left, int top, int width, int height, GrayscaleImage31Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            int[] src   = image.RawData;
            // Raw arrays are row-major, with each image's own width as stride.
            int[] dst   = filteredImage.RawData;

            // m is the kernel side and mc the offset from the kernel centre to its edge.
            int m       = Rank;
            int mc      = Rank / 2;

            // image width
            int wid     = image.Width;
            // The source and destination may have different widths, so each keeps its own stride.
            int wid2    = filteredImage.Width;

            // Skip from the end of one kernel row to the start of the next source row.
            int dif     = image.Width - Rank;

            // Rank x Rank window, reused for every pixel of this band.
            int[] rgb   = new int[Rank * Rank];

            // do the job
            int srcOffset   = ( top - mc ) * wid + left - mc;
            // offset indexes the destination; srcOffset is the top-left kernel corner in the
            // source.
            int offset      = destTop * wid2 + destLeft;

            // processing lines
            for ( int x = 0; x < width; x++ )
            {
                // elements of filter's rank
                int elements    = srcOffset + x;
                // Refilled row by row, so the first window is stored in row order.
                int k           = 0;

                // Fills the whole window for the first output row of this column.
                for ( int i = 0; i < m; i++ )
                {
                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;
                }
                // No cast is needed; the int result is stored unchanged.
                dst[offset + x] = ComputePixel( rgb, threadLocalData );

                // loop while not border pixels
                elements = srcOffset + m * wid + x;

                // Walks down the column one output row at a time; y is the destination index.
                for ( int y = ( destTop + 1 ) * wid2 + destLeft + x, i = 1; i < height; i++, y += wid2 )
                {
                    // Moves the kernel rows up by one and reads the new bottom row, keeping the
                    // spatial order.
                    Array.Copy( rgb, m, rgb, 0, m * ( m - 1 ) );
                    k = ( m - 1 ) * m;

                    // Copies one kernel row of m contiguous pixels.
                    for ( int j = 0; j < m; j++ )
                        rgb[k++] = src[elements++];
                    // Moves to the same column in the next image row.
                    elements += dif;

                    // operator
                    dst[y] = ComputePixel( rgb, threadLocalData );
                }
            }
        }

        /// <summary>
        /// Process 3x3 filter of 8bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 8 bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter3X3( GrayscaleImage8Bps image, int left, int top, int width, int height, GrayscaleImage8Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            byte[] src  = image.RawData;
            // The source and destination are indexed separately because their widths may differ.
            byte[] dst  = filteredImage.RawData;

            // image width
            int wid     = image.Width;
            // The destination stride, which may differ from the source's when the destination is
            // ROI-sized.
            int wid2    = filteredImage.Width;

            // kernel
            int ul = -wid - 1;
            // Neighbour offsets relative to the centre pixel, in source row-major layout.
            int um = -wid;
            int ur = -wid + 1;
            int ml = -1;
            int mm = 0;
            int mr = 1;
            int bl = wid - 1;
            int bm = wid;
            int br = wid + 1;

            // offsets
            int offset      = top * wid + left;
            // Advances from one past the last processed column to the same start column on the
            // next row.
            int difference  = -width + wid;

            int offset2     = destTop * wid2 + destLeft;
            // The same row step for the destination, using its own width.
            int difference2 = -width + wid2;

            // processing lines
            for ( int y = 0; y < height; y++ )
            {
                // End of this output row segment in the destination.
                int boundary = offset2 + width;

                // columns
                while ( offset2 < boundary )
                {
                    // Results above 255 are clamped to 255.
                    dst[offset2++] = (byte) Math.Min( 255, ComputePixel(
                        src[offset + ul], src[offset + um], src[offset + ur],
                        src[offset + ml], src[offset + mm], src[offset + mr],
                        src[offset + bl], src[offset + bm], src[offset + br], threadLocalData ) );

                    // The source centre moves in step with the destination index.
                    offset++;
                }

                // The row step is applied once per row, after all of its columns.
                offset += difference;
                offset2 += difference2;
            }
        }

        /// <summary>
        /// Process 3x3 filter of 16bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 16 bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter3X3( GrayscaleImage16Bps image, int left, int top, int width, int height, GrayscaleImage16Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            ushort[] src = image.RawData;
            // The source and destination are indexed separately because their widths may differ.
            ushort[] dst = filteredImage.RawData;

            // image width
            int wid     = image.Width;
            // The destination stride, which may differ from the source's when the destination is
            // ROI-sized.
            int wid2    = filteredImage.Width;

            // kernel
            int ul = -wid - 1;
            // Neighbour offsets relative to the centre pixel, in source row-major layout.
            int um = -wid;
            int ur = -wid + 1;
            int ml = -1;
            int mm = 0;
            int mr = 1;
            int bl = wid - 1;
            int bm = wid;
            int br = wid + 1;

            // offsets
            int offset      = top * wid + left;
            // Advances from one past the last processed column to the start column of the next
            // row.
            int difference  = -width + wid;

            int offset2     = destTop * wid2 + destLeft;
            // The same row step for the destination, using its own width.
            int difference2 = -width + wid2;

            // processing lines
            for ( int y = 0; y < height; y++ )
            {
                // End of this output row segment in the destination.
                int boundary = offset2 + width;

                // columns
                while ( offset2 < boundary )
                {
                    // Results above 65535 are clamped to 65535.
                    dst[offset2++] = (ushort) Math.Min( 65535, ComputePixel(
                        src[offset + ul], src[offset + um], src[offset + ur],
                        src[offset + ml], src[offset + mm], src[offset + mr],
                        src[offset + bl], src[offset + bm], src[offset + br], threadLocalData ) );

                    // The source centre moves in step with the destination index.
                    offset++;
                }

                // The row step is applied once per row, after all of its columns.
                offset += difference;
                offset2 += difference2;
            }
        }

        /// <summary>
        /// Process 3x3 filter of 32bpp grayscale image
        /// </summary>
        /// 
        /// <param name="image">Source image to process</param>
        /// <param name="left">Area's left coordinate to process (left corner X)</param>
        /// <param name="top">Area's top coordinate to process (left corner Y)</param>
        /// <param name="width">Area's width to process</param>
        /// <param name="height">Area's height to process</param>
        /// <param name="filteredImage">Destination image to contain results of the processing</param>
        /// <param name="destLeft">Area's destination left coordinate (destination
        ///  left corner X)</param>
        /// <param name="destTop">Area's destination top coordinate (destination
        ///  left corner Y)</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <remarks>
        /// <para>This method processes 32bpp grayscale images only!!!</para>
        /// </remarks>
        /// 
        protected virtual void ProcessFilter3X3( GrayscaleImage31Bps image, int left, int top, int width, int height, GrayscaleImage31Bps filteredImage, int destLeft, int destTop, object threadLocalData )
        {
            // get source image data
            int[] src   = image.RawData;
            // The source and destination are indexed separately because their widths may differ.
            int[] dst   = filteredImage.RawData;

            // image width
            int wid     = image.Width;
            // The destination stride, which may differ from the source's when the destination is
            // ROI-sized.
            int wid2    = filteredImage.Width;

            // kernel
            int ul = -wid - 1;
            // Neighbour offsets relative to the centre pixel, in source row-major layout.
            int um = -wid;
            int ur = -wid + 1;
            int ml = -1;
            int mm = 0;
            int mr = 1;
            int bl = wid - 1;
            int bm = wid;
            int br = wid + 1;

            // offsets
            int offset      = top * wid + left;
            // Advances from one past the last processed column to the start column of the next
            // row.
            int difference  = -width + wid;

            int offset2     = destTop * wid2 + destLeft;
            // The same row step for the destination, using its own width.
            int difference2 = -width + wid2;

            // processing lines
            for ( int y = 0; y < height; y++ )
            {
                // End of this output row segment in the destination.
                int boundary = offset2 + width;

                // columns
                while ( offset2 < boundary )
                {
                    // The int result is stored without a cast.
                    dst[offset2++] = ComputePixel(
                        src[offset + ul], src[offset + um], src[offset + ur],
                        src[offset + ml], src[offset + mm], src[offset + mr],
                        src[offset + bl], src[offset + bm], src[offset + br], threadLocalData );

                    // The source centre moves in step with the destination index.
                    offset++;
                }

                // The row step is applied once per row, after all of its columns.
                offset += difference;
                offset2 += difference2;
            }
        }

        #endregion

        // Process 3x3 rank filter for image channel
        /// <summary>
        /// Compute filter value for image pixel based on 3x3 rank of image's pixels
        /// </summary>
        /// 
        /// <param name="p11">Upper-left pixel</param>
        /// <param name="p12">Upper-middle pixel</param>
        /// <param name="p13">Upper-right pixel</param>
        /// <param name="p21">Left pixel</param>
        /// <param name="p22">Middle pixel</param>
        /// <param name="p23">Right pixel</param>
        /// <param name="p31">Bottom-left pixel</param>
        /// <param name="p32">Bottom-middle pixel</param>
        /// <param name="p33">Bottom-right pixel</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <returns>Filtered pixel's value</returns>
        /// 
        /// <remarks>This member is provided with 3x3 ranking sources of pixel
        /// for speeding-up purposes</remarks>
        /// 
        protected virtual int ComputePixel( int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData )
        {
            // Filters used with rank 3 must override this, or every 3x3 run throws here.
            throw new NotSupportedException( );
        }

        /// <summary>
        /// Compute filter value for ranked image pixels
        /// </summary>
        /// 
        /// <param name="data">Rank's image data</param>
        /// <param name="threadLocalData">Thread's local data.</param>
        /// 
        /// <returns>Filtered pixel's value</returns>
        /// 
        /// <remarks>
        /// <para>To avoid memory allocation for ranked image pixels on each pixels,
        /// rank data is supposed to be allocated once - at the start of the image
        /// processing.</para>
        /// <para>Number of data pixels is <b>Rank x Rank</b> of the filter</para>.
        /// </remarks>
        /// 
        protected virtual int ComputePixel( int[] data, object threadLocalData )
        {
            // Filters used with a rank other than 3 must override this.
            throw new NotSupportedException( );
        }
    }
}
