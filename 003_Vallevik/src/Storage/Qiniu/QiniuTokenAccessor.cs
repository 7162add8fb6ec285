/*
 * Declares the delegate that supplies a Qiniu access token as a string.
 */
namespace Vallevik.Storage.Qiniu
{
    public delegate string QiniuTokenAccessorHanlder();
}
