/*
 * Holds a user's account record: contact details, login name, user type, lockout state, code and
 * certification state. UserType has a private setter, so the only way to set it is to assign
 * TypeId, which casts the number straight to Enums.UserType. CertifiedStauts is the only member
 * that reports changes, through the base class's Set method. The other members are plain
 * auto-properties.
 */
using System;

namespace Vallevik.Model
{
    public class Customer:NotifyObject
    {
        /// <summary>
        /// 联系电话
        /// </summary>
        public string PhoneNumber
        {
            get;
            set;
        }
        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string Email
        {
            get;
            set;
        }
        /// <summary>
        /// 是否已经验证邮箱
        /// </summary>
        public bool EmailConfirmed
        {
            get;
            set;
        }

        /// <summary>
        /// 登录用户名
        /// </summary>
        public string UserName
        {
            get;
            set;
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
                // The cast does not check the number. For example, 2 gives 工作室, while an unlisted
                // number such as 0 gives an enum value with no name rather than an error.
                this.UserType = (Enums.UserType)this.TypeId;
            }
        }

        /// <summary>
        /// 用户类型
        /// </summary>
        public Enums.UserType UserType
        {
            get;
            private set;
        }

        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? LockoutEndDate
        {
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
        /// 师傅号
        /// </summary>
        public long Code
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
                return certifiedStauts;
            }
            set
            {
                // Passing the field by ref lets Set write it directly; the name string has to
                // match the property name.
                this.Set(ref certifiedStauts, value, "CertifiedStauts");
            }
        }
    }
}
