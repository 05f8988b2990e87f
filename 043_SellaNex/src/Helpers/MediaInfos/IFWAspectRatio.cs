/*
 * Holds a numerator and denumerator pair and derives their quotient as Ratio.
 */
namespace SellaNex.Helpers.MediaInfos
{
    public class IFWAspectRatio
    {
        public IFWAspectRatio(int numerator, int denumerator)
        {
            Denumerator = denumerator;
            Numerator = numerator;
            if (numerator > 0 && denumerator > 0)
            {
                // Ratio stays 0 unless both terms are positive; 16 and 9 give 1.777..., and the
                // 1.0 factor forces floating-point division.
                Ratio = 1.0*numerator/denumerator;
            }
        }

        public int Numerator { get; private set; }

        public int Denumerator { get; private set; }

        public double Ratio { get; private set; }
    }
}
