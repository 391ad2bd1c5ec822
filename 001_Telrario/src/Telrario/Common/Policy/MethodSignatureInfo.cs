using System;
using System.Linq;
using System.Text;

namespace Telrario.Common.Policy
{
    /// <summary>
    /// method signature formats
    /// Int32 TryParse(System.String, Int32 ByRef)
    /// System.DateTime.TryParseExact(System.String, System.String, System.IFormatProvider, System.Globalization.DateTimeStyles, System.DateTime ByRef)
    /// </summary>
    public class MethodSignatureInfo
    {
        public string ReturnType { get; set; } // a signature type is the empty string if it's not provided
        public string ClassType { get; set; } // ex: System.String
        public string MethodName { get; set; } // ex: Remove
        public string[] ParameterTypes { get; set; } // nullable: if nonnull list has 0 elements then it's a method with no parameters
        private string _signature;
        public MethodSignatureInfo(string sig)
        {
            _signature = sig;
        }

        /// <summary>
        /// Creates the signature for the current instance
        /// </summary>
        /// <param name="forceRecalculation"></param>
        /// <returns></returns>
        public string GetSignature(bool forceRecalculation = false)
        {
            // A cached value is returned unless recalculation is forced. A signature given to the
            // constructor is therefore returned as-is, even if properties change later, until
            // recalculation is forced.
            if (!string.IsNullOrEmpty(_signature) && !forceRecalculation)
            {
                return _signature;
            }
            // When ReturnType is empty the result still starts with a space. For example,
            // ReturnType "Int32", ClassType "System.Int32", MethodName "TryParse" and parameters
            // {"System.String", "Int32 ByRef"} give "Int32
            // System.Int32.TryParse(System.String,Int32 ByRef)".
            var stringBuilder = new StringBuilder(ReturnType);
            stringBuilder.Append(" ").Append(ClassType).Append(".").Append(MethodName).Append("(");
            // add parameters, if any
            if (ParameterTypes != null)
            {
                for (var i = 0; i < ParameterTypes.Length; i++)
                {
                    stringBuilder.Append(ParameterTypes[i]);
                    if (i < (ParameterTypes.Length - 1))
                    {
                        // Parameters are joined with a bare comma and no space, unlike the spaced
                        // examples in the class summary.
                        stringBuilder.Append(",");
                    }
                }
            }
            stringBuilder.Append(")");

            _signature = stringBuilder.ToString();
            return _signature;
        }

        public override string ToString()
        {
            return GetSignature();
        }
    }
}
