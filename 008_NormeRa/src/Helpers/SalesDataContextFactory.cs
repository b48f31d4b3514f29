using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.Helpers
{
	/// <summary>
	/// Creates data contexts with the function given at start-up (App registers one that resolves
	/// a new ISalesDataContext from the services).
	/// </summary>
	internal class SalesDataContextFactory : ISalesDataContextFactory
	{
		private readonly Func<ISalesDataContext> _createContext;

		public SalesDataContextFactory(Func<ISalesDataContext> createContext)
		{
			if (createContext == null) throw new ArgumentNullException("createContext");
			_createContext = createContext;
		}

		public ISalesDataContext Create()
		{
			return _createContext();
		}
	}
}
