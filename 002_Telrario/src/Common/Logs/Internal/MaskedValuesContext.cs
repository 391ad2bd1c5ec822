using Telrario.Common.Logs.Internal.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Telrario.Common.Logs.Internal
{
  /// <summary>
  /// This class provides methods for masking values.
  /// </summary>
  public class MaskedValuesContext
  {
    /// <summary>
    /// Gets the AsyncLocal MaskedValuesContext. Since this class contains an instance member (will never be used as a singleton)
    /// this property enable use on threads.
    /// </summary>
    public static MaskedValuesContext Current
    {
      get
      {
        // The ??= stores a new context in this async flow. A child flow that creates its own does
        // not pass it back to the caller, so masks added there stay invisible to the parent.
        return AsyncLocalContext.Value ??= new MaskedValuesContext();
      }
    }

    private readonly HashSet<MaskedValue> _context = new HashSet<MaskedValue>();
    private readonly object _accessLock = new object();
    private static readonly AsyncLocal<MaskedValuesContext> AsyncLocalContext = new AsyncLocal<MaskedValuesContext>();
    private const int MAX_MASKED_VALUES = 1024;

    public MaskedValuesContext() { }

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

    public object Mask(object value, string name = null)
    {
      MaskedValue maskedValue;
      lock (_accessLock)
      {
        // The count is checked before adding, so the set can hold MAX_MASKED_VALUES + 1 entries
        // before the next call throws.
        if (_context.Count > MAX_MASKED_VALUES)
        {
          throw new NotImplementedException($"Local masked values context exceeds {MAX_MASKED_VALUES} entries. This generally means something went very wrong.");
        }
        _context.Add(maskedValue = new MaskedValue(value, name));
      }
      // The returned object renders as the mask through ToString, so callers can log it in place
      // of the value.
      return maskedValue;
    }

    public IEnumerable<KeyValuePair<string, string>> GetMaskedValues()
    {
      lock (_accessLock)
      {
        // Copied under the lock, so callers enumerate a snapshot while Mask adds to the set.
        return _context.Select(maskedValue => new KeyValuePair<string, string>(maskedValue.Masked, maskedValue.StringValue)).ToList();
      }
    }

    public void Reset()
    {
      lock (_accessLock)
      {
        _context.Clear();
      }
    }

    private record MaskedValue(object Value, string Name)
    {
      // A random key made once per process: equal values give equal masks within this run's
      // logs, while a mask cannot be checked against guessed values without the key.
      private static readonly byte[] MaskKey = new HMACSHA256().Key;

      private string _cachedMask;
      private string _cachedValue;

      public string Masked => ToString();

      // The cached strings are left out, so rendering a record does not change its equality or
      // its hash while it is in the set.
      public virtual bool Equals(MaskedValue other) => !(other is null) && Equals(Value, other.Value) && Name == other.Name;

      public override int GetHashCode() => (Value?.GetHashCode() ?? 0) * 31 + (Name?.GetHashCode() ?? 0);

      /// <summary>
      /// The string is computed once and reused by both the mask and GetMaskedValues.
      /// </summary>
      public string StringValue => _cachedValue ??= Value?.ToString();

      public override string ToString()
      {
        return RenderMask(StringValue, Name);
      }

      private string RenderMask(string value, string name)
      {
        if (_cachedMask != default)
        {
          return _cachedMask;
        }
        // The capacity is exact. With a name it is '<' + name + ':' + 8 hex + '>' = name length +
        // 11. Without a name it is 10.
        var builder = new StringBuilder(11 + (name != null ? name.Length : -1));
        builder.Append('<');
        if (name != null)
        {
          builder.Append(name);
          builder.Append(':');
        }
        if (value == null)
        {
          builder.Append("null");
        }
        else if (value.Length == 0)
        {
          builder.Append("empty");
        }
        else
        {
          AppendHashValue(builder, value);
        }
        builder.Append('>');
        return _cachedMask = builder.ToString();
      }

      private static void AppendHashValue(StringBuilder builder, string input)
      {
        // The hash is keyed with MaskKey, so a short secret cannot be found from its mask by
        // hashing guesses offline.
        using (var hmac = new HMACSHA256(MaskKey))
        {
          var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(input));
          // Only the first 4 bytes of the keyed hash are kept, giving 8 uppercase hex characters,
          // for example "<pwd:1A2B3C4D>".
          for (int i = 0; i < 4; i++)
          {
            builder.Append(hash[i].ToString("X2"));
          }
        }
      }
    }
  }
}
