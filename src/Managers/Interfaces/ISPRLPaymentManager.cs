/*
 * Declares the asynchronous operations a payment manager offers over payments, payment items,
 * consultants, organizations and mapping contacts. Each takes an ActionRequest first and returns a
 * Task, and most of them carry dynamic records or lists of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Core.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Reports;
using Unibase.Platform.Managers;

namespace CALBETRA.Managers.Interfaces
{
    public interface ISPRLPaymentManager : IManager
    {
        Task<dynamic> GetPaymentInfo(ActionRequest action, long sprlpaymentid);

        Task<dynamic> GetConsultantInfo(ActionRequest action, long consultantid);

        Task<dynamic> GetOrganizationInfo(ActionRequest action, long organizationid);

        Task<dynamic> GetSubPaymentInfo(ActionRequest action, long subpaymentid);

        Task<List<dynamic>> GetMappingContactsByRefPrimaryContactId(ActionRequest action, long RefPrimaryContactId);

        Task<List<dynamic>> GetMappingContactsByRefSubContactId(ActionRequest action, long RefSubContactId);

        Task<dynamic> OnChangeStatusIdEvent(ActionRequest action, dynamic record);

        /// <summary>
        /// Returns a bare Task with no result, so callers can only await completion or failure.
        /// </summary>
        Task DeleteMappingContact(ActionRequest action, long MappingContactId);

        Task<dynamic> CreateContactAccount(ActionRequest action, dynamic record);

        /// <summary>
        /// Takes an old and a new organization id and returns a list of strings rather than
        /// records.
        /// </summary>
        Task<List<string>> ProductAlacartCarryForward(ActionRequest action, long oldorgid, long neworgid);

        Task<List<dynamic>> GetLinkedMappingContacts(ActionRequest action, long contactid);

        Task<dynamic> GetCALBETRAPaymentItemInfo(ActionRequest action, long sprlpaymentitemid);
        Task<List<dynamic>> GetCALBETRAPaymentItemInfoByCALBETRAPaymentId(ActionRequest action, long sprlpaymentid);

        /// <summary>
        /// A status is passed as a plain string alongside the payment id.
        /// </summary>
        Task<dynamic> GetLinkedPaymentInfo(ActionRequest action, long paymentid, string sprlstatus);
    }
}
