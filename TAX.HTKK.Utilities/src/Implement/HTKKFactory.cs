/*
 * Hands out one shared instance per implementation class, created on the first call to its getter
 * and returned on every later call; no locking is done around the creation.
 */
namespace TAX.HTKK.Utilities.Implement
{
    public class HTKKFactory
    {
        static HTKKHeaderImpl _HTKKHeaderImpl;
        static HTKKToKhaiImpl _HTKKToKhaiImpl;
        static HTKKSheetImpl _HTKKSheetImpl;
        static HTKKTraCuuImpl _HTKKTraCuuImpl;

        public static HTKKHeaderImpl GetInstanceHTKKHeader()
        {
            return _HTKKHeaderImpl ?? (_HTKKHeaderImpl = new HTKKHeaderImpl());
        }

        public static HTKKToKhaiImpl GetInstanceHTKKToKhai()
        {
            return _HTKKToKhaiImpl ?? (_HTKKToKhaiImpl = new HTKKToKhaiImpl());
        }

        public static HTKKSheetImpl GetInstanceHTKKSheet()
        {
            return _HTKKSheetImpl ?? (_HTKKSheetImpl = new HTKKSheetImpl());
        }

        public static HTKKTraCuuImpl GetInstanceHTKKTraCuu()
        {
            return _HTKKTraCuuImpl ?? (_HTKKTraCuuImpl = new HTKKTraCuuImpl());
        }
    }
}
