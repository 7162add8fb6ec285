/*
 * Downloads a file over HTTP to disk with resume and retries, and reports progress, retries and
 * completion through events. The public DownloadFile finds the total size, using a HEAD request
 * when none is given. It then calls the private DownloadFile up to TryCount times, each time
 * passing the existing file's length as the resume offset. The private method requests a byte
 * range, appends to or recreates the file, and checks the final length. Errors are stored in the
 * shared completedArgs rather than thrown, one changeArgs object is reused for every progress
 * event, and CancelDownload sets flags on both that the copy loop and the retry loop check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;

namespace Cloud.Helper
{
    /// <summary>
    /// http下载类
    /// </summary>
    public class HttpDownloader
    {
        /// <summary>
        /// 下载进度发生改变触发事件
        /// </summary>
        public event DownloadProgressChangedEventHandler OnDownloadProgressChanged;

        /// <summary>
        /// 下载完成时触发的事件
        /// </summary>
        public event DownloadCompletedEventHandler OnDownloadCompleted;

        /// <summary>
        /// 重新下载时触发的事件
        /// </summary>
        public event ReDownloadEventHandler OnReDownload;

        // 定义进度
        /// <summary>
        /// 下载进度发生改变时响应事件参数
        /// </summary>
        private DownloadProgressChangedEventArgs changeArgs;
        /// <summary>
        /// 下载完成时响应事件参数
        /// </summary>
        private DownloadCompletedEventArgs completedArgs;

        /// <summary>
        /// Holds buffer size, attempt count and sleep time; the buffer is reallocated at the next
        /// read if BufferSize changes.
        /// </summary>
        private DownloadSetting downloadSetting;
        private byte[] buffer = null;
        /// <summary>
        /// A null setting is ignored. The buffer is not resized here but at the next read in
        /// DownloadFile.
        /// </summary>
        public void SetDownloadSetting(DownloadSetting dwSetting)
        {
            if (dwSetting != null)
            {
                downloadSetting = dwSetting;
            }
        }
        /// <summary>
        /// 初始化HttpDownloader对象
        /// </summary>
        /// <param name="dwSetting">下载配置</param>
        public HttpDownloader(DownloadSetting dwSetting = null)
        {
            completedArgs = new DownloadCompletedEventArgs();
            changeArgs = new DownloadProgressChangedEventArgs();
            // A null setting falls back to 512 KiB buffers, 5 attempts and 5 s between them.
            if (dwSetting == null)
            {
                dwSetting = new DownloadSetting();
            }
            downloadSetting = dwSetting;
            buffer = new byte[downloadSetting.BufferSize];
        }
        /// <summary>
        /// 析构函数，释放下载实例对象资源
        /// </summary>
        ~HttpDownloader()
        {
            // Only drops the references to the buffer, the settings and the event arguments.
            buffer = null;
            downloadSetting = null;
            completedArgs.Error = null;
            completedArgs = null;
            changeArgs = null;
        }
        /// <summary>
        /// 触发下载进度改变事件
        /// </summary>
        /// <param name="args">具体事件参数</param>
        private void DoProcessChangedEvent(DownloadProgressChangedEventArgs args)
        {
            if (OnDownloadProgressChanged != null)
            {
                OnDownloadProgressChanged(this, args);
            }
        }
        /// <summary>
        /// 触发下载完成事件
        /// </summary>
        /// <param name="args">具体事件参数</param>
        private void DoCompletedEvent(DownloadCompletedEventArgs args)
        {
            if (OnDownloadCompleted != null)
            {
                OnDownloadCompleted(this, args);
            }
        }
        /// <summary>
        /// 触发重新下载事件
        /// </summary>
        /// <param name="args">具体事件参数</param>
        private void DoReDownloadEvent(DownloadCompletedEventArgs args)
        {
            if (OnReDownload != null)
            {
                OnReDownload(this, args);
            }
        }
        /// <summary>
        /// 重新开始下载时，初始化参数
        /// </summary>
        private void ArgsInit()
        {
            // Clears the cancel flags and the last error; TryCount and the sizes are kept.
            changeArgs.Cancel = false;
            completedArgs.Cancelled = false;
            completedArgs.Error = null;
        }

        /// <summary>
        /// HTTP方式获取远程服务器上文件大小以便确定分块
        /// </summary>
        /// <param name="url">文件URL.</param>
        /// <returns>返回>0表示成功,=0异常</returns>
        public long GetTotalLength(string url)
        {
            // Sends a HEAD request with a 5 s timeout and returns ContentLength only for status
            // 200, otherwise 0. ContentLength is -1 when the server sends no length, and a
            // WebException propagates to the caller.
            long length = 0;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Method = "HEAD";
                request.Timeout = 5000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    length = response.ContentLength;
                }
                response.Close();
                return length;
            }
            catch (WebException)
            {
                length = 0;
                throw;
            }
        }

        /// <summary>
        /// HTTP方式下载文件
        /// </summary>
        /// <param name="url">文件URL</param>
        /// <param name="savePath">存储文件绝对路径</param>
        /// <param name="startPosition">开始断点下载</param>
        /// <param name="totalSize">文件总大小</param>
        /// <returns>成功true，否则false</returns>
        private bool DownloadFile(string url, string savePath, long startPosition, long totalSize)
        {
            // 初始化
            long currentOffset = 0;
            // startPosition is the length of the file already on disk; a nonzero value means a
            // resume.
            if (startPosition != 0)
            {
                currentOffset = startPosition;
            }

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            FileStream fileStream = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                // 20 s applies both to getting the response and to each stream read or write.
                request.ReadWriteTimeout = request.Timeout = 20 * 1000;
                // A file already as long as totalSize counts as finished, and no request is sent.
                if (currentOffset != 0 && currentOffset == totalSize)
                {
                    changeArgs.CurrentSize = changeArgs.TotalSize = totalSize;
                    return true;
                }
                if (currentOffset != 0)
                {
                    try
                    {
                        // Requests the bytes from the offset to the end. If adding the range
                        // throws, the download restarts at 0.
                        request.AddRange("bytes", currentOffset, totalSize);
                    }
                    catch (Exception)
                    {
                        currentOffset = 0;
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
                // A server that ignores the range sends the whole body, which then replaces the
                // partial file instead of being appended to it.
                if (!(response.StatusCode == HttpStatusCode.PartialContent && response.ContentLength != totalSize))
                {
                    currentOffset = 0;
                }
                using (Stream stream = response.GetResponseStream())
                {
                    changeArgs.TotalSize = totalSize;
                    using (fileStream = new FileStream(savePath, currentOffset == 0 ? FileMode.Create : FileMode.Append, FileAccess.Write))
                    {
                        // Resume only when the server really sent a partial body shorter than the
                        // whole file; otherwise the offset is 0, the file was opened anew and
                        // counting starts from the beginning.
                        if (currentOffset != 0 && (response.StatusCode == HttpStatusCode.PartialContent && response.ContentLength != totalSize))
                        {
                            fileStream.Seek(startPosition, SeekOrigin.Begin);
                        }
                        else
                        {
                            currentOffset = 0;
                        }
                        // Reallocates when SetDownloadSetting has changed BufferSize since the
                        // buffer was made.
                        if (buffer.Length != downloadSetting.BufferSize)
                        {
                            buffer = new byte[downloadSetting.BufferSize];
                        }
                        // Read returns 0 only at the end of the stream, which ends the loop.
                        int length = stream.Read(buffer, 0, buffer.Length);
                        while (length != 0)
                        {
                            fileStream.Write(buffer, 0, length);
                            currentOffset += length;
                                changeArgs.CurrentSize = currentOffset;
                                // Progress fires after every chunk is written. A handler may call
                                // CancelDownload, which is checked right after.
                                DoProcessChangedEvent(changeArgs);
                                // A cancel returns false with Error unset; the caller sees
                                // Cancelled and stops retrying.
                                if (changeArgs.Cancel)
                                {
                                    return false;
                                }
                            if (buffer.Length != downloadSetting.BufferSize)
                            {
                                buffer = new byte[downloadSetting.BufferSize];
                            }
                            length = stream.Read(buffer, 0, buffer.Length);
                        }
                            // Reports the full size once the copy is done.
                            changeArgs.CurrentSize = changeArgs.TotalSize;
                            DoProcessChangedEvent(changeArgs);
                        // Flush(true) writes through to disk before the length check below reads
                        // the file size.
                        fileStream.Flush(true);                        
                    }
                    long localFileLength = 0;
                    try
                    {
                        localFileLength = (new FileInfo(savePath)).Length;
                    }
                    catch (Exception)
                    {
                        // If the file cannot be inspected, the bytes counted so far are used as
                        // its length.
                        localFileLength = changeArgs.CurrentSize;
                    }
                    // Example: totalSize 1048576 with 1040000 bytes on disk records an error,
                    // which makes the caller retry from 1040000. A size the server did not give
                    // (0 or -1) is not checked.
                    if (totalSize > 0 && totalSize != localFileLength)
                    {
                        completedArgs.Error = new Exception(string.Format("远程文件字节:[{0}]与本地文件字节:[{1}]不一致", totalSize, localFileLength));
                    }
                }
            }
            catch (IOException ex)
            {
                completedArgs.Error = ex;
            }
            catch (WebException ex)
            {
                completedArgs.Error = ex;
            }
            catch (Exception ex)
            {
                completedArgs.Error = ex;
            }
            finally
            {
                // Also runs after a cancel return, so the response and the file are closed on
                // every path.
                if (response != null) { response.Close(); }
                if (fileStream != null)
                {
                    fileStream.Dispose();
                    fileStream.Close();
                    fileStream = null;
                }
            }
            // Errors are kept in completedArgs rather than thrown, so the public overload can retry
            // and read the last failure from the completion event.
            return (completedArgs.Error == null);
        }

        /// <summary>
        /// HTTP文件下载
        /// </summary>
        /// <param name="url">文件URL</param>
        /// <param name="saveFolderPath">存储文件夹</param>
        /// <param name="saveFileName">文件名</param>
        /// <param name="totalSize">文件总大小</param>
        /// <returns>成功true，否则false</returns>
        public bool DownloadFile(string url,  string saveFolderPath, string saveFileName, long? totalSize)
        {
            // ArgsInit clears any earlier cancel, so only a cancel made during this call takes
            // effect.
            ArgsInit();
            bool flag = false;
            try
            {
                if (!Directory.Exists(saveFolderPath))
                {
                    Directory.CreateDirectory(saveFolderPath);
                }
            }
            catch (Exception ex)
            {
                completedArgs.Error = ex;
                DoCompletedEvent(completedArgs);
                return flag;
            }
            // A missing or zero size is fetched with HEAD; if the server does not return 200, the
            // size stays 0 and the download is not checked against it.
            if (!totalSize.HasValue || totalSize == 0)
            {
                try
                {
                    totalSize = GetTotalLength(url);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("获取远程服务器字节数失败 {0}", ex.Message);
                    completedArgs.Error = ex;
                    DoCompletedEvent(completedArgs);
                    return flag;
                }
            }

            string savePath = Path.Combine(saveFolderPath, saveFileName);

            long currentLength = 0;
            // Example: with TryCount 5 there are attempts 1 to 5. After each failed attempt except
            // the last, the args' TryCount becomes the next attempt number, OnReDownload fires,
            // and the thread sleeps SleepTime before ArgsInit clears the error. The last attempt's
            // error stays for the completion event.
            for (int i = 1; i <= downloadSetting.TryCount; i++)
            {
                // Each attempt resumes from the file's current length; a file that cannot be
                // inspected restarts at 0.
                if (File.Exists(savePath))
                {
                    try
                    {
                        currentLength = (new FileInfo(savePath)).Length;
                    }
                    catch
                    {
                        currentLength = 0;
                    }
                }

                flag = DownloadFile(url, savePath, currentLength, totalSize.Value);

                if (flag || completedArgs.Cancelled)
                {
                    break;
                }
                else if (i != downloadSetting.TryCount)
                {             
                    completedArgs.TryCount = i + 1;
                    DoReDownloadEvent(completedArgs);
                    Thread.Sleep(downloadSetting.SleepTime);
                    // A cancel made during the sleep stops further attempts.
                    if (completedArgs.Cancelled)
                    {
                        break;
                    }
                    else
                    {
                        ArgsInit();     
                    }                  
                }
                if (completedArgs.Cancelled)
                {
                    break;
                }
            }
            // The completion event fires once per call and carries the last error or the Cancelled
            // flag.
            DoCompletedEvent(completedArgs);
            return flag;
        }
        /// <summary>
        /// 取消下载文件
        /// </summary>
        public void CancelDownload()
        {
            // Cancel stops the copy loop after its current chunk, and Cancelled stops the retry
            // loop.
            changeArgs.Cancel = true;
            completedArgs.Cancelled = true;
        }

        /// <summary>
        /// 下载完成时的响应事件类
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">响应事件参数</param>
        public delegate void DownloadCompletedEventHandler(object sender, DownloadCompletedEventArgs e);
        /// <summary>
        /// 下载进度发生变化的响应事件类
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">响应事件参数</param>
        public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);
        /// <summary>
        /// 下载失败时重新下载的响应事件类
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        /// <param name="e">相应事件参数</param>
        public delegate void ReDownloadEventHandler(object sender, DownloadCompletedEventArgs e);
    }
    /// <summary>
    /// 用于下载进度参数事件
    /// </summary>
    public class DownloadProgressChangedEventArgs
    {
        /// <summary>
        /// 完成进度2位小数点
        /// </summary>
        public double ProgressPercentage = 0;
        /// <summary>
        /// 当前已下载文件字节数
        /// </summary>
        private long currentSize = 0;
        /// <summary>
        /// 文件总字节数
        /// </summary>
        public long TotalSize = 0;
        /// <summary>
        /// 取消下载
        /// </summary>
        public bool Cancel = false;
        public DownloadProgressChangedEventArgs()
        {
            ProgressPercentage = 0.0;
            Cancel = false;
        }
        /// <summary>
        /// 当前已下载文件字节数
        /// </summary>
        public long CurrentSize
        {
            set
            {
                currentSize = value;
                // The percentage is recomputed on every set, so TotalSize must be set first:
                // 524288 of 1048576 gives 50. With TotalSize 0 the double division gives infinity
                // or NaN and does not throw.
                ProgressPercentage = Math.Round((CurrentSize * 1.0 / TotalSize * 100.0), 2);                                
            }
            get
            {                
                return currentSize;
            }
        }
    }
    /// <summary>
    /// 下载完成比较参数的事件
    /// </summary>
    public class DownloadCompletedEventArgs
    {
        /// <summary>
        /// 下载完成异常时的异常类型
        /// </summary>
        public Exception Error = null;
        /// <summary>
        /// 重新下载是第几次
        /// </summary>
        public int TryCount = 0;
        /// <summary>
        /// 取消下载文件
        /// </summary>
        public bool Cancelled = false;
        public DownloadCompletedEventArgs()
        {
            Cancelled = false;
            Error = null;
        }
    }
    /// <summary>
    /// Download tuning: bytes per read, number of attempts, and milliseconds to wait between
    /// attempts.
    /// </summary>
    public class DownloadSetting
    {
        /// <summary>
        /// 每次读取文件缓存大小
        /// </summary>
        public int BufferSize;
        /// <summary>
        /// 下载最大尝试次数
        /// </summary>
        public int TryCount;
        /// <summary>
        /// 下载异常后的休眠时间
        /// </summary>
        public int SleepTime;
        public DownloadSetting()
        {
            BufferSize = 1024 * 512;
            TryCount = 5;
            SleepTime = 1000 * 5;
        }
        public DownloadSetting(int bufferSize, int tryCount, int sleepTime)
        {
            BufferSize = bufferSize;
            TryCount = tryCount;
            SleepTime = sleepTime;
        }
    }
}
