/*
 * Builds an event router type at run time in two steps: GenerateEventHandlerCode writes C# source
 * for a class deriving from IFWInternalEventRouter, and CreateType compiles that source in memory
 * and returns the class. Both calls should receive the same EventInfo, since the compiler
 * references are gathered from that event's handler type and its parameter types. A shared counter
 * gives each generated class its own name, so several routers can be loaded at once.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SellaNex.Assets.ExternalAssets.Protocols.Dll
{
    /// <summary>
    /// Generates, at run time, an event router for an event whose handler type is not
    /// EventHandler: a class deriving from IFWInternalEventRouter whose HandleEvent has the
    /// parameters of the handler type and submits them to the event broker.
    /// </summary>
    internal static class CodeUtil
    {
        private const string NAMESPACE = "SellaNex.Assets.ExternalAssets.Protocols.Dll.Generated";

        /// <summary>
        /// Incremented with Interlocked so concurrent generations never share a class name; the
        /// first class is IFWEventRouter_1.
        /// </summary>
        private static int s_nLastTypeId;

        public static string GenerateEventHandlerCode(EventInfo info)
        {
            // The handler's parameters are read from the delegate's Invoke method, which has the
            // delegate's signature.
            ParameterInfo[] parameters = info.EventHandlerType.GetMethod("Invoke").GetParameters();
            string className = "IFWEventRouter_" + System.Threading.Interlocked.Increment(ref s_nLastTypeId);

            var code = new StringBuilder();
            code.AppendLine("namespace " + NAMESPACE + " {");
            code.AppendLine("public class " + className + " : " + typeof(IFWInternalEventRouter).FullName + " {");
            code.AppendLine("public " + className + "(System.Reflection.EventInfo info) : base(info) { }");
            code.Append("public void HandleEvent(");
            // Example: for a handler (object sender, MyArgs e) this writes "global::System.Object
            // p0, global::Ns.MyArgs p1".
            code.Append(string.Join(", ", parameters.Select((p, i) => GetTypeName(p.ParameterType) + " p" + i)));
            code.AppendLine(") {");
            // The event source is the first parameter when it is a reference type; a handler such
            // as (int x) has no usable sender, so "null" is passed.
            string source = parameters.Length > 0 && !parameters[0].ParameterType.IsValueType ? "p0" : "null";
            // Every parameter follows Info, including p0, so for two parameters the line reads
            // EventBroker.SubmitEvent(p0, Info, p0, p1).
            code.Append("EventBroker.SubmitEvent(" + source + ", Info");
            for (int i = 0; i < parameters.Length; i++)
            {
                code.Append(", p" + i);
            }
            code.AppendLine(");");
            // Closes the method, the class and the namespace, in that order.
            code.AppendLine("} } }");
            return code.ToString();
        }

        public static Type CreateType(string code, EventInfo info)
        {
            // A set, so an assembly named by several sources is referenced only once.
            var references = new HashSet<string>
            {
                typeof(object).Assembly.Location,
                typeof(IFWInternalEventRouter).Assembly.Location,
                info.EventHandlerType.Assembly.Location
            };
            foreach (ParameterInfo parameter in info.EventHandlerType.GetMethod("Invoke").GetParameters())
            {
                references.Add(parameter.ParameterType.Assembly.Location);
            }
            // Also references the assemblies the router's own assembly depends on, but only those
            // already loaded with a file location; an in-memory assembly has an empty location and
            // could not be referenced.
            foreach (AssemblyName referenced in typeof(IFWInternalEventRouter).Assembly.GetReferencedAssemblies())
            {
                Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == referenced.FullName);
                if (loaded != null && !string.IsNullOrEmpty(loaded.Location))
                {
                    references.Add(loaded.Location);
                }
            }

            // Drops empty locations, which some assemblies report.
            var options = new CompilerParameters(references.Where(r => !string.IsNullOrEmpty(r)).ToArray())
            {
                GenerateExecutable = false,
                GenerateInMemory = true
            };
            using (CodeDomProvider compiler = CodeDomProvider.CreateProvider("CSharp"))
            {
                CompilerResults results = compiler.CompileAssemblyFromSource(options, code);
                // A failed compilation throws with all compiler error texts joined by "; ", naming
                // the event.
                if (results.Errors.HasErrors)
                {
                    throw new InvalidOperationException("Cannot generate the event router of " + info.Name + ": "
                        + string.Join("; ", results.Errors.Cast<CompilerError>().Select(e => e.ErrorText)));
                }
                // The source written above defines exactly one class deriving from
                // IFWInternalEventRouter, and this picks it.
                return results.CompiledAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(IFWInternalEventRouter)));
            }
        }

        private static string GetTypeName(Type type)
        {
            // By-reference parameters are written with a "ref " prefix before the element type.
            if (type.IsByRef)
            {
                return "ref " + GetTypeName(type.GetElementType());
            }
            if (type.IsArray)
            {
                // The rank gives the comma count: a two-dimensional int array has rank 2 and
                // becomes "global::System.Int32[,]".
                return GetTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }
            if (type.IsGenericType)
            {
                string name = type.GetGenericTypeDefinition().FullName;
                // Strips the arity suffix after the backtick and turns nested-type "+" into "."; a
                // List of string becomes
                // "global::System.Collections.Generic.List<global::System.String>".
                name = name.Substring(0, name.IndexOf('`')).Replace('+', '.');
                return "global::" + name + "<" + string.Join(", ", type.GetGenericArguments().Select(GetTypeName)) + ">";
            }
            // The "global::" prefix keeps type names from resolving inside the generated
            // namespace.
            return "global::" + type.FullName.Replace('+', '.');
        }
    }
}
