// Stand-in for the platform's call context: the application, session and process a business
// transaction runs for, and the system settings read from PlatformData.xml.
namespace Fenlalio.CommonLibrary.SOA
{
    public interface IRequestCaller
    {
    }
}

namespace Fenlalio.CommonLibrary.Common
{
    using System;

    public enum ApplicationNamesEnum
    {
        BusinessIntegrationWebPortal
    }

    public class ApplicationInfo
    {
        public DateTime ClientApplicationDateTime { get; set; }
        public ApplicationNamesEnum ClientApplicationName { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
        public string CultureCode { get; set; }
        public string LanguageCode { get; set; }
    }

    public static class CommonSettings
    {
        public static string SystemUserCode => (string)PlatformData.Root.Attribute("SystemUserCode");
        public static string SystemCompanyCode => (string)PlatformData.Root.Attribute("SystemCompanyCode");
    }
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    using Fenlalio.CommonLibrary.Common;
    using Fenlalio.CommonLibrary.SOA;

    public class ProcessInfo
    {
        public string ProcessCodeBuyerSide { get; set; }
        public string DocumentIdentifier { get; set; }
        public string DocumentType { get; set; }
    }

    public class BusinessTransaction : IRequestCaller
    {
        public BusinessTransaction(string name, ApplicationInfo application, SessionInfo session, ProcessInfo process, bool isTransactional)
        {
        }
    }
}
