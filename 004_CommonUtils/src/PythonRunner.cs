/*
 * Runs IronPython source text in one engine owned by a single private instance, which the static
 * methods share. Each run loads assemblies not seen before into the engine, copies the caller's
 * variables into a fresh scope and captures what the script prints into memory. Afterwards the
 * captured lines go to a registered log writer between start and end markers. The values of the
 * caller's variable names are then read back from the scope into the same dictionary, so it serves
 * as both input and output. The generic overload converts the script's result to the requested
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ZALRIRO.Common.Utils;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using IronPython;
using IronPython.Hosting;

namespace Common.Utils
{
    public class PythonRunner
    {
        /// <summary>
        /// Created once at type initialization; every static entry point uses this instance's
        /// engine and assembly list.
        /// </summary>
        static PythonRunner Runner { get; } = new PythonRunner();

        /// <summary>
        /// Remembers assemblies already given to the runtime so repeated calls load each one only
        /// once.
        /// </summary>
        readonly List<Assembly> _loadedAssemblies = new List<Assembly>();
        readonly ScriptEngine _engine;

        PythonRunner()
        {
            _engine = IronPython.Hosting.Python.CreateEngine();
        }

        public static object RunScript(string script, IDictionary<string, object> variables, params Assembly[] assemblies)
        {
            return Runner.RunString(script, variables, assemblies);
        }

        public static TReturn RunScript<TReturn>(string script, IDictionary<string, object> variables,
            params Assembly[] assemblies)
        {
            return Runner.RunString<TReturn>(script, variables, assemblies);
        }

        public static string FormatException(Exception exception)
        {
            // Uses the engine's exception service, so exceptions raised by scripts run here are
            // formatted in Python style.
            return Runner._engine.GetService<ExceptionOperations>().FormatException(exception);
        }

        object RunString(string script, IDictionary<string, object> variables, params Assembly[] assemblies)
        {
            // Ensures that scope creation and the write-back loop have a dictionary; a null passed
            // by the caller stays null on their side.
            if (variables == null)
                variables = new Dictionary<string, object>(); //make sure not to return a null value

            foreach (var assembly in assemblies)
            {
                if (!_loadedAssemblies.Contains(assembly))
                {
                    _loadedAssemblies.Add(assembly);
                    _engine.Runtime.LoadAssembly(assembly);
                }
            }

            var scope = CreateScope(variables);
            // AutoDetect lets the runtime decide whether the text is an expression or statements.
            var source = _engine.CreateScriptSourceFromString(script, SourceCodeKind.AutoDetect);
            object returnValue;

            using (var stream = new MemoryStream())
            {
                try
                {
                    var writer = new StreamWriter(stream);

                    // Output of this run goes to a per-call memory stream instead of the console.
                    _engine.Runtime.IO.SetOutput(stream, writer);
                    returnValue = source.Execute(scope);
                }
                catch
                {
                    // Rethrows unchanged; the finally block still logs whatever the script printed
                    // before failing.
                    throw;
                }
                finally
                {
                    var logWriter = Services.TryGet<ILogWriter>();
                    // Rewinds so reading starts at the first byte the script wrote.
                    stream.Position = 0;

                    var reader = new StreamReader(stream);

                    string read;
                    // The start marker is written just before the first line, and the end marker
                    // only if a line was read, so a silent script logs nothing.
                    bool readStarted = true;
                    while ((read = reader.ReadLine()) != null)
                    {
                        if (readStarted)
                        {
                            readStarted = false;
                            WriteLine("SCRIPT OUTPUT STARTS", logWriter);
                        }

                        WriteLine(read, logWriter);
                    }

                    //create an end-marker to easily find script output 
                    if (!readStarted)
                        WriteLine("SCRIPT OUTPUT ENDS", logWriter);
                }
            }
            
            // ToList takes a snapshot because the dictionary is changed inside the loop. For
            // example, {"x": 1} with script "x = x + 1" ends as {"x": 2}; names the script creates
            // that were not passed in are not copied back.
            foreach (var variable in variables.ToList())
            {
                variables.Remove(variable);
                variables.Add(variable.Key, scope.GetVariable(variable.Key));
            }

            return returnValue;
        }

        /// <summary>
        /// Does nothing when no log writer is registered.
        /// </summary>
        static void WriteLine(string line, ILogWriter logWriter)
        {
            if (logWriter != null)
                logWriter.Information(line);
        }

        TReturn RunString<TReturn>(string script, IDictionary<string, object> variables, params Assembly[] assemblies)
        {
            // Kept dynamic so CastDynamicTo sees the result's runtime type.
            dynamic returnValue = RunString(script, variables, assemblies);
            return CastDynamicTo<TReturn>(returnValue);
        }

        ScriptScope CreateScope(IDictionary<string, object> variables)
        {
            var scope = _engine.CreateScope();

            foreach (KeyValuePair<string, object> var in variables)
                scope.SetVariable(var.Key, var.Value);

            return scope;
        }

        T CastDynamicTo<T>(dynamic value)
        {
            // A null result gives default(T), for example 0 for int.
            if (value == null)
                return default(T);

            // An exact type match is cast directly. Otherwise the value's own TypeConverter
            // converts it, for example an int 3 requested as string gives "3".
            if (value.GetType().Equals(typeof (T)))
                return (T) value;

            System.ComponentModel.TypeConverter converter =
                System.ComponentModel.TypeDescriptor.GetConverter(value.GetType());

            return converter.ConvertTo(value, typeof (T));
        }
    }
}
