using Autofac;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Gives access to the dependency injection container built by the <see cref="Bootstrapper"/>.
    /// </summary>
    public static class Resolver
    {
        private static IContainer mContainer;

        /// <summary>
        /// Sets the container to resolve from.
        /// </summary>
        /// <param name="container">The built container.</param>
        public static void Initialize(IContainer container)
        {
            mContainer = container;
        }

        /// <summary>
        /// Resolves an instance of the given type from the container.
        /// </summary>
        /// <typeparam name="T">The registered type.</typeparam>
        /// <returns>The resolved instance.</returns>
        public static T Resolve<T>()
        {
            return mContainer.Resolve<T>();
        }
    }
}
