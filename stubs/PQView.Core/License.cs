// Stand-in for the PQView4 SDK's licence check (PQView.Core.License). The stand-in holds no licence
// and has no key: it always refuses, whatever file, setting or date.

namespace PQView.Core
{
    public static class License
    {
        public static void LoadLicenseFromFile(string fileName = "", string password = null)
        {
        }

        public static PQViewLicense.LicenseValidity LicenseValidity(bool refresh)
        {
            return PQViewLicense.LicenseValidity.NOT_FOUND;
        }

        public static bool IsComponentValid(string componentName)
        {
            return false;
        }
    }

    public class PQViewLicense
    {
        public enum LicenseValidity
        {
            NOT_FOUND,
            VALID,
            Valid = VALID
        }
    }
}
