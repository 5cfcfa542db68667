/*
 * Joins conditions with And or Or, and And is the default zero value.
 */
namespace DynamicLambda
{
    public enum JoinType
    {
        And,
        Or
    }
}
