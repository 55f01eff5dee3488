// Stand-in for ABP's ASP.NET Core MVC integration (Volo.Abp.AspNetCore.Mvc): the application services of the
// listed assemblies served as /api/app/{service}/{action}, [UnitOfWork] as a transaction, and
// UserFriendlyException answered as 403 {"error":{"message":...}}.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc
{
    public class AbpAspNetCoreMvcOptions
    {
        public ConventionalControllerOptions ConventionalControllers { get; } = new();
    }

    public class ConventionalControllerOptions
    {
        internal List<Assembly> Assemblies { get; } = new();

        public ConventionalControllerOptions Create(Assembly assembly)
        {
            Assemblies.Add(assembly);
            return this;
        }
    }

    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddHttpContextAccessor();
            context.Services.AddControllers(options =>
            {
                options.Conventions.Add(new AbpServiceConvention());
                options.Filters.Add<AbpExceptionFilter>();
                options.Filters.Add<AbpUowActionFilter>();
            });
            context.Services.Replace(ServiceDescriptor.Transient<IControllerActivator, ServiceBasedControllerActivator>());
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            var assemblies = context.ServiceProvider.GetRequiredService<IOptions<AbpAspNetCoreMvcOptions>>().Value.ConventionalControllers.Assemblies;
            context.ServiceProvider.GetRequiredService<ApplicationPartManager>().FeatureProviders.Add(new AbpConventionalControllerFeatureProvider(assemblies));
        }
    }

    internal class AbpConventionalControllerFeatureProvider : IApplicationFeatureProvider<ControllerFeature>
    {
        private readonly List<Assembly> _assemblies;

        public AbpConventionalControllerFeatureProvider(List<Assembly> assemblies)
        {
            _assemblies = assemblies;
        }

        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            foreach (var type in _assemblies.SelectMany(a => a.GetTypes()).Select(t => t.GetTypeInfo()))
            {
                if (type.IsPublic && !type.IsAbstract && typeof(ApplicationService).IsAssignableFrom(type) && !feature.Controllers.Contains(type))
                {
                    feature.Controllers.Add(type);
                }
            }
        }
    }

    internal class AbpServiceConvention : IApplicationModelConvention
    {
        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(ApplicationService).IsAssignableFrom(c.ControllerType)))
            {
                controller.ControllerName = KebabCase(RemoveSuffix(controller.ControllerType.Name, "AppService"));
                foreach (var action in controller.Actions)
                {
                    var name = RemoveSuffix(action.ActionMethod.Name, "Async");
                    // Only names starting with Get become GET here and all others POST, with
                    // Update or Delete kept in the route; ABP's conventions map Update to PUT and
                    // Delete to DELETE and drop those prefixes from the route.
                    var verb = name.StartsWith("Get") ? "GET" : "POST";
                    var prefix = new[] { "Get", "Create", "Insert" }.FirstOrDefault(name.StartsWith);
                    name = prefix == null ? name : name[prefix.Length..];
                    var selector = action.Selectors[0];
                    selector.AttributeRouteModel = new AttributeRouteModel { Template = $"api/app/{controller.ControllerName}/{KebabCase(name)}".TrimEnd('/') };
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb }));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata(new[] { verb }));
                    foreach (var parameter in action.Parameters.Where(p => p.ParameterType != typeof(CancellationToken)
                        && !TypeDescriptor.GetConverter(p.ParameterType).CanConvertFrom(typeof(string))))
                    {
                        parameter.BindingInfo = new BindingInfo { BindingSource = verb == "GET" ? BindingSource.Query : BindingSource.Body };
                    }
                }
            }
        }

        private static string RemoveSuffix(string name, string suffix) => name.EndsWith(suffix) ? name[..^suffix.Length] : name;

        private static string KebabCase(string name) => Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();
    }

    internal class AbpExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            if (context.Exception is UserFriendlyException exception)
            {
                // Only UserFriendlyException is handled here, with just its message in the error
                // object; ABP answers other exceptions too, for example with status 500, and adds
                // fields such as code and details.
                context.Result = new ObjectResult(new { error = new { message = exception.Message } }) { StatusCode = 403 };
                context.ExceptionHandled = true;
            }
        }
    }

    internal class AbpUowActionFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // Only actions marked [UnitOfWork] get a transaction in this stub, while ABP opens a
            // unit of work around every controller action.
            if (context.ActionDescriptor is not ControllerActionDescriptor action || !action.MethodInfo.IsDefined(typeof(UnitOfWorkAttribute), true))
            {
                await next().ConfigureAwait(false);
                return;
            }
            var dbContext = context.HttpContext.RequestServices.GetRequiredService<DbContext>();
            await using var transaction = await dbContext.Database.BeginTransactionAsync().ConfigureAwait(false);
            if ((await next().ConfigureAwait(false)).Exception == null)
            {
                await dbContext.SaveChangesAsync().ConfigureAwait(false);
                await transaction.CommitAsync().ConfigureAwait(false);
            }
        }
    }
}
