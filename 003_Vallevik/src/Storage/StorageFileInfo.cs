using System.IO;
using Newtonsoft.Json;
using Vallevik.Core.Storage;
using Vallevik.Model.Api_Entites;

namespace Vallevik.Storage
{
    /// <summary>
    /// One file of a transfer: where it is on disk and in the cloud, and what became of it.
    /// </summary>
    public class StorageFileInfo
    {
        [JsonConstructor]
        public StorageFileInfo(StorageFileType fileType)
        {
            FileType = fileType;
        }

        public StorageFileInfo(FileInfo fileInfo, StorageFileType fileType) : this(fileType)
        {
            Name = fileInfo.Name;
            LocalPath = fileInfo.FullName;
            Size = fileInfo.Length;
        }

        /// <summary>
        /// What the file is for; it decides the name of its cloud key.
        /// </summary>
        public StorageFileType FileType { get; set; }

        public string Name { get; set; }

        public string LocalPath { get; set; }

        public string Url { get; set; }

        public string Thumbnail { get; set; }

        public string ContentType { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The cloud key; the uploader names a file that has none.
        /// </summary>
        public string Key { get; set; }

        public CloudTasks TaskType { get; set; }

        public bool Readonly { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// The backend's photo record, set once the upload is registered.
        /// </summary>
        public long PhotoId { get; set; }

        [JsonIgnore]
        public string Extension => Path.GetExtension(Name ?? LocalPath ?? string.Empty);

        /// <summary>
        /// A photo the preview can show.
        /// </summary>
        [JsonIgnore]
        public bool CanPreview => GlobalContext.Current.Filters.Contains(Extension.ToLower());

        public OrderImageInput ConvertToOrderImageInput()
        {
            return new OrderImageInput { photoId = PhotoId, size = Size, name = Name };
        }
    }
}
