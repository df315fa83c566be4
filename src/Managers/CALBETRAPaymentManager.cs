/*
 * Reads and writes records through platform forms that are looked up by name in the Forms table,
 * and reacts to a few record events. Each lookup method first resolves its form, then builds a
 * query from the form's own select columns and table, filtering on one key column whose value is
 * interpolated into the SQL text. The event handlers read "formId" and, where needed, "recordId"
 * from the request data, and act only when the resolved form has the expected name. One handler
 * creates a payment status for active payments, one blocks an organization's contacts when it is
 * voided, and one adds an AFFT entry to a consultant. The last method compares product tag names
 * between two owners; no state is kept between calls, and every call resolves its form again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Sql.Providers;
using Galmelio.Transact.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.CRM;
using Galmelio.Paybacks;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos;
using CALBETRA.Infos;
using CALBETRA.Managers.Interfaces;
using Unibase.Helpers.LogHelper;

namespace CALBETRA.Managers
{
    internal partial class CALBETRAPaymentManager : BaseManager, ISPRLPaymentManager
    {
        #region For CALBETRA Payment
        /// <summary>
        /// Fetches the single CALBETRA.Payment record whose sprlpaymentid matches, built from the
        /// form's select columns and table.
        /// </summary>
        public async Task<dynamic> GetPaymentInfo(ActionRequest action, long sprlpaymentid)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.Payment'
            ");
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.sprlpaymentid = {sprlpaymentid}
            ");
        }

        /// <summary>
        /// Works as get-or-create: it looks up the CALBETRA.Payment record by paymentid and, if
        /// none exists, inserts one before reading it back.
        /// </summary>
        public async Task<dynamic> GetLinkedPaymentInfo(ActionRequest action, long paymentid, string sprlstatus)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.Payment'
            ");
            dynamic result = await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.paymentid = {paymentid}
            ");
            // A null here means no row matched the paymentid, so a minimal record is created from
            // only the payment id and the given status.
            if(result == null)
            {
                var formData = new
                {
                    paymentId = paymentid,
                    paymentStatus = sprlstatus
                };

                await _wf.CreateRecord(action, formData);

                // Re-reads after the insert so the caller gets the record in the same shape as the
                // first query, not the anonymous object that was passed to CreateRecord.
                result = await _wf.GetRecord($@"
                        SELECT  {_wf.GetSelectColumns(action)}
                        FROM    {_wf.DBTableName}
                        WHERE   {_wf.DBTableName}.paymentid = {paymentid}
                ");
            }

            return result;
        }

        /// <summary>
        /// Fetches one CALBETRA.PaymentItems record by its own sprlpaymentitemid.
        /// </summary>
        public async Task<dynamic> GetCALBETRAPaymentItemInfo(ActionRequest action, long sprlpaymentitemid)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.PaymentItems'
            ");
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.sprlpaymentitemid = {sprlpaymentitemid}
            ");
        }

        /// <summary>
        /// Returns every CALBETRA.PaymentItems row for a parent payment id. The result may be an
        /// empty list when the payment has no items.
        /// </summary>
        public async Task<List<dynamic>> GetCALBETRAPaymentItemInfoByCALBETRAPaymentId(ActionRequest action, long sprlpaymentid)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.PaymentItems'
            ");
            return await _wf.GetRecords($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.sprlpaymentid = {sprlpaymentid}
            ");
        }

        /// <summary>
        /// Status-change handler: it returns the created PaymentStatus, or null when the form is
        /// not CALBETRA.Payment or the record's status is not Active.
        /// </summary>
        public async Task<dynamic> OnChangeStatusIdEvent(ActionRequest action, dynamic record)
        {
            long sprlpaymentId = 0;
            string confirmationNo = "";
            string comments = "";
            Galmelio.Transact.Payments.Infos.PaymentStatus paymentsStatus = null;

            var formId = action.Data.GetAs<long>("formId");
            var recordId = action.Data.GetAs<long>("recordId");
            var _wf = await action.GetForm(formId);

            // The handler can be raised for any form, so the form name check limits it to payment
            // records.
            if (_wf.Name == "CALBETRA.Payment")
            {
                var activeStatusId = Galmelio.Transact.Payments.Infos.PaymentStatus.Lookup.Active;
                if (record.PaymentStatusId == activeStatusId)
                {

                    // The record id from the request becomes both RefPaymentId and
                    // CalbetraPaymentId of the new status. MopId is passed on as the specification
                    // value, and the submit time is used as the status date.
                    sprlpaymentId = recordId;
                    confirmationNo = record.ConfirmationNo;
                    comments = record.Comments;

                    paymentsStatus = await action.SdkStore.Transact.CreatePaymentStatus(action, new Galmelio.Transact.Payments.Infos.PaymentStatus()
                    {
                        RefPaymentId = sprlpaymentId,
                        StatusId = Galmelio.Transact.Payments.Infos.PaymentStatus.Lookup.Active,
                        StatusDate = action.SubmitTime,
                        SpecificationValueId = record.MopId,
                        ConfirmationNo = confirmationNo,
                        Comments = comments.SafeTrim(),
                        CalbetraPaymentId = sprlpaymentId
                    });
                }
            }
            
            return paymentsStatus;
        }
        #endregion

        #region For Consultant

        /// <summary>
        /// Looks up a CALBETRA.ConsultantDetails record, matching the given consultant id against
        /// its contactid column.
        /// </summary>
        public async Task<dynamic> GetConsultantInfo(ActionRequest action, long consultantid)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.ConsultantDetails'
            ");
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.contactid = {consultantid}
            ");
        }

        #endregion For Consultant

        #region For Organization

        /// <summary>
        /// Tries the admin-console organization form first and uses the user-console form only when
        /// the first lookup returns null.
        /// </summary>
        public async Task<dynamic> GetOrganizationInfo(ActionRequest action, long organizationid)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = '{Galmelio.CRM.SdkKeys.Forms.Organization_In_AdminConsole}'
            ");
            if (_wf == null)
            {
                _wf = await action.GetForm($@"
                    SELECT FormId FROM Forms
                    WHERE Name = '{Galmelio.CRM.SdkKeys.Forms.Organization_In_UserConsole}'
                ");
            }
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.organizationid = {organizationid}
            ");
        }

        #endregion For Organization

        #region For SubPayment

        /// <summary>
        /// Fetches one CALBETRA.SubPayment record by sprlsubpaymentid.
        /// </summary>
        public async Task<dynamic> GetSubPaymentInfo(ActionRequest action, long subpaymentid)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.SubPayment'
            ");
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.sprlsubpaymentid = {subpaymentid}
            ");
        }

        #endregion For SubPayment

        #region For MappingPrimaryContact

        /// <summary>
        /// Returns all CALBETRA.MappingByPrimaryContact rows whose primarycontactid equals the
        /// given id.
        /// </summary>
        public async Task<List<dynamic>> GetMappingContactsByRefPrimaryContactId(ActionRequest action, long RefPrimaryContactId)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.MappingByPrimaryContact'
            ");
            return await _wf.GetRecords($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.primarycontactid = {RefPrimaryContactId}
            ");
        }

        /// <summary>
        /// Matches the contact on either side of a mapping. A row whose primary and sub contact are
        /// both this id is returned once, because the OR is a single WHERE condition.
        /// </summary>
        public async Task<List<dynamic>> GetLinkedMappingContacts (ActionRequest action, long contactid)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.MappingByPrimaryContact'
            ");
            return await _wf.GetRecords($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.primarycontactid = {contactid} or {_wf.DBTableName}.subcontactid = {contactid}
            ");
        }

        /// <summary>
        /// Same kind of lookup as above, but through the CALBETRA.MappingBySubContact form,
        /// filtering on subcontactid.
        /// </summary>
        public async Task<List<dynamic>> GetMappingContactsByRefSubContactId(ActionRequest action, long RefSubContactId)
        {

            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.MappingBySubContact'
            ");
            return await _wf.GetRecords($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.subcontactid = {RefSubContactId}
            ");
        }

        /// <summary>
        /// Deletes a mapping row by its id through the primary-contact mapping form. The form is
        /// typed dynamic, so DeleteRecord is bound at run time.
        /// </summary>
        public async Task DeleteMappingContact(ActionRequest action, long MappingContactId)
        {
            dynamic _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.MappingByPrimaryContact'
            ");
            
            await _wf.DeleteRecord(action, MappingContactId);
            
        }
        #endregion For MappingPrimaryContact

        #region For Contact Account

        /// <summary>
        /// Returns null in every case. Its effect is to block each contact of an organization when
        /// that organization's record reaches the Voided stage status.
        /// </summary>
        public async Task<dynamic> CreateContactAccount(ActionRequest action, dynamic record)
        {
            long recordId = 0;
            
            var formId = action.Data.GetAs<long>("formId");
            var _wf = await action.GetForm(formId);

            if (_wf.Name == SdkKeys.Forms.Organization_In_AdminConsole || _wf.Name == SdkKeys.Forms.Organization_In_UserConsole)
            {
                // The request's record id is taken as the organization id when fetching its
                // contacts.
                recordId = action.Data.GetAs<long>("recordId");

                var voidedStatusId = Unibase.Platform.Core.Infos.StageStatus.Lookup.Voided;
                
                if (record.refstatusid == voidedStatusId)
                {
                    dynamic contacts =  await action.SdkStore.CRM.GetContactsByOrgId(action, recordId);

                    foreach(var item in contacts)
                    {
                        // Each contact is blocked by its accountid, cast to long, one awaited call
                        // at a time. A failure part way leaves the earlier contacts already
                        // blocked.
                        await action.SdkStore.CRM.UpdateContactStatus(action, (long)item.accountid, Galmelio.CRM.Infos.ContactStatus.Lookup.Blocked);
                    }
                }

                
            }

            return null;
        }
        #endregion For Contact Account

        #region For Sales Contact Details

        /// <summary>
        /// Fetches one CALBETRA.CALBETRAContactDetails record by contactdetailsid.
        /// </summary>
        public async Task<dynamic> GetContactDetails(ActionRequest action, long contactdetailsid)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.CALBETRAContactDetails'
            ");
            return await _wf.GetRecord($@"
                SELECT  {_wf.GetSelectColumns(action)}
                FROM    {_wf.DBTableName}
                WHERE   {_wf.DBTableName}.contactdetailsid = {contactdetailsid}
            ");
        }

        /// <summary>
        /// For CALBETRA.ConsultantDetails records, adds an AFFT of type PartnershipTerraCotta to
        /// the contact in record.consultantid. For any other form it does nothing, and it returns
        /// null either way.
        /// </summary>
        public async Task<dynamic> UpdateConsultant(ActionRequest action, dynamic record)
        {
            var formId = action.Data.GetAs<long>("formId");
            var _wf = await action.GetForm(formId);

            if (_wf.Name == "CALBETRA.ConsultantDetails")
            {
                await action.SdkStore.CRM.CreateContactAFFT(action, new AFFT()
                {
                    ContactId = record.consultantid,
                    AFFTTypeId = AFFTType.Lookup.PartnershipTerraCotta
                });
            }
            return null;
        }

        #endregion For Sales Contact Details

        #region  For Payment related

        /// <summary>
        /// The CALBETRA.Payment form is used only to run the raw query; its columns and table are
        /// not referenced.
        /// </summary>
        public async Task<dynamic> GetMode(ActionRequest action , long taxId)
        {
            var _wf = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.Payment'
            ");
            // Reads the special1 column of the tax rule for this taxId that has Active status.
            // Both values are concatenated into the SQL as quoted literals.
            string query = @"select special1 from unibase_taxrules where taxid = '" + taxId + "' and statusid = '" + TaxRule.Lookup.Active + "'";
            return await _wf.GetRecord($@"
                {query}
            ");
        }

        /// <summary>
        /// Returns the same rows as GetCALBETRAPaymentItemInfoByCALBETRAPaymentId: all payment
        /// items for one parent payment id.
        /// </summary>
        public async Task<List<dynamic>> GetPaymentItemsData(ActionRequest action, long sprlpaymentid)
        {

            var _form = await action.GetForm($@"
                SELECT FormId FROM Forms
                WHERE Name = 'CALBETRA.PaymentItems'
            ");
            return await _form.GetRecords($@"
                SELECT  {_form.GetSelectColumns(action)}
                FROM    {_form.DBTableName}
                WHERE   {_form.DBTableName}.sprlpaymentid = {sprlpaymentid}
            ");
        }
        #endregion

        #region Product Alacart Carry Forward

        /// <summary>
        /// Returns the tag names owned by the old organization that the new one lacks. When nothing
        /// is missing, it returns the single entry "00001" instead of an empty list.
        /// </summary>
        public async Task<List<string>> ProductAlacartCarryForward(ActionRequest action, long oldorgid, long neworgid)
        {
            List<string> productIds = new List<string>();
            List<string> pids = new List<string>();
            // The filter starts with " and ", so it is appended to a condition inside
            // GetProductNameBySource.
            dynamic oldorgproducts = await action.SdkStore.Product.GetProductNameBySource($" and OwnerId = {oldorgid}");

            dynamic newOrgProducts = await action.SdkStore.Product.GetProductNameBySource($" and OwnerId = {neworgid}");

            foreach (var entry in oldorgproducts)
            {
                pids.Add(entry.TagName);
            }
            foreach (var entry in newOrgProducts)
            {
                productIds.Add(entry.TagName);
            }
            List<string> differences = new List<string>();
            // Set difference by TagName: if the old owner has {A, B, C} and the new one has {B},
            // the missing values are {A, C}. Duplicate names on the old side are kept as
            // duplicates.
            var missing = pids.Where((x) => !productIds.Contains(x));
            if (missing.Count() != 0)
            {
                // The filter runs again and is materialised here, because missing is a lazy query
                // that Count() has already enumerated once.
                differences = pids.Where((x) => !productIds.Contains(x)).ToList();
            }
            else
            {
                // Reached when every old tag exists for the new owner, including when the old
                // owner has no products at all. For example, old {A} and new {A, B} gives
                // ["00001"].
                differences.Add("00001");
            }

            return differences;
        }
        #endregion Product Alacart Carry Forward
    }
}
