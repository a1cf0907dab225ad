/*
 * Streams an HTTP GET response body into a file on disk, wrapping the response stream so download
 * progress can be reported. The request is sent with ResponseHeadersRead, so the call returns once
 * headers arrive and the body is read in chunks instead of being buffered in memory. A non-success
 * status throws before any folder or file is touched. The target folder is created if needed, and
 * the body is copied in chunks of bufferSize bytes with the cancellation token passed to both the
 * send and the copy.
 */
using GalroLio.Client.Models;
using Flurl.Http;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GalroLio.Client {
    public static class FlurlDownloadExtensions {
        /// <summary>
        /// 请求文件，支持进度回调、取消、分块流式下载
        /// </summary>
        /// <param name="request">IFlurlRequest</param>
        /// <param name="folderPath">文件夹路径</param>
        /// <param name="fileName">文件名</param>
        /// <param name="progress">进度回调（可以报告）</param>
        /// <param name="bufferSize">缓冲区大小（字节）</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns></returns>
        public static async Task DownloadFileWithProgressAsync(
            this IFlurlRequest request,
            string folderPath,
            string fileName,
            IProgress<DownloadProgress> progress = null,
            int bufferSize = 81920,
            CancellationToken cancellationToken = default) {

            // IMPORTANT: tell Flurl to not buffer response & request the response headers only.
            using(var resp = await request.SendAsync(HttpMethod.Get,
                                                     completionOption: HttpCompletionOption.ResponseHeadersRead,
                                                     cancellationToken: cancellationToken)
                                          .ConfigureAwait(false)) {
                // Ensure success
                resp.ResponseMessage.EnsureSuccessStatusCode();

                // Ensure directory exists
                Directory.CreateDirectory(folderPath);
                // FileMode.Create below truncates an existing file of this name, so a repeated
                // download replaces it instead of appending.
                var filePath = Path.Combine(folderPath, fileName);

                // get stream from server
                var remoteStream = await resp.GetStreamAsync().ConfigureAwait(false);
                // ContentLength is null when the server sends no Content-Length header, and that
                // null is passed on unchanged as the total size. FileShare.None keeps other
                // handles off the file until the copy ends.
                using(var httpStream = new ProgressStream(remoteStream, resp.ResponseMessage.Content.Headers.ContentLength, progress))
                using(var fileStream = new FileStream(
                    filePath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize,
                    useAsync: true)) {
                    // Copy with progress, buffered, and supports cancellation.
                    await httpStream.CopyToAsync(fileStream, bufferSize, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
