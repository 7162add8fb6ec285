/*
 * Window display states, with fixed values for normal, minimised and maximised.
 */
namespace Vallevik.View
{
    /// <summary>
    /// 窗体状态，正常，最小化，最大化
    /// </summary>
    public enum BaseWindowState
    {
        Normal = 0,
        Min = 1,
        Max = 2
    }
}
