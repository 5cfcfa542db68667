/*
 * Describes one filter condition: a property name, an operator and the value as text, which
 * MakeFilter turns into a typed comparison, plus a JoinType that the set-based filter uses to link
 * the condition to the one before it. A second namespace adds a generic subclass holding a Func
 * predicate that its constructor leaves null.
 */
using System.Runtime.Serialization;

namespace DynamicLambda
{

    #region Classes.DataContract.FilteringContext

    [DataContract]
    public class CriteriaContext
    {
        [DataMember]
        public JoinType JoinType { get; set; }

        [DataMember]
        public string field { get; set; }

        [DataMember]
        public OperatorType operatorType { get; set; }

        [DataMember]
        public string value { get; set; }

        public CriteriaContext()
        {
            this.JoinType = JoinType.And;
            field = string.Empty;
            operatorType = OperatorType.Equals;
            value = null;
        }

        public CriteriaContext(string field, OperatorType operatorType, string value, JoinType joinType = JoinType.And)
        {
            this.JoinType = joinType;
            this.field = field;
            this.operatorType = operatorType;
            this.value = value;
        }
    }

    #endregion

}

namespace DynamicLambda.Classes
{

    #region Classes.CriteriaMappings

    public class StupidContext<T,TAcion> : CriteriaContext
    {
        public System.Func<TAcion, bool> Stupid { get; set; }

        public StupidContext()
        {
        }
    }

    #endregion

}
