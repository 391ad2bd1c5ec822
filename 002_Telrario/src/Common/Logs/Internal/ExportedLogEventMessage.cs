/*
 * Carries one log event's logger name, level, message text and exception text as an immutable
 * value. Two instances are equal when all four strings and the runtime type match, and the hash
 * follows the same rule. It also produces a braced text form and supports a member-by-member copy.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telrario.Common.Logs.Internal;

public record ExportedLogEventMessage
    (string LoggerName, string Level, string Message, string Exception)
{
    protected virtual Type EqualityContract => typeof(ExportedLogEventMessage);
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("ExportedLogEventMessage");
        stringBuilder.Append(" { ");
        // The space before the closing brace is added only when PrintMembers reports that it wrote
        // members.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash by -1521134295 and adds the next field's hash, so
        // field order changes the result, and null strings hash as 0.
        return ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(LoggerName)) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(Level)) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(Message)) * -1521134295)
                + EqualityComparer<string>.Default.GetHashCode(Exception);
    }

    public virtual bool Equals(ExportedLogEventMessage other)
    {
        // A matching reference returns true at once. Otherwise a null other or a different
        // EqualityContract gives false before any string is compared.
        return (object)this == other || ((object)other != null
            && EqualityContract == other.EqualityContract
            && EqualityComparer<string>.Default.Equals(LoggerName, other.LoggerName)
            && EqualityComparer<string>.Default.Equals(Level, other.Level)
            && EqualityComparer<string>.Default.Equals(Message, other.Message)
            && EqualityComparer<string>.Default.Equals(Exception, other.Exception));
    }

    /// <summary>
    /// With-expressions use this constructor to clone the record before they change members.
    /// </summary>
    protected ExportedLogEventMessage(ExportedLogEventMessage original)
    {
        LoggerName = original.LoggerName;
        Level = original.Level;
        Message = original.Message;
        Exception = original.Exception;
    }
}
