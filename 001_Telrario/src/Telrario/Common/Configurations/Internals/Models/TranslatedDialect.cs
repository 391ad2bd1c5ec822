/*
 * Immutable pairing of one translated key with the dialect it belongs to. Both values are set only
 * in the constructor.
 */
namespace Telrario.Common.Configurations.Internals.Models
{
    public class TranslatedDialect
    {
        public KeyDialect Dialect { get; }
        public string Key { get; }
        
        public TranslatedDialect(KeyDialect dialect, string key)
        {
            Dialect = dialect;
            Key = key;
        }

        public override string ToString() => $"{nameof(Key)}: {Key}, {nameof(Dialect)}: {Dialect}";
    }
}
