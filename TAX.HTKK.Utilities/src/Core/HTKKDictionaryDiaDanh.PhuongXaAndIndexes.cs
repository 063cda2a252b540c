using System.Collections.Generic;
using System.Linq;

namespace TAX.HTKK.Utilities.Core
{
    public partial class HTKKDictionaryDiaDanh
    {
        /// <summary>
        /// For each province code, the codes of its districts joined by "###", taken from
        /// dicQuanHuyen, whose keys begin with the province code.
        /// </summary>
        private void CreateQuanHuyenByTinhTP()
        {
            foreach (string maTinh in dicTinhTP.Keys)
            {
                List<string> maHuyens = dicQuanHuyen.Keys.Where(k => k.StartsWith(maTinh)).ToList();
                if (maHuyens.Count > 0)
                    dicQuanHuyenByTinhTP.Add(maTinh, string.Join("###", maHuyens));
            }
        }

        /// <summary>
        /// For each district code, the codes of its wards joined by "###". Only the catch-all
        /// district "99999" has a ward here.
        /// </summary>
        private void CreatePhuongXaByQuanHuyen()
        {
            dicPhuongXaByQuanHuyen.Add("99999", "9999999");
        }

        /// <summary>
        /// Ward codes begin with their district's five-digit code. Only the catch-all ward of the
        /// catch-all district is held; no other ward list ships with the program.
        /// </summary>
        private void CreatePhuongXa()
        {
            dicPhuongXa.Add("9999999", "Khác");
        }
    }
}
