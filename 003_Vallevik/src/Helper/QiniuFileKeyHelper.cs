/*
 * Builds unique object names for uploaded files, each made of a fixed prefix for the kind of file,
 * a hyphen, a fresh GUID and a normalised extension; CreateOrderKey leaves out the extension.
 */
using System;

namespace Vallevik.Helper
{
    public class QiniuFileKeyHelper
    {
        public static string CreateLogoKey(string extension)
        {
            // For example, CreateLogoKey("png") and CreateLogoKey(".png") both give "Logo-", then
            // a new GUID in its hyphenated 36-character form, then ".png".
            return string.Format("Logo-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }
        public static string CreateIdCardAKey(string extension)
        {
            return string.Format("IdCardA-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }
        public static string CreateIdCardBKey(string extension)
        {
            return string.Format("IdCardB-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }
        public static string CreateBusinessKey(string extension)
        {
            return string.Format("Business-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }
        public static string CreateProductKey(string extension)
        {
            return string.Format("Product-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }
        public static string CreateCKPKey(string extension)
        {
            return string.Format("CKP-{0}{1}", Guid.NewGuid(), HandleExtension(extension));
        }

        public static string CreateOrderKey()
        {
            return string.Format("Order-{0}", Guid.NewGuid());
        }

        private static string HandleExtension(string extension)
        {
            // A missing leading dot is added, so an empty extension becomes just "."; a null
            // extension throws.
            if (!extension.StartsWith("."))
                return string.Format(".{0}", extension);
            return extension;
        }
    }
}
