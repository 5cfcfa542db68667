/*
 * Grouping contract that pairs a join type with the list of criteria contexts it combines.
 */
using System.Collections.Generic;




using DynamicLambda.Classes;



namespace DynamicLambda
{
    public interface IGroupingCriteriaContext
    {
        JoinType operatorGroupType { get; set; }
        List<CriteriaContext> CriteriaList { get; set; }
    }
}
