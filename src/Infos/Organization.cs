/*
 * Builds the organization listing. Each organizations row is joined to the contact record that
 * shares its id, then to its default phone, account manager, stage and stage status, SAP CIN
 * details, and default address with its state and city. GetDefaultSort orders the rows by
 * organization name, and GetContactColumns extends the base class's default user column list with
 * the organization id.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace CALBETRA.Infos
{
    [Serializable]
    public class Organization : BaseInfo
    {
        #region Properties
        public enum Property
        {
            OrganizationId,
            OrganizationName,
            ContactName,
            OrgContactId,
            StatusId,
            OrganizationGroupId,
            LeadStatusId,
            StageId,
            VersionGuid,
            ContactId,
            OrgContactName,
            AddressName,
            CityName,
            TagName,
            StateName,
            CIN,
            DefaultAddressId,
            DefaultEmailId,
            PhoneNumber,
            RefGuid,
            OwnerId,
            AssignedTenantId,
            Notes,
            DefaultOrgContactId,
            StageStatusName,
            SapCIN
        }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public long DefaultAddressId { get; set; }
        /// <summary>
        /// Matches the refstatusid column, which GetQuery takes from the stage status rather than
        /// from the organization's statusid.
        /// </summary>
        public int RefStatusId { get; set; }
        public string SapCIN { get; set; }
        public long DefaultEmailId { get; set; }
        public string ContactName { get; set; }
        public long DefaultOrgContactId { get; set; }
        public string PhoneNumber { get; set; }
        public string StageStatusName { get; set; }
        public string AddressName { get; set; }
        public string CityName { get; set; }
        public string StateName { get; set; }
        public string TagName { get; set; }
        public string EmailAddress { get; set; }
        public long InstalledAppId { get; set; }
        public long OrganizationTypeId { get; set; }
        #endregion Properties

        #region Methods

        public string __TableName => "vw_GalmelioCrm_OrganizationInfo";

        public List<UserColumn> GetContactColumns()
        {
            // The list comes from the base class and is extended here. The added entry names the
            // OrganizationId column and sets IsEmployee to false, so callers get the defaults plus
            // this one column.
            List<UserColumn> userColumns = base.GetDefautUserColumns();
            userColumns.Add(new UserColumn() { ColumnName = C(Property.OrganizationId), IsEmployee = false });
            return userColumns;
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            // Ordering is by the OrganizationName enum member, which the query produces by
            // aliasing the contact's contactname.
            sorts.Add(new Unibase.Data.Sorting.Sort(C(Organization.Property.OrganizationName)));
            return sorts;
        }

        public override Select GetQuery()
        {
            // An organization is itself a row in galmeliocrm_contacts whose contactid equals
            // organizationid. Its name, notes, CIN and default address, number and email ids
            // therefore come from that contact row. galmeliocrm_contacts_1 is the account manager
            // and supplies managername and managerid. accountid is also returned a second time as
            // pk_id.
            string[] columns = new string[]{
          "galmeliocrm_organizations.organizationid",
          "galmeliocrm_organizations.organizationgroupid",
          "galmeliocrm_organizations.defaultorgcontactid",
          "galmeliocrm_organizations.reforgid",
          "galmeliocrm_organizations.createddate",
          "galmeliocrm_contacts.defaulturlid",
          "galmeliocrm_contacts.tenantid",
          "galmeliocrm_contacts.defaultaddressid",
          "galmeliocrm_contacts.defaultnumberid",
          "galmeliocrm_contacts.defaultemailid",
          "galmeliocrm_contacts.contactid",
          "galmeliocrm_contacts.photourl",
          "galmeliocrm_contacts.cin",
          "galmeliocrm_organizations.accountmanagerid",
          "galmeliocrm_contacts_1.contactname AS managername",
          "galmeliocrm_contacts.notes",
          "galmeliocrm_contacts.legalname",
          "galmeliocrm_contacts.contactname AS organizationname",
          "galmeliocrm_contacts.contacttypeid",
          "galmeliocrm_contactnumbers.phonenumber",
          "galmeliocrm_contacts.titleid",
          "galmeliocrm_contacts.galmelioid",
          "galmeliocrm_organizations.statusid",
          "galmeliocrm_organizations.createddate AS expr1",
          "galmeliocrm_organizations.createdby",
          "galmeliocrm_organizations.lastupdateddate",
          "galmeliocrm_organizations.lastupdatedby",
          "galmeliocrm_organizations.latid",
          "galmeliocrm_organizations.lngid",
          "galmeliocrm_organizations.sourceid",
          "galmeliocrm_organizations.ownerid",
          "galmeliocrm_organizations.remoteid",
          "galmeliocrm_organizations.stageupdateddate",
          "galmeliocrm_organizations.reasonid",
          "galmeliocrm_organizations.stageid",
          "galmeliocrm_organizations.versionguid",
          "galmeliocrm_contacts.accountid",
          "galmeliocrm_contacts_1.contactid AS managerid",
          "galmeliocrm_organizations.organizationtypeid","galmeliocrm_contacts.defaultloginphonenumber","galmeliocrm_contacts.defaultloginemail",
          "galmeliocrm_contacts.accountid AS pk_id",
          "unibase_stagestatus.stagestatusname",
          "sprlcrm_contactdetails.sapcin",
          "unibase_stages.stagename",
          "unibase_stagestatus.refstatusid",
          "galmeliocrm_states.statename",
          "galmeliocrm_cities.cityname"
          };
            // The contacts join is inner, so an organization without its contact row is excluded.
            // The phone, account manager, stage and SAP CIN joins are left outer and leave nulls
            // when nothing matches. The address, state and city joins are inner, so an
            // organization appears only if its default address id points at an address row whose
            // state and city both exist. Those rows are where statename and cityname come from.
            Select query = new Select("galmeliocrm_organizations")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_organizations.organizationid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_1", Exp.EqColumns("galmeliocrm_organizations.accountmanagerid", "galmeliocrm_contacts_1.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts contacts_createdby", Exp.EqColumns("galmeliocrm_contacts.createdby", "contacts_createdby.contactid"))
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliocrm_organizations.stageid", "unibase_stages.stageid"))
                .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                .LeftOuterJoin("sprlcrm_contactdetails", Exp.EqColumns("galmeliocrm_contacts.contactid", "sprlcrm_contactdetails.contactid"))
                  .InnerJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contacts.defaultaddressid", "galmeliocrm_contactaddress.contactaddressid"))
                   .InnerJoin("galmeliocrm_states", Exp.EqColumns("galmeliocrm_contactaddress.stateid", "galmeliocrm_states.stateid"))
                   .InnerJoin("galmeliocrm_cities", Exp.EqColumns("galmeliocrm_contactaddress.cityid", "galmeliocrm_cities.cityid"));
            return query;
        }

        #endregion Methods
    }
}
