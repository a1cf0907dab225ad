/*
 * Holds the process-wide default server address for the parameterless GalroLioClient constructor,
 * read once from GALROLIO_ENDPOINT or else a local address.
 */
using System;

namespace GalroLio.Client {
    public static class GalroLioModule {
        private static string _endPoint = WithSlash(Environment.GetEnvironmentVariable("GALROLIO_ENDPOINT") ?? "http://127.0.0.1:5080/");

        // 服务器地址（以“/”结尾）：环境变量 GALROLIO_ENDPOINT，默认本机
        public static string GalroLioEndPoint {
            get => _endPoint;
            set => _endPoint = WithSlash(value);
        }

        internal static string WithSlash(string url) => url.EndsWith("/") ? url : url + "/";
    }
}
