/*
 * Runs one filter, sort and page request over four people, printing the match count and then the
 * requested page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicLambda;

var people = new List<Person>
{
    new Person { Name = "Anna", Age = 30 },
    new Person { Name = "Bob", Age = 20 },
    new Person { Name = "Alex", Age = 40 },
    new Person { Name = "Cara", Age = 25 },
}.AsQueryable();

// Age over 21 keeps Anna, Alex and Cara, so the count is 3; sorted by age descending, page 1 of
// size 2 prints Alex 40 then Anna 30.
var request = new QueryContext
{
    Criteria = new List<CriteriaContext> { new CriteriaContext("Age", OperatorType.GreaterThan, "21") },
    Sorting = new List<SortingContext> { new SortingContext("Age", SortType.Descending) },
    Paging = new PagingContext(2, 1),
};

var helper = new QueryContextHelper();
Console.WriteLine($"Count: {helper.GetCount(request.Criteria, people)}");
foreach (var person in helper.GetData(request, people))
    Console.WriteLine($"{person.Name} {person.Age}");

public class Person
{
    public string Name { get; set; }
    public int Age { get; set; }
}
