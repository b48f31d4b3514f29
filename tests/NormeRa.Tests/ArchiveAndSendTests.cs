using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Pricing;
using NormeRa.Pricing.ViewModels;
using NormeRa.UserManagement;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// Archiving into a database and building the message sent to a supplier, with the program's
	/// own archiver, pricing and entities. The databases are held in memory.
	/// </summary>
	public class ArchiveAndSendTests
	{
		/// <summary>
		/// Answers an interface in memory: a context's GetQuery and the program's own repositories
		/// read what was added to it (once, as EF adds an object), and properties read from Answers
		/// (else null).
		/// </summary>
		internal sealed class InMemory : RealProxy
		{
			/// <summary>
			/// One list per entity type, made on first use and shared by GetQuery, AddObject, the
			/// repositories and Set&lt;T&gt;, so they all see the same rows.
			/// </summary>
			private readonly Dictionary<Type, IList> _sets = new Dictionary<Type, IList>();
			public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
			public readonly List<string> Calls = new List<string>();

			public InMemory(Type type) : base(type) { }

			public static InMemory Context() => new InMemory(typeof(ISalesDataContext));

			/// <summary>The program's own repository class for the interface, over the query given for its entity type instead of an ObjectSet.</summary>
			internal static object OwnRepository(Type repositoryInterface, Func<Type, object> query, object context)
			{
				// The class is found by name: an interface IXRepository gives XRepository in the
				// same namespace of the data assembly.
				var type = typeof(ISalesDataContext).Assembly.GetType(repositoryInterface.Namespace + "." + repositoryInterface.Name.Substring(1));
				// No constructor runs, so the repository holds only the two fields set below. Its
				// base type must be generic over the entity type and declare _objectSet and
				// Context.
				var repository = FormatterServices.GetUninitializedObject(type);
				type.BaseType.GetField("_objectSet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(repository, query(type.BaseType.GetGenericArguments()[0]));
				type.BaseType.GetField("Context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(repository, context);
				return repository;
			}

			public T As<T>() => (T)GetTransparentProxy();

			public List<T> Set<T>() => (List<T>)Set(typeof(T));

			private IList Set(Type type)
			{
				// The list is typed as List<type>, so Set<T> can cast it back to List<T>.
				if (!_sets.TryGetValue(type, out var set))
					_sets[type] = set = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
				return set;
			}

			/// <summary>
			/// The order of the checks is a rule. A generic collection return is answered before
			/// Answers is read, so an answer for such a property is never used.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var method = (MethodInfo)call.MethodBase;
				// GetQuery, AddObject and CreateObject need a generic method here. A null type
				// would reach the dictionary lookup in Set and throw.
				var type = method.IsGenericMethod ? method.GetGenericArguments()[0] : null;
				// Tests read Calls to see what a service was asked, as the refusal text checked
				// further down.
				Calls.Add(method.Name + ": " + string.Join(", ", call.Args));
				object result = null;
				if (method.Name == "GetQuery")
					result = Set(type).AsQueryable();
				else if (method.Name == "AddObject")
				{
					// Adding the same object twice leaves one row, as EF keeps a single entry per
					// object.
					if (!Set(type).Contains(call.Args[0]))
						Set(type).Add(call.Args[0]);
				}
				else if (method.Name == "CreateObject")
					result = Activator.CreateInstance(type);
				else if (method.ReturnType.Name.EndsWith("Repository"))
					result = OwnRepository(method.ReturnType, entityType => Set(entityType).AsQueryable(), GetTransparentProxy());
				else if (method.ReturnType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(method.ReturnType))
				{
					var empty = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(method.ReturnType.GetGenericArguments()[0]));
					// A return type that accepts a List<T> gets the list itself; any other, such
					// as IQueryable<T>, gets it wrapped as a query.
					result = method.ReturnType.IsInstanceOfType(empty) ? (object)empty : empty.AsQueryable();
				}
				else if (Answers.ContainsKey(method.Name.Replace("get_", "")))
					result = Answers[method.Name.Replace("get_", "")];
				else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void))
					result = Activator.CreateInstance(method.ReturnType);
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}

		private readonly EntityPricingTests _pricing = new EntityPricingTests();
		private readonly User _owner = new User
		{
			Id = Guid.NewGuid(), Username = "seller", PasswordHash = "", Culture = "fi-FI", ValvaRoUsername = "", ValvaRoPassword = "", ResellerName = "",
			SalespersonName = "", SalespersonPhone = "", SalespersonFax = "", SalespersonEmail = "",
			ResellerAddress = Address.CreateAddress(Guid.NewGuid(), "", "", "", "", ""), UserGroup = UserGroup.CreateUserGroup(Guid.NewGuid(), "Sellers")
		};
		private readonly TransactionState _open = TransactionState.CreateTransactionState(Guid.NewGuid(), "Open", 0, true);

		/// <summary>
		/// Each unit is given as name, quantity, retail price in cents and whether it is in a
		/// group. For example 124000 is 1240.00.
		/// </summary>
		private Transaction CreateOrder(long number, params (string Name, int Qty, double RetailCents, bool InGroup)[] units)
		{
			var transaction = _pricing.CreateTransaction(number, units);
			transaction.OwnerReference.Value = _owner;
			transaction.StateReference.Value = _open;
			transaction.FusionId = "";
			// Every unit gets its own Catalogue object with the same Id as the main one.
			transaction.MainCatalogue = new Catalogue { Id = 1001, Name = "Keittiö", Version = "1" };
			foreach (var unit in transaction.Unit)
				unit.Catalogue = new Catalogue { Id = 1001, Name = "Keittiö", Version = "1" };
			return transaction;
		}

		// 19.1: archived additional rows are frozen (calculation mode Nothing) at the total they had.
		[Fact]
		public void ArchivedOrderPricesToItsFrozenTotals()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var transaction = CreateOrder(1001, ("Base cabinet", 2, 10000, true), ("Wall cabinet", 1, 5000, true), ("Worktop", 1, 20000, false));
				context.TransactionSet.Attach(transaction);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(transaction, database, null, true, false).Generate();
				var live = new RoomRowProvider(transaction, database);
				live.ProvideRows();
				// Typed over the 10 % freight (53.75): stored as the row's modifier.
				live.PriceRows.OfType<PriceRowAdditionalViewModel>().Single().Total = 60;

				var archive = InMemory.Context();
				// The source context is a fresh empty one. Only the archive context collects the
				// copies, which the provider below prices from.
				var archived = new TransactionArchiver(InMemory.Context().As<ISalesDataContext>(), archive.As<ISalesDataContext>()).Archive(transaction, false);
				archived.PriceRows.IsLoaded = true; // as if read back from the archive
				var provider = new RoomRowProvider(archived, new PricingDatabase(archive.As<ISalesDataContext>()), null, false, true, true);
				provider.ProvideRows();

				Assert.Equal(60, provider.PriceRows.OfType<PriceRowAdditionalViewModel>().Single().Total.Value, 6);
				Assert.Equal(537.5, provider.GetRoomTotalWithoutAdditionalRows(), 6);
				// 537.5 without additional rows plus the frozen 60 gives 597.5.
				Assert.Equal(597.5, provider.GetRoomTotal(), 6);
			}
		}

		// Two sendable orders, one alone (1001) and one the main order of a union (1002), each with a
		// unit grossing 1240.00 at the order's VAT of 24, while the global VAT is 25.5; the program's
		// settings, login and database services answer in memory.
		private readonly InMemory _database = InMemory.Context();

		private (Transaction Order, TransactionUnion Union) CreateSentOrders(NormeRaEntities context)
		{
			var settings = new InMemory(typeof(IPublicSettings));
			settings.Answers["Vat"] = 25.5;
			// These services are replaced process-wide, and the replacements stay in place after
			// the test.
			Services.OverrideSingleton(settings.As<IPublicSettings>());
			Services.OverrideSingleton(new InMemory(typeof(ILoginService)).As<ILoginService>());
			Services.OverrideSingleton(_database.As<ISalesDataContext>());
			var orders = new[] { 1001, 1002 }.Select(number =>
			{
				var order = CreateOrder(number, ("Worktop", 1, 124000, false));
				order.Customer = Customer.CreateCustomer();
				order.Dealer = Dealer.CreateDealer();
				order.DltTypeDefaultsId = Guid.NewGuid();
				// The defaults row is put where the program's database lookup by DltTypeDefaultsId
				// will find it.
				_database.Set<DltTypeDefaults>().Add(new DltTypeDefaults { Id = order.DltTypeDefaultsId });
				return order;
			}).ToList();
			// 1002 is attached through the union's MainTransaction, since attaching the union
			// attaches what it references.
			var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", DateCreated = DateTime.Now, MainTransaction = orders[1] };
			orders[1].TransactionUnion = union;
			// Marked loaded so the generator does not try to load union rows from a context.
			union.PriceRows.IsLoaded = true;
			context.TransactionSet.Attach(orders[0]);
			context.TransactionUnionSet.Attach(union);
			var database = new EntityPricingTests.CountingPricingDatabase(context);
			new RoomRowGenerator(orders[0], database, null, true, false).Generate();
			new UnionRowGenerator(union, database, null, false).Generate();
			return (orders[0], union);
		}

		private static IList<UnitWrapper> Units(Transaction order) => order.Unit.Select(o => new UnitWrapper { Unit = o }).ToList();

		// 25.2: the message states the order's VAT and its prices are net of that VAT.
		[Fact]
		public void SentPricesAreNetOfTheOrdersOwnVat()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var (order, union) = CreateSentOrders(context);
				var supplier = new Supplier { Id = Guid.NewGuid() };

				var single = order.GenerateTransactionCom("seller", 1001, 0, Services.Get<IPublicSettings>(), Units(order), supplier);
				var joint = union.GenerateTransactionCom("seller", 1002, Services.Get<IPublicSettings>(), new Dictionary<Transaction, IList<UnitWrapper>> { { union.MainTransaction, Units(union.MainTransaction) } }, supplier);

				foreach (var com in new[] { single, joint })
				{
					Assert.Equal(24, com.VatPercentage);
					// 1240.00 gross at the order's 24 % gives 1240 / 1.24 = 1000.00. The global
					// 25.5 % would give 988.05.
					Assert.Equal(1000, com.Rooms.Single().CustomerPrice, 6);
					Assert.Equal(1000, com.Rooms.Single().Units.Single().CustomerPrice, 6);
				}
			}
		}

		/// <summary>A supplier's service that already has every order.</summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
		public class RefusingService : INormeRaService
		{
			public readonly List<TransactionCom> Received = new List<TransactionCom>();

			public string GetServiceVersion() => "4.0";

			public Guid SubmitTransaction(out TransactionComErrors errorCode, TransactionCom transactionCom)
			{
				// Each message is recorded before it is refused, so the test can check what
				// reached the service.
				Received.Add(transactionCom);
				errorCode = TransactionComErrors.TransactionAlreadyExists;
				return Guid.Empty;
			}

			public TransactionComState GetTransactionState(out string additionalStateStr, Guid transactionGuid) => throw new NotSupportedException();
			public UploadFileResponse SendTransactionAttachment(UploadFileRequest request) => throw new NotSupportedException();
			public DltNotificationCom[] GetDltNotifications() => throw new NotSupportedException();
			public string GetSendingTerms() => throw new NotSupportedException();
		}

		// 19.3: a refused order is not reported as sent, so TransactionSender leaves it NotSent.
		[Fact]
		public void OrderRefusedByTheSupplierIsNotSent()
		{
			// Port 0 lets the system pick a free loopback port. The listener is stopped at once so
			// ServiceHost can bind the same port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/NormeRaService";
			listener.Stop();
			var service = new RefusingService();
			var host = new ServiceHost(service, new Uri(url));
			// The empty address puts the endpoint at the base URL built above.
			host.AddServiceEndpoint(typeof(INormeRaService), new BasicHttpBinding(), "");
			host.Open();
			try
			{
				using (var context = EntityPricingTests.CreateContext())
				{
					var (order, union) = CreateSentOrders(context);
					var supplier = new Supplier { Id = Guid.NewGuid(), Name = "Factory", SupplierTypeCode = SupplierType.NormeRaServiceCode, ServiceUrl = url, Username = "seller", Password = StringProtector.Encrypt("secret") };
					var implementation = (ISupplierImpl)supplier.GetImplementation(_owner);
					var message = new InMemory(typeof(Common.UI.ServiceLocator.IMessage));
					Services.OverrideSingleton(message.As<Common.UI.ServiceLocator.IMessage>());
					var log = new InMemory(typeof(ILogWriter)).As<ILogWriter>();
					var progress = new InMemory(typeof(IProgressContext)).As<IProgressContext>();

					Assert.False(implementation.SendTransaction(order, Units(order), _database.As<ISalesDataContext>(), log, progress, message.As<Common.UI.ServiceLocator.IMessage>()));
					Assert.False(implementation.SendTransactionUnion(union, new Dictionary<Transaction, IList<UnitWrapper>> { { union.MainTransaction, Units(union.MainTransaction) } }, _database.As<ISalesDataContext>(), log, progress, message.As<Common.UI.ServiceLocator.IMessage>()));
					// The union is sent as its main order, 1002.
					Assert.Equal(new[] { 1001L, 1002L }, service.Received.Select(o => o.Number));
					// Each refusal is reported once through the message service, one for each of
					// the two sends.
					Assert.Equal(2, message.Calls.Count(o => o.Contains("already exists")));
				}
			}
			finally
			{
				// The host is closed even when an assertion fails, so the port is released.
				host.Close();
			}
		}

		// 25.1: Fusion's DLT type ids survive archiving, and the copied hash still matches the copy.
		[Fact]
		public void ArchivedUnitKeepsItsDltTypeIds()
		{
			// Each call builds a new DLTType, so the unit's type 12 is a separate object from the
			// one held in the defaults.
			Func<int, DLTType> dltType = id => new DLTType { Id = Guid.NewGuid(), DLTTypeId = id, Description = "Type " + id, DLTEntry = new DLTEntry { Id = 7, Name = "Karmi tammi" } };
			var defaults = new DltTypeDefaults { Id = Guid.NewGuid() };
			defaults.DLTTypes.Add(dltType(9));
			defaults.DLTTypes.Add(dltType(12));
			// The hash is taken after both types are added, so it covers them.
			defaults.Hash = DltTypeDefaults.GetHash(defaults);
			var order = CreateOrder(1001, ("Frame", 1, 10000, false));
			var unit = order.Unit.Single();
			unit.DLTType = dltType(12);
			unit.DltTypeDefaults = defaults;

			var copy = unit.ArchiveClone(new Transaction(), InMemory.Context().As<ISalesDataContext>(), new Dictionary<Unit, Unit>());

			Assert.Equal(12, copy.DLTType.DLTTypeId);
			Assert.Equal(new[] { 9, 12 }, copy.DltTypeDefaults.DLTTypes.Select(o => o.DLTTypeId).OrderBy(o => o));
			Assert.Equal(DltTypeDefaults.GetHash(copy.DltTypeDefaults), copy.DltTypeDefaults.Hash);
		}

		// 25.3: 25001 revision 1 (left linked by an update from Fusion), 25001 revision 2 (main) and 25002.
		[Fact]
		public void ArchivedUnionHoldsEachRevisionOnce()
		{
			var source = InMemory.Context();
			var archive = InMemory.Context();
			var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", DateCreated = DateTime.Now };
			foreach (var (number, added) in new[] { (25001L, 1), (25001L, 2), (25002L, 1) })
			{
				var order = CreateOrder(number);
				// Only the day tells the two revisions of 25001 apart.
				order.DateAdded = new DateTime(2024, 3, added);
				order.TransactionUnion = union;
				source.Set<Transaction>().Add(order);
			}
			union.MainTransaction = union.GetAllTransactions().Single(o => o.TransactionNumber == 25001 && o.DateAdded.Day == 2);

			new TransactionArchiver(source.As<ISalesDataContext>(), archive.As<ISalesDataContext>()).Archive(union);

			var archived = archive.Set<Transaction>();
			Assert.Equal(new[] { 25001L, 25001L, 25002L }, archived.Select(o => o.TransactionNumber).OrderBy(o => o));
			var archivedUnion = archive.Set<TransactionUnion>().Single();
			// All three orders are archived, but the union holds two: revision 2 of 25001 and
			// 25002.
			Assert.Equal(new[] { 2, 1 }, archivedUnion.GetAllTransactions().OrderBy(o => o.TransactionNumber).Select(o => o.DateAdded.Day));
			Assert.Equal(2, archivedUnion.MainTransaction.DateAdded.Day);
		}

		// 30.5: 1001 (added on the 2nd, with a revision of the 1st) archived three times, the archive
		// listed after each run as the order manager lists it.
		[Fact]
		public void OrderArchivedAgainReplacesItsEarlierCopy()
		{
			var source = InMemory.Context();
			var archive = InMemory.Context();
			foreach (var added in new[] { 1, 2 })
			{
				var revision = CreateOrder(1001);
				revision.DateAdded = new DateTime(2024, 3, added);
				source.Set<Transaction>().Add(revision);
			}
			var archiver = new TransactionArchiver(source.As<ISalesDataContext>(), archive.As<ISalesDataContext>());

			for (int run = 1; run <= 3; run++)
			{
				// Index 1 is the revision added on the 2nd.
				var copy = archiver.Archive(source.Set<Transaction>()[1], true);

				Assert.Equal(new[] { copy.Id }, archive.As<ISalesDataContext>().TransactionRepository.GetAllTransactionIds(TransactionQueryOptions.All, null));
				// Earlier copies may stay in the set marked IsDeleted. Only the live ones are
				// counted: one per revision.
				Assert.Equal(new[] { 1, 2 }, archive.Set<Transaction>().Where(o => !o.IsDeleted).Select(o => o.DateAdded.Day).OrderBy(o => o));
			}
		}
	}
}
