/*
 * Checks the query-building extensions against TestData's six rows: filtering from text criteria
 * and from criteria sets, counting, ordering, paging, joining predicates and grouping by a named
 * column. Most tests start from a fresh queryable and compare the names or keys that come back, so
 * each expected array also fixes the order rows keep. A field the row type lacks is handed to a
 * caller-supplied function that turns the criterion into a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DynamicLambda.Classes;
using Xunit;
using static DynamicLambda.Tests.TestData;

namespace DynamicLambda.Tests
{
    public class LinqQueryBuilderTests
    {
        /// <summary>
        /// Builds the predicate for the "Senior" field, which Row lacks; with value "30" it yields
        /// Age &gt;= 30.
        /// </summary>
        static readonly Func<CriteriaContext, Expression<Func<Row, bool>>> Senior = c => m => m.Age >= int.Parse(c.value);

        /// <summary>
        /// The first set joins its two criteria with Or; each later set joins the result so far by
        /// its own JoinType.
        /// </summary>
        static List<CriteriaSetContext> Sets() => new List<CriteriaSetContext>
        {
            new CriteriaSetContext(new List<CriteriaContext>
            {
                new CriteriaContext("Name", OperatorType.StartsWith, "A"),
                new CriteriaContext("Age", OperatorType.Equals, "20", JoinType.Or),
            }),
            new CriteriaSetContext(new List<CriteriaContext> { new CriteriaContext("Name", OperatorType.Equals, "Dan") }, JoinType.Or),
            new CriteriaSetContext(new List<CriteriaContext> { new CriteriaContext("Senior", OperatorType.Equals, "30") }, JoinType.And),
        };

        [Fact]
        public void ApplyFilter_ParsesTextWithEachTypesTryParse()
        {
            // Each text is parsed to its field's type: Age >= 25 drops Bob, Born before 1995 drops
            // Cara, and Score > 5 drops Anna (5) and Eve (null), leaving Alex and Dan.
            var result = Rows().ApplyFilter(new List<CriteriaContext>
            {
                new CriteriaContext("Age", OperatorType.GreaterThanOrEqualTo, "25"),
                new CriteriaContext("Born", OperatorType.LessThan, "1995-01-01"),
                new CriteriaContext("Score", OperatorType.GreaterThan, "5"),
            });

            Assert.Equal(new[] { "Alex", "Dan" }, Names(result));
            // Rank is a Level, parsed by Level.TryParse; Age / 10 gives 3 only for Anna, Dan and
            // Eve.
            Assert.Equal(new[] { "Anna", "Dan", "Eve" }, Names(Rows().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Rank", OperatorType.Equals, "3") })));
        }

        [Fact]
        public void ApplyFilter_JoinsAllWithAndAndMatchesNullOnUnparsableText()
        {
            // The list overload joins with And despite the Or here: Age > 20 drops Bob, and "none"
            // fails to parse so Score matches only null, leaving Cara and Eve.
            var result = Rows().ApplyFilter(new List<CriteriaContext>
            {
                new CriteriaContext("Age", OperatorType.GreaterThan, "20"),
                new CriteriaContext("Score", OperatorType.Equals, "none", JoinType.Or),
            });

            Assert.Equal(new[] { "Cara", "Eve" }, Names(result));
            // Age is a non-nullable int, so unparsable text, which matches only null, finds no
            // row.
            Assert.Empty(Rows().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.Equals, "none") }));
        }

        [Fact]
        public void ApplyFilter_NotOperatorsExcludeTheirTwinsAndContainsSkipsNullAndComparesOtherTypes()
        {
            var all = Names(Rows());
            foreach (var (positive, negative, value) in new[]
            {
                (OperatorType.StartsWith, OperatorType.NotStartsWith, "A"),
                (OperatorType.EndsWith, OperatorType.NotEndsWith, "a"),
                (OperatorType.Contains, OperatorType.NotContains, "e"),
            })
            {
                // The positive pick must be non-empty so the twin's check means something; the
                // negative must return every other name in source order.
                var picked = Names(Rows().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Name", positive, value) }));
                Assert.NotEmpty(picked);
                Assert.Equal(all.Except(picked), Names(Rows().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Name", negative, value) })));
            }

            var withNull = List();
            withNull.Add(new Row { Name = null, Age = 50 });
            // The null Name is skipped without failing, and matching is case-sensitive: Alex, with
            // only an upper-case A, is left out.
            var contains = withNull.AsQueryable().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Name", OperatorType.Contains, "a") });
            Assert.Equal(new[] { "Anna", "Cara", "Dan" }, Names(contains));
            // On a non-string field Contains still works: "30" keeps Anna and Dan, the rows aged
            // 30.
            Assert.Equal(new[] { "Anna", "Dan" }, Names(Rows().ApplyFilter(new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.Contains, "30") })));
        }

        [Fact]
        public void ApplyFilter_CriteriaSetsFoldLeftToRightAndHandMissingFieldsToFn()
        {
            var result = Rows().ApplyFilter(Sets(), Senior);

            // ((Name starts with A or Age 20) or Name Dan) and Age >= 30: Bob is out.
            Assert.Equal(new[] { "Anna", "Alex", "Dan" }, Names(result));
        }

        [Fact]
        public void ApplyCount_CountsWhatTheSameCriteriaFilter()
        {
            var criteria = new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.GreaterThan, "20") };
            var helper = new QueryContextHelper();

            // Age > 20 leaves five of six rows, whether counted from criteria, through the helper,
            // or after filtering.
            Assert.Equal(5, Rows().ApplyCount(criteria));
            Assert.Equal(5, helper.GetCount(criteria, Rows()));
            Assert.Equal(5, Rows().ApplyFilter(criteria).ApplyCount<Row>());
            Assert.Equal(3, Rows().ApplyCount(Sets(), Senior));
            Assert.Equal(3, helper.GetCount(Sets(), Rows(), Senior));
            // A null or empty criteria list, or an empty set list, filters nothing, so all six
            // rows count.
            Assert.Equal(6, Rows().ApplyCount((IList<CriteriaContext>)null));
            Assert.Equal(6, Rows().ApplyCount(new List<CriteriaContext>()));
            Assert.Equal(6, Rows().ApplyCount(new List<CriteriaSetContext>(), Senior));
        }

        [Fact]
        public void Apply_ThrowsOnNullSource()
        {
            IQueryable<Row> source = null;
            var criteria = new List<CriteriaContext>();

            // Each of these seven calls throws ArgumentNullException for a null source, even with
            // empty criteria.
            Assert.Throws<ArgumentNullException>(() => source.ApplyFilter(criteria));
            Assert.Throws<ArgumentNullException>(() => source.ApplyFilter(Sets(), Senior));
            Assert.Throws<ArgumentNullException>(() => source.ApplyCount(criteria));
            Assert.Throws<ArgumentNullException>(() => source.ApplyCount(Sets(), Senior));
            Assert.Throws<ArgumentNullException>(() => source.ApplySkip(1));
            Assert.Throws<ArgumentNullException>(() => source.ApplyTake(1));
            Assert.Throws<ArgumentNullException>(() => source.ApplyGroupBy(new List<GroupingContext>()));
        }

        [Fact]
        public void ApplyOrderBy_SortsByFirstFieldDescendingThenSecondAscending()
        {
            // Ties on age fall to name: Anna and Dan, both 30, come out Anna first.
            var result = Rows().ApplyOrderBy(new List<SortingContext>
            {
                new SortingContext("Age", SortType.Descending),
                new SortingContext("Name", SortType.Ascending),
            });

            Assert.Equal(new[] { "Alex", "Eve", "Anna", "Dan", "Cara", "Bob" }, Names(result));
        }

        [Fact]
        public void ApplyOrderBy_StringValueOrdersByWhetherRowsMatch()
        {
            // With a value set, the key is whether Name starts with "A"; ascending puts
            // non-matching rows first, each group in source order.
            var sorting = new SortingContext("Name", SortType.Ascending) { value = "A", sortTypeLocation = SortTypeLocation.StartsWith };

            Assert.Equal(new[] { "Bob", "Cara", "Dan", "Eve", "Anna", "Alex" }, Names(Rows().ApplyOrderBy(new List<SortingContext> { sorting })));
        }

        [Fact]
        public void ApplySkipAndApplyTake_Page()
        {
            // Skip 1 drops Anna, then Take 2 keeps Bob and Alex.
            Assert.Equal(new[] { "Bob", "Alex" }, Names(Rows().ApplySkip(1).ApplyTake(2)));
        }

        [Fact]
        public void AndOr_JoinPredicatesWithDifferentParameters()
        {
            // The lambdas use different parameter names, m and x; the joined predicate must still
            // test both parts on the same row.
            Expression<Func<Row, bool>> adult = m => m.Age > 20;
            Expression<Func<Row, bool>> startsWithA = x => x.Name.StartsWith("A");

            Assert.Equal(new[] { "Anna", "Alex" }, Names(Rows().Where(adult.And(startsWithA))));
            Assert.Equal(new[] { "Anna", "Alex", "Cara", "Dan", "Eve" }, Names(Rows().Where(adult.Or(startsWithA))));
        }

        [Fact]
        public void KeySelectors_WorkInSelectAndGroupBy()
        {
            Assert.Equal(Names(Rows()), Rows().Select(LinqQueryBuilder.GetColumnName<Row>("Name")).ToArray());

            // The result must be cast to a typed expression before GroupBy; keys appear in
            // first-seen order, with Dan joining Anna's 30.
            var byAge = (Expression<Func<Row, int>>)LinqQueryBuilder.DynamicGroupBy<Row, int>(Rows(), "Age");
            Assert.Equal(new[] { 30, 20, 40, 25, 35 }, Rows().GroupBy(byAge).Select(g => g.Key).ToArray());
        }

        [Fact]
        public void ApplyGroupBy_ReturnsEveryRowGroupedByAKeyOfAnyType()
        {
            // Score is int? and null is a key too: groups 5, null (Bob, Cara, Eve), 7 and 9 come
            // out flattened in first-seen key order.
            var result = Rows().ApplyGroupBy(new List<GroupingContext> { new GroupingContext("Score") });

            Assert.Equal(new[] { "Anna", "Bob", "Cara", "Eve", "Alex", "Dan" }, Names(result));
        }

        [Fact]
        public void AddGroupBy_GroupsByNamedColumn()
        {
            // Type arguments are the key type first, then the row type.
            var groups = Rows().addGroupBy<int, Row>("Age").ToList();

            Assert.Equal(new[] { 30, 20, 40, 25, 35 }, groups.Select(g => g.Key));
            Assert.Equal(new[] { 2, 1, 1, 1, 1 }, groups.Select(g => g.Count()));
        }
    }
}
