/*
 * Checks that license auth data, given as newline-separated key=value text, yields the user
 * limits, the licence check flag and the enabled feature ids, and that rejected values leave the
 * defaults unchanged.
 */
using System;
using Common.Licensing;
using Xunit;

namespace NormeRa.Tests
{
	public class CommonLicensingTests
	{
		[Fact]
		public void AuthDataGivesLimitsAndEnabledFeatures()
		{
			var present = Guid.NewGuid();
			var other = Guid.NewGuid();
			// The features list mixes a valid id with an unparsable entry; the constructor must
			// not throw, and the valid id must still count as enabled.
			var parameters = new LicenseAuthDataParameters(
				"max_concur_users=5\r\nmax_db_users=12\r\nlicence_check=false\r\nfeatures=" + present + ",not-a-guid\r\n");

			Assert.Equal(5, parameters.MaxConcurrentUsers);
			Assert.Equal(12, parameters.MaxDatabaseUsers);
			Assert.False(parameters.LicenseCheck);
			Assert.True(parameters.IsFeatureEnabled(present));
			Assert.False(parameters.IsFeatureEnabled(other));
		}

		[Fact]
		public void SignedOrMalformedAuthDataKeepsDefaults()
		{
			// A minus sign, a space after '=', a non-boolean word and a line without '=' each
			// leave their default: one user of each kind, check on and no trial.
			var parameters = new LicenseAuthDataParameters("max_concur_users=-3\nmax_db_users= 4\nlicence_check=maybe\nno separator");

			Assert.Equal(1, parameters.MaxConcurrentUsers);
			Assert.Equal(1, parameters.MaxDatabaseUsers);
			Assert.True(parameters.LicenseCheck);
			Assert.False(parameters.Trial);
		}
	}
}
