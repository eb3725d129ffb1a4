// Stand-in for the platform's database: the records of PlatformData.xml, read once per process.
// Lookups answer null for an unknown key; what a transaction changes stays in memory.
namespace Fenlalio.CommonLibrary.Common
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    public static class PlatformData
    {
        public static readonly XElement Root = XElement.Load(Path.Combine(AppContext.BaseDirectory, "PlatformData.xml"));
    }
}

namespace NextWay.Entities.Marketplace.Tendering
{
    using Fenlalio.CommonLibrary.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public class Repository<T>
    {
        private readonly Dictionary<string, T> _items;

        public Repository(string elementName, Func<XElement, T> read, Func<T, object> key)
        {
            _items = PlatformData.Root.Elements(elementName).Select(read).ToDictionary(item => key(item).ToString());
        }

        public T GetById(long id) => Find(id.ToString());

        protected T Find(string key) => key != null && _items.TryGetValue(key, out var item) ? item : default;
    }

    public class ProcurementContractRepository : Repository<ProcurementContract>
    {
        public ProcurementContractRepository() : base("ProcurementContract", e => new ProcurementContract { UniqueIdentifier = (string)e.Attribute("UniqueIdentifier"), PPI = (string)e.Attribute("PPI") }, c => c.UniqueIdentifier)
        {
        }

        public ProcurementContract GetProcurementContractByUniqueIdentifier(string uniqueIdentifier) => Find(uniqueIdentifier);
    }

    public class ProcurementContract
    {
        public static readonly ProcurementContractRepository Repository = new ProcurementContractRepository();
        public string UniqueIdentifier { get; set; }
        public string PPI { get; set; }
    }

    public class UserTask
    {
        public static readonly Repository<UserTask> Repository = new Repository<UserTask>("UserTask", e => new UserTask { Id = (long)e.Attribute("Id") }, t => t.Id);
        public long Id { get; set; }
        public string ExecutedOptionName { get; set; }
    }

    public class ContractUserApproval
    {
        public static readonly Repository<ContractUserApproval> Repository = new Repository<ContractUserApproval>("ContractUserApproval", e => new ContractUserApproval { Id = (long)e.Attribute("Id") }, a => a.Id);
        public long Id { get; set; }
        public string ApprovedBy { get; set; }
        public string ApprovalDate { get; set; }
    }

    public class AssignationHistoryItem
    {
        public string UserName { get; set; }
        public string ExecutedOptionName { get; set; }
    }
}

namespace NextWay.Entities.Community.Users
{
    public class User
    {
        public long Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class UserAccess
    {
        public string UserName { get; set; }
    }
}
