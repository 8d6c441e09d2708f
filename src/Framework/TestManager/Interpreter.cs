/*
 * Runs a named procedure by writing a small script to a temporary file and asking the owning Step
 * to execute it. Arguments are held in a shared list: slot 0 carries the return value, and later
 * slots become P1, P2 and so on. Each Execute overload fills that list and ends in
 * Execute(procedure, returnType). That overload writes typed literal declarations and a call line,
 * fires the Step event, deletes the file and returns slot 0. IPParam wraps a value so its slot can
 * be copied back after the call.
 */
using System;
using System.Collections;
using System.IO;

namespace LORREVEX.Framework.TestManager
{
	public class Interpreter
	{
		public ArrayList Parameters
		{
			get
			{
				return parameters;
			}
		}

		public Step Step
		{
			get
			{
				return step; 
			}
		}

		private Step step;

		/// <summary>
		/// ResetParameters always leaves slot 0 in place, so AddParameter values start at index 1.
		/// </summary>
		private ArrayList parameters = new ArrayList();

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="parent"></param>
		public Interpreter (Step parent)
		{
			step = parent;
			ResetParameters();
		}

		/// <summary>
		/// Index must already exist in the list, since ArrayList only replaces and never grows
		/// here.
		/// </summary>
		public void SetParameter (int index, object wert)
		{
			parameters[index] = wert;
		}
		
		public void AddParameter (object wert)
		{
			parameters.Add (wert);
		}

		public void ResetParameters ()
		{
			parameters.Clear();
			parameters.Add (0);
		}

		/// <summary>
		/// Uses whatever the list holds, normally built by ResetParameters and AddParameter calls,
		/// and expects no return value.
		/// </summary>
		public object Execute (string procedure)
		{
			return Execute (procedure, IPType.Void);
		}

		public object Execute (string procedure, IPType returnType, params object[] paramList)
		{
			ResetParameters ();

			for (int i = 0; i < paramList.Length; i++)
			{
				AddParameter (paramList[i]);
			}

			return Execute (procedure, returnType);
		}

		public object Execute (string procedure, IPType returnType, params IPParam[] paramList)
		{
			ResetParameters ();

			for (int i = 0; i < paramList.Length; i++)
			{
				AddParameter (paramList[i].Value);
			}

			object result = Execute (procedure, returnType);

			// After execution, each slot i+1 is copied back into its IPParam, so changes made to
			// Parameters during the run reach the caller.
			for (int i = 0; i < paramList.Length; i++)
			{
				paramList[i].Value = parameters[i+1];
			}

			return result;
		}

		/// <summary>
		/// Execute a procedure
		/// </summary>
		/// <param name="procedure"></param>
		/// <param name="returnType"></param>
		/// <returns></returns>
		public object Execute (string procedure, IPType returnType)
		{
			// For example, Execute("Foo", IPType.Real, 3, "a") writes "static", "P0 : real = 0;",
			// "P1 : real = 3;", "P2 : string = 'a';", "step", "P0 := Foo (P1, P2);" and "end.".
			string fileName = Path.GetTempFileName ();
			Stream stream = new FileStream (fileName, FileMode.Create);
			TextWriter tw = new StreamWriter (stream);
			
			if ((parameters.Count > 0) || (returnType != IPType.Void))
			{
				tw.WriteLine ("static");

				// Slot 0 is given a value of the return type so its declaration has the matching
				// script type; Void declares it as real 0.
				switch (returnType)
				{
					case IPType.Void:
						SetParameter (0, (double)0);
						break;
					
					case IPType.String:
						SetParameter (0, string.Empty);
						break;
					
					case IPType.Real:
						SetParameter (0, (double)0);
						break;
					
					case IPType.RealVector:
						SetParameter (0, new double[] {});
						break;
					
					case IPType.StringVector:
						SetParameter (0, new string[] {});
						break;
				}
				
				for (int i = 0; i < parameters.Count; i++)
				{
					tw.Write ("  P");
					tw.Write (i.ToString());
					
					Type type = parameters[i].GetType();
          
					if ((type == typeof (System.String)) ||
						(type == typeof (System.Char)))
					{
						// Strings and chars become single-quoted literals with inner quotes
						// doubled, so O'Neil is written as 'O''Neil'.
						string str = Convert.ToString (parameters[i]);
						tw.WriteLine (" : string = '" + str.Replace ("'", "''") + "';");
					}
					else if ((type == typeof (System.Boolean)) ||
						(type == typeof (System.Byte)) ||
						(type == typeof (System.SByte)) ||
						(type == typeof (System.Decimal)) ||
						(type == typeof (System.Double)) ||
						(type == typeof (System.Single)) ||
						(type == typeof (System.Int32)) ||
						(type == typeof (System.UInt32)) ||
						(type == typeof (System.Int64)) ||
						(type == typeof (System.UInt64)) ||
						(type == typeof (System.Int16)) ||
						(type == typeof (System.UInt16)))
					{
						// All numeric types and bool go through double, with true written as 1. A
						// decimal comma from the current culture is turned into a point, so 2.5
						// written as "2,5" becomes "2.5".
						double num = Convert.ToDouble (parameters[i]);
						tw.WriteLine (" : real = " + num.ToString().Replace (",", ".") + ";");
					}
					else if ((type == typeof (System.Boolean[])) ||
						(type == typeof (System.Byte[])) ||
						(type == typeof (System.SByte[])) ||
						(type == typeof (System.Decimal[])) ||
						(type == typeof (System.Double[])) ||
						(type == typeof (System.Single[])) ||
						(type == typeof (System.Int32[])) ||
						(type == typeof (System.UInt32[])) ||
						(type == typeof (System.Int64[])) ||
						(type == typeof (System.UInt64[])) ||
						(type == typeof (System.Int16[])) ||
						(type == typeof (System.UInt16[])))
					{
						// Numeric arrays become a bracketed, comma-separated list, for example [1,
						// 2.5]; an empty array gives [].
						tw.Write (" : vector = [");
						Array arr = (Array)parameters[i];
						for (int j = 0; j < arr.Length; j++)
						{
							double num = Convert.ToDouble (arr.GetValue(j));
							tw.Write (num.ToString().Replace (",", "."));

							if ((j + 1) < arr.Length)
							{ 
								tw.Write (", ");
							}
						}
						tw.WriteLine ("];");
					}
					else if ((type == typeof (System.String[])) ||
						(type == typeof (System.Char[])))
					{
						// String and char arrays become a list of quoted strings, with each char
						// as its own element.
						tw.Write (" : stringvector = [");
						Array arr = (Array)parameters[i];
						for (int j = 0; j < arr.Length; j++)
						{
							string str = Convert.ToString (arr.GetValue(j));
							tw.Write ("'" + str.Replace ("'", "''") + "'");

							if ((j + 1) < arr.Length)
							{ 
								tw.Write (", ");
							}
						}
						tw.WriteLine ("];");
					}
					else
					{
						// Any other type, including null values, stops the run with the parameter
						// named as P and its index.
						throw new ArgumentException ("invalid parameter type: " + type.ToString(), "P" + i.ToString());
					}
				}
			}
			tw.WriteLine ("step");
			tw.Write ("  ");
			switch (returnType)
			{
				case IPType.String:
				case IPType.Real:
				case IPType.RealVector:
				case IPType.StringVector:
					tw.Write ("P0 := ");
					break;
			}
			tw.Write (procedure);

			// Only P1 onward are passed as arguments; P0 receives the result through the
			// assignment written above.
			if (parameters.Count > 1)
			{
				tw.Write (" (");
			
				for (int i = 1; i < parameters.Count; i++)
				{
					tw.Write ("P");
					tw.Write (i.ToString());
					if ((i + 1) < parameters.Count)
					{
						tw.Write (", ");
					}
				}

				tw.Write (")");
			}

			tw.WriteLine (";");
			tw.WriteLine ("end.");
			tw.Close();

			// A handler must be subscribed to Step.ExecuteInterpreterEvent; the file is deleted
			// only after that call returns.
			step.ExecuteInterpreter(fileName);
			File.Delete (fileName);

			return parameters[0];
		}

        public void SetGlobalVar(string name, string value)
        {
            step.SetGlobalVar(name, value);
        }
	}

	/// <summary>
	/// Mutable holder passed to the IPParam Execute overload, whose Value is replaced with the
	/// slot's content after execution.
	/// </summary>
	public class IPParam
	{
		public object Value
		{
			get
			{
				return this.value; 
			}
			set
			{ 
				this.value = value;
			}
		}

		private object value = new object();

		public IPParam (object value)
		{
			this.value = value;
		}
	}
}
