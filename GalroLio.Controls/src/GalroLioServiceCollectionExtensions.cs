/*
 * Registers the model library services as singletons: one GalroLioClient built on first request
 * with the default endpoint, and one ModelLibraryViewModel created by the container.
 */
using GalroLio.Client;
using GalroLio.Controls.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GalroLio.Controls
{
    /// <summary>
    /// 注册模型库服务
    /// </summary>
    public static class GalroLioServiceCollectionExtensions
    {
        public static IServiceCollection AddGalroLioServices(this IServiceCollection services)
        {
            services.AddSingleton(_ => new GalroLioClient());
            services.AddSingleton<ModelLibraryViewModel>();
            return services;
        }
    }
}
