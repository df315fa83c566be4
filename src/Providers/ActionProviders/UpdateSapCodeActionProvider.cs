/*
 * Stores a SAP customer code for a contact found by cin and then moves its organization to the
 * Activated stage. ExecuteAsync reads cin and sapcin from the submitted form data. It looks up the
 * contact and its organization's stage, installed app id and version guid by cin. It then updates
 * or inserts sapcin in sprlcrm_contactdetails. Only after one of those writes does it fetch the
 * stages for that installed app and change the organization's stage, using the values read earlier
 * as the old stage and context.
 */
namespace CALBETRA.Providers.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Apps.Requests;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;
    using Unibase.Dependency;
    using Galmelio.CRM;

    public class UpdateSapCodeActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // The value has the form Type,Assembly, so it has to change if the namespace,
                // class name or assembly name changes.
                return "CALBETRA.Providers.ActionProviders.UpdateSapCodeActionProvider,CALBETRA";
            }
        }

        public string FormActionName { get { return "Sap Integration"; } }

        public string Description { get { return "Sap Integration"; } }

        public UniqueKey UniqueId { get { return Actions.UpdateSapIntegration; } }

        public int ActionType { get { return 1; } }

        /// <summary>
        /// Each read builds a new list, so a caller that edits the returned list does not change
        /// the apps this action applies to.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>
                {
                    Actions.Customers,
                };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic pkId = providerObject.IdValue;

            dynamic obj = providerObject.RequestObject;
            var docParameterList = providerObject.DocParametersList;
            var defaultPk = providerObject.DefaultPKValue;
            // The same request object is read as a dictionary, and its cin and sapcin entries
            // drive the lookup and the stored code.
            IDictionary<string, dynamic> data = providerObject.RequestObject;

            var dbContext = DependencyConfig.Resolve<IDbContext>();

            var contactID = Convert.ToInt64(data["contactid"].ToString());
            long orgStageID = 0;
            long orgInstalledAppID = 0;
            string orgVersionGuid = "";
            contactID = 0;
            bool isUpdate = false;

            // contactID is zero at this point, so the lookup by cin always runs and sets the
            // contact id plus the organization's stage, installed app id and version guid that the
            // stage change needs later.
            if (contactID==0)
            {

                var orgSql = new Select("galmeliocrm_contacts")
                    .Columns(new string[] { "galmeliocrm_organizations.stageid as orgstage,galmeliocrm_contacts.*,galmeliocrm_organizations.installedappid as orginstaledappid,galmeliocrm_organizations.versionguid as orgversionguid" })
                    .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid"))
                    .Where("cin", (object)data["cin"].ToString());
                var colOrgParameters = new List<Parameter>();
                colOrgParameters.Add(new Parameter("cin", data["cin"].ToString()));
                var orgDataTable = await dbContext.GetTableAsync(GetConnectionAsync(request), orgSql.ToString(), InstructionType.SQL, colOrgParameters);

                
                // When no contact matches the cin, the action ends with error code 1 before
                // anything is written.
                if (orgDataTable.Rows.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", " Customer Not Found", null);
                }
                // If several rows match the cin, only the first row is used.
                contactID = Convert.ToInt64(orgDataTable.Rows[0]["contactid"]);
                orgStageID = Convert.ToInt64(orgDataTable.Rows[0]["orgstage"]);
                orgInstalledAppID = Convert.ToInt64(orgDataTable.Rows[0]["orginstaledappid"]);
                orgVersionGuid = orgDataTable.Rows[0]["orgversionguid"].ToString();

            }

            var stageManager = DependencyConfig.Resolve<IStageManager>();

            var sql = new Select("sprlcrm_contactdetails")
                .AllColumns()
                .Where("contactid", (object)contactID);
            var collParameters = new List<Parameter>();
            collParameters.Add(new Parameter("contactid", contactID));


            var dtTable = await dbContext.GetTableAsync(GetConnectionAsync(request), sql.ToString(), InstructionType.SQL, collParameters);


            // If a details row already exists for the contact, its sapcin is overwritten.
            // Otherwise a new row is inserted, so a found contact always ends up with a row that
            // holds the submitted code.
            if (dtTable.Rows.Count > 0)
            {
                var updateSql = new Update("sprlcrm_contactdetails")
                    .Value("sapcin", (object)data["sapcin"].ToString())
                    .Where(Exp.Eq("contactid", contactID));
                var updateResponse = await _repository.ExecuteAsync(request, updateSql);
                isUpdate = true;
            }
            else if (contactID != 0)
            {
                // Describes a new sprlcrm_contactdetails record keyed by contactdetailid, with Id
                // 0 and IsNewEntity set.
                var contactDetail = new EntityOptions
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "sprlcrm_contactdetails",
                    PkColumn = "contactdetailid",
                    IsExcludeFromAudit = false

                };


                dynamic contactDetailData = new Dictionary<string, dynamic>();
                contactDetailData.Add("ContactId", contactID);
                contactDetailData.Add("sapcin", data["sapcin"].ToString());
                var result = await _repository.SaveAsync(request, contactDetail, contactDetailData);
                isUpdate = true;
            }

            // The stage change runs only after one of the two writes above has run.
            if (isUpdate)
            {
                var stageRequest = new ChangeStage
                {
                    OldStageId = orgStageID,
                    InstalledAppId = orgInstalledAppID,
                    VersionGuid = orgVersionGuid
                };

                var appManager = DependencyConfig.Resolve<IAppManager>();

                var stageResponse = await stageManager.GetStagesAsync(SelectRequest.FromRequest(request), orgInstalledAppID);

                // The target is the stage whose name is exactly Activated in the list for the
                // organization's installed app.
                var stage = stageResponse.Result.Find(x => x.StageName == "Activated");

                stageRequest.StageId = stage.StageId;
                await stageManager.ChangeStageAsync(request, stageRequest);
            }

            // On success the response carries the form's default primary key value unchanged and
            // no object.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", new FormActionResponse { Obj = null, PkValue = defaultPk  });
        }
    }

}
