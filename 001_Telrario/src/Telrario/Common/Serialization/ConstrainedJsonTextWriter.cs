using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Telrario.Common.Serialization
{
    /// <summary>
    /// Enables writing large payloads of data with managed depth and size.
    /// </summary>
    public class ConstrainedJsonTextWriter : JsonTextWriter
    {
        private readonly int _maxDepth;
        private readonly int _maxBytes;
        private readonly StringWriter _writer;
        private readonly JsonSerializerSettings _settings;

        private bool _truncated;
        private bool _disposed;

        /// <summary>
        /// Enables access to the errors accumulated in truncation.
        /// </summary>
        public List<string> TruncationErrors { get; } = new List<string>();

        /// <summary>
        /// Construct with the <paramref name="settings"/>, which must include an Error
        /// handler. This writer monitors progression and limits the <paramref name="maxDepth"/>
        /// and <paramref name="maxBytes"/> using the Error handler to intercept otherwise uncaught
        /// <see cref="TelrarioJsonSerializationException"/>s, inserting those errors in comments
        /// in the output string where they occurred.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the <see cref="JsonSerializerSettings"/>
        /// is null or unspecified.
        /// </exception>
        public ConstrainedJsonTextWriter(
            StringWriter writer, JsonSerializerSettings settings, int maxDepth, int maxBytes)
            : base(writer)
        {
            // The StringWriter is kept so EnforceLimits can read its buffer length; the base
            // writer only holds it as a TextWriter.
            _writer = writer;

            if (settings == null)
            {
                throw new InvalidOperationException("JsonSerializerSettings must be provided");
            }
            _settings = settings;
            _maxDepth = maxDepth;
            _maxBytes = maxBytes;

            // The handler is attached to the caller's settings object, so those settings must be
            // the ones given to the serializer that drives this writer, or limit errors are never
            // caught.
            _settings.Error += OnSettingsError;
        }

        /// <summary>
        /// Enforces the depth and size limits before writing the value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteValue(object value)
        {
            // Limits are checked before a value is written, so an oversized document stops before
            // adding more text.
            EnforceLimits();
            base.WriteValue(value);
        }

        /// <summary>
        /// Enforces the depth and size limits before writing the string value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteValue(string value)
        {
            EnforceLimits();
            base.WriteValue(value);
        }

        /// <summary>
        /// Create a [ for JSON arrays.
        /// </summary>
        public override void WriteStartArray()
        {
            // Depth is checked after the bracket is written so that Top already counts the new
            // container; with a max depth of 12, the thirteenth nested container throws.
            base.WriteStartArray();
            EnforceLimits();
        }

        /// <summary>
        /// Create a ] for JSON arrays.
        /// </summary>
        public override void WriteEndArray()
        {
            // Closing tokens also check size, so text written by the last value is noticed even
            // when no further value follows.
            base.WriteEndArray();
            EnforceLimits();
        }

        /// <summary>
        /// Create a { for JSON dictionaries.
        /// </summary>
        public override void WriteStartObject()
        {
            base.WriteStartObject();
            EnforceLimits();
        }

        /// <summary>
        /// Create a } for JSON dictionaries.
        /// </summary>
        public override void WriteEndObject()
        {
            base.WriteEndObject();
            EnforceLimits();
        }

        /// <summary>
        /// Called to finalize interactions such as concatenating or closing records.
        /// </summary>
        public override void WriteEnd()
        {
            base.WriteEnd();
            EnforceLimits();
        }

        /// <summary>
        /// Detaches the error handler from the serializer settings.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Detaching matters because the settings may outlive this writer; a handler
                    // left attached would keep the writer alive and still mark errors handled.
                    _settings.Error -= OnSettingsError;
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Note any problems with serializing child elements that otherwise would
        /// produce a TelrarioJsonSerializationException
        /// </summary>
        private void OnSettingsError(object _, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            // Only limit errors are swallowed; any other serialization error keeps its usual
            // handling.
            if (!(args.ErrorContext.Error is TelrarioJsonSerializationException))
            {
                return;
            }
            // Errors are marked handled even after the list is full, so serialization goes on
            // while the list stays at 25 messages.
            args.ErrorContext.Handled = true;
            if (TruncationErrors.Count >= 25)
            {
                return;
            }
            TruncationErrors.Add(args.ErrorContext.Error.Message);
        }

        /// <summary>
        /// Throws once the writer's depth exceeds <see cref="_maxDepth"/> or the text written
        /// to <see cref="_writer"/> exceeds <see cref="_maxBytes"/>, marking the output with a
        /// TRUNCATED comment the first time a limit is exceeded.
        /// </summary>
        private void EnforceLimits()
        {
            // Top is the nesting level of the open containers.
            if (Top > _maxDepth)
            {
                // The TRUNCATED comment is written only once, however many later writes throw.
                if (!_truncated)
                {
                    base.WriteComment("TRUNCATED");
                }
                _truncated = true;
                throw new TelrarioJsonSerializationException(
                    $"Depth {Top} exceeds Max Depth {_maxDepth}, at path \"{Path}\"");
            }

            // This counts UTF-16 characters in the buffer, not encoded bytes, so non-ASCII text
            // can take more bytes than the limit suggests.
            int bytes = _writer.GetStringBuilder().Length;
            if (bytes > _maxBytes)
            {
                if (_truncated == false)
                {
                    base.WriteComment("TRUNCATED");
                }
                _truncated = true;
                throw new TelrarioJsonSerializationException(
                    $"Bytes Written {bytes:N0} exceeds Max Bytes {_maxBytes:N0}"
                    + $", at path \"{Path}\"");
            }
        }
    }
}
