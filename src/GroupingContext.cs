/*
 * Names one property to group by; ApplyGroupBy reads only the first entry's field, and the
 * parameterless constructor starts field as an empty string.
 */
using System.Runtime.Serialization;

namespace DynamicLambda
{
    #region Classes.DataContract.FilteringContext

    [DataContract]
    public class GroupingContext
    {
        public GroupingContext()
        {
            field = string.Empty;
        }

        public GroupingContext(string field)
        {
            this.field = field;
        }

        [DataMember]
        public string field { get; set; }

    }

    #endregion Classes.DataContract.FilteringContext
}
