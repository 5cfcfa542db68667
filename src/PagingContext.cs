/*
 * Describes a paging request as a page size and a requested page number; the parameterless
 * constructor defaults to 10 and 1, and the other constructor stores both values as given.
 */
using System.Runtime.Serialization;
namespace DynamicLambda
{
    #region Classes.DataContract.FilteringContext

    [DataContract]
    public class PagingContext
    {
        public PagingContext()
        {
            pageSize = 10;
            requestedPage = 1;
        }

        public PagingContext(int pageSize, int requestedPage)
        {
            this.pageSize = pageSize;
            this.requestedPage = requestedPage;
        }

        [DataMember]
        public int pageSize { get; set; }

        [DataMember]
        public int requestedPage { get; set; }
    }
    #endregion Classes.DataContract.FilteringContext
}
