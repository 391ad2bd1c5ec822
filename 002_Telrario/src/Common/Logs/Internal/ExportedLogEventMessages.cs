/*
 * Carries an immutable batch of exported log event messages, tagged with a long index and a Guid
 * instance id. Equality, hashing, the braced text form and the copy constructor all use those
 * three members plus the runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telrario.Common.Logs.Internal;

public record ExportedLogEventMessages
    (IReadOnlyList<ExportedLogEventMessage> Messages, long Index, Guid InstanceId)
{
    protected virtual Type EqualityContract => typeof(ExportedLogEventMessages);
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("ExportedLogEventMessages");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    public override int GetHashCode()
    {
        // Messages adds only the list object's own hash, not the hashes of its elements.
        return (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<IReadOnlyList<ExportedLogEventMessage>>.Default.GetHashCode(Messages)) * -1521134295
                + EqualityComparer<long>.Default.GetHashCode(Index)) * -1521134295)
                + EqualityComparer<Guid>.Default.GetHashCode(InstanceId);
    }

    public virtual bool Equals(ExportedLogEventMessages other)
    {
        // Messages compare through the list's own Equals, so distinct lists with the same items
        // match only if that list type overrides Equals.
        return (object)this == other || ((object)other != null
            && EqualityContract == other.EqualityContract
            && EqualityComparer<IReadOnlyList<ExportedLogEventMessage>>.Default.Equals(Messages, other.Messages)
            && EqualityComparer<long>.Default.Equals(Index, other.Index)
            && EqualityComparer<Guid>.Default.Equals(InstanceId, other.InstanceId));
    }

    protected ExportedLogEventMessages(ExportedLogEventMessages original)
    {
        // The copy shares the same Messages list instead of duplicating it.
        Messages = original.Messages;
        Index = original.Index;
        InstanceId = original.InstanceId;
    }
}
