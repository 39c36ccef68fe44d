namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents all possible payment methods
    /// </summary>
    public enum PaymentMethodType
    {
        /// <summary>
        /// No payment method has yet been selected
        /// </summary>
        None = 0,

        /// <summary>
        /// Classic bank transfer
        /// </summary>
        BankTransfer = 1,

        /// <summary>
        /// Stripe payment
        /// </summary>
        PaymentSystem = 2
    }
}
