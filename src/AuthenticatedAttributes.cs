/*
 * Plain COM-visible holder for three string attributes (signing date, document description and
 * document name) with no validation or conversion.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8EB9652B-82FE-4AAF-994B-D0EA67E5D1A8")]
    [ComDefaultInterface(typeof(IAuthenticatedAttributes))]
    public class AuthenticatedAttributes : IAuthenticatedAttributes
    {
        public string DateOfSign { get; set; }
        public string DocumentDescription { get; set; }
        public string DocumentName { get; set; }
    }
}
