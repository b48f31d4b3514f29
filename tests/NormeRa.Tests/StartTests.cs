using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Migrations;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The program's start, App.OnStartup's steps that run without a window.
	/// </summary>
	public class StartTests
	{
		// A SQL Server on a loopback port where none listens.
		private const string UnreachableServer = "Data Source=127.0.0.1,1;Initial Catalog=NormeRa;User ID=sales;Password=sales;Connect Timeout=3";

		[Fact]
		public void UnreachableDatabaseServerIsReportedAndTheConnectionRefused()
		{
			var shown = new List<object[]>();
			Services.OverrideSingleton(Answering<IMessage>.Create(call => { shown.Add(call.Args); return null; }));
			NormeRaEntities.Setup("System.Data.SqlClient", UnreachableServer);
			// App's constructor wires WPF's events, which Mono lacks; the connection test uses none of them.
			var app = (App) FormatterServices.GetUninitializedObject(typeof(App));

			var connected = typeof(App).GetMethod("TryConnectingToDatabase", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, null);

			Assert.False((bool) connected);
			Assert.Equal("Error connecting to the database", Assert.Single(shown)[0]);
		}

		// An upgrade step that fails, here on a server it can't reach, shows its error, finishes its
		// progress and is not taken for done.
		[Fact]
		public void FailedUpgradeStepIsReportedAndItsProgressFinished()
		{
			var shown = new List<object[]>();
			var finished = false;
			Services.OverrideSingleton(Answering<IMessage>.Create(call => { shown.Add(call.Args); return null; }));
			var progress = Answering<IProgressContext>.Create(call => { finished |= call.MethodName == "Finish"; return null; });
			Services.OverrideSingleton(Answering<IProgress>.Create(call => call.MethodName == "CreateNewProgress" ? progress : null));
			// The step as MigrationHelper.Migrate calls it; the helper's migration list is composed over
			// every type of NormeRa.exe, which Mono can't load, so its constructors are passed over.
			var helper = (MigrationHelper) FormatterServices.GetUninitializedObject(typeof(MigrationHelper));
			typeof(MigrationHelper).GetField("<Provider>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(helper, "System.Data.SqlClient");
			typeof(MigrationHelper).GetField("<ConnectionString>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(helper, UnreachableServer);

			Assert.False(new Migration16To18().Execute(helper));
			Assert.True(finished);
			Assert.IsAssignableFrom<Exception>(Assert.Single(shown)[0]);
		}
	}
}
