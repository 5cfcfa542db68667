/*
 * Holds an element sequence plus Page, Rows and Total integers, with no logic of its own.
 */
using System.Collections.Generic;

namespace DynamicLambda
{
    public class ListDataType<T>
    {
        public IEnumerable<T> List { get; set; }
        public int Page { get; set; }
        public int Rows { get; set; }
        public int Total { get; set; }
    }
}
