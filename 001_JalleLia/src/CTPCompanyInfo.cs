/*
 * Holds one company code together with a list of customer codes.
 */
using System.Collections.Generic;

namespace JalleLia
{
    class CTPCompanyInfo
    {
        public string CompanyCode { get; set; }
        public List<string> CustomerCodes { get; set; }
    }
}
