/*
 * Runs methods of a user-script object by name through reflection, either on the calling thread or
 * as a named background run. The RunScriptByName overloads each look up a public method with one
 * fixed parameter shape, create the script object on first use through CreateScript, and return
 * the result as text. ExistScript and WaitForScriptByName check for a method or wait on a run.
 * SetEvent and the two ExecuteUserScript methods serve text commands: the private overload splits
 * "Name(args)" text, and the public one parses the arguments, picks a UserScript method whose
 * parameters fit, converts numbers and returns or formats the result. All paths share the
 * activeUserScript field, and every background start calls AbortAsync with the same name before
 * BeginAsync.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.Forms
{
    public partial class ScriptEngine : Card
    {
        /// <summary>
        /// Calls the script method called name that takes one string. With async false it runs on
        /// the calling thread and returns the result's ToString text. With async true it hands the
        /// call to BeginAsync under the same name and returns an empty string at once, so the
        /// method's result is dropped.
        /// </summary>
        public string RunScriptByName(string name, bool async, string parameterValue)
        {
            // The script object is created lazily on the first call. If CreateScript leaves the
            // field null, the else branch below throws "Can't create user script".
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                // Lookup is by name plus a one-element type array, so an overload with a different
                // parameter shape is not found here and leads to the "Method not found" exception.
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string) });
                if (method != null)
                {
                    if (async)
                    {
                        // Each background start under this name first goes through AbortAsync, so
                        // repeated calls with the same name pass through AbortAsync every time.
                        activeUserScript.AbortAsync(name);
                        string s = parameterValue;
                        // The delegate runs later, through BeginAsync. It reads the local s and
                        // the captured method, and nothing it returns reaches this caller.
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { s });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            // MethodInfo.Invoke wraps an exception thrown inside the script method
                            // in a TargetInvocationException. That exception is reported through
                            // DebugException and rethrown with throw; so its stack trace is kept.
                            result = method.Invoke(activeUserScript, new object[] { parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        // Invoke yields null both for a void method and for a null return, and
                        // both become an empty string. The caller cannot tell either from a method
                        // that returned an empty string.
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Same flow as the single-string overload, but it looks up a method taking one string[];
        /// the array reference is what the script method receives.
        /// </summary>
        public string RunScriptByName(string name, bool async, string[] parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                // The lookup needs a method declared with a string[] parameter. A method taking
                // params string[] also has that parameter type and is found.
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string[]) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        string[] s = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { s });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            // The array is passed as the single element of the argument array, so
                            // Invoke hands it over as one string[] argument rather than spreading
                            // its items.
                            result = method.Invoke(activeUserScript, new object[] { parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Same flow for a method taking one double. Because the lookup uses typeof(double), a
        /// script method declared with an int parameter is not matched here. The number conversions
        /// in ExecuteUserScript do not apply to these overloads.
        /// </summary>
        public string RunScriptByName(string name, bool async, double parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(double) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        double d = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { d });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        // For a double result, ToString uses the current culture. The decimal
                        // separator in this text can therefore differ from the invariant
                        // formatting used in ExecuteUserScript's byRef output.
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Variant for one double[] argument. The method must be declared with a double[]
        /// parameter; an int[] or other element type is a different array type and is not found.
        /// </summary>
        public string RunScriptByName(string name, bool async, double[] parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(double[]) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        double[] d = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { d });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        // An array result comes back as its type name from ToString, for example
                        // System.Double[], not as its elements. Only ExecuteUserScript's byRef
                        // path formats the elements.
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Variant for one rectangular double[,] argument. A jagged double[][] is a different type
        /// and does not match this lookup.
        /// </summary>
        public string RunScriptByName(string name, bool async, double[,] parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(double[,]) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        // d holds the caller's array reference, so a change the caller makes to
                        // that array before the background run reads it is visible to the script.
                        double[,] d = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { d });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Reports whether the script object has a public method called name whose parameters match
        /// the given type array, and may create the script object as a side effect. Any exception
        /// is swallowed and gives false, whether it comes from CreateScript or from GetMethod (for
        /// example when the array is null).
        /// </summary>
        public bool ExistScript(string name, Type[] attributes)
        {
            try
            {
                if (activeUserScript == null) CreateScript(true, false, false);
                if (activeUserScript != null)
                {
                    MethodInfo method = activeUserScript.GetType().GetMethod(name, attributes);
                    if (method != null) return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Name-only check. GetMethod(name) without types throws AmbiguousMatchException when the
        /// name has several overloads, and the catch turns that into false, so an overloaded script
        /// method reports as absent here.
        /// </summary>
        public bool ExistScript(string name)
        {
            try
            {
                if (activeUserScript == null) CreateScript(true, false, false);
                if (activeUserScript != null)
                {
                    MethodInfo method = activeUserScript.GetType().GetMethod(name);
                    // Only methods whose declaring type is named UserScript count. A method found
                    // through a base type, such as one inherited from object, has that base as its
                    // DeclaringType and gives false. The check uses the short Name, while
                    // ExecuteUserScript compares FullName.
                    if (method != null && method.DeclaringType != null)
                        if (method.DeclaringType.Name == "UserScript") return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Two-argument form: parameterName is passed unchanged as the first string, before the
        /// value. The method looked up must take (string, string).
        /// </summary>
        public string RunScriptByName(string name, bool async, string parameterName, string parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                // Lookup is by (string, string) only, so a method of the same name with a single
                // parameter is reached through the one-argument overloads instead.
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string), typeof(string) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        string s = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            // The delegate captures both parameterName and s and passes them in
                            // that order when BeginAsync runs it.
                            method.Invoke(activeUserScript, new object[] { parameterName, s });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterName, parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        public string RunScriptByName(string name, bool async, string parameterName, string[] parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                // The pair (string, string[]) must match the declared parameters, and the value
                // array is passed as one argument.
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string), typeof(string[]) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        string[] s = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { parameterName, s });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterName, parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Looks up (string, double). As with the one-argument double overload, no number
        /// conversion is attempted, so a script method taking (string, int) raises "Method not
        /// found".
        /// </summary>
        public string RunScriptByName(string name, bool async, string parameterName, double parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string), typeof(double) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        double d = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { parameterName, d });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterName, parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// A name plus a double[] value, for a method declared (string, double[]). Like the others,
        /// its async branch aborts and restarts under name, not under parameterName. Runs for
        /// different parameter names of the same method therefore go through the same AbortAsync
        /// call.
        /// </summary>
        public string RunScriptByName(string name, bool async, string parameterName, double[] parameterValue)
        {
            if (activeUserScript == null) CreateScript(true, false, false);
            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { typeof(string), typeof(double[]) });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        double[] d = parameterValue;
                        activeUserScript.BeginAsync(name, delegate()
                        {
                            method.Invoke(activeUserScript, new object[] { parameterName, d });
                        });
                        return string.Empty;
                    }
                    else
                    {
                        object result;
                        try
                        {
                            result = method.Invoke(activeUserScript, new object[] { parameterName, parameterValue });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (result == null) return string.Empty;
                        return result.ToString();
                    }
                }
                else throw new Exception("Method not found: " + name);
            }
            else throw new Exception("Can't create user script");
        }

        /// <summary>
        /// Waits up to millisecondsTimeout for the background run registered as name and returns
        /// what WaitAsync reports. Unlike the run methods, it never calls CreateScript. With no
        /// script object it throws inside its own try, so that case is logged and returns false
        /// like any other error.
        /// </summary>
        public bool WaitForScriptByName(string name, int millisecondsTimeout)
        {
            try
            {
                if (activeUserScript == null)
                    throw new Exception("Script not active: " + name);
                
                return activeUserScript.WaitAsync(name, millisecondsTimeout);
            }
            catch (Exception ex)
            {
                // Each failure writes two entries: one at Error that wraps the exception together
                // with the name, and one at ErrorTrace with the message and stack trace.
                Logger.Log(GetType().ToString(), LogLevel.Error, new Exception("ScriptEngine.WaitForScriptByName, name = \"" + name + "\"", ex));
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Handles a named event and returns how many script methods matched, so a caller can pass
        /// query true to count matches without running anything. GetAttribute returns a and may
        /// change name through ref. The names ExecuteUserScript and ExecuteUserScriptAsync treat a
        /// as command text. The switch uses a to pick one of four actions on a parameterless script
        /// method.
        /// </summary>
        public override int SetEvent(string name, bool query, bool store)
        {
            int numParameters = 0;
            // With no script object, the method returns 0: the ExecuteUserScript calls return
            // their default without counting, and the switch is skipped.
            if (activeUserScript == null) CreateScript(false, false, false);
            string a = GetAttribute(ref name);
            // For these two names, a is a whole command such as Foo(1,2), run synchronously or in
            // the background. numParameters is passed by ref so each matching overload adds to the
            // count, and query passes through so that a query only counts.
            if (name == "ExecuteUserScript")
                ExecuteUserScript(a, null, query, ref numParameters, null, false, false);
            else if (name == "ExecuteUserScriptAsync")
                ExecuteUserScript(a, null, query, ref numParameters, null, true, false);
            if (activeUserScript != null)
            {
                // The switch runs for every name, including after the ExecuteUserScript branches
                // above, and acts only when a equals one of the four labels. Each label looks up a
                // method called name with no parameters and counts it once when found.
                switch (a)
                {
                    // Empty attribute: runs the parameterless method on this thread and discards
                    // its result. An exception is reported through DebugException and rethrown.
                    case "":
                        {
                            MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                            if (method != null)
                            {
                                numParameters++;
                                if (!query)
                                {
                                    try
                                    {
                                        method.Invoke(activeUserScript, new object[] { });
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugException(ex);
                                        throw;
                                    }
                                }
                            }
                        }
                        break;

                    // Async: AbortAsync is called for the name before BeginAsync starts the method
                    // in the background, and this call returns without waiting.
                    case "Async":
                        {
                            MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                            if (method != null)
                            {
                                numParameters++;
                                if (!query)
                                {
                                    activeUserScript.AbortAsync(name);
                                    activeUserScript.BeginAsync(name, delegate()
                                    {
                                        method.Invoke(activeUserScript, new object[] { });
                                    });
                                }
                            }
                        }
                        break;

                    // Abort and End act only on the background run named name. The method lookup
                    // is still done, so a name without a parameterless script method counts 0 and
                    // does nothing.
                    case "Abort":
                        {
                            MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                            if (method != null)
                            {
                                numParameters++;
                                if (!query)
                                {
                                    activeUserScript.AbortAsync(name);
                                }
                            }
                        }
                        break;

                    case "End":
                        {
                            MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                            if (method != null)
                            {
                                numParameters++;
                                if (!query)
                                {
                                    activeUserScript.EndAsync(name, -1);
                                }
                            }
                        }
                        break;
                }
            }
            // ExecuteUserScript adds one per fitting overload in query mode, and at most one
            // otherwise because it returns after the first run. The switch adds at most one.
            return numParameters;
        }

        /// <summary>
        /// Splits command text of the form Name(args) into the method name and the text between the
        /// outer brackets, then passes both to the public overload. Example: " Foo(1,"a") " trims
        /// to Foo(1,"a"), whose first "(" is at index 3. The name is Foo, and Substring(4, 10 - 3 -
        /// 2) gives 1,"a". Text with no bracket, such as Bar, becomes a name with empty arguments.
        /// </summary>
        private object ExecuteUserScript(string methode, Type requestedReturnType, bool query, ref int count, object defaultValue, bool async, bool byRef)
        {
            methode = methode.Trim();
            int startBracketIndex = methode.IndexOf("(", StringComparison.Ordinal);
            string methodeName;
            string parameterString;
            if (startBracketIndex >= 0)
            {
                // A "(" without a final ")" throws. The argument text starts after the first "("
                // and ends before the last character, so nested brackets inside the arguments stay
                // intact. Foo() gives Substring(4, 0), an empty argument string.
                if (!methode.EndsWith(")"))
                    throw new Exception("Syntax error (\")\" missing at end of string)");
                methodeName = methode.Substring(0, startBracketIndex).Trim();
                parameterString = methode.Substring((startBracketIndex + 1), methode.Length - startBracketIndex - 2);
            }
            else
            {
                methodeName = methode;
                parameterString = String.Empty;
            }
            return ExecuteUserScript(methodeName, parameterString, requestedReturnType, query, ref count, defaultValue, async, byRef);
        }

        /// <summary>
        /// Finds a public method declared on LORREVEX.UserScript with this name whose parameters
        /// can take the parsed arguments, converting doubles to smaller number types where needed,
        /// and runs it. It returns the converted result, null for a background run, the
        /// "args,result" text when byRef is set, or defaultValue when nothing matches. Every method
        /// that matches increments count, but a synchronous call returns from the first one it
        /// runs.
        /// </summary>
        public object ExecuteUserScript(string methodeName, string inputParameterString, Type requestedReturnType, bool query, ref int count, object defaultValue, bool async, bool byRef)
        {
            // The parsed values keep their own runtime types, and those types, not the text,
            // decide which overload fits below. The type list is built in the same order, so
            // parameterTypeArray[i] always describes parameterArray[i].
            object[] parameterArray = StringTools.ParseParamterString(inputParameterString, ',', '\"');

            List<Type> typeList = new List<Type>();
            foreach (object a in parameterArray)
                typeList.Add(a.GetType());
            Type[] parameterTypeArray = typeList.ToArray();

            // With no script object, nothing is looked up or counted and defaultValue is returned.
            if (activeUserScript != null)
            {
                // GetMethods returns all public methods, inherited ones included. The filter below
                // keeps only methods declared directly on LORREVEX.UserScript with the requested
                // name that are not special names. Property accessors and inherited methods such
                // as ToString are therefore never called this way.
                MethodInfo[] methodInfos = activeUserScript.GetType().GetMethods();
                foreach (MethodInfo info in methodInfos)
                {
                    if (info.IsPublic && !info.IsSpecialName && info.DeclaringType.FullName == "LORREVEX.UserScript" && info.Name == methodeName)
                    {
                        bool valid = true;
                        ParameterInfo[] paraInfo = info.GetParameters();
                        // Only overloads with exactly as many parameters as parsed values are
                        // considered; any other overload is passed over without being counted.
                        if (paraInfo.Length == parameterArray.Length)
                        {
                            List<object> invokeParameters = new List<object>();
                            for (int i = 0; i < paraInfo.Length; i++)
                            {
                                Type methodeParameterType = paraInfo[i].ParameterType;
                                // For ref and out parameters, ParameterType is the by-reference
                                // type (for example Int32&), so its element type is compared
                                // instead. This lets calls reach methods that write back through
                                // ref.
                                if (methodeParameterType.IsByRef)
                                    methodeParameterType = methodeParameterType.GetElementType();
                                Type parameterType = parameterTypeArray[i];
                                object parameter = parameterArray[i];
                                // An exact type match is passed as is. In query mode no argument
                                // list is built, since the method will only be counted.
                                if (methodeParameterType == parameterType)
                                {
                                    if (!query)
                                        invokeParameters.Add(parameter);
                                    continue;
                                }
                                // A parsed double may fill an Int32, uint, Int16, UInt16, Boolean
                                // or byte parameter. Convert rounds halves to even, so 2.5 becomes
                                // 2 and 3.5 becomes 4, and any nonzero value becomes true. A value
                                // out of range, such as 300 for a byte, makes Convert throw
                                // OverflowException here, outside the try around the invocation.
                                if (parameterType == typeof(double))
                                {
                                    if (methodeParameterType == typeof(Int32))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToInt32(parameter));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(uint))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToUInt32(parameter));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(Int16))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToInt16(parameter));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(UInt16))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToUInt16(parameter));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(Boolean))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToBoolean(parameter));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(byte))
                                    {
                                        if (!query) invokeParameters.Add(Convert.ToByte(parameter));
                                        continue;
                                    }
                                }
                                else if (parameterType == typeof(double[]))
                                {
                                    if (methodeParameterType == typeof(Int32[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToInt32(d)));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(uint[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToUInt32(d)));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(Int16[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToInt16(d)));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(UInt16[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToUInt16(d)));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(Boolean[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToBoolean(d)));
                                        continue;
                                    }
                                    else if (methodeParameterType == typeof(byte[]))
                                    {
                                        if (!query) invokeParameters.Add(Array.ConvertAll((double[])parameter, d => Convert.ToByte(d)));
                                        continue;
                                    }
                                }
                                // Any other type pairing rejects this overload, for example a
                                // string given for a double parameter. The loop then tries the
                                // next method with the same name.
                                valid = false;
                                break;
                            }
                            if (valid)
                            {
                                // byRef results are returned as text, so a requested return type
                                // other than string rules the overload out.
                                if (byRef)
                                {
                                    if (requestedReturnType != null)
                                        if (requestedReturnType != typeof(string))
                                            valid = false;
                                }
                                else
                                {
                                    if (requestedReturnType != null)
                                    {
                                        // Without byRef, a requested type must equal the declared
                                        // return type, with two exceptions. A double request also
                                        // accepts the six small number and Boolean types, and a
                                        // double[] request accepts arrays of them; these are the
                                        // types converted back after the call. A method returning
                                        // float or long therefore does not fit a double request.
                                        if (requestedReturnType != info.ReturnType)
                                        {
                                            if (requestedReturnType == typeof(double))
                                            {
                                                if (!(info.ReturnType == typeof(Int32) ||
                                                    info.ReturnType == typeof(uint) ||
                                                    info.ReturnType == typeof(Int16) ||
                                                    info.ReturnType == typeof(UInt16) ||
                                                    info.ReturnType == typeof(Boolean) ||
                                                    info.ReturnType == typeof(byte)))
                                                    valid = false;
                                            }
                                            else if (requestedReturnType == typeof(double[]))
                                            {
                                                if (!(info.ReturnType == typeof(Int32[]) ||
                                                    info.ReturnType == typeof(uint[]) ||
                                                    info.ReturnType == typeof(Int16[]) ||
                                                    info.ReturnType == typeof(UInt16[]) ||
                                                    info.ReturnType == typeof(Boolean[]) ||
                                                    info.ReturnType == typeof(byte[])))
                                                    valid = false;
                                            }
                                            else valid = false;
                                        }
                                    }
                                }
                            }
                            if (valid)
                            {
                                // count is raised for every fitting overload. In query mode the
                                // loop keeps going and ends with defaultValue after counting them
                                // all. Otherwise the first fitting overload is run, and on the
                                // paths below that return, later overloads are not tried.
                                count++;
                                if (!query)
                                {
                                    try
                                    {
                                        object[] invokeArray = invokeParameters.ToArray();
                                        // Background run: AbortAsync for the same name comes
                                        // first, then the delegate invokes the captured method
                                        // with the prepared arguments. null is returned at once,
                                        // so the caller gets null rather than a result or
                                        // defaultValue.
                                        if (async)
                                        {
                                            activeUserScript.AbortAsync(methodeName);
                                            MethodInfo mwp = info;
                                            activeUserScript.BeginAsync(methodeName, delegate()
                                            {
                                                mwp.Invoke(activeUserScript, invokeArray);
                                            });
                                            return null;
                                        }
                                        else
                                        {
                                            // Reflection copies values written to ref and out
                                            // parameters back into invokeArray. The byRef text is
                                            // therefore built from invokeArray after the call
                                            // rather than from the parsed input.
                                            object ret = info.Invoke(activeUserScript, invokeArray);
                                            if (byRef)
                                            {
                                                // The byRef text lists each argument as it stands
                                                // after the call, separated by commas, followed by
                                                // the return value. Strings are quoted with inner
                                                // quotes doubled, other scalars use invariant
                                                // formatting, and arrays go in square brackets.
                                                // Example: Foo(ref int x, string s) called with 4
                                                // and "hi", which sets x to 5 and returns true,
                                                // gives 5,"hi",1.
                                                StringBuilder paraBuilder = new StringBuilder();
                                                foreach (object o in invokeArray)
                                                {
                                                    if (paraBuilder.Length > 0)
                                                        paraBuilder.Append(",");
                                                    Array array = o as Array;
                                                    // A Boolean argument goes through Convert.ToString
                                                    // and prints as True or False, while a Boolean
                                                    // return value below prints as 1 or 0.
                                                    if (array == null)
                                                    {
                                                        string s2 = o as string;
                                                        if (s2 != null)
                                                        {
                                                            paraBuilder.Append("\"");
                                                            paraBuilder.Append(s2.Replace("\"", "\"\""));
                                                            paraBuilder.Append("\"");
                                                        }
                                                        else
                                                            paraBuilder.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
                                                    }
                                                    else
                                                    {
                                                        StringBuilder builder5 = new StringBuilder();
                                                        // An empty string[] argument is written as string[],
                                                        // and any other empty array as []. A non-empty array
                                                        // lists its elements, quoting strings in the same
                                                        // way as scalar arguments.
                                                        if (array.Length == 0)
                                                        {
                                                            if (array is string[])
                                                                paraBuilder.Append("string[]");
                                                            else
                                                                paraBuilder.Append("[]");
                                                        }
                                                        else
                                                        {
                                                            foreach (object item in array)
                                                            {
                                                                if (builder5.Length > 0)
                                                                    builder5.Append(",");
                                                                string s = item as string;
                                                                if (s != null)
                                                                {
                                                                    builder5.Append("\"");
                                                                    builder5.Append(s.Replace("\"", "\"\""));
                                                                    builder5.Append("\"");
                                                                }
                                                                else
                                                                    builder5.Append(Convert.ToString(item, CultureInfo.InvariantCulture));
                                                            }
                                                            paraBuilder.Append("[");
                                                            paraBuilder.Append(builder5);
                                                            paraBuilder.Append("]");
                                                        }
                                                    }
                                                }
                                                // The comma before the return value is added only
                                                // when there was at least one argument. A call with
                                                // no arguments therefore yields just the return
                                                // text, such as null for a void method.
                                                if (paraBuilder.Length > 0)
                                                    paraBuilder.Append(",");
                                                StringBuilder retBuilder = new StringBuilder();
                                                // A null return, which includes every void method,
                                                // is written as null.
                                                if (ret == null)
                                                    retBuilder.Append("null");
                                                else
                                                {
                                                    Type rt = ret.GetType();
                                                    // A type not listed matches none of these
                                                    // branches, so only the argument text plus a
                                                    // trailing separator is produced.
                                                    if (rt == typeof(double) || rt == typeof(Int32) || rt == typeof(Int16) || rt == typeof(uint) || rt == typeof(UInt16) || rt == typeof(byte))
                                                        retBuilder.Append(Convert.ToString(ret, CultureInfo.InvariantCulture));
                                                    else if (rt == typeof(Boolean))
                                                        retBuilder.Append(((Boolean)ret) ? 1 : 0);
                                                    else if (rt == typeof(double[]) || rt == typeof(Int32[]) || rt == typeof(Int16[]) || rt == typeof(uint[]) || rt == typeof(UInt16[]) || rt == typeof(byte[]))
                                                    {
                                                        // Number arrays print their invariant-formatted
                                                        // elements inside brackets, for example [1,2.5]. An
                                                        // empty one prints [], while an empty string[]
                                                        // return prints string[].
                                                        retBuilder.Append("[");
                                                        Array array2 = ret as Array;
                                                        if (array2 != null)
                                                        {
                                                            int index = 0;
                                                            foreach (object item in array2)
                                                            {
                                                                if (index > 0)
                                                                    retBuilder.Append(",");
                                                                retBuilder.Append(Convert.ToString(item, CultureInfo.InvariantCulture));
                                                                index++;
                                                            }
                                                        }
                                                        retBuilder.Append("]");
                                                    }
                                                    else if (rt == typeof(Boolean[]))
                                                    {
                                                        // Boolean arrays print 1 or 0 for each element, for
                                                        // example [1,0,1].
                                                        retBuilder.Append("[");
                                                        Array array2 = ret as Array;
                                                        if (array2 != null)
                                                        {
                                                            int index = 0;
                                                            foreach (object item in array2)
                                                            {
                                                                if (index > 0)
                                                                    retBuilder.Append(",");
                                                                retBuilder.Append(((Boolean)item) ? 1 : 0);
                                                                index++;
                                                            }
                                                        }
                                                        retBuilder.Append("]");
                                                    }
                                                    else if (rt == typeof(string))
                                                    {
                                                        // A string return is quoted with inner quotes
                                                        // doubled, the same escaping used for string
                                                        // arguments.
                                                        retBuilder.Append("\"");
                                                        retBuilder.Append(((string)ret).Replace("\"", "\"\""));
                                                        retBuilder.Append("\"");
                                                    }
                                                    else if (rt == typeof(string[]))
                                                    {
                                                        Array retArray = ret as Array;
                                                        if (retArray != null)
                                                        {
                                                            // An empty string[] return prints string[];
                                                            // otherwise each element is quoted, for example
                                                            // ["a","b"].
                                                            if (retArray.Length == 0)
                                                                retBuilder.Append("string[]");
                                                            else
                                                            {
                                                                retBuilder.Append("[");
                                                                int index = 0;
                                                                foreach (object item in retArray)
                                                                {
                                                                    if (index > 0)
                                                                        retBuilder.Append(",");
                                                                    retBuilder.Append("\"");
                                                                    retBuilder.Append(((string)item).Replace("\"", "\"\""));
                                                                    retBuilder.Append("\"");
                                                                    index++;
                                                                }
                                                                retBuilder.Append("]");
                                                            }
                                                        }
                                                    }
                                                }
                                                paraBuilder.Append(retBuilder);
                                                return paraBuilder.ToString();
                                            }
                                            else
                                            {
                                                // Without byRef, the raw result is returned when no
                                                // type was requested, when the result is null, or
                                                // when its runtime type already equals the requested
                                                // type.
                                                if (requestedReturnType == null)
                                                    return ret;
                                                else if (ret == null || requestedReturnType == ret.GetType())
                                                    return ret;
                                                else if (requestedReturnType == typeof(double[]))
                                                {
                                                    if (info.ReturnType == typeof(Int32[]))
                                                        return Array.ConvertAll((Int32[])ret, d => Convert.ToDouble(d));
                                                    else if (info.ReturnType == typeof(uint[]))
                                                        return Array.ConvertAll((uint[])ret, d => Convert.ToDouble(d));
                                                    else if (info.ReturnType == typeof(Int16[]))
                                                        return Array.ConvertAll((Int16[])ret, d => Convert.ToDouble(d));
                                                    else if (info.ReturnType == typeof(UInt16[]))
                                                        return Array.ConvertAll((UInt16[])ret, d => Convert.ToDouble(d));
                                                    else if (info.ReturnType == typeof(Boolean[]))
                                                        return Array.ConvertAll((Boolean[])ret, d => Convert.ToDouble(d));
                                                    else if (info.ReturnType == typeof(byte[]))
                                                        return Array.ConvertAll((byte[])ret, d => Convert.ToDouble(d));
                                                }
                                                else if (requestedReturnType == typeof(double))
                                                {
                                                    if (info.ReturnType == typeof(Int32))
                                                        return Convert.ToDouble(ret);
                                                    else if (info.ReturnType == typeof(uint))
                                                        return Convert.ToDouble(ret);
                                                    else if (info.ReturnType == typeof(Int16))
                                                        return Convert.ToDouble(ret);
                                                    else if (info.ReturnType == typeof(UInt16))
                                                        return Convert.ToDouble(ret);
                                                    else if (info.ReturnType == typeof(Boolean))
                                                        return Convert.ToDouble(ret);
                                                    else if (info.ReturnType == typeof(byte))
                                                        return Convert.ToDouble(ret);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Exceptions from the synchronous invocation, from
                                        // building the byRef text or from converting the result
                                        // are reported through DebugException and rethrown
                                        // unchanged.
                                        DebugException(ex);
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no overload fits or the script object is missing, and always in query
            // mode.
            return defaultValue;
        }
    }
}
