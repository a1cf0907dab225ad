/*
 * Exchange parameter carrying a list of input file paths.
 */
using System.Collections.Generic;

namespace GalroLio.CADUtils.Exchange
{
    // DWG合并参数
    public class DwgMergeParameter : Parameter
    {
        public List<string> InputFiles { get; set; }
    }
}
