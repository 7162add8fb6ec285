/*
 * Upload completion input: a message guid, an order guid and a folder tree. OrderFolderInput
 * inherits Size and the folders and images lists, which the base constructor starts empty, and
 * adds a name, so folders nest to any depth. The top-level folder field starts null.
 */
using System;

namespace Vallevik.Model.Api_Entites
{
    public class UploadCompleteInput
    {
        public string MessageGuid { get; set; }
        public OrderFolderInput folder;

        public string OrderGuid;
    }

    public class OrderFileContainerInput
    {
        public OrderFileContainerInput()
        {
            folders = new System.Collections.Generic.List<OrderFolderInput>();
            images = new System.Collections.Generic.List<OrderImageInput>();
        }

        public long Size { get; set; }

        public System.Collections.Generic.IList<OrderFolderInput> folders;
        public System.Collections.Generic.IList<OrderImageInput> images;
    }

    public class OrderFolderInput : OrderFileContainerInput
    {
        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string name;
    }

    public class OrderImageInput
    {
        public Int64 photoId;
        public Int64 size;
        public string name;
    }
}
