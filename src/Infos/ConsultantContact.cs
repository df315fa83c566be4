/*
 * Describes a contact row for lookups, pairing each contact's id, reference id and SAP CIN with a
 * display label. GetQuery reads the contacts table and joins contact details, and GetDefaultSort
 * orders the rows by contact id.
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
    public class ConsultantContact : BaseInfo
    {
        #region Properties
        public enum Property
        {
            ContactId,
            RefContactId,
            ContactName,
        }
        public long ContactId { get; set; }
        public long RefContactId { get; set; }
        public string ContactName { get; set; }
        public string SapCin { get; set; }
        #endregion Properties

        #region Methods

        public string __TableName => "";

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort(C(Property.ContactId)));
            return sorts;
        }

        public override Select GetQuery()
        {
            // The first column replaces the plain name with a label, so a contact named "Name"
            // with SAP CIN "123" comes back as "Name(123)" under the contactname column.
            string[] columns = new string[]{
          "((galmeliocrm_contacts.contactname || '(') || sprlcrm_contactdetails.sapcin) || ')' AS contactname",
          "sprlcrm_contactdetails.sapcin",
          "galmeliocrm_contacts.contactid",
          "galmeliocrm_contacts.refcontactid"
          };
            // The inner join keeps only contacts that have a contact-details row, so a contact
            // without one is absent from the result.
            Select query = new Select("galmeliocrm_contacts")
                .Columns(columns)
                .InnerJoin("sprlcrm_contactdetails", Exp.EqColumns("galmeliocrm_contacts.contactid", "sprlcrm_contactdetails.contactid"))
                    ;
            return query;
        }

        #endregion Methods
    }
}
