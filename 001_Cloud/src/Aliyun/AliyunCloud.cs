/*
 * Uploads local files to an Aliyun OSS bucket as resumable multipart uploads, and lists and
 * deletes objects in that bucket. Upload gets or reuses an upload id, then sends 1 MiB parts
 * through the client's asynchronous BeginUploadPart, with at most four parts in flight. It then
 * blocks on a ManualResetEvent until UploadPartCallback has recorded every part's ETag and
 * assembled the object, or until a part has failed. The sending loop, the part callbacks and the
 * network-interrupt handler share _uploadingTaskNumber, _uploadSuccessList and the stop and
 * interrupt flags. On failure or cancel, the upload id and a byte offset are written to a text
 * file under ResumeUpDir, which GetUploadResumeOffset reads back for the next Upload call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System.Threading;
using Newtonsoft.Json;
using System.Xml;

namespace Cloud.Aliyun
{
    /// <summary>
    /// 阿里云实现类
    /// </summary>
    public class AliyunCloud : CloudBase
    {
        /// <summary>
        /// 阿里云参数
        /// </summary>
        private AliyunParam _aliParam;

        /// <summary>
        /// 阿里云实现对象
        /// </summary>
        private OssClient _aliyunClient;

        /// <summary>
        /// 上传成功的分片
        /// </summary>
        private List<int> _uploadSuccessList;

        /// <summary>
        /// 上传中的任务数
        /// </summary>
        private int _uploadingTaskNumber;

        /// <summary>
        /// 总共上传任务数
        /// </summary>
        private const int TotalUploadTaskNumber = 4;
        /// <summary>
        /// 停止
        /// </summary>
        private bool _stopTask;

        /// <summary>
        /// 是否网络中断
        /// </summary>
        private bool _isNetworkInterrupt;

        /// <summary>
        /// 上传ID
        /// </summary>
        private string _uploadId;

        /// <summary>
        /// 取消上传
        /// </summary>
        private bool _cancelUpload;

        /// <summary>
        /// 分片大小（默认1M）
        /// </summary>
        private const int PartSize = 1024 * 1024;

        /// <summary>
        /// 是否上传成功
        /// </summary>
        private bool _isUploadSuccess;

        /// <summary>
        /// Guards the increments and decrements of _uploadingTaskNumber, which change on the
        /// uploading thread, in part callbacks and in the network-interrupt handler.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// 实例化对象
        /// </summary>
        /// <param name="ci">阿里云参数</param>
        /// <param name="loadEnum">加载类型</param>
        public AliyunCloud(CloudInfo ci, Enums.LoadEnum loadEnum)
        {
            // InitConfig throws when ci is null and fills _aliParam from ci.Content, so it must
            // run before _aliParam is read below.
            InitConfig(ci);
            // In the download-configuration mode no OssClient is created, so the OSS calls in this
            // class need the other mode.
            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                InitDownloadSetting();
            }
            else
            {
                _aliyunClient = new OssClient(_aliParam.EndPoint, _aliParam.AccessKeyId, _aliParam.AccessKeySecret);

                // TempOssClient and NetworkInterruptEvent are static on OssClient: the last
                // instance built this way sets TempOssClient, and each such instance adds its own
                // handler to the event.
                OssClient.TempOssClient = _aliyunClient;

                OssClient.NetworkInterruptEvent += GetNetWorkInterruptMsg;
            }
        }
        /// <summary>
        /// 根据参数对象实例化
        /// </summary>
        /// <param name="param">阿里云参数</param>
        /// <param name="loadEnum">加载类型</param>
        public AliyunCloud(CloudParamBase param, Enums.LoadEnum loadEnum)
        {
            // Unlike the other constructor, this path takes the parameters as given and calls
            // neither InitConfig nor base.InitConfig.
            _aliParam = param as AliyunParam;
            CloudCode = CloudConstcs.ALI_CODE;
            CloudName = CloudConstcs.ALI_NAME;
            // A param that is not an AliyunParam leaves _aliParam null, so this line throws a
            // NullReferenceException.
            IsAutoDelete = _aliParam.IsAutoDelete;

            if (loadEnum == Enums.LoadEnum.LoadDwConfig)
            {
                InitDownloadSetting();
            }
            else
            {
                _aliyunClient = new OssClient(_aliParam.EndPoint, _aliParam.AccessKeyId, _aliParam.AccessKeySecret);

                OssClient.TempOssClient = _aliyunClient;

                OssClient.NetworkInterruptEvent += GetNetWorkInterruptMsg;
            }

        }
        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="param">阿里云参数</param>
        /// <returns>是否成功</returns>
        protected override void InitConfig(CloudInfo param)
        {
            if (param == null)
            {
                throw new Exception("阿里云初始化失败！\n原因：初始化参数为空。");
            }

            // Content is turned into a string and parsed as JSON, and every field read later
            // (EndPoint, the access key pair, BucketName, IsAutoDelete) comes from it.
            _aliParam = JsonConvert.DeserializeObject<AliyunParam>(param.Content.ToString());
            CloudCode = CloudConstcs.ALI_CODE;
            CloudName = CloudConstcs.ALI_NAME;
            IsAutoDelete = _aliParam.IsAutoDelete;
            base.InitConfig(param);
        }
        /// <summary>
        /// 上传文件
        /// 上传1：localFilePath 本地绝对物理路径
        /// 上传2：localFilePath 网络地址
        /// </summary>
        /// <param name="serverFileName">服务器文件名</param>
        /// <param name="localFilePath">本地文件路径</param>
        /// <param name="resumeUpInfo">断点续传信息</param>
        /// <returns>上传是否成功</returns>
        public override bool Upload(string serverFileName, string localFilePath, ResumeInfo resumeUpInfo)
        {
            // Retry budget for initiating the upload, reset again for the part loop: 10 retries
            // after the first try, 5 s apart, so at most 11 attempts.
            int autoUploadNum = 10;

            // The state of one upload starts anew, so one client can upload several files.
            _cancelUpload = false;
            _isUploadSuccess = false;
            _isNetworkInterrupt = false;
            _uploadSuccessList = null;
            // A resume passes the previous upload id in LastInfo. Its LastOffset is not read here,
            // because the server's part list decides where sending restarts.
            _uploadId = resumeUpInfo != null ? resumeUpInfo.LastInfo as string : null;

            // Loops until an id exists. Each failure spends one retry, and when none are left the
            // failure event fires and Upload returns false.
            while (string.IsNullOrEmpty(_uploadId))
            {
                try
                {
                    _uploadId = InitiateMultipartUpload(_aliParam.BucketName, serverFileName);
                }
                catch (Exception ex)
                {
                    if (autoUploadNum > 0)
                    {
                        if (OnAutoReUpload != null) OnAutoReUpload.Invoke(string.Format("网络初始化失败！正在尝试恢复。剩余{0}次机会", autoUploadNum));
                        Thread.Sleep(1000 * 5);
                        autoUploadNum--;
                    }
                    else
                    {
                        if (OnUploadFailure != null) OnUploadFailure.Invoke("上传初始化失败！" + ex.Message);
                        return false;
                    }
                }
            }

            autoUploadNum = 10;//重传次数归为10

            // FileInfo.Length throws for a missing file, and this happens outside the try below,
            // so the exception reaches the caller.
            FileInfo fi = new FileInfo(localFilePath);
            long fileSize = fi.Length;

            // Example: 2621440 bytes gives 2 whole parts plus a 524288-byte remainder, so
            // partCount is 3; exactly 2097152 bytes gives 2.
            long partCount = fileSize / PartSize;
            // An empty file is one empty part, so a callback comes and assembles it.
            if ((fileSize % PartSize) != 0 || fileSize == 0)
            {
                partCount++;
            }

            // One context is shared by every part's callback. SyncLock guards its PartETags and
            // CompletedParts, and WaitEvent releases the WaitOne after the loop.
            UploadPartContext uploadPartCtx = new UploadPartContext
            {
                BucketName = _aliParam.BucketName,
                ObjectName = serverFileName,
                UploadId = _uploadId,
                TotalParts = partCount,
                CompletedParts = 0,
                SyncLock = new Object(),
                PartETags = new List<PartETag>(),
                WaitEvent = new ManualResetEvent(false)
            };

            if (resumeUpInfo != null)
            {
                // Fills the context with the parts already on the server and sets
                // _uploadSuccessList, so the loop starts at the first missing part instead of part
                // 1.
                GetListParts(serverFileName, uploadPartCtx);
            }

            // FindMinUploadFailPart returns a 0-based index while part numbers are 1-based; with
            // no list it returns 0.
            int startIndex = FindMinUploadFailPart(_uploadSuccessList);
            try
            {
                // Each iteration sends part i+1, unless a cancel returns early or an interrupt
                // makes the loop restart from the lowest missing part.
                for (int i = startIndex; i < partCount; i++)
                {
                    if (!_cancelUpload)
                    {
                        if (_isNetworkInterrupt)
                        {
                            // Jumping back means later parts that already succeeded are sent
                            // again; the callback drops those duplicates by part number.
                            i = FindMinUploadFailPart(_uploadSuccessList);
                        }

                        //打开文件                        
                        FileStream uploadPartFile = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                        //定位文件位置
                        long position = PartSize * i;
                        // Example: i = 2 seeks to byte 2097152, the start of part 3.
                        uploadPartFile.Seek(position, SeekOrigin.Begin);
                        // The last part takes only the remaining bytes: a 2621440-byte file gives
                        // 524288 for i = 2, and an empty file gives 0.
                        long restSize = PartSize < (fileSize - position) ? PartSize : (fileSize - position);
                        // Each part gets its own FileStream, which is closed by the part's
                        // callback or by the stop branch below.
                        UploadPartRequest uploadPartRequest = new UploadPartRequest(_aliParam.BucketName, serverFileName, _uploadId)
                            {
                                InputStream = uploadPartFile,
                                PartSize = restSize,
                                PartNumber = (i + 1)
                            };

                        lock (_lock)
                        {
                            _uploadingTaskNumber++;
                        }

                        // The slot is counted before this wait, so it waits while more than
                        // TotalUploadTaskNumber (4) parts, this one included, are counted.
                        // Callbacks and the interrupt handler each free one slot.
                        while (_uploadingTaskNumber > TotalUploadTaskNumber)
                        {
                            Thread.Sleep(3);
                        }

                        // _stopTask is set by GetNetWorkInterruptMsg when the client reports an
                        // interruption.
                        if (_stopTask)
                        {
                            // Waits until only the current slot remains, then resets the count, so
                            // the pending stream for this index is closed without being sent.
                            uploadPartFile.Close();
                            while (_uploadingTaskNumber > 1)
                            {
                                Thread.Sleep(3);
                            }
                            _uploadingTaskNumber = 0;
                            
                            // Each interrupt spends one of the 10 retries and sleeps 5 s before
                            // the loop continues.
                            if (autoUploadNum > 0)
                            {
                                if (OnAutoReUpload != null) OnAutoReUpload.Invoke(string.Format("正在重新上传第{0}个块，剩余{1}次重传机会", (i + 1), autoUploadNum));
                                autoUploadNum--;
                                Thread.Sleep(1000 * 5);//5s重传一次
                            }
                            else
                            {
                                // When retries run out, the server-side upload is aborted and
                                // _uploadId cleared, so no resume point is left to save.
                                DeleteTempUploadFile(serverFileName, _uploadId);
                                if (OnUploadFailure != null) OnUploadFailure.Invoke("分片上传失败！");
                                if (uploadPartCtx.CompletedParts > 0 && !string.IsNullOrEmpty(_uploadId))
                                {
                                    SaveUploadIdAndRate(_uploadId, uploadPartCtx.CompletedParts * PartSize, serverFileName);
                                }
                                return false;
                            }

                            // Clearing _stopTask lets sending resume, and _isNetworkInterrupt
                            // makes the next iteration restart at the lowest missing part rather
                            // than at i+1.
                            _stopTask = false;
                            _isNetworkInterrupt = true;
                        }
                        else
                        {
                            // The call returns at once; UploadPartCallback runs when the part
                            // ends, with the wrapper as AsyncState.
                            _aliyunClient.BeginUploadPart(uploadPartRequest, UploadPartCallback, new UploadPartContextWrapper(uploadPartCtx, uploadPartFile, i + 1));
                        }
                    }
                    else
                    {
                        // A cancel saves the resume point and returns false: the file is not stored.
                        if (uploadPartCtx.CompletedParts > 0)
                        {
                            // The saved offset counts every completed part as a full PartSize, so
                            // 3 parts save 3145728.
                            SaveUploadIdAndRate(_uploadId, uploadPartCtx.CompletedParts * PartSize, serverFileName);
                        }
                        return false;
                    }
                }

                // Blocks until the callback has seen every part, or a part has failed.
                uploadPartCtx.WaitEvent.WaitOne(); // 等待所有请求完成           
            }
            catch (Exception ex)
            {
                if (OnUploadFailure != null) OnUploadFailure.Invoke("分片上传失败！" + ex.Message);
                if (uploadPartCtx.CompletedParts > 0)
                {
                    SaveUploadIdAndRate(_uploadId, uploadPartCtx.CompletedParts * PartSize, serverFileName);
                }
                return false;
            }

            // _isUploadSuccess is set to true only by the callback that assembled the object. It
            // stays false both when assembly failed and when a failed part set the event.
            if (!_isUploadSuccess)
            {
                if (OnUploadFailure != null) OnUploadFailure.Invoke("分片上传完成，但合成文件时由于网络原因导致合成失败！");
                if (uploadPartCtx.CompletedParts > 0)
                {
                    SaveUploadIdAndRate(_uploadId, uploadPartCtx.CompletedParts * PartSize, serverFileName);
                }
            }
            else
            {
                if (OnUploadSuccess != null) OnUploadSuccess.Invoke("上传成功");
                try
                {
                    // This is the same path SaveUploadIdAndRate writes to. Deleting it after
                    // success keeps GetUploadResumeOffset from returning a finished id for this
                    // key; deletion errors are ignored.
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResumeUpDir", "Aliyun",
                                                   serverFileName + ".txt");
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {
                }
            }

            return _isUploadSuccess;
        }

        #region 阿里云上传回调事件
        /// <summary>
        /// 阿里云上传回调事件
        /// </summary>
        /// <param name="msg">回调参数</param>
        public void GetNetWorkInterruptMsg(string msg)
        {
            // The message is ignored. The handler frees one slot, as the interrupted part's
            // callback would, and sets _stopTask for the sending loop.
            _stopTask = true;
            lock (_lock)
            {
                _uploadingTaskNumber--;
            }
        }
        #endregion

        #region 阿里上传方法
        /// <summary>
        /// 阿里上传初始化
        /// </summary>
        /// <param name="bucketName">上传空间</param>
        /// <param name="objectName">上传服务器文件名</param>
        /// <returns></returns>
        private string InitiateMultipartUpload(string bucketName, string objectName)
        {
            // Starts a multipart upload for the key and returns the server's upload id, which
            // every part request and the final assembly carry.
            var request = new InitiateMultipartUploadRequest(bucketName, objectName);

            return _aliyunClient.InitiateMultipartUpload(request).UploadId;
        }
        /// <summary>
        /// 阿里上传块回调方法
        /// </summary>
        /// <param name="ar">回调参数</param>
        private void UploadPartCallback(IAsyncResult ar)
        {
            // The slot is freed first, so it is freed even when EndUploadPart below throws.
            lock (_lock)
            {
                _uploadingTaskNumber--;
            }

            try
            {
                // EndUploadPart throws when the part failed, which sends control to the catch at
                // the end of this method.
                UploadPartResult uploadResult = _aliyunClient.EndUploadPart(ar);

                UploadPartContextWrapper ctx = (UploadPartContextWrapper)ar.AsyncState;
                ctx.PartStream.Close(); // 关闭文件

                // 读取UploadPartResult的属性以确定请求是否成功
                UploadPartContext uploadPartCtx = ctx.Context;

                lock (uploadPartCtx.SyncLock) // UploadPartCallback可能被并发调用
                {
                    List<PartETag> partETags = uploadPartCtx.PartETags;
                    // A part sent twice after an interrupt jump-back returns here and is neither
                    // added nor counted again.
                    if (partETags!=null&&partETags.Count>0)
                    {
                        foreach (var tag in partETags)
                        {
                            if (tag.PartNumber == ctx.PartNumber)
                            {
                                return ;
                            }
                        }
                    }
                   
                    
                    partETags.Add(new PartETag(ctx.PartNumber, uploadResult.ETag));
                    uploadPartCtx.CompletedParts += 1;
                    _isNetworkInterrupt = false;
                    // This list drives FindMinUploadFailPart in the main loop.
                    _uploadSuccessList = partETags.Select(eTag => eTag.PartNumber).ToList();
                    // Example: 3 of 4 parts reports 75. The byte figure counts full parts, so
                    // after a short last part it can exceed the file size.
                    if (OnUploadProcess != null) OnUploadProcess.Invoke(Math.Round(uploadPartCtx.CompletedParts * 1.0 / uploadPartCtx.TotalParts * 100, 2), PartSize * uploadPartCtx.CompletedParts);
                    // Only the callback that brings the count to TotalParts assembles the object,
                    // and it does so while still holding SyncLock.
                    if (uploadPartCtx.CompletedParts == uploadPartCtx.TotalParts)
                    {
                        // Assembly is tried once and then up to 5 more times, 5 s apart.
                        int autoUploadNum = 5;
                        while (true)
                        {
                            try
                            {
                                // Callbacks add tags in the order parts finish, not in part order,
                                // so they are sorted by number before assembly.
                                partETags.Sort((e1, e2) => (e1.PartNumber - e2.PartNumber));
                                // 完成分块上传
                                CompleteMultipartUploadRequest completeMultipartUploadRequest = new CompleteMultipartUploadRequest(uploadPartCtx.BucketName, uploadPartCtx.ObjectName, uploadPartCtx.UploadId);
                                foreach (PartETag partETag in partETags)
                                {
                                    completeMultipartUploadRequest.PartETags.Add(partETag);
                                }

                                _aliyunClient.CompleteMultipartUpload(completeMultipartUploadRequest);
                                _isUploadSuccess = true;
                                break;
                            }
                            catch (Exception)
                            {
                                if (autoUploadNum > 0)
                                {
                                    if (OnAutoReUpload != null) OnAutoReUpload.Invoke(string.Format("正在尝试继续合成文件。剩余{0}次尝试机会", autoUploadNum));
                                    Thread.Sleep(1000 * 5);
                                    autoUploadNum--;
                                }
                                else
                                {
                                    _isUploadSuccess = false;
                                    break;
                                }
                            }
                        }

                        // The event is set whether or not assembly succeeded; Upload then reads
                        // _isUploadSuccess.
                        uploadPartCtx.WaitEvent.Set(); // 通知主线程
                    }
                }
            }
            catch (Exception)
            {
                // A failed part closes its file and ends the wait: the object is not stored, and
                // the parts that were sent stay for a resume.
                UploadPartContextWrapper failed = (UploadPartContextWrapper)ar.AsyncState;
                failed.PartStream.Close();
                failed.Context.WaitEvent.Set();
            }
        }
        /// <summary>
        /// 找到最小未上传的块
        /// </summary>
        /// <param name="sourceList">上传成功的块集合</param>
        /// <returns></returns>
        private int FindMinUploadFailPart(List<int> sourceList)
        {
            // Returns the 0-based index of the first missing part. For successes {1, 2, 4} the
            // loop stops at i = 2 (part 3 missing) and returns 2. For {1, 2, 3} the loop runs out
            // and returns 3, the index after the highest part.
            if (sourceList == null || sourceList.Count == 0)
            {
                return 0;
            }

            // Sorts the caller's list in place.
            sourceList.Sort();

            int i = 0;
            for (; i < sourceList[sourceList.Count - 1];i++ )
            {
                if(!sourceList.Contains(i+1))
                {
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// 得到上传断点信息方法
        /// </summary>
        /// <param name="serverFileName">上传文件名</param>
        /// <returns></returns>
        public override ResumeInfo GetUploadResumeOffset(string serverFileName)
        {
            try
            {
                // Reads the file written by SaveUploadIdAndRate. Any failure, such as a missing
                // file, returns null, and Upload then starts a new upload.
                StreamReader sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResumeUpDir", "Aliyun", serverFileName + ".txt"), Encoding.UTF8);

                // The text is the id, a hyphen and the offset: index 0 is the id and index 1 the
                // byte offset.
                string[] uploadInfo = sr.ReadToEnd().Split('-');
                sr.Dispose();
                sr.Close();

                return new ResumeInfo
                    {
                        LastInfo = uploadInfo[0],
                        LastOffset = Convert.ToInt64(uploadInfo[1])
                    };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 保存断点续传的ID和断点点
        /// </summary>
        /// <param name="uploadId">阿里云上传唯一标识</param>
        /// <param name="uploadRate">上传进度</param>
        /// <param name="serverFileName">上传的文件名</param>
        private void SaveUploadIdAndRate(string uploadId, long uploadRate, string serverFileName)
        {
            try
            {
                // Example: 3 finished parts write the id, a hyphen and 3145728.
                string content = uploadId + "-" + uploadRate;

                // The resume file's own folder: a key may hold folders (shoot/a.tif).
                string path = Path.GetDirectoryName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResumeUpDir", "Aliyun", serverFileName + ".txt"));
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // FileMode.Create replaces any earlier resume point for the same key. Errors are
                // swallowed, so a failed save is not reported.
                FileStream stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResumeUpDir", "Aliyun", serverFileName + ".txt"), FileMode.Create, FileAccess.Write);

                byte[] data = Encoding.UTF8.GetBytes(content);

                stream.Write(data, 0, data.Length);

                stream.Flush();

                stream.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 得到最后一个分片的进度，续传时接着最后一块传
        /// </summary>
        /// <param name="serverFileName">服务器文件名</param>
        /// <param name="ctx">上传信息</param>
        private void GetListParts(string serverFileName, UploadPartContext ctx)
        {
            try
            {
                // Lists the parts stored under the current _uploadId. Any error is swallowed,
                // which leaves the context empty, so sending restarts at part 1 under the same id.
                var listPartRequest = new ListPartsRequest(_aliParam.BucketName, serverFileName, _uploadId);

                PartListing listResult = _aliyunClient.ListParts(listPartRequest);

                // A reply for another id leaves the context unchanged.
                if (listResult.UploadId != _uploadId)
                {
                    return;
                }

                foreach (var part in listResult.Parts)
                {
                    ctx.PartETags.Add(part.PartETag);
                }

                // With every part on the server (an earlier assembly failed), the last one is sent
                // again, so that its callback assembles the object.
                if (ctx.PartETags.Count == ctx.TotalParts)
                {
                    ctx.PartETags.RemoveAt(ctx.PartETags.Count - 1);
                }
                // CompletedParts starts from the server's count, so progress and the TotalParts
                // check continue from there.
                ctx.CompletedParts = ctx.PartETags.Count;
                _uploadSuccessList = ctx.PartETags.Select(eTag => eTag.PartNumber).ToList();
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// 取消上传
        /// </summary>
        public override void CancelUpload()
        {
            // Only sets the flag. The loop sees it before the next part, and parts already sent
            // still finish in their callbacks.
            _cancelUpload = true;
        }

        /// <summary>
        /// 记录上传ID
        /// </summary>
        /// <param name="key">上传文件名</param>
        /// <param name="uploadId">阿里云标识符</param>
        public void RecordUploadIdToAppSetting(string key, string uploadId)
        {
            try
            {
                // Writes AliyunUpload.xml in the current working directory, with an Aliyun element
                // holding key and uploadId. Each call overwrites the whole file, and errors are
                // ignored.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                XmlWriter xmlWriter = XmlWriter.Create("AliyunUpload.xml", settings);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Aliyun");

                xmlWriter.WriteElementString("key", key);
                xmlWriter.WriteElementString("uploadId", uploadId);

                // WriteEndDocument closes the open Aliyun element before the writer is flushed.
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 程序加载时不是第一次上传，则删除之前没有完成的上传块
        /// </summary>
        public void ReadUploadIdFromAppSetting()
        {
            // A key and id stored by RecordUploadIdToAppSetting are aborted on the server, then
            // the file is rewritten with empty values so the next run finds nothing to abort.
            string key = string.Empty;
            string uploadId = string.Empty;

            try
            {
                using (XmlReader reader = XmlReader.Create("AliyunUpload.xml"))
                {
                    while (!reader.EOF)
                    {
                        // ReadElementString consumes the element and moves to the next node, so
                        // only other nodes need the explicit Read below.
                        if (reader.MoveToContent() == XmlNodeType.Element && (reader.Name == "key" || reader.Name == "uploadId"))
                        {
                            if (reader.Name == "key")
                            {
                                key = reader.ReadElementString();
                            }
                            else if (reader.Name == "uploadId")
                            {
                                uploadId = reader.ReadElementString();
                            }
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            // A missing file or either value being empty ends here; read errors were already
            // ignored above.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(uploadId))
            {
                return;
            }

            DeleteTempUploadFile(key, uploadId);

            RecordUploadIdToAppSetting("", "");
        }

        /// <summary>
        /// 删除未上传完成的块
        /// </summary>
        /// <param name="key">上传文件名</param>
        /// <param name="uploadId">阿里上传标识符</param>
        public void DeleteTempUploadFile(string key, string uploadId)
        {
            try
            {
                // Aborting the upload drops its parts on the server. _uploadId is cleared only if
                // the abort succeeds, and failures are ignored.
                var request = new AbortMultipartUploadRequest(_aliParam.BucketName, key, uploadId);
                _aliyunClient.AbortMultipartUpload(request);
                _uploadId = string.Empty;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 获取访问URL
        /// <summary>
        /// 获取URL
        /// </summary>
        /// <returns></returns>
        public override string GetUrl()
        {
            // Builds an http URL with host bucket.endpoint, so EndPoint has to be a bare host name
            // without a scheme.
            return "http://" + _aliParam.BucketName + "." + _aliParam.EndPoint;
        }
        #endregion
        #region 扩展方法，get file list Frome aliyun
        public override IList<CloudFile> GetFileList(int num = 1000, string prefix = "")
        {
            try
            {


                // num is the page size (MaxKeys) of each request, not a total cap. Pages are
                // fetched with the returned NextMarker until IsTruncated is false, so every object
                // under prefix is returned.
                IList<CloudFile> list = new List<CloudFile>();

                ObjectListing result = null;
                string nextMarker = string.Empty;
                do
                {
                    var listObjectsRequest = new ListObjectsRequest(_aliParam.BucketName)
                    {
                        Marker = nextMarker,
                        MaxKeys = num,
                        Prefix = prefix
                    };

                    result = _aliyunClient.ListObjects(listObjectsRequest);
                    if (result.ObjectSummaries.Count() != 0)
                    {
                        foreach (var summary in result.ObjectSummaries)
                        {
                            list.Add(new CloudFile()
                                {
                                    FileName = summary.Key,
                                    FileSize = summary.Size,
                                    PutTime = summary.LastModified
                                });
                        }
                    }
                    nextMarker = result.NextMarker;
                } while (result.IsTruncated);
                // When there are no objects, the method returns null rather than an empty list.
                if (list.Count == 0)
                    return null;

                return list;
            }
            catch (OssException ex)
            {
                // Both catches rethrow a plain Exception holding only the message.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
        #region 扩展方法，delete file fome aliyun
        /// <summary>
        /// 删除空间内的文件的方法
        /// </summary>
        /// <param name="key">文件名</param>
        /// <returns></returns>
        public override ApiResponse DeleteFile(string key)
        {
            try
            {
                // Failures come back as an Error ApiResponse instead of an exception. OSS errors
                // also carry the error code, request id and host id in the message.
                _aliyunClient.DeleteObject(_aliParam.BucketName, key);
                return new ApiResponse() { Status = ApiResponse.ExecuteStatus.Success, Message = string.Empty };
            }
            catch (OssException oe)
            {
                var res = new ApiResponse();
                res.Status = ApiResponse.ExecuteStatus.Error;
                res.Message = string.Format("Failed with error code:{0}; Error info:{1}. \nRequestId:{2}" +
                    "\t HostId:{3}",
                         oe.ErrorCode, oe.Message, oe.RequestId, oe.HostId);
                return res;
            }
            catch (Exception e)
            {
                return new ApiResponse() { Status = ApiResponse.ExecuteStatus.Error, Message = e.Message };
            }
        }
        #endregion
        #region 扩展方法，delete files form  aliyun
        /// <summary>
        /// 删除多个文件的方法
        /// </summary>
        /// <param name="keys">文件名数组</param>
        /// <returns></returns>
        public override ApiResponse DeleteFileList(string[] keys)
        {
            try
            {
                DeleteObjectsRequest request = new DeleteObjectsRequest(_aliParam.BucketName, keys, false);
                _aliyunClient.DeleteObjects(request);
                // Success is returned whenever the batch call does not throw; the result is not
                // checked key by key.
                return new ApiResponse() { Status = ApiResponse.ExecuteStatus.Success, Message = string.Empty };
            }
            catch (OssException oe)
            {
                var res = new ApiResponse();
                res.Status = ApiResponse.ExecuteStatus.Error;
                res.Message = string.Format("Failed with error code:{0}; Error info:{1}. \nRequestId:{2}\tHostId:{3}",
                         oe.ErrorCode, oe.Message, oe.RequestId, oe.HostId);
                return res;
            }
            catch (Exception e)
            {
                return new ApiResponse() { Status = ApiResponse.ExecuteStatus.Error, Message = e.Message };
            }
        }

        #endregion

        #region 内部类callback
        /// <summary>
        ///     上传回调参数的包装
        /// </summary>
        public class UploadPartContextWrapper
        {
            /// <summary>
            /// Per-part AsyncState: the shared upload context, the part's own file stream that the
            /// callback closes, and the 1-based part number used for its ETag.
            /// </summary>
            public UploadPartContext Context { get; set; }
            public int PartNumber { get; set; }
            public Stream PartStream { get; set; }


            public UploadPartContextWrapper(UploadPartContext context, Stream partStream, int partNumber)
            {
                Context = context;
                PartStream = partStream;
                PartNumber = partNumber;
            }
        }

        /// <summary>
        /// 上传操作状态的封装
        /// </summary>
        public class UploadPartContext
        {
            /// <summary>
            /// 空间名称
            /// </summary>
            public string BucketName { get; set; }
            /// <summary>
            /// 上传文件名
            /// </summary>
            public string ObjectName { get; set; }
            /// <summary>
            /// 分片标识集合
            /// </summary>
            public List<PartETag> PartETags { get; set; }
            /// <summary>
            /// 唯一标识
            /// </summary>
            public string UploadId { get; set; }
            /// <summary>
            /// 总分片数
            /// </summary>
            public long TotalParts { get; set; }
            /// <summary>
            /// 成功上传分片数
            /// </summary>
            public long CompletedParts { get; set; }
            /// <summary>
            /// 线程锁符
            /// </summary>
            public Object SyncLock { get; set; }
            /// <summary>
            /// 是否完成分片合成
            /// </summary>
            public ManualResetEvent WaitEvent { get; set; }
        }
        #endregion
    }
}
