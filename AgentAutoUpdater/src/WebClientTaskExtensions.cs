/*
 * Wraps WebClient's event-based DownloadFileAsync in a Task that completes with the file name, is
 * cancelled, or faults with the download error. The TaskCompletionSource travels as the user
 * state, so the completion handler can find it.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace Agent.AutoUpdater
{
    public static class WebClientTaskExtensions
    {
        public static Task<string> DownloadFileTaskAsync(this WebClient client, Uri address, string fileName,
            Action<DownloadProgressChangedEventArgs> downloadProgressHandler = null)
        {
            DownloadProgressChangedEventHandler progressHandler = null;
            progressHandler = (sender, args) => downloadProgressHandler?.Invoke(args);

            // Declared before it is assigned so the lambda can unsubscribe itself through the
            // captured variable.
            AsyncCompletedEventHandler handler = null;
            handler = (sender, args) =>
            {
                var tcs = (TaskCompletionSource<string>)args.UserState;
                if (args.Cancelled)
                {
                    tcs.SetCanceled();
                }
                else if (args.Error != null)
                {
                    tcs.SetException(args.Error);
                }
                else
                {
                    tcs.SetResult(fileName);
                }

                // If the client is used again, handlers left attached would run for that later
                // download as well, and completing its source twice throws.
                client.DownloadFileCompleted -= handler;
                client.DownloadProgressChanged -= progressHandler;
            };
            client.DownloadFileCompleted += handler;
            client.DownloadProgressChanged += progressHandler;

            var completionSource = new TaskCompletionSource<string>();
            try
            {
                client.DownloadFileAsync(address, fileName, completionSource);
            }
            catch
            {
                // A download that never starts never completes, so its handlers go now.
                client.DownloadFileCompleted -= handler;
                client.DownloadProgressChanged -= progressHandler;
                throw;
            }
            return completionSource.Task;
        }
    }
}
