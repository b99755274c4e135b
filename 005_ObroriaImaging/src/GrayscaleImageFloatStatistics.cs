using System.Diagnostics;
using System.Drawing;
using System;
using System.Threading;

namespace Obroria.Imaging
{
    public class GrayscaleImageFloatStatistics : ImagingImageStatistics
    {
        private GrayscaleImageFloat _image;
        
        public GrayscaleImageFloatStatistics(GrayscaleImageFloat image) :
            this(image, null)
        {
            
        }

        /// <summary>
        /// Erstellt für ein Rechtecksbereich ein neue Statistik-Instanz
        /// </summary>
        /// <param name="image"></param>
        /// <param name="regionOfInterest"></param>
        public GrayscaleImageFloatStatistics(GrayscaleImageFloat image, RegionOfInterest regionOfInterest) :
            base(image, regionOfInterest)
        {
            _image = image;
        }

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei
        /// </summary>
        public override void DisposeImage()
        {
            base.DisposeImage();

            _image = null;
        }

        /// <summary>
        /// Bestimmt die aktuellen Statistikwerte
        /// </summary>
        protected override void UpdateStatitisticsCore()
        {
            // One partition per row at most, so every partition covers at least one scan line.
            int partitionCount = Math.Min(RegionOfInterest.Height, Environment.ProcessorCount);
            int partitionIndex = partitionCount - 1;
            var partitionData = new PartitionStatistics[partitionCount];

            // Partition=Ein Scanzeilen-Bereich
            int partitionHeight = RegionOfInterest.Height / partitionCount;

            // Counter für die noch nicht abgearbeiteten Partitions der anderen Threads
            int done = partitionIndex;
            ManualResetEvent mre = null;
            var syncRoot = new object();
            // An exception of a queued partition, thrown to the caller after the wait.
            Exception error = null;

            // With a single partition, everything runs on this thread and no event is needed.
            if (partitionCount > 1)
            {
                mre = new ManualResetEvent(false);

                // Starte jeden verfügbaren Prozessor mit CalcStatisticsPartition für einen Partition separat
                for (int i = 0; i < partitionCount - 1; i++)
                {
                    lock (syncRoot)
                    {
                        // Copies the loop values per iteration, because the delegate would
                        // otherwise see the shared loop variable after it has changed.
                        var iThreadStart = new { index = i, yStart = RegionOfInterest.Y + i * partitionHeight };
                        ThreadPool.QueueUserWorkItem(delegate(object state)
                        {
                            try { CalcStatisticsPartition(iThreadStart.yStart, partitionHeight, partitionData,
                                iThreadStart.index); }
                            catch (Exception e) { error = e; }
                            // done starts at the number of pool items, so only the last one to
                            // finish sets the event.
                            if (Interlocked.Decrement(ref done) == 0)
                                mre.Set();
                        });
                    }
                }
            }

            // In diesem Thread verarbeiten wir den letzten Partition
            int yStartThread = RegionOfInterest.Y + (partitionCount - 1) * partitionHeight;
            // The last partition also takes the leftover rows. Example: height 10 on 4 processors
            // gives partitionHeight 2, so the pool items cover rows Y to Y+5 and this thread
            // covers Y+6 to Y+9.
            CalcStatisticsPartition(yStartThread, RegionOfInterest.Y + RegionOfInterest.Height - yStartThread, partitionData,
                partitionCount - 1);

            // Warte bis alle anderen Partitions abgearbeitet sind
            if (mre != null)
            {
                // partitionData may only be read after every pool item has written its slot.
                mre.WaitOne();
                mre.Close();
                if (error != null)
                    throw error;
            }

            /* Ergebinsse zusammensammeln
               Wir fangen mit den Ergebnissen des Partitions an, der durch den "Main-Thread" verarbeitet wurde.
            */
            double sum = partitionData[partitionIndex].PixelSum;
            double vsum = partitionData[partitionIndex].SumV;
            double min = partitionData[partitionIndex].Min;
            double max = partitionData[partitionIndex].Max;
            int count = partitionData[partitionIndex].PixelCount;

            for (int i = 0; i < partitionIndex; i++)
            {
                sum += partitionData[i].PixelSum;
                vsum += partitionData[i].SumV;
                min = System.Math.Min(partitionData[i].Min, min);
                max = System.Math.Max(partitionData[i].Max, max);
                count += partitionData[i].PixelCount;
            }

            Min = min;
            Max = max;
            Count = count;
            Sum = sum;
            SquaredSum = vsum;

            // Varianz ermitteln
            double mean = sum / count;
            // Sample variance (Σv² − n·mean²)/(n−1). Example: pixels 1, 2, 3 give (14 − 3·4)/2 =
            // 1. With a count of 1 the divisor is zero.
            Variance = (vsum - count*mean*mean)/(count - 1);
        }

        private void CalcStatisticsPartition(int yStart, int height,
            PartitionStatistics[] statistics, int partitionIndex)
        {
            if (RegionOfInterest.Mask != null && !(RegionOfInterest.Mask is IGrayscaleImage))
                throw new NotSupportedException();

            // Zugriff auf die Rohdaten
            var rawdata = _image.RawData;

            // Breite ist immer gleich der des Bildes
            int width = _image.Width;

            // Wird benötigt werden
            double lowThreshold = LowThreshold;
            double highThreshold = HighThreshold;
            int regionX = RegionOfInterest.X;
            int regionWidth = RegionOfInterest.Width;
            int yStop = yStart+height;

            // If no pixel in this partition passes the thresholds, these start values remain and
            // do not affect the merged Min and Max.
            double min = double.MaxValue;
            double max = double.MinValue;
            double sum = 0;
            double vsum = 0;
            int count = 0;

            // Wenn keine Maske verwendet wird, ist es einfach
            if (RegionOfInterest.Mask == null)
                for (int y = yStart; y < yStop; y++)
            {
                // Raw data is row-major with the full image width as the stride, so the region X
                // offset is added per row.
                int offset = y*width+regionX;
                for (int x = 0; x < regionWidth; x++)
                {
                    var value = rawdata[offset++];
                    if (value < lowThreshold || value > highThreshold)
                        continue;
                    if (value < min)
                        min = value;
                    if (value > max)
                    {
                        max = value;
                        Debug.Assert(max == value);
                    }
                    sum += value;
                    vsum += value*value;
                    count++;
                }
            }

            else
            {
                throw new NotImplementedException();
            }
            statistics[partitionIndex].Min = min;
            statistics[partitionIndex].Max = max;
            statistics[partitionIndex].PixelSum = sum;
            statistics[partitionIndex].SumV = vsum;
            statistics[partitionIndex].PixelCount = count;
        }

        /// <summary>
        /// Gibt das angeforderte Quantilswert des Bildes.
        /// </summary>
        public override double GetQuantile(double p)
        {
            if (p < 0 || p > 1)
                throw new ArgumentException("p");

            if (Image == null)
                throw new InvalidOperationException("Quantile calculation failed. No Image available.");

            // Refreshes Count before it is used to size the array.
            UpdateStatitistics();

            var points = _image.GetPoints((float) LowThreshold, (float) HighThreshold, RegionOfInterest);
            // The array is sized from Count, so GetPoints must yield exactly the pixels counted by
            // UpdateStatitistics.
            float[] values = new float[Count];
            int index = 0;
            foreach (Point point in points)
            {
                values[index] = _image.GetPixel(point);
                index++;
            }

            Array.Sort(values);
            // Example: with Count 5 and p 0.5 the index is 2. With Count 4 the factor is 3, giving
            // index 1.
            int tmpCount = Count%2 == 0 ? (Count - 1) : Count;
            // p == 1 is handled separately because p·tmpCount would reach Count for odd counts.
            return p == 1 ? values[Count - 1] : values[(int) (p*tmpCount)];
        }
    }
}
