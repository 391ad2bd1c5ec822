/*
 * Builds and caches a text form of a method signature, such as "ReturnType
 * ClassType.MethodName(Param1,Param2)", from its settable parts, unless a non-empty signature
 * string was given to the constructor.
 */
using System.Text;

namespace Telrario.Common.Policy
{
	public class MethodSignatureInfo
	{
		private string _signature;

		public string ReturnType { get; set; }

		public string ClassType { get; set; }

		public string MethodName { get; set; }

		public string[] ParameterTypes { get; set; }

		public MethodSignatureInfo(string sig)
		{
			_signature = sig;
		}

		public string GetSignature(bool forceRecalculation = false)
		{
			// The cached string is reused until forced, so changing properties later has no effect
			// without forceRecalculation; for example "int", "Foo", "Bar" and ["a","b"] give "int
			// Foo.Bar(a,b)".
			if (string.IsNullOrEmpty(_signature) || forceRecalculation)
			{
				var sb = new StringBuilder(ReturnType);
				sb.Append(" ");
				sb.Append(ClassType);
				sb.Append(".");
				sb.Append(MethodName);
				sb.Append("(");
				if (ParameterTypes != null)
				{
					for (int i = 0; i < ParameterTypes.Length; i++)
					{
						sb.Append(ParameterTypes[i]);
						if (i < ParameterTypes.Length - 1)
						{
							sb.Append(",");
						}
					}
				}

				sb.Append(")");

				_signature = sb.ToString();
			}

			return _signature;
		}

		public override string ToString()
		{
			return GetSignature();
		}
	}
}
