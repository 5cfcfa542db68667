/*
 * Comparison operators for criteria, covering ordered comparisons, string matches and negated
 * string matches, with Equals as the zero default.
 */
namespace DynamicLambda
{
    public enum OperatorType
    {
        Equals,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        NotEqual,
        StartsWith,
        EndsWith,
        Contains,
        NotStartsWith,
        NotEndsWith,
        NotContains
    }
}
