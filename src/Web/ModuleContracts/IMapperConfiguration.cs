using AutoMapper;

namespace Web.ModuleContracts
{
    /// <summary>
    /// 模块映射配置接口，供模块提供 AutoMapper 配置
    /// </summary>
    public interface IMapperConfiguration
    {
        /// <summary>
        /// 配置映射关系
        /// </summary>
        /// <param name="configuration">AutoMapper 配置表达式</param>
        void ConfigureMappings(IMapperConfigurationExpression configuration);
    }
}
