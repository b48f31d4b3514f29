using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Xunit;

// The program keeps its services and open contexts in static state, so the tests run one after
// another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace NormeRa.Tests
{
	/// <summary>
	/// Mono has no WPF. EF6 reads the entity classes by listing every type of NormeRa.exe, and on
	/// Mono that listing fails on the windows, converters and selectors, whose WPF base types can't
	/// be found. Where WPF can't be loaded, this hands out empty shells of just those base types and
	/// interfaces, read from the program's own metadata, so that the listing passes over them, and a
	/// CommandManager whose re-query does nothing, for the sending code, and an Application with the
	/// two steps that App overrides, so that App loads. Where WPF is there, it is
	/// never asked.
	/// </summary>
	internal static class MonoWpfShells
	{
		private static readonly string[] WpfAssemblies = { "PresentationFramework", "PresentationCore", "System.Windows.Controls.Ribbon" };
		private static readonly Dictionary<string, Assembly> Shells = new Dictionary<string, Assembly>();

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register()
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				var name = new AssemblyName(e.Name).Name;
				if (!WpfAssemblies.Contains(name))
					return null;
				lock (Shells)
				{
					if (!Shells.TryGetValue(name, out var shell))
						Shells[name] = shell = CreateShell(e.Name, name);
					return shell;
				}
			};
		}

		private static Assembly CreateShell(string fullName, string name)
		{
			var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(fullName), AssemblyBuilderAccess.Run);
			var module = assembly.DefineDynamicModule(name);
			var defined = new HashSet<string>();
			// App overrides these two, so its shell base needs them for App to load.
			if (name == "PresentationFramework")
			{
				var application = module.DefineType("System.Windows.Application", TypeAttributes.Public);
				foreach (var step in new[] { "Startup", "Exit" })
				{
					var args = module.DefineType("System.Windows." + step + "EventArgs", TypeAttributes.Public, typeof(EventArgs)).CreateType();
					application.DefineMethod("On" + step, MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(void), new[] { args }).GetILGenerator().Emit(OpCodes.Ret);
				}
				application.CreateType();
				defined.Add("System.Windows.Application");
			}
			foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "NormeRa*.exe"))
			{
				using (var pe = new PEReader(File.OpenRead(file)))
				{
					var md = pe.GetMetadataReader();
					var types = md.TypeDefinitions.Select(md.GetTypeDefinition).ToList();
					var interfaces = types.SelectMany(t => t.GetInterfaceImplementations()).Select(i => md.GetInterfaceImplementation(i).Interface).ToList();
					foreach (var handle in types.Select(t => t.BaseType).Concat(interfaces).Where(h => h.Kind == HandleKind.TypeReference))
					{
						var reference = md.GetTypeReference((TypeReferenceHandle)handle);
						if (reference.ResolutionScope.Kind != HandleKind.AssemblyReference
							|| md.GetString(md.GetAssemblyReference((AssemblyReferenceHandle)reference.ResolutionScope).Name) != name)
							continue;
						var typeName = md.GetString(reference.Namespace) + "." + md.GetString(reference.Name);
						if (defined.Add(typeName))
							module.DefineType(typeName, interfaces.Contains(handle) ? TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract : TypeAttributes.Public).CreateType();
					}
				}
			}
			// The supplier calls end by asking WPF to re-query its commands; without WPF there are none.
			if (name == "PresentationCore")
			{
				var commandManager = module.DefineType("System.Windows.Input.CommandManager", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
				commandManager.DefineMethod("InvalidateRequerySuggested", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
				commandManager.CreateType();
			}
			return assembly;
		}
	}
}
