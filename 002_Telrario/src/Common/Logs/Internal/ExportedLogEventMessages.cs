using System;
using System.Collections.Generic;

namespace Telrario.Common.Logs.Internal;

/// <summary>
/// Batch of entries tagged with a sequence Index and the sending InstanceId. Messages compares by
/// list reference, not by element.
/// </summary>
public record ExportedLogEventMessages
    (IReadOnlyList<ExportedLogEventMessage> Messages, long Index, Guid InstanceId);
