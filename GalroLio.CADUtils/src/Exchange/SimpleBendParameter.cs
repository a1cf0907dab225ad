/*
 * Exchange parameter for the LGZWB command, wrapping the SimpleBendTableData it draws from and
 * carrying errors back.
 */
namespace GalroLio.CADUtils.Exchange
{
    // 简易折弯图参数（命令 LGZWB）
    public class SimpleBendParameter : Parameter
    {
        public SimpleBendParameter()
        {
        }

        public SimpleBendParameter(SimpleBendTableData data)
        {
            Data = data;
        }

        public SimpleBendTableData Data { get; set; }
    }
}
