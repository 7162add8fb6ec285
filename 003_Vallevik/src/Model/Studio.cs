using Vallevik.Model;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Vallevik.Model
{
    /// <summary>
    /// 工作室简单信息
    /// </summary>
    public class Studio : GalaSoft.MvvmLight.ViewModelBase
    {
        public int Id { get; set; }
        /// <summary>
        /// 工作室Code
        /// </summary>
        public string Code { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// 好评率
        /// </summary>
        public double FavorableRate { get; set; }

        /// <summary>
        /// Price is kept as text, so it may hold a range or a label rather than a number.
        /// </summary>
        private string price;
        /// <summary>
        /// 最低价格
        /// </summary>
        public string Price
        {
            get { return price; }
            set
            {
                price = value;
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public Enums.StudioStatusEnum Status { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime FinishTime { get; set; }
        /// <summary>
        /// 头像地址
        /// </summary>
        public string PhotoUrl { get; set; }
        /// <summary>
        /// 是否锁定此账户 true：账号锁定；false账号可用
        /// </summary>
        public bool LockoutEnabled { get; set; }
        /// <summary>
        /// 0未申请 1已申请 2已审核 3审核失败 999 系统保留，提示重新登录
        /// </summary>
        public int CertifiedStauts { get; set; }
        /// <summary>
        /// Ios审核时用作记录试用状态
        /// </summary>
        public int TryCount { get; set; }
        /// <summary>
        /// 产品
        /// </summary>
        public List<StudioProduct> Products { get; set; }
    }
    /// <summary>
    /// 推荐信息
    /// </summary>
    public class RecommendStudio
    {
        /// <summary>
        /// TotalCount is the server-side total and may exceed Items.Count when results are paged.
        /// </summary>
        public int TotalCount { get; set; }
        public IList<Studio> Items { get; set; }
    }
    /// <summary>
    /// Studio detail; only IsFavorite notifies, so toggling a favourite updates the view in place.
    /// </summary>
    public class StudioSimpleInfo : GalaSoft.MvvmLight.ViewModelBase
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public string Code { get; set; }
        public string LogoUrl { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// 价格区间
        /// </summary>
        public string PriceQuotation { get; set; }
        /// <summary>
        /// 服务内容
        /// </summary>
        public string ServiceContent { get; set; }
        /// <summary>
        /// 员工人数
        /// </summary>
        public int EmployeeCount { get; set; }
        /// <summary>
        /// 封片时间
        /// </summary>
        public DateTime FinishTime { get; set; }
        /// <summary>
        /// 工作时间
        /// </summary>
        public string WorkTime { get; set; }
        /// <summary>
        /// 信用
        /// </summary>
        public double Recognizance { get; set; }
        /// <summary>
        /// 好评率
        /// </summary>
        public double FavorableRate { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// 介绍
        /// </summary>
        public string Introduction { get; set; }

        /// <summary>
        /// 环境图
        /// </summary>
        public IList<PhotoDto> EnvironmentPhotos { get; set; }
        /// <summary>
        /// 服务实例图
        /// </summary>
        public IList<PhotoDto> DemoPhotos { get; set; }
        /// <summary>
        /// 是否收藏
        /// </summary>
        private bool isFavorite;
        public bool IsFavorite { 
            get{return isFavorite;} 
            set{
                isFavorite = value;
                RaisePropertyChanged("IsFavorite");
            }  
        }

    }
}
