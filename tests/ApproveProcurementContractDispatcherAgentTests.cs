/*
 * Runs the approval dispatcher agent against the records of PlatformData.xml: one test checks a
 * successful approval and its report, the other checks the error reports. The repositories are
 * static and keep their changes in memory, so each test uses its own user task and approval ids, 1
 * and 2.
 */
namespace Tests
{
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.Communication.Library.ApproveProcurementContractDispatcherAgent;
    using NextWay.Entities.Marketplace.Tendering;
    using System;
    using System.Linq;
    using Xunit;

    public class ApproveProcurementContractDispatcherAgentTests
    {
        private readonly ApproveProcurementContractDispatcherAgent _agent = new ApproveProcurementContractDispatcherAgent();
        private readonly CommunicationAddress _recipient = new CommunicationAddress();

        private static OutboxItem Item(int userTaskId, int approvalId, string visible = "true") => new OutboxItem
        {
            ContentData = "<DataFields><usercode>jdoe</usercode><procurementContractUID>3f2b8c1e-5d4a-4e7b-9c61-0a8d2e4f6b13</procurementContractUID>"
                + $"<currentStepExecutedOptionName>Approve</currentStepExecutedOptionName><userTaskID>{userTaskId}</userTaskID>"
                + $"<contractUserApprovalId>{approvalId}</contractUserApprovalId><contractExecutionIsVisible>{visible}</contractExecutionIsVisible></DataFields>"
        };

        /// <summary>
        /// Single makes the test fail if the agent returns anything other than one report for the
        /// one recipient.
        /// </summary>
        private string Send(OutboxItem item) => _agent.SendItem(item, new[] { _recipient }, false).Single().ErrorMessage;

        [Fact]
        public void SendItem_ApprovesTheContractAndReportsDelivery()
        {
            var report = _agent.SendItem(Item(1, 1), new[] { _recipient }, false).Single();

            Assert.Same(_recipient, report.Recipient);
            Assert.Equal(AcknowledgeTypeEnum.MessageDelivered, report.AcknowledgeType);
            Assert.Null(report.ErrorMessage);
            Assert.Equal("jdoe", ContractUserApproval.Repository.GetById(1).ApprovedBy);
            Assert.Equal("Approve", UserTask.Repository.GetById(1).ExecutedOptionName);
        }

        [Fact]
        public void SendItem_ReportsErrors()
        {
            // The later success on these same ids shows that this no-recipient call, like the
            // failing calls after it, leaves approval 2 unapproved.
            var noRecipient = _agent.SendItem(Item(2, 2), new CommunicationAddress[0], false).Single();
            Assert.Null(noRecipient.Recipient);
            Assert.Null(noRecipient.AcknowledgeType);
            Assert.Equal("No recipient specified.", noRecipient.ErrorMessage);

            Assert.Throws<FormatException>(() => Send(Item(2, 2, "yes")));
            Assert.Equal("User task not found.", Send(Item(99, 2)));
            Assert.Null(Send(Item(2, 2)));
            // This passes only after the success above: approval 2 now has ApprovedBy set, so the
            // repeat is refused with the approval's id and approver.
            Assert.Equal("Contract user approval 2 was already given by jdoe.", Send(Item(2, 2)));
        }
    }
}
