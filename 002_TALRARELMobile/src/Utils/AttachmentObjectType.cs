namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Attachment object type
    /// </summary>
    public enum AttachmentObjectType
    {
        /// <summary>Tenant</summary>
        Tenant = 1,
        /// <summary>Owner</summary>
        PropertyOwner = 2,
        /// <summary>Property</summary>
        Property = 3,
        /// <summary>Unit</summary>
        Unit = 4,
        /// <summary>Vendor</summary>
        Vendor = 5,
        /// <summary>GL Account</summary>
        Account = 7,
        /// <summary>Person</summary>
        Person = 8,
        /// <summary>Unit Type</summary>
        UnitType = 10,
        /// <summary>Portfolio</summary>
        PropertyList = 11,
        /// <summary>Charge Code</summary>
        ChargeCode = 12,
        /// <summary>Charge</summary>
        Charge = 13,
        /// <summary>Bank</summary>
        Bank = 14,
        /// <summary>Receipt Methods</summary>
        Receipt = 15,
        /// <summary>Journal Entry</summary>
        Journal = 16,
        /// <summary>Prospect</summary>
        Prospect = 23,
        /// <summary>Work Order</summary>
        WorkOrder = 25,
        /// <summary>Purchase Order</summary>
        PurchaseOrder = 26,
        /// <summary>Item Type</summary>
        ItemType = 27,
        /// <summary>Fixed Asset</summary>
        FixedAsset = 28,
        /// <summary>Rec WO</summary>
        RecurringWO = 29,
        /// <summary>AP Invoice</summary>
        Payable = 30,
        /// <summary>Rec PO</summary>
        RecurringPO = 42,
        /// <summary>Job Master</summary>
        Job = 65,
        /// <summary>Prime Change Order</summary>
        ChangeOrder = 66,
        /// <summary>Category</summary>
        Category = 67,
        /// <summary>CamRule</summary>
        Camrule = 74,
        /// <summary>Employee (Maintenance)</summary>
        Employee = 79,
        /// <summary>Memo</summary>
        Memo = 88,
        /// <summary>Sales Budget Contract</summary>
        Contract = 91,
        /// <summary>Roommate</summary>
        Roommate = 93,
        /// <summary>Budget Revision</summary>
        BudgetRevision = 126,
        /// <summary>
        /// Every value is set by hand and the list skips numbers (6, 9, 17 to 22 and more), so a
        /// member stands for its number, not its place; inserting a member between two others
        /// changes no other value.
        /// </summary>
        JobCostAdjustment = 127,
        /// <summary>Contract Change Order</summary>
        ContractChangeOrder = 133,
        /// <summary>
        /// Casting an int that matches no member, such as 6, gives an undefined
        /// AttachmentObjectType rather than an exception, so code reading these numbers from
        /// elsewhere needs Enum.IsDefined to reject them.
        /// </summary>
        FDI50058 = 179,
        /// <summary>Purchase Requisition</summary>
        PurchaseRequisition = 184,
        /// <summary>Work Order Template</summary>
        WorkOrderTemplate = 186,
        /// <summary>Supplier</summary>
        Supplier = 189,
        /// <summary>Check</summary>
        Check = 191,
        /// <summary>Building</summary>
        Building = 239,
        /// <summary>Inspection</summary>
        Inspection = 246,
        /// <summary>
        /// No member has the value 0, so default(AttachmentObjectType), and any field left unset,
        /// matches no name here.
        /// </summary>
        PHAFamilyDetail = 321,
        /// <summary>Visitor</summary>
        Guest = 380,
        InventoryLocation = 410,
        /// <summary>Inventory</summary>
        Inventory = 411,
        DepreciationGroup = 412,
        InventoryItem = 414,
        /// <summary>Warranty</summary>
        Warranty = 415,
        /// <summary>Waiving Requisition</summary>
        InventoryDistribution = 416,
        /// <summary>Forecast Analysis</summary>
        DCFAnalysis = 423,
        /// <summary>DCF Property</summary>
        ForcastingProperty = 443,
        /// <summary>Forecast Portfolio</summary>
        DCFPortfolio = 444,
        /// <summary>Fund</summary>
        Fund = 460,
        /// <summary>Fund Transaction</summary>
        FundTran = 461,
        /// <summary>Owner</summary>
        Customer = 478,
        /// <summary>Contact</summary>
        Contact = 479,
        /// <summary>Floor</summary>
        Floor = 480,
        /// <summary>Commercial Lease Deal</summary>
        CommLeaseDeal = 508,
        CommAmendment = 525,
        CommOption = 530,
        /// <summary>Sales Data</summary>
        CommSalesData = 531,
        /// <summary>Lease</summary>
        CommLease = 542,
        Draw = 543,
        FundingSource = 545,
        /// <summary>Room</summary>
        Room = 567,
        /// <summary>Bed</summary>
        Bed = 568,
        /// <summary>Revenue Alteration</summary>
        RevMgmtUnitType = 585,
        ComparisonProperty = 586,
        /// <summary>Forecast</summary>
        Forecast = 590,
        SeniorClinicalInfo = 592,
        SeniorProspect = 596,
        /// <summary>Bus Partner Master</summary>
        SeniorContact = 597,
        /// <summary>SeniorReferral</summary>
        SeniorReferral = 598,
        /// <summary>
        /// The values jump by large steps here and further down (1783, 2001, 3001, 4000, 5051), so
        /// a new member must take an unused number rather than the next one in line.
        /// </summary>
        CommProspect = 1783,
        CommSuite = 1784,
        UnitSaleProposal = 1801,
        UnitSaleAmendment = 1802,
        UnitSaleHandover = 1803,
        CondoOwner = 2001,
        CondoMeeting = 2003,
        CondoMgmtContract = 2004,
        CondoViolation = 2005,
        CondoPurchase = 2006,
        InternationalProspect = 3001,
        OtherApplicants = 3002,
        /// <summary>
        /// Changing an existing number, e.g. EstateUnit from 4000, changes the meaning of any int
        /// already stored or sent for that member.
        /// </summary>
        EstateUnit = 4000,
        ShadowProperty = 4999,
        OGEntity = 5051,
        OGTransaction = 5052,
        /// <summary>Capital Budget Plan</summary>
        AdvancedBudget = 11001,
        /// <summary>Custom Data</summary>
        CustomData = 20001,
        /// <summary>Lender AP Invoice</summary>
        MortgageAP = 20002,
        /// <summary>Invoice Register</summary>
        InvoiceRegister = 20003,
        /// <summary>AP Template</summary>
        APTemplate = 20004,
        /// <summary>Originator</summary>
        Originator = 20005,
        /// <summary>TaxParcel</summary>
        TaxParcel = 20006,
        /// <summary>InsurancePolicy</summary>
        InsurancePolicy = 20007,
        /// <summary>Loan</summary>
        Loan = 20008,
        /// <summary>GLDisbursement</summary>
        GLDisbursement = 20009,
        /// <summary>Insurance</summary>
        Insurance = 20010,
        /// <summary>
        /// These three take 20015 to 20017 in a row, so any new number inside that run would
        /// duplicate one already used.
        /// </summary>
        DueDiligenceProperty = 20015,
        DueDiligenceUnit = 20016,
        DueDiligenceUnitType = 20017,
        /// <summary>Funding Process</summary>
        BulkEmailBatch = 20018,
        /// <summary>RFP</summary>
        RFP = 20050,
        /// <summary>Listing</summary>
        Opportunity = 21001,
        /// <summary>Purchase Offer</summary>
        FundingRequest = 21002,
        /// <summary>TALRAREL Contact Address</summary>
        InvestorCRMClient = 21005,
        /// <summary>TALRAREL Contact Emails</summary>
        InvestorCRMProposal = 21006,
        /// <summary>
        /// The InvestorCRM and Fund members fill 21007 to 21017 without a gap; a new member belongs
        /// in an unused gap, not inside this run.
        /// </summary>
        InvestorCRMLead = 21007,
        InvestorCRMCommitment = 21008,
        InvestorCRMRealEstate = 21009,
        InvestorCRMDebt = 21010,
        InvestorCRMPrivateEquity = 21011,
        InvestorCRMPublicEquity = 21012,
        InvestorCRMAlternatives = 21013,
        FundCapitalCall = 21014,
        FundROCorDistribution = 21015,
        FundIncomeorFeeAllocation = 21016,
        FundBatchAllocation = 21017,
        ServiceContract = 22003,
        /// <summary>Renewal Activity</summary>
        PPMTaskGroup = 22006,
        /// <summary>Renewal Template</summary>
        PPMTaskTemplate = 22007,
        PPMTask = 22008,
        /// <summary>Renewal</summary>
        PPMAgreement = 22009,
        /// <summary>Vendor Proposal</summary>
        WOVendorProposal = 22010,
        WOVendorCafeSetup = 22011,
        /// <summary>Common Area</summary>
        CommonArea = 22012,
        CommDeposit = 23001,
        CommClause = 23002,
        LOC = 23003,
        DataProvider = 24002,
        /// <summary>Valuation</summary>
        DataValuation = 25002,
        /// <summary>Case</summary>
        CaseTrackingSystem = 26021,
        /// <summary>Incident</summary>
        IncidentTracking = 28001,
        SeniorAllContacts = 28002,
        JobBudgetTran = 29008,
        /// <summary>Reported By</summary>
        IncidentTrackingReportedBy = 30001,
        /// <summary>Person Affected</summary>
        IncidentTrackingPersonAffected = 30002,
        /// <summary>Approved By</summary>
        IncidentTrackingApprovedBy = 30003,
        /// <summary>
        /// Every value here is distinct; a repeated value would make ToString and Enum.Parse give
        /// back only one of the names sharing it. This last member has no trailing comma, so a new
        /// member after it needs one added.
        /// </summary>
        CoopApplication = 34002
    }
}
