/*
 * Holds one group of criteria and the JoinType that links this group to the group before it when
 * LinqQueryBuilder folds a list of sets; the first set's JoinType is not read there.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
namespace DynamicLambda.Classes
{
    #region Classes.DataContract.FilteringContext

    [DataContract]
    public class CriteriaSetContext
    {
        [DataMember]
        public JoinType JoinType { get; set; }

        [DataMember]
        public List<CriteriaContext> CriteriaContextList { get; set; }

        public CriteriaSetContext()
        {
            this.JoinType = JoinType.And;
            // The filter builder enumerates this list directly, so it must be assigned before the
            // set reaches it.
            this.CriteriaContextList = null;
        }

        public CriteriaSetContext(List<CriteriaContext> criteriaContext, JoinType joinType = JoinType.And)
        {
            this.JoinType = joinType;
            this.CriteriaContextList = criteriaContext;
        }
    }

    #endregion Classes.DataContract.FilteringContext

}
