namespace Vallevik.Model
{
    /// <summary>
    /// 枚举定义
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// 账户充值方式
        /// </summary>
        public enum TransactionType
        {
            #region 充值
            支付宝 = 1,
            微信 = 2,
            账户余额 = 3,
            其它 = 4,
            #endregion

        }

        /// <summary>
        /// 账户流水记录业务类型
        /// </summary>
        public enum BalanceRecordBusinessType
        {
            #region 充值
            充值 = 1,

            /// <summary>
            /// 订单付费
            /// </summary>
            订单付费 = 2,

            /// <summary>
            /// 订单退款
            /// </summary>
            退款 = 3,


            /// <summary>
            /// 提现
            /// </summary>
            提现 = 4,
            #endregion

            #region 工作室
            /// <summary>
            /// 订单收入
            /// </summary>
            订单收入 = 5,

            /// <summary>
            /// 罚款
            /// 预留
            /// </summary>
            罚款 = 6,
            #endregion
        }

        /// <summary>
        /// 押金支付类型 Deposit
        /// </summary>
        public enum DepositStatusType
        {
            #region 影楼不用，工作室限制接单数量

            /// <summary>
            /// 未付
            /// </summary>
            未付 = 1,

            /// <summary>
            /// 已付
            /// </summary>
            已付 = 2,

            #endregion
        }

        /// <summary>
        /// 账户流水记录业务类型
        /// </summary>
        public enum BlanceOperationType
        {
            #region 充值
            充值 = 1,
            #endregion

            #region 提现
            提现 = 2,
            #endregion
        }

        /// <summary>
        /// 订单类型
        /// </summary>
        public enum CreateOrderType
        {
            #region 试修
            试修 = 1,
            #endregion

            #region 正式订单
            正式 = 2
            #endregion

        }

        #region 认证标记
        /// <summary>
        /// Zero is the default, so an account whose status was never set reads as not certified.
        /// </summary>
        public enum CertifiedStauts
        {
            未认证 = 0,
            已认证 = 1,
            待审核 = 2,
            审核不通过 = 3

        }
        #endregion

        #region 用户类型
        /// <summary>
        /// 用户类型
        /// </summary>
        public enum UserType
        {
            /// <summary>
            /// 影楼
            /// </summary>
            影楼 = 1,

            /// <summary>
            /// 工作室
            /// </summary>
            工作室 = 2,

            /// <summary>
            /// 系统
            /// </summary>
            系统 = 3
        }
        #endregion

        #region 消息类型
        /// <summary>
        /// 消息类型
        /// </summary>
        public enum MessageType
        {
            #region 消息类型
            /// <summary>
            /// 文本消息
            /// </summary>
            文本消息 = 1,

            /// <summary>
            /// 图片消息
            /// </summary>
            图片消息 = 2,

            /// <summary>
            /// 视频消息
            /// </summary>
            视频消息 = 3,

            /// <summary>
            /// 文件消息
            /// </summary>
            文件消息 = 4,

            /// <summary>
            /// 询问
            /// </summary>
            询问消息 = 5,

            /// <summary>
            /// 富文本消息
            /// </summary>
            富文本消息 = 6,
            #endregion
        }
        #endregion

        #region 订单状态
        /// <summary>
        /// 订单状态,客户端不区分影楼的订单状态和工作室的订单状态
        /// </summary>
        public enum OrderStatus
        {
            /// <summary>
            /// 服务器没有此ID
            /// </summary>
            上传中 = 0,

            #region 正式订单状态
            /// <summary>
            /// 服务订单
            /// </summary>
            服务中 = 1,
            #endregion

            #region 试修订单状态
            /// <summary>
            /// 试修中
            /// </summary>
            试修中 = 2,
            #endregion

            /// <summary>
            /// 返修订单状态
            /// </summary>
            返修中 = 3,

            完成 = 4,

            拒单 = 5,

            取消 = 6,

            投诉中 = 7,

            撤回 = 8
        }
        #endregion

        #region 订单子状态
        /// <summary>
        /// 订单状态影楼
        /// </summary>
        public enum OrderSubStatus
        {
            /// <summary>
            /// 开始状态
            /// </summary>
            待处理 = 10,
            /// <summary>
            /// 完成
            /// </summary>
            完成 = 20,

            /// <summary>
            /// 上传（中间状态)
            /// </summary>
            上传中 = 30,

            /// <summary>
            /// 影楼上传，优先级高于修图师
            /// </summary>
            影楼上传中 = 31,

            /// <summary>
            /// 工作室上传，优先级低与影楼
            /// </summary>
            工作室上传中 = 32,
            /// <summary>
            /// 处理中(中间状态)
            /// </summary>
            处理中 = 40,

            /// <summary>
            /// 处理完成待确认(结束状态)
            /// </summary>
            处理完成待确认 = 50
        }

        #endregion

        /// <summary>
        /// 返修状态
        /// </summary>
        public enum RepairStatus
        {
            /// <summary>
            /// 未返修
            /// </summary>
            未返修 = 0,

            /// <summary>
            /// 返修中
            /// </summary>
            返修中 = 1,

            /// <summary>
            /// 返修完成
            /// </summary>
            返修完成 = 2
        }

        #region 文件夹类型
        /// <summary>
        /// 文件夹类型
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// 文件夹
            /// </summary>
            Folder = 0,

            /// <summary>
            /// 文件
            /// </summary>
            File = 1,

            /// <summary>
            /// 文件和文件夹
            /// </summary>
            Both = 2
        } 
        #endregion

        #region 发送验证码业务类型
        /// <summary>
        /// 发送验证码业务类型
        /// </summary>
        public enum SendSMSType
        {
            /// <summary>
            /// 修改账户验证码
            /// </summary>
            修改验证 = 1,

            /// <summary>
            /// 工作室提现申请
            /// </summary>
            工作室提现申请 = 2,

            /// <summary>
            /// 修改账户密码
            /// </summary>
            修改密码=3
        }
        #endregion

        #region 文件类型
        /// <summary>
        /// 文件类型
        /// </summary>
        public enum FileBusinessType
        {
            /// <summary>
            /// 原件
            /// </summary>
            原件 = 1,

            /// <summary>
            /// 对比图
            /// </summary>
            对比图 = 2,

            /// <summary>
            /// 返修件
            /// </summary>
            返修件 = 3,

            /// <summary>
            /// 完成件
            /// </summary>
            完成件 = 4,

            /// <summary>
            /// 返修完成件
            /// </summary>
            返修完成件 = 5,
            /// <summary>
            /// 试修件
            /// </summary>
            试修件 = 6,

            /// <summary>
            /// 试修完成件
            /// </summary>
            试修完成件 = 7

        }
        #endregion

        #region 任务状态
        /// <summary>
        /// 任务状态
        /// </summary>
        public enum TaskStatus
        {
            #region 一般任务
            /// <summary>
            /// 等待中
            /// </summary>
            等待中 = 0,

            /// <summary>
            /// 验证中
            /// </summary>
            验证中 = 1,
            #endregion

            #region 文件上传任务
            /// <summary>
            /// 上传中
            /// </summary>
            上传中 = 2,

            /// <summary>
            /// 上传失败
            /// </summary>
            上传失败 = 3,
            #endregion

            #region 文件下载任务
            /// <summary>
            /// 下载中
            /// </summary>
            下载中 = 4,

            /// <summary>
            /// 下载失败
            /// </summary>
            下载失败 = 5,
            #endregion

            #region 订单任务
            /// <summary>
            /// 下单中
            /// </summary>
            下单中 = 6,

            /// <summary>
            /// 下单失败
            /// </summary>
            下单失败 = 7,
            /// <summary>
            /// 上传完成
            /// </summary>
            上传完成 = 8,

            /// <summary>
            /// 下载完成
            /// </summary>
            下载完成 = 9,
            /// <summary>
            /// 生成略缩图
            /// </summary>
            生成略缩图 = 10
            #endregion
        }
        #endregion

        #region 工作室状态
        /// <summary>
        /// 工作室状态
        /// </summary>
        public enum StudioStatusEnum
        {
            /// <summary>
            /// 禁用
            /// </summary>
            禁用 = 0,

            /// <summary>
            /// 空闲
            /// </summary>
            空闲 = 1,

            /// <summary>
            /// 繁忙（不够接单了，例如做5单）
            /// </summary>
            繁忙 = 2,

            /// <summary>
            /// 强制停止
            /// </summary>
            系统强制停止 = 3,
        }
        #endregion
    }
}
