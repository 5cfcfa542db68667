/*
 * Serializable description of one sort: the field to order by, its direction, and an optional
 * match position with a value. The parameterless constructor sets an empty field and ascending
 * order. It leaves sortTypeLocation at Equals and value null.
 */
using System.Runtime.Serialization;



namespace DynamicLambda
{
    [DataContract]
    public class SortingContext
    {
        public SortingContext()
        {
            this.field = string.Empty;
            this.sortType = SortType.Ascending;
        }

        public SortingContext(string field, SortType sortType)
        {
            this.field = field;
            this.sortType = sortType;
        }

        [DataMember]
        public string field { get; set; }

        [DataMember]
        public SortType sortType { get; set; }

        [DataMember]
        public SortTypeLocation sortTypeLocation { get; set; }

        [DataMember]
        public string value { get; set; }
    }
}
