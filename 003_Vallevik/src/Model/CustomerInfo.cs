/*
 * Holds a customer's editable profile for binding and turns it into an UpdateUserInfo request
 * through Convert. Many setters raise PropertyChanged, while the rest are plain auto-properties.
 * TypeId also sets UserType, and in Convert UserType decides whether environment and demo photo
 * ids are sent. The EnvironmentPhotos and DemoPhotos setters spread each list across three
 * single-photo properties for binding, filling any gaps with new PhotoDto objects. Convert reads
 * the property values at the moment it is called, so the profile must be filled in before calling
 * it.
 */
using System;
using System.Collections.Generic;

using Vallevik.Model.Api_Entites;

namespace Vallevik.Model
{
    /// <summary>
    /// 客户信息
    /// </summary>
    public class CustomerInfo : GalaSoft.MvvmLight.ViewModelBase
    {

        /// <summary>
        /// 名称
        /// </summary>
        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                // Like every notifying setter in this class, the call runs on each assignment,
                // with no check for an equal value.
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// 学员编号
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// 地址
        /// </summary>
        private string address;
        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
                this.RaisePropertyChanged("Address");
            }
        }

        /// <summary>
        /// 完整的地址
        /// </summary>
        public string FullAddress
        {
            // FullAddress is stored separately from Address and from the numeric region codes.
            // Nothing here builds it from them, and Convert does not send it.
            get;
            set;
        }

        /// <summary>
        /// 省
        /// </summary>
        public int Province
        {
            // Province, City and District are integer codes, and 0 is their default when unset.
            // Convert copies province and city into the request as they are.
            get;
            set;
        }

        /// <summary>
        /// 市
        /// </summary>
        public int City
        {
            get;
            set;
        }

        /// <summary>
        /// 区
        /// </summary>
        public int District
        {
            get;
            set;
        }

        /// <summary>
        /// 电话
        /// </summary>
        private string telePhone;
        /// <summary>
        /// 电话
        /// </summary>
        public string TelePhone
        {
            get
            {
                return this.telePhone;
            }
            set
            {
                this.telePhone = value;
                // TelePhone is sent as telephone in the request. PhoneNumber also notifies but is
                // not read by Convert.
                this.RaisePropertyChanged("TelePhone");
            }
        }

        /// <summary>
        /// 法人身份证号
        /// </summary>
        private string legalPersonPhoneNumber;
        /// <summary>
        /// 法人身份证号
        /// </summary>
        public string LegalPersonPhoneNumber
        {
            get
            {
                return this.legalPersonPhoneNumber;
            }
            set
            {
                this.legalPersonPhoneNumber = value;
                this.RaisePropertyChanged("LegalPersonPhoneNumber");
            }
        }

        /// <summary>
        /// 法人姓名
        /// </summary>
        private string legalPersonName;
        /// <summary>
        /// 法人姓名
        /// </summary>
        public string LegalPersonName
        {
            get
            {
                return this.legalPersonName;
            }
            set
            {
                this.legalPersonName = value;
                this.RaisePropertyChanged("LegalPersonName");
            }
        }

        /// <summary>
        /// 支付宝账号
        /// </summary>
        private string alipayId;
        /// <summary>
        /// 支付宝账号
        /// </summary>
        public string AlipayId
        {
            get
            {
                return this.alipayId;
            }
            set
            {
                this.alipayId = value;
                // Only AlipayId reaches the request. AlipayName and WechatId are not read by
                // Convert.
                this.RaisePropertyChanged("AlipayId");
            }
        }

        /// <summary>
        /// 支付宝真实姓名
        /// </summary>
        private string alipayName;
        /// <summary>
        /// 支付宝真实姓名
        /// </summary>
        public string AlipayName
        {
            get
            {
                return this.alipayName;
            }
            set
            {
                this.alipayName = value;
                this.RaisePropertyChanged("AlipayName");
            }
        }

        /// <summary>
        /// WeChatId
        /// </summary>
        private string wechatId;
        /// <summary>
        /// WeChatId
        /// </summary>
        public string WechatId
        {
            get
            {
                return this.wechatId;
            }
            set
            {
                this.wechatId = value;
                this.RaisePropertyChanged("WechatId");
            }
        }

        /// <summary>
        /// 需要几天返修
        /// </summary>
        private int dayQuantity;
        /// <summary>
        /// 需要几天返修
        /// </summary>
        public int DayQuantity
        {
            get
            {
                return this.dayQuantity;
            }
            set
            {
                // Sent as dayQuantity. Zero or a negative number is passed on unchanged, because
                // nothing here checks the range.
                this.dayQuantity = value;
                this.RaisePropertyChanged("DayQuantity");
            }
        }

        /// <summary>
        /// 工作室报价区间，最低报价
        /// </summary>
        private double minPrice;
        /// <summary>
        /// 工作室报价区间，最低报价
        /// </summary>
        public double MinPrice
        {
            get
            {
                return this.minPrice;
            }
            set
            {
                // Nothing keeps MinPrice at or below MaxPrice, and Convert sends neither of them;
                // per-type quotes travel in PhotoTypeQuotation instead.
                this.minPrice = value;
                this.RaisePropertyChanged("MinPrice");
            }
        }

        /// <summary>
        /// 工作室报价区间，最高报价
        /// </summary>
        private double maxPrice;
        /// <summary>
        /// 工作室报价区间，最高报价
        /// </summary>
        public double MaxPrice
        {
            get
            {
                return this.maxPrice;
            }
            set
            {
                this.maxPrice = value;
                this.RaisePropertyChanged("MaxPrice");
            }
        }

        /// <summary>
        /// QQ
        /// </summary>
        private string workQQ;
        /// <summary>
        /// QQ
        /// </summary>
        public string WorkQQ
        {
            get
            {
                return this.workQQ;
            }
            set
            {
                this.workQQ = value;
                this.RaisePropertyChanged("WorkQQ");
            }
        }

        /// <summary>
        /// 手机
        /// </summary>
        private string workPhoneNumber;
        /// <summary>
        /// 手机
        /// </summary>
        public string WorkPhoneNumber
        {
            get
            {
                return this.workPhoneNumber;
            }
            set
            {
                this.workPhoneNumber = value;
                this.RaisePropertyChanged("WorkPhoneNumber");
            }
        }

        /// <summary>
        /// 余额
        /// </summary>
        private double balance;

        /// <summary>
        /// 余额
        /// </summary>
        public double Balance
        {
            get { return this.balance; }
            set
            {
                // Convert does not copy Balance into the request.
                this.balance = value;
                this.RaisePropertyChanged("Balance");
            }
        }

        /// <summary>
        /// 原片数量
        /// </summary>
        public int PhotoCount
        {
            // Convert sends PhotoCount as photoCount, while OrderCount and BackRepairCount are not
            // read by it.
            get;
            set;
        }

        /// <summary>
        /// 服务订单数量
        /// </summary>
        public int OrderCount
        {
            get;
            set;
        }

        /// <summary>
        /// 返修订单数量
        /// </summary>
        public int BackRepairCount
        {
            get;
            set;
        }

        /// <summary>
        /// 推荐者手机号码
        /// </summary>
        public string FromUserNumber
        {
            // Sent as fromUserNumber in Convert, whatever the UserType.
            get;
            set;
        }
        /// <summary>
        /// 网站
        /// </summary>
        private string webSite;

        /// <summary>
        /// 网站
        /// </summary>
        public string WebSite
        {
            get
            {
                return this.webSite;
            }
            set
            {
                this.webSite = value;
                this.RaisePropertyChanged("WebSite");
            }
        }
        /// <summary>
        /// 联系电话
        /// </summary>
        private string phoneNumber;

        /// <summary>
        /// 联系电话
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return this.phoneNumber;
            }
            set
            {
                this.phoneNumber = value;
                this.RaisePropertyChanged("PhoneNumber");
            }
        }
        /// <summary>
        /// 邮箱地址
        /// </summary>
        private string email;
        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
                this.RaisePropertyChanged("Email");
            }
        }

        /// <summary>
        /// 是否已经验证邮箱
        /// </summary>
        private bool emailConfirmed;
        /// <summary>
        /// 是否已经验证邮箱
        /// </summary>
        public bool EmailConfirmed
        {
            get
            {
                return this.emailConfirmed;
            }
            set
            {
                this.emailConfirmed = value;
                this.RaisePropertyChanged("EmailConfirmed");
            }
        }



        /// <summary>
        /// 用户类型ID
        /// </summary>
        private int typeId;
        /// <summary>
        /// 用户类型ID
        /// </summary>
        public int TypeId
        {
            get
            {
                return this.typeId;
            }
            set
            {
                this.typeId = value;
                // The cast has no range check. Setting 2 gives 工作室, so Convert adds the photo ids;
                // setting 1 (影楼), 3, or an unlisted number leaves them out.
                this.UserType = (Enums.UserType)value;
            }
        }

        /// <summary>
        /// 用户类型
        /// </summary>
        public Enums.UserType UserType
        {
            // Unlike Customer.UserType, this setter is public. Assigning UserType directly does
            // not change TypeId, so the two can differ, and Convert reads UserType.
            get;
            set;
        }

        /// <summary>
        /// 修图师报价设置
        /// </summary>
        public IList<UpdatePhotoTypeQuotationInput> PhotoTypeQuotation
        {
            // Convert hands this list to the request by reference, so a null list stays null there
            // and later edits to the same list are visible through the request.
            get;
            set;
        }

        /// <summary>
        /// 修图师设计需求报价设置
        /// </summary>
        public IList<UpdateDesignQuotationInput> DesignRequireQuotation
        {
            get;
            set;
        }

        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? LockoutEndDate
        {
            // LockoutEndDate, LockoutEnabled and CertifiedStauts are not read by Convert.
            get;
            set;
        }
        /// <summary>
        /// 是否停用
        /// </summary>
        public bool LockoutEnabled
        {
            get;
            set;
        }

		/// <summary>
        /// 认证标记
        /// </summary>
        private Enums.CertifiedStauts certifiedStauts;
        /// <summary>
        /// 认证标记
        /// </summary>
        public Enums.CertifiedStauts CertifiedStauts
        {
            get
            {
                return this.certifiedStauts;
            }
            set
            {
                this.certifiedStauts = value;
                this.RaisePropertyChanged("CertifiedStauts");
            }
        }

        /// <summary>
        /// 头像图片信息
        /// </summary>
        public PhotoDto PhotoInfo
        {
            // When PhotoInfo is null, Convert sends 0 as photoId. The ID card and business licence
            // photos follow the same rule.
            get;
            set;
        }

        /// <summary>
        /// 身份证正面信息
        /// </summary>
        public PhotoDto IdCardAPhotoInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 身份证反面信息
        /// </summary>
        public PhotoDto IdCardBPhotoInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 营业执照图片信息
        /// </summary>
        public PhotoDto BusinessLicensePhotoInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 工作状态：0空闲，1工作中
        /// </summary>
        private int workStatus;
        /// <summary>
        /// 工作状态：0空闲，1工作中
        /// </summary>
        public int WorkStatus
        {
            get
            {
                return this.workStatus;
            }
            set
            {
                this.workStatus = value;
                this.RaisePropertyChanged("WorkStatus");
            }
        }

        /// <summary>
        /// 人数
        /// </summary>
        private int employeeCount;
        /// <summary>
        /// 人数
        /// </summary>
        public int EmployeeCount
        {
            get
            {
                return this.employeeCount;
            }
            set
            {
                this.employeeCount = value;
                // Sent as employeeCount for every UserType, not only for 工作室.
                this.RaisePropertyChanged("EmployeeCount");
            }
        }

        /// <summary>
        /// 介绍
        /// </summary>
        private string introduction;
        /// <summary>
        /// 介绍
        /// </summary>
        public string Introduction
        {
            get
            {
                return this.introduction;
            }
            set
            {
                this.introduction = value;
                this.RaisePropertyChanged("Introduction");
            }
        }

        /// <summary>
        /// 保证金
        /// </summary>
        public double Recognizance
        {
            get;
            set;
        }

        /// <summary>
        /// 环境图信息，显示
        /// </summary>
        private IList<PhotoDto> environmentPhotos;
        /// <summary>
        /// 环境图信息，显示
        /// </summary>
        public IList<PhotoDto> EnvironmentPhotos
        {
            get
            {
                return this.environmentPhotos;
            }
            set
            {
                // The incoming reference is stored first and replaced below only when it is null
                // or empty. After any assignment the getter never returns null, but before the
                // first assignment it still does.
                this.environmentPhotos = value;
                if (value == null || value.Count == 0)
                {
                    // Three new PhotoDto objects ensure that index 0 below always exists and that
                    // each of the three slots gets its own object.
                    this.environmentPhotos = new List<PhotoDto>() { new PhotoDto(), new PhotoDto(), new PhotoDto() };
                }

                // A list of one or two photos leaves the other slots blank; a fourth photo or more
                // has no slot.
                this.EnvironmentPhoto1 = this.environmentPhotos[0];

                // Example: with a five-photo list, indexes 0 to 2 fill the slots, while indexes 3
                // and 4 stay in EnvironmentPhotos and are still sent by Convert.
                this.EnvironmentPhoto2 = this.environmentPhotos.Count > 1 ? this.environmentPhotos[1] : new PhotoDto();

                // The slot properties are plain auto-properties, so these assignments do not
                // notify bound views by themselves.
                this.EnvironmentPhoto3 = this.environmentPhotos.Count > 2 ? this.environmentPhotos[2] : new PhotoDto();
            }
        }

        /// <summary>
        /// 样片信息，显示
        /// </summary>
        private IList<PhotoDto> demoPhotos;
        /// <summary>
        /// 样片信息，显示
        /// </summary>
        public IList<PhotoDto> DemoPhotos
        {
            get
            {
                return this.demoPhotos;
            }
            // Same three-slot rule as EnvironmentPhotos: null or empty becomes three blank photos,
            // and one or two entries leave the other slots blank.
            set
            {
                // As with EnvironmentPhotos, the getter returns null until the first assignment
                // and never returns null after it.
                this.demoPhotos = value;

                if (value == null || value.Count == 0)
                {
                    this.demoPhotos = new List<PhotoDto>() { new PhotoDto(), new PhotoDto(), new PhotoDto() };
                }

                // Index 0 exists here because the list is either the non-empty input or the three
                // new objects.
                this.DemoPhoto1 = this.demoPhotos[0];

                this.DemoPhoto2 = this.demoPhotos.Count > 1 ? this.demoPhotos[1] : new PhotoDto();

                // Entries after the third stay in DemoPhotos and are sent by Convert, but they get
                // no slot.
                this.DemoPhoto3 = this.demoPhotos.Count > 2 ? this.demoPhotos[2] : new PhotoDto();
            }
        }

        /// <summary>
        /// 环境图信息1，绑定
        /// </summary>
        public PhotoDto EnvironmentPhoto1
        {
            // Assigning a different PhotoDto to a slot does not change the EnvironmentPhotos list,
            // and that list is what Convert sends.
            get;
            set;
        }

        /// <summary>
        /// 环境图信息2，绑定
        /// </summary>
        public PhotoDto EnvironmentPhoto2
        {
            get;
            set;
        }

        /// <summary>
        /// 环境图信息3，绑定
        /// </summary>
        public PhotoDto EnvironmentPhoto3
        {
            get;
            set;
        }

        /// <summary>
        /// 样片信息1，绑定
        /// </summary>
        public PhotoDto DemoPhoto1
        {
            // As with the environment slots, replacing an object here leaves DemoPhotos, and
            // therefore Convert's output, unchanged.
            get;
            set;
        }

        /// <summary>
        /// 样片信息2，绑定
        /// </summary>
        public PhotoDto DemoPhoto2
        {
            get;
            set;
        }

        /// <summary>
        /// 样片信息3，绑定
        /// </summary>
        public PhotoDto DemoPhoto3
        {
            get;
            set;
        }

		/// <summary>
        /// 转化，发送到后台
        /// </summary>
        /// <param name="smsCode">短信验证码</param>
        /// <returns>转化后的信息</returns>
        public UpdateUserInfo Convert(string smsCode)
        {
            // Builds the request field by field from the current property values. Photo properties
            // that are null become id 0, and smsCode is copied as given.
            UpdateUserInfo update = new UpdateUserInfo
            {
                name = this.Name,

                address = this.Address,

                alipayId = this.AlipayId,

                businessLicensePhotoId = this.BusinessLicensePhotoInfo != null ? this.BusinessLicensePhotoInfo.Id : 0,

                city = this.City,

                dayQuantity = this.DayQuantity,

                employeeCount = this.EmployeeCount,

                fromUserNumber = this.FromUserNumber,

                idCardAPhotoId = this.IdCardAPhotoInfo != null ? this.IdCardAPhotoInfo.Id : 0,

                idCardBPhotoId = this.IdCardBPhotoInfo != null ? this.IdCardBPhotoInfo.Id : 0,

                introduction = this.Introduction,

                legalPersonName = this.LegalPersonName,

                legalPersonPhoneNumber = this.LegalPersonPhoneNumber,

                photoCount = this.PhotoCount,

                photoId = this.PhotoInfo != null ? this.PhotoInfo.Id : 0,

                province = this.Province,

                sms = smsCode,

                telephone = this.TelePhone,

                webSite = this.WebSite,

                workPhoneNumber = this.WorkPhoneNumber,

                workQQ = this.WorkQQ,

                designRequireQuotation = this.DesignRequireQuotation,

                photoTypeQuotation = this.PhotoTypeQuotation
            };

            //如果类型是工作室
            if(this.UserType == Enums.UserType.工作室)
            {
                //环境图
                if (this.EnvironmentPhotos != null && this.EnvironmentPhotos.Count > 0)
                {
                    // The setter turns a null or empty list into three new PhotoDto objects, so
                    // this branch runs whenever EnvironmentPhotos has been assigned at all, and
                    // those objects' Id values are then included. Before any assignment the list
                    // is null, and this field is left as UpdateUserInfo sets it.
                    update.environmentPhoto = new List<object>();

                    //迭代
                    foreach (PhotoDto item in this.EnvironmentPhotos)
                    {
                        // Each photo is reduced to an anonymous object holding only Id. For
                        // example, three photos add three such objects, each with one Id member.
                        var value = new
                        {
                            Id = item.Id
                        };

                        //添加
                        update.environmentPhoto.Add(value);
                    }
                }

                //样片照
                if (this.DemoPhotos != null && this.DemoPhotos.Count > 0)
                {
                    // Same rule as the environment photos: any DemoPhotos list that has been
                    // assigned reaches here with at least one entry.
                    update.demoPhoto = new List<object>();

                    //迭代
                    foreach (PhotoDto item in this.DemoPhotos)
                    {
                        var value = new
                        {
                            Id = item.Id
                        };

                        //添加
                        update.demoPhoto.Add(value);
                    }
                }
            }

            // When UserType is anything other than 工作室, this method sets neither photo list.
            return update;
        }
    }

    /// <summary>
    /// 修图师设置报价
    /// </summary>
    public class UpdatePhotoTypeQuotationInput : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// PhotoType is a plain property, and only MinPrice and MaxPrice notify. Nothing keeps
        /// MinPrice at or below MaxPrice.
        /// </summary>
        public int PhotoType { get; set; }
        private double minPrice;
        public double MinPrice
        {
            get
            {
                return this.minPrice;
            }
            set
            {
                this.minPrice = value;
                this.RaisePropertyChanged("MinPrice");
            }
        }
        private double maxPrice;
        public double MaxPrice
        {
            get
            {
                return this.maxPrice;
            }
            set
            {
                this.maxPrice = value;
                this.RaisePropertyChanged("MaxPrice");
            }
        }
    }

    /// <summary>
    /// 修图师设置报价
    /// </summary>
    public class UpdateDesignQuotationInput : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// DesignRequireId pairs this price with one design requirement. Price notifies on every
        /// assignment.
        /// </summary>
        public int DesignRequireId { get; set; }
        private double price;
        public double Price
        {
            get
            {
                return this.price;
            }
            set
            {
                this.price = value;
                this.RaisePropertyChanged("Price");
            }
        }
    }
}
