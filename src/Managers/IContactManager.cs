/*
 * Declares an asynchronous lookup contract for a manager. Every member takes a SelectRequest and
 * returns a Task, and most results come wrapped in a SelectResponse.
 */
namespace CALBETRA.Managers
{
    using Infos;
    using System.Threading.Tasks;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    public interface IContactManager : IManager
    {
        /// <summary>
        /// Returns a bare string rather than a SelectResponse wrapper.
        /// </summary>
        Task<string> GetSapCinAsync(SelectRequest srequest, long UserId);
        Task<SelectResponse<OrgContact>> GetOrgContactsAsync(SelectRequest srequest, long orgcontactid);
        /// <summary>
        /// Returns a bare long, so callers get no response wrapper alongside the value.
        /// </summary>
        Task<long> GetOrganizationBySAPCinAsync(SelectRequest srequest, string SAPCin);
        /// <summary>
        /// Unlike the other members, this one also takes a search term and an auth token, and it
        /// yields a list of AutoComplete options.
        /// </summary>
        Task<SelectResponse<System.Collections.Generic.List<Unibase.Core.Helpers.AutoComplete.Option>>> GetMappingContactsAutoCompleteAsync(SelectRequest srequest, string term, string authtoken);
        Task<SelectResponse<System.Collections.Generic.List<MappingContact>>> GetMappingContactsAsync(SelectRequest srequest);
        Task<SelectResponse<System.Collections.Generic.List<ConsultantContact>>> GetConsultantContactsAsync(SelectRequest srequest);
        Task<SelectResponse<Organization>> GetCalbetraOrgByIdAsync(SelectRequest srequest, long OrgId);
    }
}
