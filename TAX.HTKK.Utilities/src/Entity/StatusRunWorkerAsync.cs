/*
 * Four states numbered 1 to 4, so the default value 0 matches none.
 */
namespace TAX.HTKK.Utilities.Entity
{
    public enum StatusRunWorkerAsync
    {
        CHO_XU_LY = 1,
        DANG_XU_LY = 2,
        CHUA_XU_LY = 3,
        XU_LY_HOAN_TAT = 4
    }
}
