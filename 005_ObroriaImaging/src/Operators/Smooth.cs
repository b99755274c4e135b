/*
 * Smooths by convolution with a kernel chosen by rank and SmoothKernelType. Simple builds an
 * all-ones kernel of any rank and sets the scale to its entry count. Standard supplies fixed
 * weighted kernels for ranks 3 and 5 only. The kernel is rebuilt when OnRankChanged runs or when
 * the type is set, and CreateFilter throws InvalidOperationException for an unsupported
 * combination.
 */
using System;

namespace Obroria.Imaging.Operators
{
    
    public class Smooth : ConvolutionRankFilterBase2
    {
        
        private SmoothKernelType kernelType; 

        public Smooth() :
            this(3, SmoothKernelType.Standard) { }

        public Smooth(SmoothKernelType kernelType) :
            this(3, kernelType) { }

        public Smooth(int rank) :
            this(rank, SmoothKernelType.Standard) { }

        public Smooth(int rank, SmoothKernelType kernelType)
        {
            // The type is stored before Rank is assigned, so any rebuild that follows from setting
            // Rank reads the requested type.
            this.kernelType = kernelType;
            this.Rank = rank;
        }

        /// <summary>
        /// Reports 5 as the largest rank, which is also the largest rank with a Standard kernel.
        /// </summary>
        public override int RankMax
        {
            get { return 5; }
        }

        public SmoothKernelType KernelType
        {
            get { return this.kernelType; }
            // Changing the type rebuilds the kernel for the current rank.
            set { this.kernelType = value; CreateFilter(); }
        }

        protected override void OnRankChanged()
        {
            CreateFilter();
        }

        private void CreateFilter()
        {
            int rank = this.Rank;

            switch (this.KernelType)
            {
                case SmoothKernelType.Simple:
                    {
                        int[,] kernel = new int[rank, rank];

                        for (int i = 0; i < rank; i++)
                        {
                            for (int j = 0; j < rank; j++)
                                kernel[i, j] = 1;
                        }

                        this.Kernel = kernel;
                        // The divisor is the kernel sum, so the output is the plain average.
                        // For rank 3 this gives 9.
                        this.Scale = rank * rank;
                    }
                    break;
                case SmoothKernelType.Standard:
                    // Only Kernel is assigned in this branch. The rank-3 weights sum to 16 and the
                    // rank-5 weights sum to 60.
                    if (rank == 3)
                    {
                        this.Kernel = new int[,] { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } };
                    }
                    else if (rank == 5)
                    {
                        this.Kernel = new int[,]
						{
							{ 1, 1,  1, 1, 1 },
							{ 1, 4,  4, 4, 1 },
							{ 1, 4, 12, 4, 1 },
							{ 1, 4,  4, 4, 1 },
							{ 1, 1,  1, 1, 1 }
						};
                    }
                    else
                    {
                        // Standard with any rank other than 3 or 5, such as 4, ends here.
                        throw new InvalidOperationException();
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
