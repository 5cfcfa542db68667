/*
 * Extension methods compose a query from the serializable contexts: criteria become a Where
 * predicate, sorting entries become an OrderBy/ThenBy chain, and grouping, Skip and Take are added
 * as Queryable calls on the source expression. MakeFilter turns one criterion into a lambda over
 * T, and the CreateFilterParameters overloads fold those lambdas with the And/Or helpers, which
 * splice the right operand in through Expression.Invoke. Because of those Invoke nodes, each
 * filter is applied over source.AsExpandable(), so LinqKit expands them before the provider runs
 * the query. ApplyCount executes Count through the source's provider, while the other methods
 * return a new query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DynamicLambda.Classes;
using LinqKit;
using LinqKit.Core;

#region Linq Query Builder extension

namespace DynamicLambda
{
    public static class LinqQueryBuilder
    {
        #region query.Count()
        /// <summary>
        /// Builds a Queryable.Count call from the runtime ElementType rather than T and hands it to
        /// the provider's Execute, so the provider evaluates the count itself.
        /// </summary>
        public static int ApplyCount<T>(this IQueryable source)
        {
            return source.Provider.Execute<int>(
                Expression.Call(
                    typeof(Queryable), nameof(Queryable.Count),
                    new[] { source.ElementType }, source.Expression));
        }

        /// <summary>
        /// Counts the rows that meet every criterion in the list, all joined with And; a null or
        /// empty list counts the whole source.
        /// </summary>
        public static int ApplyCount<T>(this IQueryable<T> source, IList<CriteriaContext> criteriaContextList)
        {
            var type = typeof(T);

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (criteriaContextList != null && criteriaContextList.Count > 0)
            {
                ParameterExpression param;
                Expression<Func<T, bool>> baseExpression;
                CreateFilterParameters(criteriaContextList, type, out param, out baseExpression);
                // AsExpandable lets LinqKit remove the Invoke nodes that the And/Or helpers leave
                // in the predicate before the provider translates it.
                source = source.AsExpandable().Where(baseExpression);
            }

            return source.Provider.Execute<int>(
                Expression.Call(
                    typeof(Queryable), nameof(Queryable.Count),
                    new[] {source.ElementType}, source.Expression));
        }

        /// <summary>
        /// Counts the rows that match the criteria sets; fn supplies the predicate for any
        /// criterion whose field is not a property of T.
        /// </summary>
        public static int ApplyCount<T>(this IQueryable<T> source, IList<CriteriaSetContext> criteriaSetContext, Func<CriteriaContext, Expression<Func<T, bool>>> fn)
        {
            var type = typeof(T);

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (criteriaSetContext != null && criteriaSetContext.Count > 0)
            {
                ParameterExpression param;
                Expression<Func<T, bool>> baseExpression;
                CreateFilterParameters(criteriaSetContext, type, out param, out baseExpression, fn);
                source = source.AsExpandable().Where(baseExpression);
            }

            return source.Provider.Execute<int>(
                Expression.Call(
                    typeof(Queryable), nameof(Queryable.Count),
                    new[] {source.ElementType}, source.Expression));
        }
        #endregion

        #region query.Where()
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> source, IList<CriteriaContext> criteriaContextList)
        {
            // Delegates to the overload that takes methodCall, passing "Where".
            return source.ApplyFilter(@"Where", criteriaContextList);
        }

        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> source, IList<CriteriaSetContext> criteriaSetContextList, Func<CriteriaContext, Expression<Func<T, bool>>> fn)
        {
            return source.ApplyFilter(@"Where", criteriaSetContextList, fn);
        }

        /// <summary>
        /// Filters by criteria sets. Each set's criteria are combined by their own JoinType, the
        /// sets are then combined by each set's JoinType, and the single resulting predicate is
        /// applied with Where; a null or empty list returns source unchanged.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> source, string methodCall, IList<CriteriaSetContext> criteriaSetContextList, Func<CriteriaContext, Expression<Func<T, bool>>> fn)
        {
            var type = typeof(T);

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (criteriaSetContextList != null && criteriaSetContextList.Count > 0)
            {
                ParameterExpression param;
                Expression<Func<T, bool>> baseExpression;
                CreateFilterParameters(criteriaSetContextList, type, out param, out baseExpression, fn);
                source = source.AsExpandable().Where(baseExpression);
            }
            return source;
        }


        /// <summary>
        /// Keeps only the rows that meet every criterion in the list; a null or empty list returns
        /// source unchanged.
        /// </summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> source, string methodCall, IList<CriteriaContext> criteriaContextList)
        {
            var type = typeof(T);

            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (criteriaContextList != null && criteriaContextList.Count > 0)
            {
                ParameterExpression param;
                Expression<Func<T, bool>> baseExpression;
                CreateFilterParameters(criteriaContextList, type, out param, out baseExpression);
                source = source.AsExpandable().Where(baseExpression);
            }
            return source;
        }
        #endregion

        #region GroupBy

        /// <summary>
        /// Builds groupCol =&gt; groupCol.property. PropertyOrField accepts a property or a field,
        /// and because the lambda returns string, Expression.Lambda throws unless the member's type
        /// is string.
        /// </summary>
        public static Expression<Func<TElement, string>> GetColumnName<TElement>(string property)
        {
            var param = Expression.Parameter(typeof(TElement), "groupCol");
            var memberExpression = Expression.PropertyOrField(param, property);

            var lambda = Expression.Lambda<Func<TElement, string>>(memberExpression, param);
            return lambda;
        }

        /// <summary>
        /// Reads only the first grouping entry, groups by that property's value boxed to object,
        /// then flattens the groups with SelectMany, so the result is still IQueryable&lt;T&gt;
        /// with rows of equal key gathered together. The field must name a public property of T,
        /// because Expression.Property rejects the null that GetProperty returns otherwise.
        /// </summary>
        public static IQueryable<T> ApplyGroupBy<T>(this IQueryable<T> source, IList<GroupingContext> groupingContextList)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (groupingContextList != null && groupingContextList.Count > 0)
            {
                PropertyInfo property = typeof(T).GetProperty(groupingContextList[0].field);

                var paramterExpr = Expression.Parameter(typeof(T), "m");
                var memberExpression = Expression.Property(paramterExpr, property);
                // Convert boxes value-type properties, so one Func<T, object> key selector serves
                // any property type.
                Expression<Func<T, object>> selector = Expression.Lambda<Func<T, object>>(Expression.Convert(memberExpression, typeof(object)), paramterExpr);

                // Quote wraps the selector so that Queryable.GroupBy receives it as an
                // expression-tree argument.
                var methodCall = Expression.Call(typeof(Queryable), "GroupBy",
                    new Type[] { source.ElementType, typeof(object) },
                    source.Expression, Expression.Quote(selector)
                 );

                var results = source.Provider.CreateQuery<IGrouping<Object, T>>(methodCall);
                source = results.SelectMany(grp => grp);

            }

            return source;
        }
        #endregion

        #region OrderBy
        /// <summary>
        /// Starts the ordering with OrderBy or OrderByDescending for the first entry and extends it
        /// with ThenBy or ThenByDescending for later ones, each step wrapping the query from the
        /// step before. The list is enumerated directly, so it must not be null, and each field
        /// must name a public property of T. Example: [Name ascending, Age descending] gives
        /// OrderBy(m =&gt; m.Name).ThenByDescending(m =&gt; m.Age).
        /// </summary>
        public static IQueryable<T> ApplyOrderBy<T>(this IQueryable<T> source, IList<SortingContext> sortingContextList)
        {            
            MethodCallExpression resultExp = null;
            var methodType = nameof(Queryable.OrderBy);

            // collection.OrderBy(property1).ThenBy(property2)
            foreach (var sortItem in sortingContextList)
            {
                // sortType
                if (sortItem.sortType == SortType.Ascending)
                    methodType = (sortingContextList.IndexOf(sortItem) == 0) ? nameof(Queryable.OrderBy) : nameof(Queryable.ThenBy);
                else
                    methodType = (sortingContextList.IndexOf(sortItem) == 0) ? nameof(Queryable.OrderByDescending) : nameof(Queryable.ThenByDescending);

                // T Type
                var type = typeof(T);

                // T.property Type
                var property = type.GetProperty(sortItem.field);

                // T => T.property
                var parameter = Expression.Parameter(type, "m");
                var propertyAccess = Expression.MakeMemberAccess(parameter, property);

                // T => T.Property
                var orderByExpression = Expression.Lambda(propertyAccess, parameter);

                // T => T.Property == value
                LambdaExpression where_lambda = null;
                // A non-empty value on a string property makes the sort key the bool result of
                // StartsWith, EndsWith or Equals against that value, not the property itself,
                // which separates matching rows from non-matching ones. Example: value "A" with
                // StartsWith sorts by m.Name.StartsWith("A").
                if (!string.IsNullOrEmpty(sortItem.value) && (property.PropertyType == typeof(String)))
                {
                    MethodInfo stringMethodInfo;
                    switch (sortItem.sortTypeLocation)
                    {
                        case SortTypeLocation.StartsWith:
                            stringMethodInfo = typeof(String).GetMethod("StartsWith", new Type[] { typeof(String) });
                            break;
                        case SortTypeLocation.EndsWith:
                            stringMethodInfo = typeof(String).GetMethod("EndsWith", new Type[] { typeof(String) });
                            break;
                        // Any other SortTypeLocation compares the whole string with string.Equals.
                        default:
                            stringMethodInfo = typeof(String).GetMethod("Equals", new Type[] { typeof(String) });
                            break;
                    }
                    var body = Expression.Call(propertyAccess, stringMethodInfo, Expression.Constant(sortItem.value));
                    where_lambda = Expression.Lambda(body, parameter);
                    // The second type argument is the key type, here bool, because the body is a
                    // method call that returns bool.
                    resultExp = Expression.Call(typeof(Queryable), methodType, new Type[] { source.ElementType, where_lambda.Body.Type }, source.Expression, where_lambda);
                }
                else
                    resultExp = Expression.Call(typeof(Queryable), methodType, new Type[] { source.ElementType, property.PropertyType }, source.Expression, orderByExpression);

                // Reassigning source makes the next ThenBy attach to the ordered query built in
                // this pass.
                source = source.Provider.CreateQuery<T>(resultExp);
            }

            return source;
        }
        #endregion

        #region Skip
        /// <summary>
        /// Appends Queryable.Skip, with count as a constant, to the expression tree; the provider
        /// evaluates it when the query runs.
        /// </summary>
        public static IQueryable<T> ApplySkip<T>(this IQueryable<T> source, int count)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Provider.CreateQuery<T>(
                Expression.Call(
                    typeof(Queryable), nameof(Queryable.Skip),
                    new[] {source.ElementType}, source.Expression, Expression.Constant(count)));
        }
        #endregion

        #region Take
        /// <summary>
        /// Appends Queryable.Take after whatever the source already holds. Example: ApplySkip(20)
        /// followed by ApplyTake(10) yields rows 21 to 30.
        /// </summary>
        public static IQueryable<T> ApplyTake<T>(this IQueryable<T> source, int count)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Provider.CreateQuery<T>(
                Expression.Call(
                    typeof(Queryable), nameof(Queryable.Take),
                    new[] {source.ElementType}, source.Expression, Expression.Constant(count)));
        }
        #endregion

        #region And / Or

        /// <summary>
        /// Combines two predicates with AndAlso. expr2 is invoked on expr1's parameters, so the two
        /// lambdas need not share a ParameterExpression, and the result keeps expr1's parameters.
        /// TResult must be bool for AndAlso to accept the bodies, and the Invoke node stays in the
        /// tree until LinqKit's Expand or AsExpandable removes it.
        /// </summary>
        public static Expression<Func<T, TResult>> And<T, TResult>(this Expression<Func<T, TResult>> expr1,
            Expression<Func<T, TResult>> expr2)
        {
            InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, TResult>> (Expression.AndAlso(expr1.Body, invokedExpr),
                expr1.Parameters);
        }
        /// <summary>
        /// Works like And but with OrElse, so expr2 is evaluated only when expr1 is false.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
        {
            InvocationExpression invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, invokedExpr), 
                expr1.Parameters);
        }
        #endregion

        #region CreateFilterParameters -> Expression<Func<TYPE, bool>>

        /// <summary>
        /// Folds the sets from left to right. Within a set, the first criterion seeds the predicate
        /// and each later one joins with its own JoinType; the sets then join the same way using
        /// each set's JoinType. The first criterion's and the first set's JoinType are not read.
        /// Example: a1, a2 (Or), a3 (And) gives (a1 || a2) &amp;&amp; a3.
        /// </summary>
        static void CreateFilterParameters<T>(IList<CriteriaSetContext> criteriaSetContextList, Type type,
            out ParameterExpression parameter, out Expression<Func<T, bool>> baseExpression, 
            Func<CriteriaContext, Expression<Func<T, bool>>> fn)
        {

            parameter = Expression.Parameter(typeof(T), "m");
            baseExpression = null;

            Expression<Func<T, bool>> expression = null;
           
            foreach (var criteriaSet in criteriaSetContextList)
            {
                Expression<Func<T, bool>> exp = null;
                // Each set needs a non-null CriteriaContextList, because it is enumerated
                // directly.
                foreach (var criteria in criteriaSet.CriteriaContextList)
                {
                    Expression<Func<T, bool>> ex = null;
                    var field = criteria.field;

                    // A field that is not a public property of T goes to the caller's fn, which
                    // must return a predicate over T for that criterion.
                    PropertyInfo property = type.GetProperty(field);
                    if (property == null) // Could Not Find Property, Run Developer Supplied User Filter.
                    {
                        ex = fn(criteria);
                    }
                    else
                    {
                        ex = MakeFilter<T>(criteria);
                    }


                    if (exp == null)
                    {
                        // Expand inlines the Invoke nodes left by earlier And/Or calls, so each
                        // step joins a flattened tree.
                        exp = ex.Expand();
                    }
                    else
                    {
                        if (criteria.JoinType == JoinType.And)
                        {
                            exp = exp.And(ex.Expand());
                        }
                        else
                        {
                            exp = exp.Or(ex.Expand());
                        }
                    }
                }
                if (expression == null)
                {
                    expression = exp.Expand();
                }
                else if (criteriaSet.JoinType == JoinType.And)
                {
                    expression = expression.And(exp.Expand());
                }
                else
                {
                    expression = expression.Or(exp.Expand());
                }

            }

            // The callers reach this only with a non-empty set list, so at least one set has
            // contributed a predicate.
            baseExpression = expression;

        }

        /// <summary>
        /// Joins every criterion with And, whatever its JoinType. Every field must name a public
        /// property of T, because all criteria go through MakeFilter. Example: [Age &gt; 30, Name
        /// StartsWith "J"] gives m.Age &gt; 30 &amp;&amp; m.Name.StartsWith("J").
        /// </summary>
        static void CreateFilterParameters<T>(IList<CriteriaContext> criteriaContextList, Type type,
            out ParameterExpression parameter, out Expression<Func<T, bool>> baseExpression)
        {

            parameter = Expression.Parameter(typeof(T), "m");
            baseExpression = null;

            Expression<Func<T, bool>> expression = null;

            foreach (var criteria in criteriaContextList)
            {
                var ex = MakeFilter<T>(criteria);
                if (expression == null)
                {
                    expression = ex;
                }
                else
                {
                    expression = expression.And(ex.Expand());
                }
            }
            baseExpression = expression;
        }
        #endregion

        #region PropertyInfo


        /// <summary>
        /// Reads a property by name from the object's runtime type through reflection; property
        /// must name a public instance property, or tmpProp is null.
        /// </summary>
        static object GetPropertyValue(object obj, string property)
        {
            var tmpProp = obj.GetType().GetProperty(property);
            return tmpProp.GetValue(obj, null);
        }
        #endregion

        #region MakeFilter

        /// <summary>
        /// Turns one condition into m =&gt; m.field op value. Non-string properties get the text
        /// parsed with the type's TryParse(string, out T); nullable types use the underlying type.
        /// Text that fails to parse becomes a null constant of the property type, or what TryParse
        /// left in its out value (the default) for a non-nullable type.
        /// </summary>
        public static Expression<Func<T, bool>> MakeFilter<T>(CriteriaContext cc)
        {
            var type = typeof(T);
            // Each call creates its own parameter m; the And/Or helpers rebind later predicates
            // through Invoke, so predicates built in separate calls can still be combined.
            var parameter = Expression.Parameter(type, "m");

            var value = cc.value;
            var field = cc.field;
            // A string property uses this string constant as it is; for other types it is replaced
            // below when a matching TryParse exists, and stays a string otherwise.
            var constant = Expression.Constant(value);

            // GetProperty returns null for a name that is not a public property of T, and
            // MakeMemberAccess rejects a null member.
            var property = type.GetProperty(field);
            var memberExpression = Expression.MakeMemberAccess(parameter, property);

            if (property.PropertyType != typeof (string))
            {
                MethodInfo tryParseMethod = null;
                Type[] parseParamTypes = null;

                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // MakeByRefType gives the by-reference type the out parameter of TryParse
                    // needs.
                    parseParamTypes = new[] { typeof(string), Nullable.GetUnderlyingType(property.PropertyType).MakeByRefType() };
                    tryParseMethod = Nullable.GetUnderlyingType(property.PropertyType).GetMethod("TryParse", parseParamTypes);
                }
                else
                {
                    parseParamTypes = new[] { typeof(string), property.PropertyType.MakeByRefType() };
                    tryParseMethod = property.PropertyType.GetMethod("TryParse", parseParamTypes);
                }

                if (tryParseMethod != null)
                {

                    // Reflection copies the out value of TryParse back into the second slot of
                    // this array after Invoke returns.
                    object[] parseParameters = new object[] { value, null };

                    if ((bool)tryParseMethod.Invoke(null, parseParameters)) // Succesfully Invoked
                    {
                        // Example: "42" on an int? property parses to 42 and becomes an int?
                        // constant, so both sides of the comparison have the same type.
                        constant = Expression.Constant(parseParameters[1], property.PropertyType);
                    }
                    else
                        constant = Expression.Constant(Nullable.GetUnderlyingType(property.PropertyType) != null ? null : parseParameters[1], property.PropertyType);
                }
            }




            // These lookups serve the string operators; Expression.Call rejects them if
            // memberExpression is not a string.
            var startMethodInfo = typeof(string).GetMethod(nameof(string.StartsWith), new Type[] { typeof(string) });
            var endMethodInfo = typeof(string).GetMethod(nameof(string.EndsWith), new Type[] { typeof(string) });
            var containsMethodInfo = typeof(string).GetMethod(nameof(string.Contains), new Type[] { typeof(string) });

            Expression result = null;

            // The operator is matched by its enum name; any name not listed, such as Equals, falls
            // to the default equality test.
            switch (cc.operatorType.ToString())
            {
                case @"NotEqual":
                    // NotEqual and the ordering comparisons need the constant to share the
                    // member's type, which the parsing above provides for types that have
                    // TryParse.
                    result = Expression.NotEqual(memberExpression, constant);
                    break;
                case @"LessThan":
                    result = Expression.LessThan(memberExpression, constant);
                    break;
                case @"LessThanOrEqualTo":
                    result = Expression.LessThanOrEqual(memberExpression, constant);
                    break;
                case @"GreaterThan":
                    result = Expression.GreaterThan(memberExpression, constant);
                    break;
                case @"GreaterThanOrEqualTo":
                    result = Expression.GreaterThanOrEqual(memberExpression, constant);
                    break;
                case @"StartsWith":
                    result = Expression.Call(memberExpression, startMethodInfo, constant);
                    break;
                case @"NotStartsWith":
                    result = Expression.Not(Expression.Call(memberExpression, startMethodInfo, constant));
                    break;
                case @"EndsWith":
                    result = Expression.Call(memberExpression, endMethodInfo, constant);
                    break;
                case @"NotEndsWith":
                    result = Expression.Not(Expression.Call(memberExpression, endMethodInfo, constant));
                    break;
                // Example: Name Contains "an" becomes Name != "" && Name != null &&
                // Name.Contains("an"), so null and empty names never match.
                case @"Contains":
                    // Only strings are given a Contains test; other types fall back to equality.
                    if (property.PropertyType == typeof(String))
                        result = Expression.AndAlso(
                            Expression.AndAlso(
                                Expression.Not(Expression.Equal(memberExpression, Expression.Constant(string.Empty))),
                                Expression.Not(Expression.Equal(memberExpression, Expression.Constant(null))))
                                , Expression.Call(memberExpression, containsMethodInfo, constant));
                    else
                        result = Expression.Equal(memberExpression, constant);
                    break;
                case @"NotContains":
                    // NotContains negates the call alone, without the empty and null checks that
                    // Contains adds.
                    result = Expression.Not(Expression.Call(memberExpression, containsMethodInfo, constant));
                    break;
                default:
                    result = Expression.Equal(memberExpression, constant);
                    break;

            }

            // The lambda reuses the parameter object that memberExpression was built on, so the
            // body binds to it.
            return Expression.Lambda<Func<T, bool>>(result, new[] { parameter });
        }


        #endregion

        #region addGroupBy / DynamicGroupBy

        /// <summary>
        /// Groups the query by the named column; TValue must match the column's type.
        /// </summary>
        public static IQueryable<IGrouping<TValue, TResult>> addGroupBy<TValue, TResult>(this IQueryable<TResult> query, string columnName)
        {
            var provider = query.Provider;

            var type = typeof(TResult);
            var param = Expression.Parameter(type, "m");
            // PropertyOrField accepts a property or a field and throws when columnName names
            // neither.
            var memberExpression = Expression.PropertyOrField(param, columnName);

            Expression<Func<TResult, TValue>> groupByExpression = Expression.Lambda<Func<TResult, TValue>>(memberExpression, param);

            var _paramType = new Type[] { typeof(TResult), typeof(TValue) };
            // The type arguments close Queryable.GroupBy with TResult as the element type and
            // TValue as the key type.
            var _queryExpression = Expression.Call(typeof(Queryable), "GroupBy", _paramType, query.Expression, groupByExpression);

            // The provider's CreateQuery returns a query of groups, each holding the rows that
            // share one key value.
            return provider.CreateQuery<IGrouping<TValue, TResult>>(_queryExpression);
        }
        /// <summary>
        /// Builds only the key selector m =&gt; m.column as Func&lt;T, TColumn&gt;;
        /// Expression.Lambda accepts the body only if the property's type matches TColumn.
        /// </summary>
        public static Expression DynamicGroupBy<T, TColumn>(IQueryable<T> source, string column)
        {
            PropertyInfo prop = typeof(T).GetProperty(column);
            var paramExp = Expression.Parameter(typeof(T), "m");
            var memberExpression = Expression.Property(paramExp, prop);

            Expression<Func<T, TColumn>> el = Expression.Lambda<Func<T, TColumn>>(memberExpression, paramExp);
            return el;

        }
        #endregion
    }

}
#endregion
