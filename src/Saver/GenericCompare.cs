/*
 * Wraps a comparison delegate so that nulls sort before non-null values and any exception thrown
 * by the delegate counts as equal. The single-type subclass exposes the same Compare method as an
 * IComparer<T> for sorting.
 */
using System;
using System.Collections.Generic;

namespace Saver
{
    public class GenericCompare<T1, T2>
    {
        private Func<T1, T2, int> ComparerFunction { get; set; }

        private GenericCompare()
            : this(null)
        {

        }
        public GenericCompare(Func<T1, T2, int> comparerFunction)
        {
            this.ComparerFunction = comparerFunction;
            if (this.ComparerFunction == null)
            {
                throw new ArgumentException("ComparerFunction not set for GenericCompare<T>.");
            }
        }

        /// <summary>
        /// If both are null the result is 0, if only y is null it is 1, and if only x is null it is
        /// -1. For non-nullable value types the null test is never true.
        /// </summary>
        public int Compare(T1 x, T2 y)
        {
            if (x == null || y == null)
            {
                if (y == null && x == null) { return 0; }
                if (y == null) { return 1; }
                if (x == null) { return -1; }
            }

            try
            {
                return ComparerFunction(x, y);
            }
            catch (Exception)
            {

            }
            return 0;
        }
    }

    public class GenericCompare<T>
        : GenericCompare<T, T>
        , IComparer<T>
    {
        private GenericCompare()
            : base(null)
        {

        }
        public GenericCompare(Func<T, T, int> comparerFunction)
            : base(comparerFunction)
        {

        }
    }
}
