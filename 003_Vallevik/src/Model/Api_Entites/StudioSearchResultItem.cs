/*
 * One studio search hit: studio id and guid, name, price, photo type id and name, and an example
 * photo id with its url.
 */
using System;

namespace Vallevik.Model.Api_Entites
{
    public class StudioSearchResultItem
    {
        /// <summary>的图片Url</summary>
        public string PhotoUrl { get; set; }
        public string PhotoTypeName { get; set; }
        public double Price { get; set; }
        public string Name { get; set; }
        public Int64 StudioId { get; set; }

        public Int64 ExamplePhotoId { get; set; }

        public int PhotoTypeId { get; set; }

        public string StudioGuid { get; set; }
       
     
    }
}
