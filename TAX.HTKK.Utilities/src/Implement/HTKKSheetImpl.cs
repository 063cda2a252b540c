/*
 * Adds no members, so all its behavior comes from HTKKBase<HTKKSheetInfo>.
 */
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Utilities.Implement
{
    public class HTKKSheetImpl : HTKKBase<HTKKSheetInfo>
    {
        
    }
}
