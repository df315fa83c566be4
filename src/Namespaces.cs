global using CALBETRAPaymentReq = Galmelio.Transact.Payments.Requests.Payment;

namespace CALBETRA.Apps { }

namespace CALBETRA.Extensions { }

namespace CALBETRA.Requests { }
