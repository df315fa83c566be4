/*
 * Registers this module's classes with the Unibase container, so requests for the contact, payment
 * and order manager interfaces resolve to these concrete types.
 */
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using CALBETRA.Managers;

namespace CALBETRA
{
    internal class CALBETRADependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IContactManager, ContactManager>();
            // The payment and order interfaces are qualified as Managers.Interfaces, which
            // resolves within the CALBETRA namespace.
            container.RegisterType<Managers.Interfaces.ISPRLPaymentManager, CALBETRAPaymentManager>();
            container.RegisterType<Managers.Interfaces.ISPRLOrderManager, CALBETRAOrderManager>();
        }
    }
}
