/*
 * Turns the children of the ConnectionStrings configuration section into ConnectionStringSettings
 * objects, one per child key, reading each child's ConnectionString and ProviderName subkeys.
 * Entries named LocalSqlServer or LocalMySqlServer are left out.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ZALRIRO.Common.Utils.Helpers
{
    public class ConfigurationReader
    {
        private const string LocalSqlServer = "LocalSqlServer";
        private const string LocalMySqlServer = "LocalMySqlServer";
        private const string ConfigKeyAllConnectionStrings = "ConnectionStrings";
        private const string ConfigKeyConnectionString = "ConnectionString";
        private const string ConfigKeyProviderName= "ProviderName";

        private readonly string[] DefaultConnectionStrings = new string[] {
            LocalSqlServer,
            LocalMySqlServer
        };

        private readonly IConfiguration _configuration;

        public ConfigurationReader(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public List<ConnectionStringSettings> GetConnectionStrings()
        {
            var result = new List<ConnectionStringSettings>();
            
            // GetChildren yields an empty sequence when the section is absent, which gives an
            // empty list.
            var children = _configuration.GetSection(ConfigKeyAllConnectionStrings).GetChildren();
            foreach (var child in children)
            {

                // Contains on the array uses default string equality, so this skip is
                // case-sensitive.
                if (DefaultConnectionStrings.Contains(child.Key)) continue;
                // A missing subkey reads as null, and that null goes into the settings object as
                // it is.
                var connectionString = child[ConfigKeyConnectionString];
                var providerName = child[ConfigKeyProviderName];

                var formattedChild = new ConnectionStringSettings(child.Key, connectionString, providerName);
                result.Add(formattedChild);
            }

            return result;
        }

    }
}
