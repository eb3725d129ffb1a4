namespace Fenlalio.Communication.Library.DispatcherAgent
{
    using Fenlalio.CommonLibrary.Entities.Communications;
    using System.Collections.Generic;

    /// <summary>
    /// What the communication library's dispatcher calls on each agent: SendItem, and the helpers
    /// that add one delivery report for a recipient to the list the agent returns.
    /// </summary>
    public abstract class DispatcherAgentBase
    {
        public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> deliveryReportList, CommunicationAddress targetRecipient, string error)
        {
            deliveryReportList.Add(new DeliveryReport { Recipient = targetRecipient, ErrorMessage = error });
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> deliveryReportList, CommunicationAddress targetRecipient, AcknowledgeTypeEnum acknowledgeType)
        {
            deliveryReportList.Add(new DeliveryReport { Recipient = targetRecipient, AcknowledgeType = acknowledgeType });
        }
    }
}
