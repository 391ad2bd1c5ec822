/*
 * Splits a method signature string shaped like "ReturnType Namespace.Class.Method(Type1,Type2)"
 * into a MethodSignatureInfo. The return type is the text before the first space, and the
 * qualified name runs to the first '('. The parameters lie between that and the first ')' and are
 * split on commas by StringSplitUtil. Every part passes through GetTypeName.
 */
using System;
using Telrario.Common.Utilities;

namespace Telrario.Common.Policy
{
    public static class MethodSignatureParser
    {
        public static MethodSignatureInfo ParseMethodSignature(string methodSig)
        {
            // Null or empty input gives null. A string without a space, or one starting with a
            // space, is returned without its return type, name or parameters being filled in.
            if (string.IsNullOrEmpty(methodSig))
            {
                return null;
            }
            var signature = new MethodSignatureInfo(methodSig);
            // return type
            int pos = methodSig.IndexOf(" ", StringComparison.Ordinal);
            if (pos > 0)
            {
                signature.ReturnType = GetTypeName(methodSig.Substring(0, pos));
                // class name and method
                var nameSection = methodSig.Substring(pos + 1);
                // The name section must contain '('; with none, bracketPos is -1 and Substring
                // throws ArgumentOutOfRangeException.
                int bracketPos = nameSection.IndexOf("(", StringComparison.Ordinal);

                string name = nameSection.Substring(0, bracketPos);
                // Constructors look like "System.Uri..ctor"; cutting the six characters of
                // "..ctor" leaves class "System.Uri", and the method is ".ctor". Checking this
                // first keeps LastIndexOf from splitting at the second dot.
                if (name.EndsWith("..ctor"))
                {
                    signature.MethodName = ".ctor";
                    signature.ClassType = GetTypeName(name.Substring(0, name.Length-6));
                }
                else
                {
                    // Without a dot, classStartPos is -1, so the whole name becomes the method and
                    // the class is left empty.
                    var classStartPos = name.LastIndexOf(".", StringComparison.Ordinal);
                    // For example, "System.Text.StringBuilder.Append" gives method "Append" and
                    // class "System.Text.StringBuilder".
                    signature.MethodName = GetTypeName(name.Substring(classStartPos + 1));
                    signature.ClassType = classStartPos < 0 ? string.Empty : GetTypeName(name.Substring(0, classStartPos));
                }

                // parameters
                int bracketEndPos = nameSection.IndexOf(")", StringComparison.Ordinal);
                // Takes the text strictly between '(' and the first ')', so "(A,B)" gives "A,B"
                // and "()" gives an empty string.
                var paramSection = nameSection.Substring(bracketPos + 1, (bracketEndPos - bracketPos) - 1);
                signature.ParameterTypes = GetTypeNames(StringSplitUtil.Split(paramSection, StringSplitUtil.CommaSeparator));
            }

            return signature;
        }

        /// <summary>
        /// Returns text equal to its input in every case; the listed names come back as the literal
        /// constant instead.
        /// </summary>
        private static string GetTypeName(string typeName)
        {
            switch (typeName)
            {
                case "System.String":
                    return "System.String";
                case "void":
                    return "void";
                case "System.Boolean":
                    return "System.Boolean";
                case "System.Int32":
                    return "System.Int32";
                case "System.Text.StringBuilder":
                    return "System.Text.StringBuilder";
                case "System.Collections.Specialized.NameValueCollection":
                    return "System.Collections.Specialized.NameValueCollection";
                case "System.Byte[]":
                    return "System.Byte[]";
                case "System.Char[]":
                    return "System.Char[]";
                case "System.String[]":
                    return "System.String[]";
                case "System.Uri":
                    return "System.Uri";
                case "System.DateTime":
                    return "System.DateTime";
                case "System.IO.Stream":
                    return "System.IO.Stream";
                case "System.Text.ValueStringBuilder":
                    return "System.Text.ValueStringBuilder";
            }

            return typeName;
        }

        private static string[] GetTypeNames(string[] typeNames)
        {
            var names = new string[typeNames.Length];
            for (int i = 0; i < typeNames.Length; i++)
            {
                names[i] = GetTypeName(typeNames[i]);
            }

            return names;
        }
    }
}
