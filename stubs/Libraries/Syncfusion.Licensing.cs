// Stand-in for Syncfusion's licensing (Syncfusion.Licensing), which the registry does not serve.
// It holds no key and never reports a valid licence.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
