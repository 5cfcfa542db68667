/*
 * Runs dynamic queries over an IQueryable by passing each part of a QueryContext to
 * LinqQueryBuilder in a fixed order: criteria sets, plain criteria, sorting, then paging. Each
 * step reassigns the query, so later steps build on earlier ones. GetData returns the matching
 * rows. GetDataX returns the distinct int values of the first grouping field, along with page and
 * total counts. The two GetCount overloads forward to LinqQueryBuilder's count helpers.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Linq;

using System.Linq.Expressions;

using LinqKit;

using LinqKit.Core;

using DynamicLambda.Classes;

namespace DynamicLambda
{
    public class QueryContextHelper
    {
        public int GetCount <T>(System.Collections.Generic.IList<CriteriaContext> criteriaContextList, IQueryable<T> t)
        {
            return LinqQueryBuilder.ApplyCount<T>(t, criteriaContextList);
        }

        public int GetCount<T>(System.Collections.Generic.IList<CriteriaSetContext> csc, IQueryable<T> t, Func<CriteriaContext, Expression<Func<T, bool>>> fn)
        {
            return LinqQueryBuilder.ApplyCount(t, csc, fn);
        }

        /// <summary>
        /// The optional predicate builder fn is used only by the criteria-set filter, and plain
        /// criteria are filtered without it.
        /// </summary>
        public List<T> GetData<T>(QueryContext queryContext, System.Linq.IQueryable<T> t, Func<CriteriaContext, Expression<Func<T, bool>>> fn = null)
        {
            if (queryContext.CriteriaSet != null && queryContext.CriteriaSet.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyFilter<T>(t, queryContext.CriteriaSet, fn);
            }

            if (queryContext.Criteria != null && queryContext.Criteria.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyFilter<T>(t, queryContext.Criteria);
            }

            if (queryContext.Sorting != null && queryContext.Sorting.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyOrderBy<T>(t, queryContext.Sorting);
            }

            if (queryContext.Paging != null)
            {
                // Pages are 1-based, so requestedPage 3 with pageSize 10 skips 20 rows and takes
                // 10.
                var skip = (queryContext.Paging.requestedPage - 1) * queryContext.Paging.pageSize;
                var take = queryContext.Paging.pageSize;
                t = LinqQueryBuilder.ApplySkip<T>(t, skip);
                t = LinqQueryBuilder.ApplyTake<T>(t, take);
            }

            // AsExpandable lets LinqKit expand invoked sub-expressions inside the built predicates
            // before the query is materialised.
            return t.AsExpandable().ToList();
        }

        public ListDataType<int> GetDataX<T>(QueryContext queryContext, System.Linq.IQueryable<T> t, Func<CriteriaContext, Expression<Func<T, bool>>> fn = null)
        {

            if (queryContext.CriteriaSet != null && queryContext.CriteriaSet.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyFilter<T>(t, queryContext.CriteriaSet, fn);
            }

            if (queryContext.Criteria != null && queryContext.Criteria.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyFilter<T>(t, queryContext.Criteria);
            }

            if (queryContext.Sorting != null && queryContext.Sorting.Count() > 0)
            {
                t = LinqQueryBuilder.ApplyOrderBy<T>(t, queryContext.Sorting);
            }

            // Projects the first grouping field. Grouping needs at least one entry, and that field
            // must be an int property of T, or building the lambda throws.
            var paramExpr = Expression.Parameter(typeof(T), "m");
            var memberExpression = Expression.Property(paramExpr, queryContext.Grouping[0].field);
            var selectexpr = Expression.Lambda<Func<T, int>>(memberExpression, new[] { paramExpr });
            var resultSet = t.Select(selectexpr).Distinct();

            // Counts the distinct values before paging, so Total covers the whole filtered set
            // rather than one page.
            var total = resultSet.Count();

            if (queryContext.Paging != null)
            {
                var skip = (queryContext.Paging.requestedPage - 1) * queryContext.Paging.pageSize;
                var take = queryContext.Paging.pageSize;

                // The values are put in ascending order before skipping and taking, so each page
                // holds a predictable slice.
                resultSet = LinqQueryBuilder.ApplySkip<int>(resultSet.OrderBy(v => v), skip);
                resultSet = LinqQueryBuilder.ApplyTake<int>(resultSet.OrderBy(v => v), take);
            }

            // Rows is the size of the returned page, and Page is 0 when no paging was requested.
            var lt = new ListDataType<int>
            {
                List = resultSet.ToList(),
                Page = queryContext.Paging != null ? queryContext.Paging.requestedPage : 0,
                Rows = resultSet.Count(),
                Total = total
            };

            return lt;

        }
    }
}
