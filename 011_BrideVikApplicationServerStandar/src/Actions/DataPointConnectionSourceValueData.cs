/*
 * Pairs a connection with a newly read value for its source, as SetNewSourceValues consumes it;
 * the constructor rejects null for either, so consumers can use both without checks.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.Actions
{
    public sealed class DataPointConnectionSourceValueData
    {
        public DataPointConnectionSourceValueData([NotNull] DataPointConnection connection, [NotNull] StatusValue newValue)
        {
            this.Connection = connection ?? throw new System.ArgumentNullException(nameof(connection));
            this.NewValue = newValue ?? throw new System.ArgumentNullException(nameof(newValue));
        }

        public DataPointConnection Connection { get; }
        public StatusValue NewValue { get; }
    }
}
