/*
 * Lists people attached to organizations. Each orgcontacts row is joined to the organization's
 * contact record, the person's contact record, the person's default phone number, the
 * organization's SAP CIN and the organization's stage status. GetDefaultSort orders the rows by
 * the orgcontactid column.
 */
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Forms.Reports.Infos;

namespace CALBETRA.Infos
{
    public class OrgContact : BaseInfo
    {

        #region Properties
        public enum Property
        {
            OrgContactId,
            Organizationid,
            SapCin,
            ContactName,
            OrganizationName,
            StatusId,
            OrgStatusId
        }
        public long OrgContactId { get; set; }
        public long OrganizationId { get; set; }
        public string SAPCIN { get; set; }
        public string ContactName { get; set; }
        public string OrganizationName { get; set; }

        public string PhoneNumber { get; set; }
        public int OrgStatusId { get; set; }
        #endregion Properties

        #region Methods

        public string __TableName => "vw_sprlcrm_orgcontacts";

        public SortList GetDefaultSort()
        {

            SortList sorts = new SortList();
            sorts.Add(new Sort("orgcontactid"));
            return sorts;
        }

        public override Select GetQuery()
        {
            // Two aliases of galmeliocrm_contacts are used. org is the organization, whose
            // contactid is returned as organizationid, and con is the person, whose name and phone
            // fill the contact columns. orgstatusid is the stage status's refstatusid and is
            // separate from the organization's own statusid column.
            string[] columns = new string[]{
          "galmeliocrm_orgcontacts.orgcontactid",
          "org.contactid as organizationid",
          "sprlcrm_contactdetails.sapcin",
          "con.contactname",
          "org.contactname as organizationname",
          "galmeliocrm_contactnumbers.phonenumber",
          "unibase_stagestatus.stageStatusName as StatusName",
          "galmeliocrm_organizations.statusid",
          "unibase_stagestatus.refstatusid as orgstatusid"

          };
            // orgcontactid is matched directly against con.contactid, so it holds the person's
            // contact id. The inner joins to organizations, stages and stage status drop any link
            // whose organization has no stage. The phone and SAP CIN joins are left outer and give
            // nulls instead of dropping the row. SAP CIN is looked up by org.contactid, so it is
            // the organization's number, not the person's.
            Select query = new Select("galmeliocrm_orgcontacts")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contacts as org", Exp.EqColumns("galmeliocrm_orgcontacts.orgid", "org.contactid"))
                          .InnerJoin("galmeliocrm_contacts as con", Exp.EqColumns("con.contactid", "galmeliocrm_orgcontacts.orgcontactid"))
                          .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contactnumbers.contactnumberid", "con.defaultnumberid"))
                  .LeftOuterJoin("sprlcrm_contactdetails", Exp.EqColumns("org.contactid", "sprlcrm_contactdetails.contactid"))
                   .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "org.contactid"))
                   .InnerJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliocrm_organizations.stageid"))
                   .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                ;

            return query;
        }

        #endregion Methods
    }

}
