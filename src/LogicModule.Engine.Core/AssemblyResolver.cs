namespace LogicModule.Engine.Core
{
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Creates the AppDomains graphs run in. Node assemblies are loaded from their package folders, so a new
    /// AppDomain resolves assemblies by name among those it has already loaded.
    /// </summary>
    internal static class AssemblyResolver
    {
        public static AppDomain CreateAppDomain(string friendlyName, string applicationBase, string privateBinPath)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = applicationBase,
                PrivateBinPath = privateBinPath,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            // DoCallBack runs RegisterResolver inside the new domain, so the handler joins that
            // domain's AssemblyResolve event rather than the caller's.
            var appDomain = AppDomain.CreateDomain(friendlyName, null, setup);
            appDomain.DoCallBack(RegisterResolver);
            return appDomain;
        }

        private static void RegisterResolver()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveLoadedAssembly;
        }

        private static Assembly ResolveLoadedAssembly(object sender, ResolveEventArgs args)
        {
            // Only an exact full-name match is returned. Without one it returns null, and the load
            // fails as it would without the handler.
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.FullName == args.Name);
        }
    }
}
