/*
 * Keeps the smaller value at each position of two pixel rows; for example 40 and 70 give 40, and
 * equal values give that value.
 */
namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Minimum images combining operator
    /// </summary>
    public class MinimumCombineOperator : CombineOperator
    {
        protected override void ComputePixels( int[] buffer1, int[] buffer2, int[] destBuffer )
        {
            int len = buffer1.Length;

            for ( int i = 0; i < len; i++ )
            {
                destBuffer[i] = ( buffer1[i] < buffer2[i] ) ? buffer1[i] : buffer2[i];
            }
        }
    }
}
