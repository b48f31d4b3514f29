using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Xunit;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using ZALRIRO.Common.Utils.Helpers;

namespace NormeRa.Tests
{
	public class ZalriroUtilsTests
	{
		private static readonly string Secret = Convert.ToBase64String(Encoding.UTF8.GetBytes("a secret key of at least 32 bytes!!"));

		[Fact]
		public void Argon2HashVerifiesOnlyTheRightPassword()
		{
			var salt = Argon2Helper.CreateSalt();
			var hash = Argon2Helper.HashPassword("correct horse", salt);

			Assert.True(Argon2Helper.VerifyHash("correct horse", salt, hash));
			Assert.False(Argon2Helper.VerifyHash("wrong horse", salt, hash));
		}

		[Fact]
		public void TokenRoundTripsAndATamperedTokenIsRefused()
		{
			var session = TokenManager.CreateToken(Secret, "guid-1", "NormeRa", new[] { "Sales", "Admin" });

			var parsed = TokenManager.ParseToken(Secret, session.Token);
			Assert.Equal("guid-1", parsed.Guid);
			Assert.Equal("NormeRa", parsed.Application);
			Assert.Equal(new[] { "Sales", "Admin" }, parsed.Groups);

			var parts = session.Token.Split('.');
			var payload = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].PadRight((parts[1].Length + 3) / 4 * 4, '=')));
			var forged = Convert.ToBase64String(Encoding.UTF8.GetBytes(payload.Replace("Sales", "Owner"))).TrimEnd('=');
			Assert.False(TokenManager.IsValidToken(Secret, parts[0] + "." + forged + "." + parts[2]));
		}

		// A search text that is not found gives -1, and the auto-complete sort still lists it after the matches.
		[Fact]
		public void TextNotFoundIsMinusOneAndSortsLast()
		{
			Assert.Equal(-1, "OAK".BoyerMooreHorspoolSimpleSearch("BIRCH"));

			var sorted = new[] { "Birch", "Dark oak", "Oak" }.CustomValueSort("oak", null);

			Assert.Equal(new object[] { "Oak", "Dark oak", "Birch" }, sorted.Cast<object>());
		}

		// A property built from a getter and a setter lambda calls them from the built type.
		[Fact]
		public void BuiltPropertyCallsItsLambdas()
		{
			var typeBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Built"), AssemblyBuilderAccess.Run).DefineDynamicModule("Built").DefineType("Row", TypeAttributes.Public);
			var widths = new List<int> { 0 };
			typeBuilder.CreateProperty("Width", (Expression<Func<int>>)(() => widths.Last()), (Expression<Action<int>>)(value => widths.Add(value)));
			var width = typeBuilder.CreateType().GetProperty("Width");
			var row = Activator.CreateInstance(width.DeclaringType);

			width.SetValue(row, 600);

			Assert.Equal(600, width.GetValue(row));
		}

		// A dotted path on a typed object leads to the object that holds the last property.
		[Fact]
		public void PathCollapsesToTheObjectThatHoldsItsLastProperty()
		{
			var sizes = new List<int> { 600, 900 };

			var (holder, name) = Tuple.Create(sizes, "Side panel").CollapseSimplePropertyPath("Item1.Count");

			Assert.Same(sizes, holder);
			Assert.Equal("Count", name);
		}

		[Theory]
		[InlineData(2021, 1, 3, 53, 2020)]   // a Sunday that still belongs to the last week of 2020
		[InlineData(2024, 12, 30, 1, 2025)]  // a Monday that starts week 1 of 2025
		[InlineData(2015, 12, 31, 53, 2015)] // a Thursday in a year with 53 weeks
		public void IsoWeekAtTheYearBoundary(int year, int month, int day, int week, int weekYear)
		{
			var result = TimeTools.GetWeekNumberAndYear(new DateTime(year, month, day));

			Assert.Equal(week, result.Week);
			Assert.Equal(weekYear, result.Year);
		}
	}
}
