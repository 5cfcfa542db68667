/*
 * Declares an empty data-contract base class and a generic subclass whose only member is a
 * settable Func<TAcion, bool> property, which its empty constructor leaves null.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;


using LinqKit;

namespace DynamicLambda.Classes
{
    #region Classes.CriteriaMappings
    [DataContract]
    public class CriteriaSetMappings
    {

    }

    public class StupidContext2<T, TAcion> : CriteriaSetMappings
    {
        public System.Func<TAcion, bool> Stupid { get; set; }

        public StupidContext2()
        {
        }
    }
    #endregion Classes.CriteriaMappings
}
