/*
 * Compiles C# snippets at run time into in-memory assemblies and runs each one as a static method
 * that returns object. BuildCodeToCompile wraps the snippet in a fixed namespace, class and
 * method, and CompileAssembly compiles it. The resulting MethodInfo is cached under the full
 * generated source, so the same snippet, parameters, base class and usings reuse one compiled
 * method. Calculate builds or fetches that method, invokes it with the parameter values and writes
 * ref results back into the DynamicParameter objects. SetReferences and SetUsings change how later
 * code compiles and therefore empty the cache.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace LORREVEX.Framework.Tools
{
    public class DynamicCode
    {
        /// <summary>
        /// Cache keyed by the complete generated source text. The reference list is not part of
        /// that text, which is why SetReferences clears the cache.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> dynamicCode;
        private const string Testnamespace = "TestNamespace";
        private const string Testclass = "TestClass";
        private const string TestMethode = "Test";
        /// <summary>
        /// Extra assemblies for the compiler. CompileAssembly also adds System.dll unconditionally,
        /// so the default entry repeats it.
        /// </summary>
        private string[] references = { "System.dll" };
        /// <summary>
        /// Prefix written verbatim before the namespace; SetUsings replaces it as a whole.
        /// </summary>
        private string usings = "using System;";
        public DynamicCode()
        {
            dynamicCode = new Dictionary<string, MethodInfo>();
        }

        /// <summary>
        /// Produces the whole source for one method. Parameters become a comma-separated list with
        /// "ref " before by-reference ones, so a ref int a and a string b give "ref int a,string
        /// b".
        /// </summary>
        private string BuildCodeToCompile(string code, DynamicParameter[] parameters, Type baseClass, string additonalClassCode)
        {
            StringBuilder parms = new StringBuilder();
            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            for (int i = 0; i < parameters.Length; i++)
            {
                DynamicParameter p = parameters[i];
                if (i > 0)
                {
                    parms.Append(",");
                }
                if (p.ByRef)
                {
                    parms.Append("ref ");
                }
                // Type is written as C# source by the code provider, so an int parameter named a
                // appears as "int a".
                parms.Append(codeProvider.GetTypeOutput(new CodeTypeReference(p.Type)));
                parms.Append(" ");
                parms.Append(p.Name);
            }
            string paramDelcaration = parms.ToString();
            // A null baseClass leaves the class without a base; otherwise the base is written as
            // the type's Namespace.Name.
            string basetype = baseClass == null ? string.Empty : ":" + baseClass.Namespace + "." + baseClass.Name;
            // Bare expressions become return statements: "a+1" turns into "return a+1;". Any
            // occurrence of "return " in the text, even inside a string literal, skips this
            // wrapping, so statement bodies must return a value themselves.
            if (!code.Contains("return "))
            {
                code = string.Format("return {0};", code);
            }
            // Braces are doubled for string.Format. The extra class code goes inside the class,
            // before the method, e.g. "using System;namespace TestNamespace{public class
            // TestClass{public static object Test(int a){return a+1;}}}".
            return string.Format("{0}namespace {1}{{public class {2}{3}{{{7}public static object {4}({5}){{{6}}}}}}}", usings, Testnamespace, Testclass, basetype, TestMethode, paramDelcaration, code, additonalClassCode);
        }

        /// <summary>
        /// Compiles into memory and throws on errors, reporting only the text of the first error;
        /// warnings alone do not stop compilation.
        /// </summary>
        private Assembly CompileAssembly(string codeToCompile, Type baseClass)
        {
            CodeDomProvider cpd = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();
            cp.ReferencedAssemblies.Add("System.dll");
            if (references != null)
            {
                foreach (string reference in references)
                {
                    cp.ReferencedAssemblies.Add(reference);
                }
            }
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;
            if (baseClass != null)
            {
                // The base class's assembly is referenced by its file location so the generated
                // class can derive from it.
                cp.ReferencedAssemblies.Add(baseClass.Assembly.Location);
            }

            CompilerResults cr = cpd.CompileAssemblyFromSource(cp, codeToCompile);
            if (cr.Errors.HasErrors)
            {
                throw new Exception("Error in code: " + cr.Errors[0].ErrorText);
            }

            return cr.CompiledAssembly;
        }

        /// <summary>
        /// Values are copied in parameter order, which matches the order of the generated method
        /// signature.
        /// </summary>
        private static object[] GetInvokeParameters(DynamicParameter[] parameters)
        {
            object[] invokeParameters = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                DynamicParameter parameter = parameters[i];
                invokeParameters[i] = parameter.Value;
            }

            return invokeParameters;
        }

        /// <summary>
        /// By-ref parameters get their ByRef type so that GetMethod in BuildMethod finds a
        /// signature containing ref parameters.
        /// </summary>
        private static Type[] GetInvokeTypes(DynamicParameter[] parameters)
        {
            Type[] invokeTypes = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                DynamicParameter parameter = parameters[i];
                invokeTypes[i] = parameter.Type;
                if (parameter.ByRef)
                {
                    invokeTypes[i] = invokeTypes[i].MakeByRefType();
                }
            }

            return invokeTypes;
        }

        /// <summary>
        /// Reflection writes ref results into the invoke array; this copies them back into the
        /// matching DynamicParameter objects so callers can read them.
        /// </summary>
        private static void UpdateByRefParameters(DynamicParameter[] parameters, object[] invokeParameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ByRef)
                {
                    parameters[i].SetValue(invokeParameters[i]);
                }
            }
        }
        public MethodInfo BuildMethod(string code)
        {
            return BuildMethod(code, string.Empty);
        }
        public MethodInfo BuildMethod(string code, DynamicParameter[] parameters)
        {
            return BuildMethod(code, parameters, string.Empty);
        }
        public MethodInfo BuildMethod(string code, DynamicParameter[] parameters, string additonalClassCode)
        {
            return BuildMethod(code, parameters, null, additonalClassCode);
        }
        public MethodInfo BuildMethod(string code, DynamicParameter[] parameters, Type baseClass)
        {
            return BuildMethod(code, parameters, baseClass, string.Empty);
        }
        /// <summary>
        /// All the other BuildMethod overloads forward to this one. On a cache miss it compiles,
        /// finds TestNamespace.TestClass and selects Test by the parameter types; on a hit nothing
        /// is compiled.
        /// </summary>
        public MethodInfo BuildMethod(string code, DynamicParameter[] parameters, Type baseClass, string additonalClassCode)
        {
            string codeToCompile = BuildCodeToCompile(code, parameters, baseClass, additonalClassCode);
            Type[] invokeParameterTypes = GetInvokeTypes(parameters);
            MethodInfo mi;
            if (!dynamicCode.TryGetValue(codeToCompile, out mi))
            {
                Assembly assembly = CompileAssembly(codeToCompile, baseClass);
                Type mathType = assembly.GetType(Testnamespace + "." + Testclass);
                mi = mathType.GetMethod(TestMethode, invokeParameterTypes);
                dynamicCode.Add(codeToCompile, mi);
            }
            return mi;
        }
        public MethodInfo BuildMethod(string code, string additonalClassCode)
        {
            return BuildMethod(code, new DynamicParameter[] { }, additonalClassCode);
        }
        public MethodInfo BuildMethod(string code, Type baseClass)
        {
            return BuildMethod(code, baseClass, string.Empty);
        }
        public MethodInfo BuildMethod(string code, Type baseClass, string additonalClassCode)
        {
            return BuildMethod(code, new DynamicParameter[] { }, baseClass, additonalClassCode);
        }
        public object Calculate(MethodInfo methodInfo)
        {
            return Calculate(methodInfo, new DynamicParameter[] { });
        }
        /// <summary>
        /// Invokes the compiled static method without a target instance. A failure during the call
        /// is rethrown as one Exception that keeps the original as its inner exception, and ref
        /// values are copied back only after a successful call.
        /// </summary>
        public object Calculate(MethodInfo methodInfo, DynamicParameter[] parameters)
        {
            object[] invokeParameters = GetInvokeParameters(parameters);
            object result;
            try
            {
                result = methodInfo.Invoke(null, invokeParameters);
            }
            catch (Exception ex)
            {
                throw new Exception("Error calculate dynamic code.", ex);
            }

            UpdateByRefParameters(parameters, invokeParameters);

            return result;
        }
        public object Calculate(string code)
        {
            return Calculate(code, string.Empty);
        }
        public object Calculate(string code, DynamicParameter[] parameters)
        {
            return Calculate(code, parameters, string.Empty);
        }
        public object Calculate(string code, DynamicParameter[] parameters, string additonalClassCode)
        {
            return Calculate(code, parameters, null, additonalClassCode);
        }
        public object Calculate(string code, DynamicParameter[] parameters, Type baseClass)
        {
            return Calculate(code, parameters, baseClass, string.Empty);
        }
        /// <summary>
        /// Builds or fetches the cached method and runs it in one step; the same DynamicParameter
        /// array supplies both the signature and the values.
        /// </summary>
        public object Calculate(string code, DynamicParameter[] parameters, Type baseClass, string additonalClassCode)
        {
            MethodInfo methodInfo = BuildMethod(code, parameters, baseClass, additonalClassCode);
            return Calculate(methodInfo, parameters);
        }
        public object Calculate(string code, string additonalClassCode)
        {
            return Calculate(code, new DynamicParameter[] { }, null, additonalClassCode);
        }
        public object Calculate(string code, Type baseClass)
        {
            return Calculate(code, baseClass, string.Empty);
        }
        public object Calculate(string code, Type baseClass, string additonalClassCode)
        {
            return Calculate(code, new DynamicParameter[] { }, baseClass, additonalClassCode);
        }
        /// <summary>
        /// Only forgets the cached MethodInfo entries; the next BuildMethod for the same source
        /// compiles and loads a new assembly.
        /// </summary>
        public void ClearCache()
        {
            if (dynamicCode != null)
            {
                dynamicCode.Clear();
            }
        }

        /// <summary>
        /// Replaces the reference list rather than adding to it; null leaves only System.dll and
        /// any base class assembly.
        /// </summary>
        public void SetReferences(string[] value)
        {
            references = value;
            ClearCache();
        }
        /// <summary>
        /// Each namespace becomes "using X;", so { "System", "System.Text" } gives "using
        /// System;using System.Text;". The default using System is dropped unless it is passed
        /// again.
        /// </summary>
        public void SetUsings(string[] value)
        {
            StringBuilder s = new StringBuilder();
            foreach (string u in value)
            {
                s.Append("using ");
                s.Append(u);
                s.Append(";");
            }
            usings = s.ToString();
            ClearCache();
        }
    }
}
