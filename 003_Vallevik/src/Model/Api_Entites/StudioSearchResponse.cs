/*
 * A list of studio search results, with TotalCount and MaxResultCount beside the Items list.
 */
using System.Collections.Generic;

namespace Vallevik.Model.Api_Entites
{
    public class StudioSearchResponse
    {
        public int TotalCount { get; set; }
        public int MaxResultCount { get; set; }
        public IList<StudioSearchResultItem> Items { get; set; }
    }
}
