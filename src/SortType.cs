/*
 * Serializable sort direction, where Ascending is 1 and Descending is 2.
 */
using System.Runtime.Serialization;



namespace DynamicLambda
{
    [DataContract]
    public enum SortType
    {
        [EnumMember]
        Ascending = 1,

        [EnumMember]
        Descending = 2
    }
}
