using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The program's start, App.OnStartup's steps that run without a window.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void UnreachableDatabaseServerIsReportedAndTheConnectionRefused()
		{
			var shown = new List<object[]>();
			Services.OverrideSingleton(Answering<IMessage>.Create(call => { shown.Add(call.Args); return null; }));
			NormeRaEntities.Setup("System.Data.SqlClient", "Data Source=127.0.0.1,1;Initial Catalog=NormeRa;User ID=sales;Password=sales;Connect Timeout=3");
			// App's constructor wires WPF's events, which Mono lacks; the connection test uses none of them.
			var app = (App) FormatterServices.GetUninitializedObject(typeof(App));

			var connected = typeof(App).GetMethod("TryConnectingToDatabase", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, null);

			Assert.False((bool) connected);
			Assert.Equal("Error connecting to the database", Assert.Single(shown)[0]);
		}
	}
}
