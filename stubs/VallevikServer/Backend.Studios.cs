// Stand-in for the Vallevik backend: retouching studios' products, the studio search, the
// recommended and favourite studios, a studio's summary and its web page.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace VallevikServer
{
    public class Product
    {
        public long Id;
        public User Studio;
        public JObject PhotoType;
        public decimal Price;
        public int Status = 1;
        public string Description;
        public JArray Examples = new JArray();
        public DateTime Ranked = DateTime.MinValue;
    }

    public partial class BackendServer
    {
        /// <summary>How often a studio may move its products up the search, each day.</summary>
        public const int DailyRefreshes = 3;
        private const int SearchPageSize = 12;
        private readonly List<Product> products = new List<Product>();
        private readonly Dictionary<long, KeyValuePair<DateTime, int>> refreshesUsed = new Dictionary<long, KeyValuePair<DateTime, int>>();

        static User As(Call call, int typeId)
        {
            if (call.User.TypeId != typeId) { throw new ApiException(typeId == 1 ? "仅影楼可用" : "仅工作室可用"); }
            return call.User;
        }

        int RefreshesLeft(User studio) =>
            refreshesUsed.TryGetValue(studio.Id, out var used) && used.Key == DateTime.Today ? DailyRefreshes - used.Value : DailyRefreshes;

        /// <summary>One product per photo type, made when the studio first asks.</summary>
        List<Product> ProductsOf(User studio)
        {
            if (!products.Any(p => p.Studio == studio))
            {
                foreach (JObject type in Data["photoTypes"])
                {
                    products.Add(new Product { Id = products.Count + 1, Studio = studio, PhotoType = type, Price = (decimal)type["minPrice"] });
                }
            }
            return products.Where(p => p.Studio == studio).ToList();
        }

        object ProductOf(Product p) => new
        {
            id = p.Id,
            studioId = p.Studio.Id,
            photoTypeId = p.PhotoType["id"],
            photoTypeName = p.PhotoType["name"],
            minimumPrice = p.PhotoType["minPrice"],
            maximumPrice = p.PhotoType["maxPrice"],
            price = p.Price,
            status = p.Status,
            description = p.Description,
            refreshCount = RefreshesLeft(p.Studio),
            canTry = true,
            examplePhotoUrl = (string)p.Examples.FirstOrDefault()?["modifyPhotoUrl"],
            examples = p.Examples
        };

        IEnumerable<Product> OnSale => products.Where(p => p.Status == 2).OrderByDescending(p => p.Ranked).ThenBy(p => p.Id);

        object StudioOf(User studio, Product product) => new
        {
            id = studio.Id,
            code = studio.Code.ToString(),
            name = studio.Name,
            favorableRate = 100,
            price = product == null ? string.Empty : product.Price.ToString("0.##"),
            status = studio.WorkStatus,
            photoUrl = PhotoUrl((long?)studio.Profile["photoId"] ?? 0),
            certifiedStauts = studio.CertifiedStauts,
            tryCount = 1
        };

        /// <summary>Studios with an on-sale product of the photo type (0 = any), by name, then paged.</summary>
        object StudioList(IEnumerable<User> studios, Call c, Func<Product, double> order)
        {
            var found = studios
                .Where(s => string.IsNullOrEmpty(c.Str("Name")) || s.Name.Contains(c.Str("Name")))
                .Select(s => new { Studio = s, Product = OnSale.Where(p => p.Studio == s && (c.Int("PhotoTypeId") == 0 || (int)p.PhotoType["id"] == c.Int("PhotoTypeId"))).OrderBy(order).FirstOrDefault() })
                .Where(s => s.Product != null || c.Int("PhotoTypeId") == 0)
                .ToList();
            int take = c.Int("MaxResultCount") > 0 ? c.Int("MaxResultCount") : 10;
            return new
            {
                totalCount = found.Count,
                items = found.Skip(c.Int("SkipCount")).Take(take).Select(s => StudioOf(s.Studio, s.Product)).ToList()
            };
        }

        void RegisterStudios()
        {
            On("studio/GetStudioProducts", c => ProductsOf(As(c, 2)).Select(ProductOf).ToList());
            On("studio/UpdateProduct", c =>
            {
                var product = ProductsOf(As(c, 2)).FirstOrDefault(p => p.Id == c.Long("Id"));
                if (product == null) { throw new ApiException("产品不存在"); }
                var price = (decimal)c.Dbl("Price");
                if (price < (decimal)product.PhotoType["minPrice"] || price > (decimal)product.PhotoType["maxPrice"])
                {
                    throw new ApiException(string.Format("价格须在{0}到{1}之间", product.PhotoType["minPrice"], product.PhotoType["maxPrice"]));
                }
                product.Price = price;
                product.Status = c.Int("Status");
                product.Description = c.Str("Description");
                product.Examples = new JArray((c["Examples"] as JArray ?? new JArray()).Select((e, i) => new JObject
                {
                    ["photoType"] = product.PhotoType["id"],
                    ["originalPhotoId"] = e["OriginalPhotoId"],
                    ["modifyPhotoId"] = e["ModifyPhotoId"],
                    ["orderIndex"] = i,
                    ["originalPhotoUrl"] = PhotoUrl((long)e["OriginalPhotoId"]),
                    ["modifyPhotoUrl"] = PhotoUrl((long)e["ModifyPhotoId"]),
                    ["photoUrl"] = PhotoUrl((long)e["ModifyPhotoId"])
                }));
                return null;
            });
            On("studio/RefreshProduct", c =>
            {
                var studio = As(c, 2);
                var product = ProductsOf(studio).FirstOrDefault(p => p.Id == c.Long("ProductId"));
                if (product == null) { throw new ApiException("产品不存在"); }
                int left = RefreshesLeft(studio);
                if (left <= 0) { throw new ApiException("今日刷新次数已用完"); }
                refreshesUsed[studio.Id] = new KeyValuePair<DateTime, int>(DateTime.Today, DailyRefreshes - left + 1);
                product.Ranked = DateTime.Now;
                return left - 1;
            });
            On("searchEngine/SearchStudio", c =>
            {
                // MaxResultCount carries the 0-based page index, as the client sends it.
                var found = OnSale.Where(p =>
                    (string.IsNullOrEmpty(c.Str("Name")) || p.Studio.Name.Contains(c.Str("Name")))
                    && (c.IntOrNull("PhotoTypeId") == null || (int)p.PhotoType["id"] == c.IntOrNull("PhotoTypeId"))
                    && (c.IntOrNull("PriceMin") == null || p.Price >= c.IntOrNull("PriceMin"))
                    && (c.IntOrNull("PriceMax") == null || p.Price <= c.IntOrNull("PriceMax"))).ToList();
                return new
                {
                    totalCount = found.Count,
                    maxResultCount = SearchPageSize,
                    items = found.Skip(c.Int("MaxResultCount") * SearchPageSize).Take(SearchPageSize).Select(p => new
                    {
                        photoUrl = (string)p.Examples.FirstOrDefault()?["modifyPhotoUrl"],
                        photoTypeName = p.PhotoType["name"],
                        price = p.Price,
                        name = p.Studio.Name,
                        studioId = p.Studio.Id,
                        examplePhotoId = (long?)p.Examples.FirstOrDefault()?["modifyPhotoId"] ?? 0,
                        photoTypeId = p.PhotoType["id"],
                        studioGuid = p.Studio.Guid
                    }).ToList()
                };
            }, true);
            On("order/GetRecommendationStudio", c =>
                StudioList(users.Where(u => u.TypeId == 2), c, p => Math.Abs((double)p.Price - c.Dbl("Price"))));
            On("photographer/GetFavoriteStudio", c =>
                StudioList(users.Where(u => As(c, 1).Favourites.Contains(u.Id)), c, p => (double)p.Price));
            On("photographer/CollectStudio", c => { As(c, 1).Favourites.Add(Studio(c.Long("StudioId")).Id); return null; });
            On("photographer/UnCollectStudio", c =>
            {
                if (!As(c, 1).Favourites.Remove(c.Long("StudioId"))) { throw new ApiException("未收藏该工作室"); }
                return null;
            });
            On("studio/GetStudioSummaryInfo", c =>
            {
                var studio = Studio(c.Long("StudioId"));
                return new
                {
                    id = studio.Id,
                    name = studio.Name,
                    code = studio.Code.ToString(),
                    logoUrl = PhotoUrl((long?)studio.Profile["photoId"] ?? 0),
                    address = (string)studio.Profile["address"],
                    priceQuotation = string.Join("，", OnSale.Where(p => p.Studio == studio).Select(p => p.PhotoType["name"] + " " + p.Price.ToString("0.##") + "元")),
                    employeeCount = (int?)studio.Profile["employeeCount"] ?? 0,
                    introduction = (string)studio.Profile["introduction"],
                    recognizance = studio.Deposit,
                    favorableRate = 100,
                    environmentPhotos = PhotoList(studio.Profile["environmentPhoto"]),
                    demoPhotos = PhotoList(studio.Profile["demoPhoto"]),
                    isFavorite = c.User.Favourites.Contains(studio.Id)
                };
            });
            On("studio/Busy", c => { As(c, 2).WorkStatus = 2; return null; });
            On("studio/Unwanted", c => { As(c, 2).WorkStatus = 1; return null; });
        }

        User Studio(long id)
        {
            var studio = users.FirstOrDefault(u => u.Id == id && u.TypeId == 2);
            if (studio == null) { throw new ApiException("工作室不存在"); }
            return studio;
        }

        /// <summary>The studio's web page: its products on sale, with the buttons the client's ScriptObject answers.</summary>
        string StudioPage(string guid)
        {
            lock (sync)
            {
                var studio = users.FirstOrDefault(u => u.Guid == guid && u.TypeId == 2);
                if (studio == null) { return "<html><body>工作室不存在</body></html>"; }
                var rows = OnSale.Where(p => p.Studio == studio).Select(p =>
                {
                    var images = JsonConvert.SerializeObject(p.Examples.Select(e => new
                    {
                        ModifyPhotoThumbUrl = (string)e["modifyPhotoUrl"],
                        OriginalPhotoFullUrl = (string)e["originalPhotoUrl"],
                        ModifyPhotoFullUrl = (string)e["modifyPhotoUrl"]
                    }));
                    return string.Format("<li>{0} {1}元 <button onclick=\"window.external.Post({2},{1},false)\">下单</button> "
                        + "<button onclick=\"window.external.Post({2},{1},true)\">试修</button> "
                        + "<button onclick=\"window.external.ShowImage('{3}',0)\">样片</button></li>",
                        WebUtility.HtmlEncode((string)p.PhotoType["name"]), p.Price.ToString("0.##"), p.PhotoType["id"],
                        WebUtility.HtmlEncode(images.Replace("\\", "\\\\").Replace("'", "\\'")));
                });
                return "<html><head><meta charset=\"utf-8\"></head><body><h2>" + WebUtility.HtmlEncode(studio.Name) + "</h2>"
                    + "<button onclick=\"window.external.AddFavorites()\">收藏</button> <button onclick=\"window.external.RemoveFavorites()\">取消收藏</button>"
                    + "<ul>" + string.Concat(rows) + "</ul></body></html>";
            }
        }
    }
}
