/*
 * Drives QueryContextHelper with whole QueryContext requests: criteria sets and plain criteria
 * together, a request read from JSON, and paging over the distinct values of a grouping field.
 * Expected results come from TestData's six rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using DynamicLambda.Classes;
using Xunit;
using static DynamicLambda.Tests.TestData;

namespace DynamicLambda.Tests
{
    public class QueryContextHelperTests
    {
        [Fact]
        public void GetData_FiltersSortsAndPages()
        {
            // Both filters apply: the set drops Alex (40) and the criteria drop Bob (born 2000);
            // sorted by name that leaves Anna, Cara, Dan, Eve, and page 2 of size 2 is Dan and
            // Eve.
            var queryContext = new QueryContext
            {
                CriteriaSet = new List<CriteriaSetContext>
                {
                    new CriteriaSetContext(new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.LessThan, "40") }),
                },
                Criteria = new List<CriteriaContext> { new CriteriaContext("Born", OperatorType.LessThan, "2000-01-01") },
                Sorting = new List<SortingContext> { new SortingContext("Name", SortType.Ascending) },
                Paging = new PagingContext(2, 2),
            };

            Assert.Equal(new[] { "Dan", "Eve" }, Names(new QueryContextHelper().GetData(queryContext, Rows())));
        }

        [Fact]
        public void GetData_RunsRequestReadFromJson()
        {
            // Keys must match QueryContext's member names as the serializer sees them, case
            // included; enums are given by number.
            const string json = @"{""Criteria"":[{""field"":""Age"",""operatorType"":3,""value"":""25"",""JoinType"":0}],
                ""Sorting"":[{""field"":""Age"",""sortType"":1}],""Paging"":{""pageSize"":3,""requestedPage"":1}}";
            var serializer = new DataContractJsonSerializer(typeof(QueryContext));
            var queryContext = (QueryContext)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

            Assert.Equal(new[] { "Anna", "Dan", "Eve" }, Names(new QueryContextHelper().GetData(queryContext, Rows())));
        }

        [Fact]
        public void GetDataX_PagesDistinctValuesOfFirstGroupingField()
        {
            var queryContext = new QueryContext
            {
                Criteria = new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.GreaterThan, "20") },
                Grouping = new List<GroupingContext> { new GroupingContext("Age") },
                Paging = new PagingContext(3, 1),
            };

            // Age > 20 leaves ages 30, 40, 25, 30, 35; the four distinct values come back
            // ascending, and page 1 of size 3 is 25, 30, 35.
            var result = new QueryContextHelper().GetDataX(queryContext, Rows());

            Assert.Equal(new[] { 25, 30, 35 }, result.List);
            Assert.Equal(1, result.Page);
            Assert.Equal(3, result.Rows);
            // Total counts distinct values, 4, not the five matching rows.
            Assert.Equal(4, result.Total);
        }
    }
}
