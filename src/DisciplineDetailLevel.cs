/*
 * Declares three detail levels with the explicit values 0, 1 and 2.
 */
namespace SchiesssportManagerW
{
    public enum DisciplineDetailLevel
    {
        Unstructured = 0,
        NumericScoring = 1,
        FullyModeled = 2
    }
}
