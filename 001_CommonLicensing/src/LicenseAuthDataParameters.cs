/*
 * Holds licence limits, a licence-check flag, a trial flag and enabled feature Guids. The values
 * are set directly or parsed from newline-separated key=value text. The parameterless defaults are
 * licenseCheck true, 1 database user, 1 concurrent user and trial false. Parsing overrides only
 * the keys that are present and valid. JsonProperty attributes let Newtonsoft.Json include the
 * private feature list and the privately-set limits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace Common.Licensing
{
    public class LicenseAuthDataParameters
    {
        /// <summary>
        /// Keys are matched exactly and case-sensitively. Whole lines are trimmed, but the text
        /// around '=' is not, so "max_db_users = 5" has the key "max_db_users " and is ignored.
        /// </summary>
        private const string MaxConcurrentUsersKey = "max_concur_users";
        private const string MaxDatabaseUsersKey = "max_db_users";
        private const string LicenseCheckKey = "licence_check";
        private const string FeaturesKey = "features";

        internal LicenseAuthDataParameters()
            : this(true, 1, 1)
        {
        }

        /// <summary>
        /// JsonProperty makes Newtonsoft.Json serialize this list even though it is private.
        /// </summary>
        [JsonProperty]
        private List<Guid> EnabledFeatures { get; set; } = new List<Guid>();

        internal LicenseAuthDataParameters(bool licenseCheck, int maxDatabaseUsers, int maxConcurrentUsers, bool trial = false)
        {
            MaxConcurrentUsers = maxConcurrentUsers;
            MaxDatabaseUsers = maxDatabaseUsers;
            LicenseCheck = licenseCheck;
            Trial = trial;
        }

        /// <summary>
        /// Chaining to this() makes absent or invalid keys keep the defaults (true, 1, 1).
        /// </summary>
        internal LicenseAuthDataParameters(string authData) : this()
        {
            ParseAuthData(authData);
        }

        private void ParseAuthData(string authData)
        {
            // Empty lines are dropped, and trimming also strips the '\r' from CRLF text.
            var authParameters = authData
                          .Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                          .Select(o => o.Trim())
                          .ToList();

            EnabledFeatures.Clear();
            foreach (var parameter in authParameters)
            {
                // A limit of 2 keeps any further '=' inside the value; lines without '=' give one
                // part and are skipped.
                var splittedParameter = parameter.Split(new[] {'='}, 2, StringSplitOptions.None);
                if (splittedParameter.Length != 2) { continue; }
                switch (splittedParameter[0])
                {
                    case MaxConcurrentUsersKey:
                        int maxConcurrentUsers;
                        // NumberStyles.None accepts digits only, so "-1", "+5", " 5" and values
                        // beyond int range fail and keep the previous value.
                        if (int.TryParse(splittedParameter[1], NumberStyles.None, CultureInfo.InvariantCulture, out maxConcurrentUsers)) { MaxConcurrentUsers = maxConcurrentUsers; }
                        break;
                    case MaxDatabaseUsersKey:
                        int maxDatabaseUsers;
                        if (int.TryParse(splittedParameter[1], NumberStyles.None, CultureInfo.InvariantCulture, out maxDatabaseUsers)) { MaxDatabaseUsers = maxDatabaseUsers; }
                        break;
                    case LicenseCheckKey:
                        bool licenseCheck;
                        // bool.TryParse accepts "true" or "False" in any case but rejects "1" or
                        // "yes".
                        if (bool.TryParse(splittedParameter[1], out licenseCheck)) { LicenseCheck = licenseCheck; }
                        break;
                    case FeaturesKey:
                        // Features are comma-separated. Ids that are not valid Guids are skipped
                        // silently. A second features line appends to the list, and duplicates are
                        // kept.
                        var featureIds = splittedParameter[1].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var stringId in featureIds)
                        {
                            if (Guid.TryParse(stringId, out var featureId))
                            {
                                EnabledFeatures.Add(featureId);
                            }
                        }
                        break;
                }
            }
        }

        [JsonProperty]
        public int MaxConcurrentUsers
        {
            get;
            private set;
        }

        [JsonProperty]
        public int MaxDatabaseUsers
        {
            get;
            private set;
        }

        [JsonProperty]
        public bool LicenseCheck
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only through the constructor argument; the text format has no key for it.
        /// </summary>
        public bool Trial
        {
            get;
            private set;
        }

        public bool IsFeatureEnabled(Guid featureId)
        {
            return EnabledFeatures.Contains(featureId);
        }
    }
}
