/*
 * Serializable match positions that a sorting entry can carry, with Equals as the zero default.
 */
using System.Runtime.Serialization;



namespace DynamicLambda
{
    [DataContract]
    public enum SortTypeLocation
    {
        [EnumMember]
        Equals = 0,

        [EnumMember]
        StartsWith = 1,

        [EnumMember]
        EndsWith = 2
    }
}
