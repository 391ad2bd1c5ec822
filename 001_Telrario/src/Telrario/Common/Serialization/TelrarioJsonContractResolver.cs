/*
 * Keeps camelCase property names and attaches converters as each contract is built: enums and
 * nullable enums are written as names, and DateTime, DateTime? and DateTimeOffset go through
 * EpochDateTimeConverter.
 */
using Telrario.Common.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;

namespace Telrario.Common.Serialization
{
    public class TelrarioJsonContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            if (IsEnumOrNullableEnum(objectType))
            {
                contract.Converter = new StringEnumConverter();
            }

            if (objectType == typeof(DateTime)
                || objectType == typeof(DateTime?)
                || objectType == typeof(DateTimeOffset))
            {
                contract.Converter = new EpochDateTimeConverter();
            }
            return contract;
        }

        private static bool IsEnumOrNullableEnum(Type t)
        {
            if (t.IsEnum)
            {
                return true;
            }
            // GetUnderlyingType returns null for non-Nullable types; for int? it gives int, which
            // then fails the enum check.
            Type u = Nullable.GetUnderlyingType(t);
            return u != null && u.IsEnum;
        }

    }
}
