/*
 * Bundles a name, integer X and Y, and a visibility flag.
 */
using System;

namespace TAX.HTKK.Utilities.Core
{
    public struct ControlProperties
    {
        public String Name;
        public Int32 X;
        public Int32 Y;
        public Boolean Visible;
    }
}
