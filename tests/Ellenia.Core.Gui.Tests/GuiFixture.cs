using Autofac;
using Ellenia.Core.Services;
using Ellenia.Core.Services.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ellenia.Core.Gui.Tests
{
    /// <summary>
    /// Baza ellenia_gui tworzona od nowa skryptem biblioteki usług i kontener usług, jak przy starcie programu.
    /// </summary>
    public class GuiFixture
    {
        /// <summary>
        /// This subclass only makes the inherited GetConnectionString callable so DatabaseManager
        /// can use the same connection string as the service.
        /// </summary>
        private class Maintenance : CoreMaintenanceService
        {
            public string ConnectionString => GetConnectionString();
        }

        public GuiFixture()
        {
            var manager = new DatabaseManager(new Maintenance().ConnectionString, new DatabaseUpdatesProvider());
            manager.DropDatabase(true);
            manager.Update("1.0.0.0", false);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(new CoreCustomerService()).As<ICoreCustomerService>();
            builder.RegisterInstance(new CoreConfigurationService()).As<ISettingsService>().As<ICompanyService>();
            // The same CoreSettings object is registered, so a test that changes a property on it
            // changes what the services see.
            builder.RegisterInstance(Settings);
            ServiceLocator.Start(builder.Build());
            Login("101");
        }

        public CoreSettings Settings { get; } = new CoreSettings { PersonalDataAuthorizationMethod = 1 };

        /// <summary>
        /// Ustala zalogowanego użytkownika głównego punktu z podanymi uprawnieniami.
        /// </summary>
        public void Login(params string[] roles)
        {
            var company = ServiceLocator.GetService<ICompanyService>().GetCompany();
            PrincipalHelper.SetPrincipal(new CompanyPrincipal(new CompanyIdentity(null, company), roles));
        }
    }

    /// <summary>
    /// Binds the "Gui" collection name to GuiFixture, so xUnit creates the fixture once for all
    /// classes in that collection.
    /// </summary>
    [CollectionDefinition("Gui")]
    public class GuiCollection : ICollectionFixture<GuiFixture>
    {
    }
}
