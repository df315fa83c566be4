/*
 * A settable carrier with no behaviour that bundles journal entries, document parameters and one
 * entity attribute string.
 */
using System.Collections.Generic;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public class PaymentPortabilityPostData
    {
        public List<JournalEntry> JournalEntries { get; set; }
        public List<DocParameter> Parameters { get; set; }
        public string EntityAttribute { get; set; }
    }
}
