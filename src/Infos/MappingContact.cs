/*
 * Reads the table that links a sub contact to a primary contact and returns both names, the sub
 * contact's SAP CIN, a "name(SAP CIN)" label, and the mapping row's audit and location columns.
 * GetQuery joins the contacts table twice under different aliases to get the two names, and
 * GetDefaultSort lists the mappings alphabetically by sub contact name.
 */
using System;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Forms.Reports.Infos;

namespace CALBETRA.Infos
{
    [Serializable]
    public class MappingContact : BaseInfo
    {
        #region Properties
        public enum Property
        {
            MappingPrimaryContactId,
            PrimaryContactId,
            PrimaryContactName,
            SubContactId,
            SubContactName,
            SapCin,
            ContactName
        }
        public long MappingPrimaryContactId { get; set; }
        public long PrimaryContactId { get; set; }
        public string PrimaryContactName { get; set; }
        public long SubContactId { get; set; }
        public string SubContactName { get; set; }
        public string ContactName { get; set; }

        public string SapCin { get; set; }
        #endregion Properties

        #region Methods

        public string __TableName => "vw_sprlcrm_mappingprimarycontactinfo";

        public SortList GetDefaultSort()
        {

            SortList sorts = new SortList();
            // Rows are ordered by the sub contact's name, not by the primary contact the mapping
            // points to.
            sorts.Add(new Sort(C(Property.SubContactName)));
            return sorts;
        }

        public override Select GetQuery()
        {
            // The unaliased galmeliocrm_contacts is the sub contact and galmeliocrm_contacts_1 is
            // the primary contact, so subcontactname, sapcin and the combined contactname all
            // describe the sub contact. The mappingcontactid column is renamed
            // mappingprimarycontactid to line up with the MappingPrimaryContactId property.
            string[] columns = new string[]{
          "galmeliocrm_contacts.contactname AS subcontactname",
          "galmeliocrm_contacts_1.contactname AS primarycontactname",
          "sprlcrm_contactdetails.sapcin",
          "((galmeliocrm_contacts.contactname || '(') || sprlcrm_contactdetails.sapcin) || ')' AS contactname",
          "sprlcrm_mappingprimarycontacts.createdby",
          "sprlcrm_mappingprimarycontacts.subcontactid",
          "sprlcrm_mappingprimarycontacts.primarycontactid",
          "sprlcrm_mappingprimarycontacts.mappingcontactid AS mappingprimarycontactid",
          "sprlcrm_mappingprimarycontacts.tenantid",
          "sprlcrm_mappingprimarycontacts.versionguid",
          "sprlcrm_mappingprimarycontacts.statusid",
          "sprlcrm_mappingprimarycontacts.createddate",
          "sprlcrm_mappingprimarycontacts.lastupdateddate",
          "sprlcrm_mappingprimarycontacts.lastupdatedby",
          "sprlcrm_mappingprimarycontacts.latid",
          "sprlcrm_mappingprimarycontacts.lngid",
          "sprlcrm_mappingprimarycontacts.ownerid",
          "sprlcrm_mappingprimarycontacts.sourceid",
          "sprlcrm_mappingprimarycontacts.ipaddress",
          "sprlcrm_mappingprimarycontacts.deviceid",
          "sprlcrm_mappingprimarycontacts.installedappid"
          };
            // The sub contact join is inner, so a mapping whose sub contact row is missing is
            // dropped. The primary contact and contact-details joins are left outer, so such rows
            // stay in the result with a null primary name or SAP CIN.
            Select query = new Select("sprlcrm_mappingprimarycontacts")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "sprlcrm_mappingprimarycontacts.subcontactid"))
                .LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_1", Exp.EqColumns("sprlcrm_mappingprimarycontacts.primarycontactid", "galmeliocrm_contacts_1.contactid"))
                .LeftOuterJoin("sprlcrm_contactdetails", Exp.EqColumns("sprlcrm_contactdetails.contactid", "galmeliocrm_contacts.contactid"))
                    ;
            return query;
        }

        #endregion Methods
    }
}
