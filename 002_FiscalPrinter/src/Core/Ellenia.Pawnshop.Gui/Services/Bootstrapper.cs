using System;
using Autofac;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Services;
using Ellenia.Core.Services.Model;
using Ids = Ellenia.Core.Services.Model.CoreSettings.CoreIdentifiers;

namespace Ellenia.Pawnshop.Gui.Services
{
    /// <summary>
    /// Kontener usług programu i ustawienia podstawowe budowane z wpisów ustawień.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// Rejestruje usługi pod wszystkimi ich interfejsami oraz <see cref="CoreSettings"/> bieżącego punktu.
        /// </summary>
        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<CoreConfigurationService>().AsImplementedInterfaces();
            builder.RegisterType<PawnshopMaintenanceService>().AsImplementedInterfaces();
            builder.RegisterType<CoreCustomerService>().AsImplementedInterfaces();
            builder.Register(c => GetCoreSettings(c.Resolve<ISettingsService>(), PrincipalHelper.Identity?.Company?.Id ?? 0)).SingleInstance();
            return builder.Build();
        }

        /// <summary>
        /// Tworzy ustawienia podstawowe z wpisów ustawień punktu (<see cref="CoreSettings.CoreIdentifiers"/>).
        /// </summary>
        public static CoreSettings GetCoreSettings(ISettingsService service, int idCompany)
        {
            var settings = new CoreSettings
            {
                CustomizedDescriptions = service.GetSetting(Ids.CustomizedDescription, idCompany).Value?.Split(';'),
                ColorScheme = service.GetSetting(Ids.ColorTheme, idCompany).Value
            };
            foreach (var field in typeof(Ids).GetFields())
                CoreSettingsHelper.Apply(settings, service.GetSetting((int)field.GetRawConstantValue(), idCompany));
            return settings;
        }
    }
}
