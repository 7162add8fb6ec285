/*
 * Models one design requirement on an order form: a unit price, a quantity, a colour and a list of
 * labelled fields, on top of the CreateOrderRequire base. Setting Price or Quantity recomputes
 * TotalPrice as their product. TotalPrice then raises its own change and calls the
 * OnTotalPriceChanged callback, so whoever holds the object can react to every total change.
 * Nothing in this class reads DefaultPrice, UsePrice or UseQuantity.
 */
using System;
using System.Collections.Generic;

namespace Vallevik.Model
{
    public class DesignRequire : CreateOrderRequire
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DesignRequire()
        {

        }
        /// <summary>
        /// 是否使用价格
        /// </summary>
        public bool UsePrice
        {
            get;
            set;
        }

        /// <summary>
        /// 价格
        /// </summary>
        private double price;

        /// <summary>
        /// 默认价格
        /// </summary>
        public double DefaultPrice;

        /// <summary>
        /// 价格
        /// </summary>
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
                // Uses the stored quantity. For example, with Quantity 4, setting Price to 12.5
                // makes TotalPrice 50. The callback runs even when the total does not change.
                this.TotalPrice = value * this.Quantity;
            }
        }

        /// <summary>
        /// 总价
        /// </summary>
        private double totalPrice;

        /// <summary>
        /// 总价
        /// </summary>
        public double TotalPrice
        {
            get
            {
                return this.totalPrice;
            }
            set
            {
                this.totalPrice = value;
                this.RaisePropertyChanged("TotalPrice");

                // The null check allows the callback to stay unset. Because it is a public field,
                // assigning it with = replaces any earlier handler.
                if(this.OnTotalPriceChanged != null)
                {
                    this.OnTotalPriceChanged();
                }
            }
        }
        public Action OnTotalPriceChanged;
        /// <summary>
        /// 是否使用数量
        /// </summary>
        public bool UseQuantity
        {
            get;
            set;
        }

        /// <summary>
        /// 数量
        /// </summary>
        private int quantity;

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity
        {
            get
            {
                return this.quantity;
            }
            set
            {
                this.quantity = value;
                this.RaisePropertyChanged("Quantity");
                // Multiplying the int quantity by the double price gives a double. Before any
                // Price is set, Price is 0, so the total stays 0.
                this.TotalPrice = value * this.Price;
            }
        }

        /// <summary>
        /// 颜色
        /// </summary>
        private string color;

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color
        {
            get
            {
                return this.color;
            }
            set
            {
                // Null or empty input is stored as Black, so the getter never returns null or
                // empty after an assignment. Before the first assignment it returns null.
                this.color = string.IsNullOrEmpty(value) ? "Black" : value;
                this.RaisePropertyChanged("Color");
            }
        }

        /// <summary>
        /// 效果集合
        /// </summary>
        public IList<DesignRequireInfo> Fields
        {
            get;
            set;
        }

        /// <summary>
        /// 字段显示顺序
        /// </summary>
        private int displayIndex2;

        /// <summary>
        /// 字段显示顺序
        /// </summary>
        public int DisplayIndex2
        {
            get
            {
                return this.displayIndex2;
            }
            set
            {
                this.displayIndex2 = value;
                this.RaisePropertyChanged("DisplayIndex2");
            }
        }
    }
}
