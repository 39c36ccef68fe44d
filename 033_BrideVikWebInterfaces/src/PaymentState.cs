namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Describes all possible states of a payment, especially in case of credit card payment
    /// where there multiple steps for processing the invoice.
    /// </summary>
    public enum PaymentState
    {
        /// <summary>
        /// For credit card payment, this means that the user authorized the payment through his browser.
        /// In case of classic bank transfer, it indicates that the invoice has not been paid yet.
        /// </summary>
        Open = 0,

        /// <summary>
        /// This means that the license (gateway) can be used already, while the payment has not been carried out
        /// completely (e.g. has not yet been confirmed and the debit has not been done yet).
        /// </summary>
        PaidPromise = 1,

        /// <summary>
        /// This means that the payment has finally been performed with the bank, typically several days has been passed
        /// since the credit card authorization.
        /// </summary>
        Charged = 2,

        /// <summary>
        /// The user authenticated the payment at his bank but then has been cancelled it via the StripE abort link.
        /// </summary>
        Canceled = 3,

        /// <summary>
        /// An invoice with a zero amount. No payment has to be done.
        /// </summary>
        Free = 4
    }
}
