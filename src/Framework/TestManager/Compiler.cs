/*
 * Compiles C# code at run time with CodeDOM and registers or unregisters assemblies for COM.
 * CompileSource first resets the state shared by the public properties. It then splits the
 * reference and .resx lists, turns each .resx into an embedded .resources file and compiles,
 * trying the v3.5 provider first. Finally it fills CompilerReport and NewAssemblyCreated from the
 * results. The static Register overloads either register every COM-visible type or, through
 * RegistrationServicesEx, only three interface types derived from a tool name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace LORREVEX.Framework.TestManager
{
    /// <summary>
    /// Class instance that provides compilation of C# source code
    /// </summary>
    public class Compiler
    {
        /// <summary>
        /// Compiler report string that stores list of errors that occur during compilation of source code
        /// </summary>
        private string compilerReport;
        /// <summary>
        /// Compiler results that describe errors that occur during the compilation of source code
        /// </summary>
        private CompilerResults compilerResults;

        /// <summary>
        /// True only when the most recent CompileSource finished without errors;
        /// ClearCompilerResults sets it back to false.
        /// </summary>
        private bool newAssemblyCreated;

        /// <summary>
        /// Constructor
        /// </summary>
        public Compiler()
        {
            // Starts with an empty report and an empty result set, so the properties return usable
            // values before the first compile.
            ClearCompilerResults();
        }

        public bool NewAssemblyCreated
        {
            get
            {
                return newAssemblyCreated;
            }
        }

        /// <summary>
        /// String that stores list of errors that accur during compilation of source code
        /// </summary>
        public string CompilerReport
        {
            get
            {
                return compilerReport;
            }
        }

        /// <summary>
        /// Details about errors during compilation of source code
        /// </summary>
        public CompilerResults CompilerResults
        {
            get
            {
                return compilerResults;
            }
        }

        /// <summary>
        /// Reset compiler results
        /// </summary>
        private void ClearCompilerResults()
        {
            newAssemblyCreated = false;
            compilerReport = string.Empty;
            // A new CompilerResults has an empty Errors collection, so
            // CompilerResults.Errors.HasErrors can be read at any time.
            compilerResults = new CompilerResults(new TempFileCollection());
        }

        /// <summary>
        /// Compiles the provided source code
        /// </summary>
        /// <param name="source">Source code to be compiled</param>
        /// <param name="references">Source assemblies</param>
        /// <param name="resXFileNames">Resource files defining strings as resouces</param>
        /// <param name="nameSpace">Name of namespace to be used by resource files</param>
        /// <param name="compilerOptions">Switches to be passed to the compiler</param>
        /// <param name="dllName">Name of the output*.dll to be created</param>  
        public bool CompileSource(string instance, string[] source, string references, string resXFileNames, string nameSpace, string compilerOptions, string dllName)
        {
            char[] splitters = { ';', ',' };

            // Each call starts from a clean state, so report text and the created flag never carry
            // over from an earlier compile.
            ClearCompilerResults();

            string[] newReferences = SplitAndTrim(references, splitters);

            // A non-null dllName switches modes: the assembly is written to that file with debug
            // information and each entry of source is read as a file path. With null, the assembly
            // is built in memory and each entry is C# source text.
            bool debuggerActive = dllName != null;
            CompilerParameters compilerParameters = new CompilerParameters( newReferences );
            // Warnings count as errors here, so any warning fails the compile and appears in the
            // report.
            compilerParameters.TreatWarningsAsErrors = true;
            compilerParameters.GenerateInMemory = !debuggerActive;
            compilerParameters.CompilerOptions = compilerOptions;
            compilerParameters.OutputAssembly = dllName;
            compilerParameters.IncludeDebugInformation = debuggerActive;

            string[] resourceFileNames = SplitAndTrim(resXFileNames, splitters);

            // Each .resx is first converted to a binary .resources file beside it, and that file's
            // path is what gets embedded.
            foreach (string resourceFileName in resourceFileNames)
            {
                string resourceFile = ComileResource(nameSpace, resourceFileName);
                compilerParameters.EmbeddedResources.Add(resourceFile);
            }

            // If creating or running the v3.5 provider throws, the same parameters and source go
            // to the default provider.
            try  // Try to compile the source code using .net 3.5 or higher; 
            {
                compilerResults = CompileCSC35FromSource(compilerParameters, source, debuggerActive);
            }
            catch // if this fails, try to compile the code using the .Net 2.0 framework
            {
                compilerResults = CompileCSCFromSource(compilerParameters, source, debuggerActive);
            }            

            if (compilerResults.Errors.HasErrors)
            {
                // Every entry, warnings included, adds one line in the form "file; line; column;
                // text" ending in CRLF, for example "Test.cs; 12; 5; The name 'x' does not exist
                // in the current context".
                for (int i = 0; i < compilerResults.Errors.Count; i++)
                {
                    string fileName = compilerResults.Errors[i].FileName;
                    int line = compilerResults.Errors[i].Line;
                    int column = compilerResults.Errors[i].Column;
                    compilerReport += fileName + "; " + line + "; " + column + "; " + compilerResults.Errors[i].ErrorText + "\r\n";
                }
            }
            else
            {
                newAssemblyCreated = true;
            }

            return !compilerResults.Errors.HasErrors;
        }

        /// <summary>
        /// Writes the .resources file beside the .resx, prefixed with the namespace. For example,
        /// nameSpace "Foo" and "C:\r\Strings.resx" give "C:\r\Foo.Strings.resources", so the
        /// embedded name matches what a ResourceManager for "Foo.Strings" looks up.
        /// </summary>
        private static string ComileResource(string nameSpace, string resXFileName)
        {
            ResXResourceSet resXResourceSet = new ResXResourceSet(resXFileName);
            string resourceFile = Path.GetDirectoryName(resXFileName) + Path.DirectorySeparatorChar + nameSpace + "." + Path.ChangeExtension(Path.GetFileName(resXFileName), ".resources");
            IResourceWriter resourceWriter = new ResourceWriter(resourceFile);
            foreach (System.Collections.DictionaryEntry element in resXResourceSet)
            {
                // Copies every entry by key together with its deserialized value, so non-string
                // resources keep their types.
                resourceWriter.AddResource(element.Key.ToString(), resXResourceSet.GetObject(element.Key.ToString()));
            }
            // Closing the writer is what generates the file on disk, and this must happen before
            // the path is handed to the compiler.
            resourceWriter.Close();
            resXResourceSet.Close();
            return resourceFile;
        }

        /// <summary>
        /// Splits on the given separators, drops empty pieces and strips spaces and double quotes
        /// from both ends. For example, "a.dll; \"b.dll\"," gives ["a.dll", "b.dll"], and an empty
        /// string gives an empty array.
        /// </summary>
        private static string[] SplitAndTrim(string sourceFileNames, char[] charSeparators)
        {
            char[] charTrimList = { ' ', '"' };
            string[] sourceFiles = sourceFileNames.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            for (int i = sourceFiles.GetLowerBound(0); i <= sourceFiles.GetUpperBound(0); i++)
            {
                sourceFiles[i] = sourceFiles[i].Trim(charTrimList);
            }
            return sourceFiles;
        }

        /// <summary>
        /// Uses the default C# provider. When debuggerActive is set, the strings in source are file
        /// paths; otherwise they are source text.
        /// </summary>
        private static CompilerResults CompileCSCFromSource(CompilerParameters parameters, string[] source, bool debuggerActive)
        {
            CSharpCodeProvider cSharpCodeProvider = new CSharpCodeProvider();
            if (debuggerActive)
            {
                return cSharpCodeProvider.CompileAssemblyFromFile(parameters, source);
            }
            else
                return cSharpCodeProvider.CompileAssemblyFromSource(parameters, source);
        }

        /// <summary>
        /// Same as CompileCSCFromSource, except the provider is asked for CompilerVersion v3.5.
        /// </summary>
        private static CompilerResults CompileCSC35FromSource(CompilerParameters parameters, string[] source, bool debuggerActive)
        {
            CSharpCodeProvider cSharpCodeProvider = new CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", "v3.5" } });
            if (debuggerActive)
            {
                return cSharpCodeProvider.CompileAssemblyFromFile(parameters, source);
            }
            else
                return cSharpCodeProvider.CompileAssemblyFromSource(parameters, source);
        }

        /// <summary>
        /// Registers all registrable types of the assembly at fileName. With codeBase set, the file
        /// path is recorded, so COM can load the assembly from where it lies.
        /// </summary>
        public static bool Register(string fileName, bool codeBase)
        {
            try
            {
                // Any exception from this extraction is ignored, so registration still goes ahead.
                LORREVEX.Framework.Forms.MainForm.ExtractFastReportDlls();
            }
            catch (Exception)
            {
            }

            RegistrationServices registrationServices = new RegistrationServices();
            AssemblyRegistrationFlags assemblyRegistrationFlags = AssemblyRegistrationFlags.None;
            if (codeBase)
            {
                assemblyRegistrationFlags = AssemblyRegistrationFlags.SetCodeBase;
            }
            return registrationServices.RegisterAssembly(Assembly.LoadFile(fileName), assemblyRegistrationFlags);
        }

        /// <summary>
        /// Registers only the three interface types named after toolName and always records the
        /// code base.
        /// </summary>
        public static bool Register(string fileName, string toolName)
        {
            RegistrationServicesEx registrationServices = new RegistrationServicesEx(GetRelevantTypeNamesForComServerRegistration(toolName));
            return registrationServices.RegisterAssembly(Assembly.LoadFile(fileName), AssemblyRegistrationFlags.SetCodeBase);
        }

        public static bool Unregister(string fileName)
        {
            RegistrationServices registrationServices = new RegistrationServices();
            return registrationServices.UnregisterAssembly(Assembly.LoadFile(fileName));
        }

        /// <summary>
        /// For example, toolName "Abc" gives "LORREVEX.ABC.AbcInterface",
        /// "LORREVEX.ABC.AbcComServerInterface" and "LORREVEX.ABC.DllInterface".
        /// </summary>
        private static string[] GetRelevantTypeNamesForComServerRegistration(string toolName)
        {
            return new String[] { "LORREVEX." + toolName.ToUpper() + "." + toolName + "Interface", "LORREVEX." + toolName.ToUpper() + "." + toolName + "ComServerInterface", "LORREVEX." + toolName.ToUpper() + ".DllInterface" };
        }
    }

    /// <summary>
    /// RegistrationServices variant that limits registration to a fixed list of full type names
    /// given at construction.
    /// </summary>
    public class RegistrationServicesEx : RegistrationServices
    {
        private readonly string[] typeNames;

        public RegistrationServicesEx(string[] typeNames)
        {
            this.typeNames = typeNames;
        }

        /// <summary>
        /// Keeps only the registrable types whose full name is in typeNames; the break adds each
        /// type at most once.
        /// </summary>
        public override Type[] GetRegistrableTypesInAssembly(Assembly assembly)
        {
            Type[] types = base.GetRegistrableTypesInAssembly(assembly);
            List<Type> relevantTypes = new List<Type>();

            foreach (Type type in types)
            {
                foreach (string typeName in typeNames)
                {
                    if (typeName == type.ToString())
                    {
                        relevantTypes.Add(type);
                        break;
                    }
                }
            }

            // Every listed name must match a type, so a missing type or a duplicate name in
            // typeNames makes the counts differ and the call throws.
            if (relevantTypes.Count != typeNames.Length) 
                throw new Exception("Can't find all requiered interface types");

            return relevantTypes.ToArray();
        }
    }
}
