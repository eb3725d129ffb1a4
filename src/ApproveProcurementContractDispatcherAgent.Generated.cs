/*
 * Runs the procurement contract approval business transaction for one outbox item and reports the
 * outcome as a delivery report. The item's content must be a DataFields XML document. SendItem
 * parses it and has LoadXmlData copy each known element into the agent's string fields. Those
 * fields then drive the contract lookup, the session culture, two user service calls and, through
 * CreateApproveProcurementContractBusinessTransactionInput, the transaction input. Because every
 * field is set only in LoadXmlData, it must run before anything reads them, and the fields hold
 * the values of the most recent item parsed.
 */
namespace Fenlalio.Communication.Library.ApproveProcurementContractDispatcherAgent
{
    using Fenlalio.CommonLibrary.BusinessTransactions;
    using Fenlalio.CommonLibrary.Common;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.Communication.Library.DispatcherAgent;
    using Fenlalio.CommonLibrary.SOA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using NextWay.Entities.Marketplace.Tendering;
    using NextWay.ContractsManagement.Entities.Tendering.BusinessTransactions;
    using NextWay.Entities.Community.Users;
    using NextWay.Services.Community.Contracts.Users;
    
    /// <summary>
    /// Dispatcher agent whose send step runs the approval transaction instead of delivering a
    /// message.
    /// </summary>
    internal class ApproveProcurementContractDispatcherAgent : DispatcherAgentBase
    {
        #region Fields
        
        /// <summary>
        /// Every field is the raw InnerXml of one DataFields child element, or null when that
        /// element is absent. They are overwritten on each call to LoadXmlData.
        /// </summary>
        private string _senderCompanyCode;
        private string _userCode;
        private string _cultureCode;
        private string _languageCode;
        private string _procurementContractId;
        private string _procurementContractUID;
        private string _previousSupervisorCode;
        private string _previousExpenditureApproverCode;
        private string _currentStepExecutedOptionName;
        private string _userTaskID;
        private string _assignationHistoryItemPosition;
        private string _budgetSettingsHTML;
        private string _budgetCommitmentSettings;
        private string _contractUserApprovalId;
        private string _approvalDateUserTask;
        private string _budgetSettingsHTMLPrinted;
        private string _budgetCommitmentSettingsPrinted;
        private string _questionnaireHTMLPrinted;
        private string _contractExecutionIsVisible;
        
        #endregion Fields
        
        /// <summary>
        /// Only the first target recipient is used and the rest are ignored. The returned list
        /// carries the success or error report for that recipient.
        /// </summary>
        public override IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
            List<DeliveryReport> deliveryReportList = new List<DeliveryReport>();
            var targetRecipient = targetRecipients.FirstOrDefault();
            // With no recipients, an error report is added and the method returns before any XML
            // parsing or service call.
            if (targetRecipient == null)
            {
                var error = "No recipient specified.";
                base.AddErrorsToDeliveryReportList(deliveryReportList, targetRecipient, error);
                return deliveryReportList;
            }
            
            var fields = targetRecipient.Fields;
            var usercodeField = fields.FirstOrDefault(
                field => field.Name == AddressFieldNameEnum.EmailAddress);
            
            
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entity references in the content are not fetched
            // while it loads.
            xmlDoc.XmlResolver = null;
            // Malformed content makes LoadXml throw an XmlException, which is not caught here.
            xmlDoc.LoadXml(item.ContentData);
            
            // This call must come before the contract lookup below, because it is what sets
            // _procurementContractUID.
            LoadXmlData(xmlDoc);
            
            // The contract is found by the unique identifier from the message, not by the
            // procurementContractId element.
            ProcurementContract procurementContract = ProcurementContract.Repository.GetProcurementContractByUniqueIdentifier(this._procurementContractUID);
            
            var application = new ApplicationInfo
            {
                ClientApplicationDateTime = DateTime.UtcNow,
                ClientApplicationName = ApplicationNamesEnum.BusinessIntegrationWebPortal
            };
            
            // The session runs as the system user and company, while culture and language come
            // from the message and stay null if those elements are missing.
            var session = new SessionInfo
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode,
                CultureCode = this._cultureCode,
                LanguageCode = this._languageCode
            };
            
            // Process info ties the transaction to the contract through its PPI and unique
            // identifier.
            var processInfo = new ProcessInfo()
            {
                ProcessCodeBuyerSide = procurementContract.PPI,
                DocumentIdentifier = procurementContract.UniqueIdentifier,
                DocumentType = "NextWay.Entities.Marketplace.Tendering.ProcurementContract",
            };
            
            // This one transaction object is both the invocation context of the user service
            // requests and the context wrapped by the approval transaction further down.
            var businessTransaction = new BusinessTransaction("ApproveProcurementContract", application, session, processInfo, false);
            
            IRequestCaller invocationContext = businessTransaction;
            
            var user = new User();
            var userAccess = new UserAccess();
            // Convert.ToInt64 turns a null string into 0 and throws a FormatException on
            // non-numeric text, so "42" becomes 42 and a missing element becomes id 0.
            var userTaskID = Convert.ToInt64(this._userTaskID);
            var contractUserApprovalId = Convert.ToInt64(this._contractUserApprovalId);
            
            // Each service call uses its own client, which the using block disposes as soon as its
            // response is read.
            using (var usersServiceClient = new UsersServiceClient())
            {
                // The same user code is sent here as a user code and below as a user access code.
                var userByCodeMessage = new GetUserByUserCodeRequestMessage(invocationContext)
                {
                    UserCode = this._userCode
                };
                var userByCodeResponseMessage = usersServiceClient.GetUserByUserCode(userByCodeMessage);
                user.DisplayName = userByCodeResponseMessage.QueryResult.DisplayName;
                user.Id = userByCodeResponseMessage.QueryResult.UserId;
            }
            
            using (var usersServiceClient = new UsersServiceClient())
            {
                var userAccessByCodeMessage = new GetUserAccessByUserAccesCodeRequestMessage(invocationContext)
                {
                    UserAccessCode = this._userCode
                };
                var responseMessage = usersServiceClient.GetUserAccessByUserAccesCode(userAccessByCodeMessage);
                userAccess.UserName = responseMessage.QueryResult.Items.FirstOrDefault().UserName;
            }
            
            // Both records are loaded by the ids parsed above, so a missing element means a lookup
            // of id 0.
            UserTask userTask = UserTask.Repository.GetById(userTaskID);
            ContractUserApproval contractUserApproval = ContractUserApproval.Repository.GetById(contractUserApprovalId);
            
            ApproveProcurementContractBusinessTransactionInput inputParameters = CreateApproveProcurementContractBusinessTransactionInput(procurementContract, user, userAccess, userTask, contractUserApproval);
            
            ApproveProcurementContractBusinessTransactionOuput output = new ApproveProcurementContractBusinessTransactionOuput();
            
            // Input must be assigned before Execute, and Output is read after Execute but before
            // the transaction is disposed.
            using (var approveBusinessTransaction = new ApproveProcurementContractBusinessTransaction(businessTransaction))
            {
                approveBusinessTransaction.Input = inputParameters;
                
                approveBusinessTransaction.Execute();
                
                output = approveBusinessTransaction.Output;
            }
            
            // Success needs a non-null output whose ErrorMessage is null or empty, so an empty
            // string still counts as delivered.
            if (output != null)
            {
                if (string.IsNullOrEmpty(output.ErrorMessage))
                {
                    base.AddSuccessToDeliveryReportList(deliveryReportList, targetRecipient, AcknowledgeTypeEnum.MessageDelivered);
                }
                else
                {
                    base.AddErrorsToDeliveryReportList(deliveryReportList, targetRecipient, output.ErrorMessage);
                }
            }
            else
            {
                base.AddErrorsToDeliveryReportList(deliveryReportList, targetRecipient, "CreateReplyAnalysisFromInboxEnvelopeIdsBusinessTransaction - Ouput NULL");
            }
            return deliveryReportList;
        }
        
        /// <summary>
        /// Copies the parsed fields and the looked-up objects into the transaction input. The only
        /// conversion is the visibility flag, which becomes a three-state value.
        /// </summary>
        private ApproveProcurementContractBusinessTransactionInput CreateApproveProcurementContractBusinessTransactionInput(ProcurementContract procurementContract, User user, UserAccess userAccess, UserTask userTask, ContractUserApproval contractUserApproval)
        {
            bool? visibility = null;
            // A missing or empty element leaves the flag null. "true" or "False" parse
            // case-insensitively to true or false, while text such as "yes" makes Boolean.Parse
            // throw a FormatException.
            if (!string.IsNullOrEmpty(this._contractExecutionIsVisible))
            {
                visibility = Boolean.Parse(this._contractExecutionIsVisible);
            }
            // AssignationHistoryItem gets a new, empty object rather than anything read from the
            // message.
            var input = new ApproveProcurementContractBusinessTransactionInput()
            {
                UserCode = this._userCode,
                DisplayName = user.DisplayName,
                PreviousSupervisorCode = this._previousSupervisorCode,
                PreviousExpenditureApproverCode = this._previousExpenditureApproverCode,
                CurrentStepExecutedOptionName = this._currentStepExecutedOptionName,
                CurrentUserName = userAccess.UserName,
                ApprovedUserTask = userTask,
                CurrentContract = procurementContract,
                CurrentContractUserApproval = contractUserApproval,
                AssignationHistoryItem = new AssignationHistoryItem(),
                BudgetSettingsHTML = this._budgetSettingsHTML,
                BudgetCommitmentSettings = this._budgetCommitmentSettings,
                ApprovalDateUserTask = this._approvalDateUserTask,
                BudgetSettingsHTMLPrinted = this._budgetSettingsHTMLPrinted,
                BudgetCommitmentSettingsPrinted = this._budgetCommitmentSettingsPrinted,
                QuestionnaireHTMLPrinted = this._questionnaireHTMLPrinted,
                ContractExecutionIsVisible = visibility
            };
            
            return input;
        }
        
        /// <summary>
        /// Reads each expected child of the DataFields element into its field, leaving the field
        /// null when the element is absent. Three printed-HTML values are then trimmed.
        /// </summary>
        private void LoadXmlData(XmlDocument xmlDoc)
        {
			// xmlDoc["DataFields"] finds the top-level element by exact name. If the root has
			// another name, the indexer gives null and this line throws a NullReferenceException.
			// Child names are case-sensitive and differ in style, such as companycode versus
			// cultureCode, so each must match exactly.
			this._senderCompanyCode = xmlDoc["DataFields"]["companycode"] != null ? xmlDoc["DataFields"]["companycode"].InnerXml : null;
			// InnerXml returns markup rather than text, so escaped characters stay escaped, for
			// example "a &amp; b" is stored as written.
			this._userCode = xmlDoc["DataFields"]["usercode"] != null ? xmlDoc["DataFields"]["usercode"].InnerXml : null;
			this._cultureCode = xmlDoc["DataFields"]["cultureCode"] != null ? xmlDoc["DataFields"]["cultureCode"].InnerXml : null;
			this._languageCode = xmlDoc["DataFields"]["languageCode"] != null ? xmlDoc["DataFields"]["languageCode"].InnerXml : null;
			this._procurementContractId = xmlDoc["DataFields"]["procurementContractId"] != null ? xmlDoc["DataFields"]["procurementContractId"].InnerXml : null;
			this._procurementContractUID = xmlDoc["DataFields"]["procurementContractUID"] != null ? xmlDoc["DataFields"]["procurementContractUID"].InnerXml : null;
			this._previousSupervisorCode = xmlDoc["DataFields"]["previousSupervisorCode"] != null ? xmlDoc["DataFields"]["previousSupervisorCode"].InnerXml : null;
			this._previousExpenditureApproverCode = xmlDoc["DataFields"]["previousExpenditureApproverCode"] != null ? xmlDoc["DataFields"]["previousExpenditureApproverCode"].InnerXml : null;
			// This value and contractUserApprovalId are later converted with Convert.ToInt64 in
			// SendItem.
			this._userTaskID = xmlDoc["DataFields"]["userTaskID"] != null ? xmlDoc["DataFields"]["userTaskID"].InnerXml : null;
			this._assignationHistoryItemPosition = xmlDoc["DataFields"]["assignationHistoryItemPosition"] != null ? xmlDoc["DataFields"]["assignationHistoryItemPosition"].InnerXml : null;
			this._budgetSettingsHTML = xmlDoc["DataFields"]["budgetSettingsHTML"] != null ? xmlDoc["DataFields"]["budgetSettingsHTML"].InnerXml : null;
			this._budgetCommitmentSettings = xmlDoc["DataFields"]["budgetCommitmentSettings"] != null ? xmlDoc["DataFields"]["budgetCommitmentSettings"].InnerXml : null;
			this._contractUserApprovalId = xmlDoc["DataFields"]["contractUserApprovalId"] != null ? xmlDoc["DataFields"]["contractUserApprovalId"].InnerXml : null;
			this._currentStepExecutedOptionName = xmlDoc["DataFields"]["currentStepExecutedOptionName"] != null ? xmlDoc["DataFields"]["currentStepExecutedOptionName"].InnerXml : null;
			this._approvalDateUserTask = xmlDoc["DataFields"]["approvalDateUserTask"] != null ? xmlDoc["DataFields"]["approvalDateUserTask"].InnerXml : null;
			this._budgetSettingsHTMLPrinted = xmlDoc["DataFields"]["budgetSettingsHTMLPrinted"] != null ? xmlDoc["DataFields"]["budgetSettingsHTMLPrinted"].InnerXml : null;
            if (this._budgetSettingsHTMLPrinted != null)
            {
                // The printed HTML fields arrive wrapped in a CDATA section, and InnerXml keeps
                // that markup. Values of 12 characters or more lose their last 3 and first 9
                // characters, so "<![CDATA[<p>x</p>]]>" (20 characters) becomes "<p>x</p>" and an
                // empty "<![CDATA[]]>" (12 characters) becomes "". Shorter values are kept
                // unchanged.
                this._budgetSettingsHTMLPrinted = this._budgetSettingsHTMLPrinted.Length >= 12 ? this._budgetSettingsHTMLPrinted.Substring(0, this._budgetSettingsHTMLPrinted.Length - 3).Remove(0, 9) : this._budgetSettingsHTMLPrinted;
            }
			// The trimming for this value depends only on its length, not on whether it really
			// starts with a CDATA marker.
			this._budgetCommitmentSettingsPrinted = xmlDoc["DataFields"]["budgetCommitmentSettingsPrinted"] != null ? xmlDoc["DataFields"]["budgetCommitmentSettingsPrinted"].InnerXml : null;
            if (this._budgetCommitmentSettingsPrinted != null)
            {
                // Same trimming as the budget settings HTML: drop 9 leading and 3 trailing
                // characters only when the value is 12 or longer.
                this._budgetCommitmentSettingsPrinted = this._budgetCommitmentSettingsPrinted.Length >= 12 ? this._budgetCommitmentSettingsPrinted.Substring(0, this._budgetCommitmentSettingsPrinted.Length - 3).Remove(0, 9) : this._budgetCommitmentSettingsPrinted;
            }
			this._questionnaireHTMLPrinted = xmlDoc["DataFields"]["questionnaireHTMLPrinted"] != null ? xmlDoc["DataFields"]["questionnaireHTMLPrinted"].InnerXml : null;
            if (this._questionnaireHTMLPrinted != null)
            {
                // Same trimming as the budget settings HTML: drop 9 leading and 3 trailing
                // characters only when the value is 12 or longer.
                this._questionnaireHTMLPrinted = this._questionnaireHTMLPrinted.Length >= 12 ? this._questionnaireHTMLPrinted.Substring(0, this._questionnaireHTMLPrinted.Length - 3).Remove(0, 9) : this._questionnaireHTMLPrinted;
            }
			// This value is kept as raw text here and only parsed to a boolean when the
			// transaction input is built.
			this._contractExecutionIsVisible = xmlDoc["DataFields"]["contractExecutionIsVisible"] != null ? xmlDoc["DataFields"]["contractExecutionIsVisible"].InnerXml : null;        
        }
        
        
    }
}
