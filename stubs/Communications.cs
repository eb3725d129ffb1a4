// Stand-in for the communication library's entities: the outbox item, the recipient's address
// and the delivery report that a dispatcher agent returns.
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    using System.Collections.Generic;

    public class OutboxItem
    {
        public string ContentData { get; set; }
    }

    public enum AddressFieldNameEnum
    {
        EmailAddress
    }

    public class AddressField
    {
        public AddressFieldNameEnum Name { get; set; }
        public string Value { get; set; }
    }

    public class CommunicationAddress
    {
        public List<AddressField> Fields { get; } = new List<AddressField>();
    }

    public enum AcknowledgeTypeEnum
    {
        MessageDelivered
    }

    public class DeliveryReport
    {
        public CommunicationAddress Recipient { get; set; }
        public AcknowledgeTypeEnum? AcknowledgeType { get; set; }
        public string ErrorMessage { get; set; }
    }
}
