// Stand-in for ABP's AutoMapper integration (Volo.Abp.AutoMapper): one IObjectMapper over AutoMapper,
// built from the profiles of the assemblies that modules add with AddMaps.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        internal List<(Assembly Assembly, bool Validate)> Maps { get; } = new();

        public void AddMaps<TModule>(bool validate = false)
        {
            Maps.Add((typeof(TModule).Assembly, validate));
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
    }

    internal class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options)
        {
            var maps = options.Value.Maps;
            var configuration = new MapperConfiguration(cfg => cfg.AddMaps(maps.Select(m => m.Assembly)));
            // Here one validate flag checks the mappings of every added assembly, while ABP
            // validates only the profiles added with validate set.
            if (maps.Any(m => m.Validate))
            {
                configuration.AssertConfigurationIsValid();
            }
            _mapper = configuration.CreateMapper();
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);
    }

    public static class AbpAutoMapperServiceCollectionExtensions
    {
        /// <summary>
        /// TContext is unused in this stub, unlike ABP, which registers an
        /// IObjectMapper&lt;TContext&gt; for it.
        /// </summary>
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            services.TryAddSingleton<IObjectMapper, AutoMapperObjectMapper>();
            return services;
        }
    }
}
