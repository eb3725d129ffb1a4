// Does the dispatcher's part: sends each item file through one agent and prints its reports.
// Usage: Example <recipient e-mail address, or "" for none> <item file>...
namespace Example
{
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.Communication.Library.ApproveProcurementContractDispatcherAgent;
    using System;
    using System.IO;
    using System.Linq;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var recipients = new CommunicationAddress[0];
            if (args[0] != "")
            {
                var recipient = new CommunicationAddress();
                recipient.Fields.Add(new AddressField { Name = AddressFieldNameEnum.EmailAddress, Value = args[0] });
                recipients = new[] { recipient };
            }
            var agent = new ApproveProcurementContractDispatcherAgent();
            foreach (var file in args.Skip(1))
            {
                var item = new OutboxItem { ContentData = File.ReadAllText(file) };
                foreach (var report in agent.SendItem(item, recipients, false))
                {
                    Console.WriteLine($"{file}: {report.ErrorMessage ?? report.AcknowledgeType.ToString()}");
                }
            }
        }
    }
}
