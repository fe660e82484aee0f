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
        /// Rejestruje usługi pod wszystkimi ich interfejsami oraz <see cref="CoreSettings"/> bieżącego punktu
        /// (jeden obiekt na punkt; po zmianie punktu budowany od nowa).
        /// </summary>
        public static IContainer BuildContainer()
        {
            // The closure captures these variables, so one settings object is shared by every
            // resolve until the company id changes.
            CoreSettings settings = null;
            int settingsPoint = 0;
            var builder = new ContainerBuilder();
            builder.RegisterType<CoreConfigurationService>().AsImplementedInterfaces();
            builder.RegisterType<PawnshopMaintenanceService>().AsImplementedInterfaces();
            builder.RegisterType<CoreCustomerService>().AsImplementedInterfaces();
            builder.Register(c =>
            {
                // Without an identity or company the point is 0, and that value is cached too.
                var point = PrincipalHelper.Identity?.Company?.Id ?? 0;
                if (settings == null || settingsPoint != point)
                {
                    settings = GetCoreSettings(c.Resolve<ISettingsService>(), point);
                    settingsPoint = point;
                }
                return settings;
            }).ExternallyOwned();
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
            // Every field of CoreIdentifiers is read as a constant. GetRawConstantValue throws for
            // a field that is not const.
            foreach (var field in typeof(Ids).GetFields())
                CoreSettingsHelper.Apply(settings, service.GetSetting((int)field.GetRawConstantValue(), idCompany));
            return settings;
        }
    }
}
