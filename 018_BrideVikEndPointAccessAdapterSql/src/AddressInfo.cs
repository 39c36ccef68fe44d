namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Contains some information about the given DataPointAddress.
    /// Could be a snapshot value after a locked validation process.
    /// </summary>
    public abstract class AddressInfo
    {
        public string RawAddress { get; }
        
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public AddressType AddressType { get; private set;}

        /// <summary>
        /// Each subclass decides validity; callers skip addresses that are not valid.
        /// </summary>
        public abstract bool IsValid { get; }

        public AddressInfo(string rawAddress, AddressType addressType)
        {
            RawAddress = rawAddress;
            AddressType = addressType;
        }
    }
}
