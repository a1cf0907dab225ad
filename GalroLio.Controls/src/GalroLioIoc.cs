using CommunityToolkit.Mvvm.DependencyInjection;

namespace GalroLio.Controls
{
    /// <summary>
    /// 服务容器，即 CommunityToolkit.Mvvm 的 Ioc.Default
    /// </summary>
    public static class GalroLioIoc
    {
        /// <summary>
        /// Returns the shared instance, so services configured on Ioc.Default elsewhere also
        /// resolve here.
        /// </summary>
        public static Ioc Default => Ioc.Default;
    }
}
