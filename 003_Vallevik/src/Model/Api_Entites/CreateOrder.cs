/*
 * Request body for creating an order: the order's scalar fields plus lists of process, photo and
 * design requirements, each entry a small input object. CreateOrder and DesignRequireInput start
 * their lists empty so callers can add to them at once.
 */
using System.Collections.Generic;

namespace Vallevik.Model.Api_Entites
{
    public class CreateOrder
    {
        public CreateOrder()
        {
            processRequire = new List<ProcessRequireInput>();
            photoRequire = new List<PhotoRequireInput>();
            designRequire = new List<DesignRequireInput>();
        }
        /// <summary>
        /// 订单名称
        /// </summary>
        public string name;
        /// <summary>
        /// 时间要求Id
        /// </summary>
        public int timeRequireId;

        public long studioId;
        public double price;
        public int quantity;
        public int photoTypeId;

        public string remark;
        /// <summary>
        /// 技术要求
        /// </summary>
        public IList<ProcessRequireInput> processRequire;
        /// <summary>
        /// 拍摄要求
        /// </summary>
        public IList<PhotoRequireInput> photoRequire;
        /// <summary>
        /// 设计要求
        /// </summary>
        public IList<DesignRequireInput> designRequire;
        /// <summary>
        /// 是否是试稿，试稿不会产生费用
        /// </summary>
        public bool isTry = false;
        /// <summary>
        /// 参考其他订单的订单Id GUID
        /// </summary>
        public string referenceOrderGuid = null;

    }

    public class ProcessRequireInput
    {
        public int processRequireId;
    }
    public class PhotoRequireInput
    {
        public int catalogId;
        public int photoRequireId;
        /// <summary>
        /// No constructor sets this, so it is null until assigned.
        /// </summary>
        public IList<PhotoRequireExampleInput> examplePhotos;
    }
    public class PhotoRequireExampleInput
    {
        public long photoId;
    }

    /// <summary>
    /// One design requirement with its price and quantity; its constructor starts fields as an
    /// empty list.
    /// </summary>
    public class DesignRequireInput
    {
        public int requireId;
        public double price;
        public int quantity;

        public IList<DesignRequireFieldInput> fields;

        public DesignRequireInput()
        {
            fields = new List<DesignRequireFieldInput>();
        }
    }

    public class DesignRequireFieldInput
    {
        public int fieldId;
        public string value;
    }
}
