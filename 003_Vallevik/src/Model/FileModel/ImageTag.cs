using System.Collections.Generic;


namespace Vallevik.Model.FileModel
{
    /// <summary>
    /// Annotation shapes stored as JSON on an image. Positions are stored as ratios of the image
    /// size, not pixels.
    /// </summary>
    public class ImageTag
    {
        public ImageTag()
        {
            Lines       = new List<LineData>();
            Ellipses    = new List<EllipseData>();
            TextBlocks  = new List<TextBlockData>();
        }
        /// <summary>
        /// 直线
        /// </summary>
        public IList<LineData> Lines { get; set; }
        /// <summary>
        /// 椭圆
        /// </summary>
        public IList<EllipseData> Ellipses { get; set; }
        /// <summary>
        /// 文字
        /// </summary>
        public IList<TextBlockData> TextBlocks { get; set; }
    }

    /// <summary>
    /// 基础标记 直衔线 椭圆 文字
    /// </summary>
    public class BaseTagData
    {
        /// <summary>
        /// 线条粗细
        /// </summary>
        public double Thickness { get; set; }
        /// <summary>
        /// The stroke colour is given as RGB bytes with no alpha.
        /// </summary>
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        /// <summary>
        /// 水平位置比例
        /// </summary>
        public double? LeftRate { get; set; }
        /// <summary>
        /// 垂直位置比例
        /// </summary>
        public double? TopRate { get; set; }
        /// <summary>
        /// 水平右侧比例
        /// </summary>
        public double? RightRate { get; set; }
        /// <summary>
        /// 垂直底部比例
        /// </summary>
        public double? BottomRate { get; set; }
    }
    /// <summary>
    /// 椭圆
    /// </summary>
    public class EllipseData: BaseTagData
    {
        public double WidthRate { get; set; }
        public double HeightRate { get; set; }        
    }

    /// <summary>
    /// 线
    /// </summary>
    public class LineData
    {
        public LineData()
        {
            XRate = new List<double>();
            YRate = new List<double>();
        }
        /// <summary>
        /// 线条粗细
        /// </summary>
        public double Thickness { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        /// <summary>
        /// 水平坐标比例
        /// </summary>
        public IList<double> XRate { get; set; }
        /// <summary>
        /// 垂直坐标比例
        /// </summary>
        public IList<double> YRate { get; set; }
    }
    /// <summary>
    /// 文本
    /// </summary>
    public class TextBlockData : BaseTagData
    {
        public string Text { get; set; }
    }
}
