/*
 * Adds two pixel rows element by element and clamps each sum to Max, which PreProcess sets from
 * the first image.
 */
namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Add images combining operator
    /// </summary>
    public class AddCombineOperator : CombineOperator
    {
        protected override void ComputePixels( int[] buffer1, int[] buffer2, int[] destBuffer )
        {
            int len = buffer1.Length;

            for ( int i = 0; i < len; i++ )
            {
                uint c = (uint) ( buffer1[i] + buffer2[i] );

                // Example with Max 255: 200 + 100 = 300 becomes 255.
                if ( c > Max )
                    c = (uint) Max;

                destBuffer[i] = (int) c;
            }
        }
    }
}
