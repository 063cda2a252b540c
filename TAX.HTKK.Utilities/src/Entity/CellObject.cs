/*
 * Carries a string and a double with integer column and row positions.
 */
using System;

namespace TAX.HTKK.Utilities.Entity
{
    public struct CellObject
    {
        public String Value;
        public double DoubleValue;
        public Int32 CellCol;
        public Int32 CellRow;
    }
}
