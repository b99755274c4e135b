/*
 * Averages two pixel rows position by position; the sum is formed as a long so it cannot overflow
 * int before halving, and the division truncates.
 */
namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Mean images combining operator
    /// </summary>
    public class MeanCombineOperator : CombineOperator
    {
        protected override void ComputePixels( int[] buffer1, int[] buffer2, int[] destBuffer )
        {
            int len = buffer1.Length;

            for ( int i = 0; i < len; i++ )
            {
                // Example: 3 and 4 give 3.
                destBuffer[i] = (int) ( ( (long) buffer1[i] + buffer2[i] ) / 2 );
            }
        }
    }
}
