/*
 * Pairs a segment-joined feature array f with its integer label l.
 */
namespace pseaac
{
    public class vectorModel
    {
        public double[] f;
        public int l;  
    }
}
