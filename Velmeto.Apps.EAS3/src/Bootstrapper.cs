using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Xamarin.Forms;


namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Takes care of registering all types of the app in the dependency injection container.
    /// </summary>
    public abstract class Bootstrapper
    {
        public static Bootstrapper Instance { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bootstrapper"/> class.
        /// </summary>
        public Bootstrapper()
        {
            // Initialize calls the virtual Register methods, so overrides run before the derived
            // class's constructor body and cannot use state set there.
            this.Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            var containerBuilder = new ContainerBuilder();

            this.RegisterPagesAndViewModels(containerBuilder);
            this.RegisterServices(containerBuilder);

            // The container is built once here. Registrations made after this point never reach
            // it.
            Resolver.Initialize(containerBuilder.Build());
        }

        /// <summary>
        /// Registers the services.
        /// </summary>
        /// <param name="containerBuilder">The container builder.</param>
        protected virtual void RegisterServices(ContainerBuilder containerBuilder)
		{
            // Both services are created once and registered as instances, so every resolve returns
            // the same objects, and the broadcast service shares that protocol service.
            var protocolService = new ProtocolService();
            var eas3BroadcastService = new Eas3BroadcastService(protocolService);

            containerBuilder.RegisterInstance<IProtocolService>(protocolService);
            containerBuilder.RegisterInstance<IEas3BroadcastService>(eas3BroadcastService);
			// RegisterType uses Autofac's default of a new instance per resolve.
			containerBuilder.RegisterType<Eas3ActionService>().As<IEas3ActionService>();
			containerBuilder.RegisterType<TcpHelperService>().As<ITcpHelperService>();
			containerBuilder.RegisterType<HttpHelperService>().As<IHttpHelperService>();
			containerBuilder.RegisterType<UdpListenerService>().As<IUdpListenerService>();
			// One instance, so the block levels of the control numbers last.
			containerBuilder.RegisterType<ConnectService>().As<IConnectService>().SingleInstance();
		}

        /// <summary>
        /// Registers all pages and viewmodels for the type resolver.
        /// </summary>
        /// <param name="containerBuilder">The container builder.</param>
        protected virtual void RegisterPagesAndViewModels(ContainerBuilder containerBuilder)
        {
            var pagesAndViewModels = this.GetPagesAndViewModels();

            foreach (var type in pagesAndViewModels)
            {
                // Registered only as their concrete type, so they must be resolved by that type,
                // not by an interface.
                containerBuilder.RegisterType(type.AsType());
            }
        }

        /// <summary>
        /// Gets the pages and viewmodels.
        /// </summary>
        /// <returns>A collection of view model and page types</returns>
        protected IEnumerable<TypeInfo> GetPagesAndViewModels()
        {
            // IsSubclassOf is strict, so Page and BaseViewModel themselves are excluded. Indirect
            // subclasses in this assembly are included.
            return Assembly.GetExecutingAssembly().DefinedTypes.Where(e => e.IsSubclassOf(typeof(Page)) || e.IsSubclassOf(typeof(BaseViewModel)));
        }
    }
}
