// Stand-in for ABP's module system (Volo.Abp.Core): loads the module tree, registers each module
// assembly's ITransientDependency classes and runs the modules' ConfigureServices and OnApplicationInitialization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency
    {
    }
}

namespace Volo.Abp.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(params Type[] dependedTypes)
        {
            DependedTypes = dependedTypes;
        }

        public Type[] DependedTypes { get; }
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }
    }

    public abstract class AbpModule
    {
        protected internal ServiceConfigurationContext ServiceConfigurationContext { get; internal set; } = default!;

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        public virtual void OnApplicationInitialization(ApplicationInitializationContext context)
        {
        }

        protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
        {
            ServiceConfigurationContext.Services.Configure(configureOptions);
        }
    }
}

namespace Volo.Abp
{
    public class ApplicationInitializationContext
    {
        private readonly IApplicationBuilder _app;

        public ApplicationInitializationContext(IApplicationBuilder app)
        {
            _app = app;
        }

        public IServiceProvider ServiceProvider => _app.ApplicationServices;

        public IApplicationBuilder GetApplicationBuilder() => _app;
    }

    internal class AbpModuleList : List<AbpModule>
    {
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpApplicationExtensions
    {
        public static Task AddApplicationAsync<TStartupModule>(this WebApplicationBuilder builder) where TStartupModule : AbpModule
        {
            var modules = new AbpModuleList();
            Load(typeof(TStartupModule), modules);
            var services = builder.Services;
            services.Replace(ServiceDescriptor.Singleton<IConfiguration>(builder.Configuration));
            services.AddSingleton(modules);
            foreach (var type in modules.Select(m => m.GetType().Assembly).Distinct().SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(ITransientDependency).IsAssignableFrom(t)))
            {
                services.AddTransient(type, sp =>
                {
                    var service = ActivatorUtilities.CreateInstance(sp, type);
                    type.GetProperty("LazyServiceProvider")?.SetValue(service, sp);
                    return service;
                });
                // Every interface but ITransientDependency is registered here, whereas ABP by
                // default exposes a class only through itself and the interfaces whose names match
                // it, such as IBookService for BookService.
                foreach (var serviceType in type.GetInterfaces().Where(i => i != typeof(ITransientDependency)))
                {
                    services.AddTransient(serviceType, sp => sp.GetRequiredService(type));
                }
            }
            var context = new ServiceConfigurationContext(services);
            foreach (var module in modules)
            {
                module.ServiceConfigurationContext = context;
                // Only ConfigureServices runs in this stub; ABP also calls each module's
                // PreConfigureServices before it and PostConfigureServices after it.
                module.ConfigureServices(context);
            }
            return Task.CompletedTask;
        }

        public static IConfiguration GetConfiguration(this IServiceCollection services)
        {
            return (IConfiguration)services.Last(d => d.ServiceType == typeof(IConfiguration)).ImplementationInstance!;
        }

        public static Task InitializeApplicationAsync(this IApplicationBuilder app)
        {
            var context = new ApplicationInitializationContext(app);
            foreach (var module in app.ApplicationServices.GetRequiredService<AbpModuleList>())
            {
                // Only OnApplicationInitialization runs here, without ABP's pre- and
                // post-initialization steps.
                module.OnApplicationInitialization(context);
            }
            return Task.CompletedTask;
        }

        private static void Load(Type moduleType, AbpModuleList modules)
        {
            if (modules.Any(m => m.GetType() == moduleType))
            {
                return;
            }
            foreach (var dependency in moduleType.GetCustomAttributes<DependsOnAttribute>().SelectMany(a => a.DependedTypes))
            {
                Load(dependency, modules);
            }
            modules.Add((AbpModule)Activator.CreateInstance(moduleType)!);
        }
    }
}
