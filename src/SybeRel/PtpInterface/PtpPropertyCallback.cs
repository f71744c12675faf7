/*
 * Pairs one property code with a delegate. NotifyIfMatching passes a property on only when the
 * codes match, and Equals lets a caller find a pairing in order to remove it.
 */
namespace SybeRel.PtpInterface
{
    /// <summary>
    /// A callback registered for one property code.
    /// </summary>
    public class PtpPropertyCallback
    {
        public delegate void PtpPropertyChangedDelegate(PtpProperty property);

        private readonly uint propertyCode;
        private readonly PtpPropertyChangedDelegate callback;

        public PtpPropertyCallback(uint propertyCode, PtpPropertyChangedDelegate callback)
        {
            this.propertyCode = propertyCode;
            this.callback = callback;
        }

        public bool Equals(uint propertyCode, PtpPropertyChangedDelegate callback)
        {
            // Delegate == compares the method and the target, so a new delegate for the same
            // method and target also matches.
            return this.propertyCode == propertyCode && this.callback == callback;
        }

        public void NotifyIfMatching(PtpProperty property)
        {
            if (property.PropertyCode == propertyCode)
                callback(property);
        }
    }
}
