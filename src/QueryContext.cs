/*
 * Bundles the parts one query request can carry: criteria sets, flat criteria, grouping, paging
 * and sorting. The fields have no initializers and stay null until assigned; ApplyFilter and
 * ApplyGroupBy return the source unchanged for a null list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DynamicLambda.Classes;

namespace DynamicLambda
{

    #region Classes.DataContract.FilteringContext
    [DataContract]
    public class QueryContext
    {
        [DataMember]
        public IList<CriteriaSetContext> CriteriaSet;

        [DataMember]
        public IList<CriteriaContext> Criteria;

        [DataMember]
        public IList<GroupingContext> Grouping;

        [DataMember]
        public PagingContext Paging;

        [DataMember]
        public IList<SortingContext> Sorting;
    }
    #endregion Classes.DataContract.FilteringContext

}
