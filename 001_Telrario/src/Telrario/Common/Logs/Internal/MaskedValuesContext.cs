using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Telrario.Common.Logs.Internal;

public class MaskedValuesContext
{
    public static MaskedValuesContext Current
    {
        get
        {
            var context = AsyncLocalContext.Value;
            if (context is null)
            {
                // Created lazily per execution flow; child flows that start afterwards see this
                // same instance.
                AsyncLocalContext.Value = context = new();
            }

            return context;
        }
    }

    public bool HasMaskedValues
    {
        get
        {
            lock (_accessLock)
            {
                return _context.Count > 0;
            }
        }
    }

    /// <summary>
    /// Record equality compares Value and Name, so masking an equal value with the same name again
    /// adds no new entry to the set.
    /// </summary>
    private record MaskedValue(object? Value, string? Name)
    {
        // A random key made once per process: equal values give equal masks within this run's
        // logs, while a mask cannot be checked against guessed values without the key.
        private static readonly byte[] MaskKey = new HMACSHA256().Key;

        private string? _cachedMask;
        private string? _cachedValue;

        public string Masked => ToString();

        // The cached strings are left out, so rendering a record does not change its equality or
        // its hash while it is in the set.
        public virtual bool Equals(MaskedValue? other) => other is not null && Equals(Value, other.Value) && Name == other.Name;

        public override int GetHashCode() => (Value?.GetHashCode() ?? 0) * 31 + (Name?.GetHashCode() ?? 0);

        public string? StringValue => _cachedValue ??= Value?.ToString();

        public override string ToString() => RenderMask(StringValue, Name);

        private string RenderMask(string? value, string? name)
        {
            // The mask is computed once per record and reused, so repeated logging of the same
            // value does not rehash.
            if (_cachedMask is not null)
            {
                return _cachedMask;
            }

            // Initial capacity is only a size hint; the builder grows as needed, so the estimate
            // never limits the output.
            StringBuilder result = new(sizeof(char) * 5 + (name is not null ? name.Length : -1));

            result.Append("<");
            if (name is not null)
            {
                result.Append(name);
                result.Append(":");
            }

            if (value is null)
            {
                result.Append("null");
            }
            else if (value.Length == 0)
            {
                result.Append("empty");
            }
            else
            {
                AppendHashValue(result, value);
            }

            result.Append(">");
            _cachedMask = result.ToString();
            return _cachedMask;
        }

        // The hash is keyed with MaskKey, so a short secret cannot be found from its mask by
        // hashing guesses offline.
        private static void AppendHashValue(StringBuilder builder, string input)
        {
            using HMACSHA256 hmac = new(MaskKey);

            // Only the first 4 bytes of the digest are used, giving 8 uppercase hex digits, e.g. a
            // mask like "<user:1A2B3C4D>".
            byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(input));

            for (int i = 0; i < 4; i++)
            {
                byte value = hashBytes[i];
                builder.Append(value.ToString(@"X2"));
            }
        }
    }

    private readonly HashSet<MaskedValue> _context = new();
    private readonly object _accessLock = new();

    private static readonly AsyncLocal<MaskedValuesContext> AsyncLocalContext = new();

    // returns object so it can be inlined in expression where you return the value you are masking.

    [return: NotNullIfNotNull("value")]
    public object? Mask(object? value, string? name = null)
    {
        var maskedValue = new MaskedValue(value, name);

        lock (_accessLock)
        {
            // Caps the set per flow; the check runs before adding, so the set can hold up to 1025
            // entries before the next call throws.
            if (_context.Count > 1024)
            {
                throw new NotImplementedException("Local masked values context exceeds 1024 entries. This generally means something went very wrong.");
            }

            _ = _context.Add(maskedValue);
        }

        return maskedValue;
    }

    public IEnumerable<KeyValuePair<string, string>> GetMaskedValues()
    {
        lock (_accessLock)
        {
            // Snapshot taken under the lock so callers can enumerate without holding it.
            return _context.Select(maskedValue => new KeyValuePair<string, string>(maskedValue.Masked, maskedValue.StringValue!)).ToList();
        }
    }

    public void Reset()
    {
        lock (_accessLock)
        {
            _context.Clear();
        }
    }
}
