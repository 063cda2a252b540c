/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace TAX.HTKK.Utilities.Entity
{
    public  class TheadInfo
    {
        
    }
}
