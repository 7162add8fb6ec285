/*
 * Input for updating a user profile: contact and location fields, and ids of uploaded photos for
 * the avatar, both identity card sides and the business license. It also holds payment account
 * fields, quoting limits, and lists of quotations and photos. There is no constructor, so every
 * list field is null until assigned.
 */
using System.Collections.Generic;

namespace Vallevik.Model.Api_Entites
{
    public class UpdateUserInfo
    {

        public string name;
        public long photoId;
        public string address;
        public int province;
        public int city;
        public string telephone;
        /// <summary>
        /// 身份证照片A面
        /// </summary>
        public long idCardAPhotoId;
        /// <summary>
        /// 身份证照片B面
        /// </summary>
        public long idCardBPhotoId;

        public string legalPersonPhoneNumber;
        /// <summary>
        /// 法人姓名
        /// </summary>
        public string legalPersonName;
        /// <summary>
        /// 支付宝账号
        /// </summary>
        public string alipayId;
        /// <summary>
        /// 支付宝名称
        /// </summary>
        public string alipayName;
        /// <summary>
        /// 营业执照
        /// </summary>
        public long businessLicensePhotoId;

        public int dayQuantity;
        public int minPrice;
        public int maxPrice;
        public string workQQ;
        public string workPhoneNumber;

        public int photoCount;

        public string fromUserNumber;

        public string webSite;
        public string sms;

        public IList<UpdatePhotoTypeQuotationInput> photoTypeQuotation;
        public IList<UpdateDesignQuotationInput> designRequireQuotation;
        public int employeeCount;
        public string introduction;
        /// <summary>
        /// The element type is object, so nothing in this class fixes what these entries hold.
        /// </summary>
        public IList<object> environmentPhoto;
        public IList<object> demoPhoto;
    }
}
