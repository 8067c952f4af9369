/*
 * Runs the configuration and database libraries once and prints what each step gives.
 * ConfigurationManager.Instance supplies a SystemConfig, whose Theme is flipped, saved and read
 * back after ClearCache. It also supplies the SqlSugarConfig that builds a Sugar, which is then
 * pointed at a local SQLite file before any database call. Three Device rows are written, read,
 * paged and updated, and the second row is mapped to a DeviceDto through the map that DeviceModule
 * declares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using Config;
using SqlSugar;
using Web.ModuleContracts;
using Web.ModuleContracts.Config;
using Web.ModuleContracts.Database;

namespace Example
{
    /// <summary>
    /// 示例实体
    /// </summary>
    public class Device
    {
        [SugarColumn(IsPrimaryKey = true)]
        public int DeviceId { get; set; }
        public string DeviceName { get; set; } = string.Empty;
        public int? Temperature { get; set; }
    }

    /// <summary>
    /// 示例实体的传输对象
    /// </summary>
    public class DeviceDto
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; } = string.Empty;
    }

    /// <summary>
    /// 示例模块，提供 Device 到 DeviceDto 的映射
    /// </summary>
    public class DeviceModule : IMapperConfiguration
    {
        public void ConfigureMappings(IMapperConfigurationExpression configuration)
        {
            configuration.CreateMap<Device, DeviceDto>();
        }
    }

    /// <summary>
    /// 宿主示例：依次运行库的各项功能并打印结果
    /// </summary>
    public static class Program
    {
        private const string DatabaseFile = "example.db";

        public static void Main()
        {
            var manager = ConfigurationManager.Instance;
            var system = manager.GetConfig<SystemConfig>();
            Console.WriteLine($"GetConfig<SystemConfig>: Theme = {system.Theme}");
            system.Theme = system.Theme == "Dark" ? "Light" : "Dark";
            manager.UpdateConfig(system);
            // GetConfig keeps the loaded object until ClearCache, so without this call the next
            // read would return the cached instance rather than what UpdateConfig saved.
            manager.ClearCache();
            Console.WriteLine($"After UpdateConfig and ClearCache: Theme = {manager.GetConfig<SystemConfig>().Theme}");

            var sugarConfig = manager.GetConfig<SqlSugarConfig>();
            var sugar = new Sugar(sugarConfig);
            var connection = sugarConfig.GetSugarConfig();
            connection.DbType = DbType.Sqlite;
            connection.ConnectionString = $"Data Source={DatabaseFile}";
            // The connection built from the settings aims at the configured server, so this
            // override has to come before the first database call.
            sugar.OverwriteConfig(connection);
            // Removing the previous run's file lets the fixed keys 1 to 3 be inserted again
            // without primary key clashes.
            File.Delete(DatabaseFile);

            sugar.CreateDatabase();
            sugar.CreateTable<Device>();
            sugar.Insert(new List<Device>
            {
                new Device { DeviceId = 1, DeviceName = "Press", Temperature = 40 },
                new Device { DeviceId = 2, DeviceName = "Lathe" },
                new Device { DeviceId = 3, DeviceName = "Mill", Temperature = 35 }
            });
            Console.WriteLine($"GetAll: {string.Join(", ", sugar.GetAll<Device>().Select(d => d.DeviceName))}");
            int total = 0, totalPage = 0;
            // Page 2 of size 2 over three rows gives a total of 3 and (3 + 2 - 1) / 2 = 2 pages,
            // and the page holds only Mill.
            var page = sugar.GetPaged<Device>(2, 2, ref total, ref totalPage);
            Console.WriteLine($"GetPaged(2, 2): {string.Join(", ", page.Select(d => d.DeviceName))}; total {total}, pages {totalPage}");
            sugar.Update(new Device { DeviceId = 2, DeviceName = "Lathe 2", Temperature = 38 });
            Console.WriteLine($"GetCount after Update: {sugar.GetCount<Device>()}");

            var mapper = new MapperConfiguration(new DeviceModule().ConfigureMappings).CreateMapper();
            // Index 1 is DeviceId 2, so after the Update this prints "2 Lathe 2"; Temperature has
            // no DeviceDto property and is dropped.
            var dto = mapper.Map<DeviceDto>(sugar.GetAll<Device>()[1]);
            Console.WriteLine($"Mapped to DeviceDto: {dto.DeviceId} {dto.DeviceName}");

            Console.WriteLine($"ResponseCode: {ResponseCode.Success} = {(int)ResponseCode.Success}");
        }
    }
}
