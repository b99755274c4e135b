/*
 * Combines two pixel rows with bitwise AND, element by element; for example 12 (1100) and 10
 * (1010) give 8 (1000).
 */
namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Bitwise AND images combining operator
    /// </summary>
    public class AndCombineOperator : CombineOperator
    {
        protected override void ComputePixels( int[] buffer1, int[] buffer2, int[] destBuffer )
        {
            int len = buffer1.Length;

            for ( int i = 0; i < len; i++ )
            {
                destBuffer[i] = buffer1[i] & buffer2[i];
            }
        }
    }
}
