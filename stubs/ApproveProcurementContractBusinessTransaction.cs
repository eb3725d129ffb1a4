// Stand-in for the platform's approval business transaction: it records the approval on the
// records it is handed, in memory.
namespace NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions
{
    using Fenlalio.CommonLibrary.BusinessTransactions;
    using NextWay.Entities.Marketplace.Tendering;
    using System;

    public class ApproveProcurementContractBusinessTransactionInput
    {
        public string UserCode { get; set; }
        public string DisplayName { get; set; }
        public string PreviousSupervisorCode { get; set; }
        public string PreviousExpenditureApproverCode { get; set; }
        public string CurrentStepExecutedOptionName { get; set; }
        public string CurrentUserName { get; set; }
        public UserTask ApprovedUserTask { get; set; }
        public ProcurementContract CurrentContract { get; set; }
        public ContractUserApproval CurrentContractUserApproval { get; set; }
        public AssignationHistoryItem AssignationHistoryItem { get; set; }
        public string BudgetSettingsHTML { get; set; }
        public string BudgetCommitmentSettings { get; set; }
        public string ApprovalDateUserTask { get; set; }
        public string BudgetSettingsHTMLPrinted { get; set; }
        public string BudgetCommitmentSettingsPrinted { get; set; }
        public string QuestionnaireHTMLPrinted { get; set; }
        public bool? ContractExecutionIsVisible { get; set; }
    }

    public class ApproveProcurementContractBusinessTransactionOuput
    {
        public string ErrorMessage { get; set; }
    }

    public class ApproveProcurementContractBusinessTransaction : IDisposable
    {
        public ApproveProcurementContractBusinessTransaction(BusinessTransaction businessTransaction)
        {
        }

        public ApproveProcurementContractBusinessTransactionInput Input { get; set; }

        public ApproveProcurementContractBusinessTransactionOuput Output { get; private set; }

        public void Execute()
        {
            var approval = Input.CurrentContractUserApproval;
            var error = Input.ApprovedUserTask == null ? "User task not found."
                : approval == null ? "Contract user approval not found."
                : approval.ApprovedBy != null ? $"Contract user approval {approval.Id} was already given by {approval.ApprovedBy}."
                : null;
            if (error == null)
            {
                approval.ApprovedBy = Input.UserCode;
                approval.ApprovalDate = Input.ApprovalDateUserTask;
                Input.ApprovedUserTask.ExecutedOptionName = Input.CurrentStepExecutedOptionName;
                Input.AssignationHistoryItem.UserName = Input.CurrentUserName;
                Input.AssignationHistoryItem.ExecutedOptionName = Input.CurrentStepExecutedOptionName;
            }
            Output = new ApproveProcurementContractBusinessTransactionOuput { ErrorMessage = error };
        }

        public void Dispose()
        {
        }
    }
}
