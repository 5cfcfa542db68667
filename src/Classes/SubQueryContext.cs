/*
 * Declares an empty class with no members.
 */
namespace DynamicLambda.Classes
{
    public class SubQueryContext
    {
    }
}
