/*
 * Holds one labelled text input of a design requirement, tied to a requirement id. Only Value
 * announces changes through RaisePropertyChanged; RequireId and Label are plain auto-properties.
 */
namespace Vallevik.Model
{
    public class DesignRequireInfo : CreateOrderRequire
    {
        /// <summary>
        /// 设计需求ID
        /// </summary>
        public int RequireId
        {
            get;
            set;
        }

        /// <summary>
        /// 输入内容标题
        /// </summary>
        public string Label
        {
            get;
            set;
        }

        /// <summary>
        /// 输入内容文本
        /// </summary>
        private string value;

        /// <summary>
        /// 输入内容文本
        /// </summary>
        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // The field has the same name as the setter keyword, so this. is needed to write
                // the field.
                this.value = value;
                this.RaisePropertyChanged("Value");
            }
        }
    }
}
