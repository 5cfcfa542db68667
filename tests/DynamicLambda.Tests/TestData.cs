/*
 * Supplies the fixed rows the tests filter: six people with a name, an age, a nullable score, a
 * birth date and a rank derived from age. Each call builds a new list, so a test may add rows
 * without affecting others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DynamicLambda.Tests
{
    public class Row
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public int? Score { get; set; }
        public DateTime Born { get; set; }
        /// <summary>
        /// Integer division: ages 30 and 35 both give rank 3.
        /// </summary>
        public Level Rank => new Level(Age / 10);
    }

    // A value type of the calling assembly, parsed by its own TryParse.
    public readonly record struct Level(int Value)
    {
        /// <summary>
        /// Returns int.TryParse's result; on failure the level is still set, holding 0.
        /// </summary>
        public static bool TryParse(string text, out Level level)
        {
            var parsed = int.TryParse(text, out var value);
            level = new Level(value);
            return parsed;
        }
    }

    static class TestData
    {
        public static List<Row> List() => new List<Row>
        {
            new Row { Name = "Anna", Age = 30, Score = 5, Born = new DateTime(1990, 1, 1) },
            new Row { Name = "Bob", Age = 20, Score = null, Born = new DateTime(2000, 5, 5) },
            new Row { Name = "Alex", Age = 40, Score = 7, Born = new DateTime(1980, 3, 3) },
            new Row { Name = "Cara", Age = 25, Score = null, Born = new DateTime(1995, 7, 7) },
            new Row { Name = "Dan", Age = 30, Score = 9, Born = new DateTime(1985, 2, 2) },
            new Row { Name = "Eve", Age = 35, Score = null, Born = new DateTime(1970, 10, 10) },
        };

        public static IQueryable<Row> Rows() => List().AsQueryable();

        public static string[] Names(IEnumerable<Row> rows) => rows.Select(r => r.Name).ToArray();
    }
}
