using Autofac;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// The head's bootstrapper: registers the platform's services beside the app's own.
    /// </summary>
    public class DroidBootstrapper : Bootstrapper
    {
        /// <summary>
        /// Registers the app's services and the platform's WLAN, power manager and version services.
        /// </summary>
        /// <param name="containerBuilder">The container builder.</param>
        protected override void RegisterServices(ContainerBuilder containerBuilder)
        {
            base.RegisterServices(containerBuilder);

            containerBuilder.RegisterType<WlanHelperService>().As<IWlanHelperService>().SingleInstance();
            containerBuilder.RegisterType<PowerManagerService>().As<IPowerManagerService>().SingleInstance();
            containerBuilder.RegisterType<VersionService>().As<IVersionService>().SingleInstance();
        }
    }
}
