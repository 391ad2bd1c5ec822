using System;
using System.Collections.Generic;

namespace Telrario.Common.Logs.Internal;

/// <summary>
/// The exported log message.
/// </summary>
/// <param name="Messages">The messages.</param>
/// <param name="Index">The log event index.</param>
/// <param name="InstanceId">The instance id.</param>
public record ExportedLogEventMessages(
	IReadOnlyList<ExportedLogEventMessage> Messages,
	long Index,
	Guid InstanceId);
