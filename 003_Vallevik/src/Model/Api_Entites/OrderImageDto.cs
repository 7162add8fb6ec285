/*
 * One image in an order folder tree. OrderFolderDto uses its name, url, thumbnailUrl, size and
 * ContentType to build download entries.
 */
using System;

namespace Vallevik.Model.Api_Entites
{
    public class OrderImageDto
    {
        public int id;
        public string name;
        public long photoId;
        public string thumbnailUrl;
        public string url;
        public string ContentType { get; set; }

        public string creationTimeString;
        public Int64 size;
        public string imageTag;
    }
}
