namespace LogicModule.GdsClient
{
    using System;

    /// <summary>
    /// A license the gds server holds for a node package.
    /// </summary>
    public class License
    {
        /// <summary>
        /// A null validTo marks a license that never expires.
        /// </summary>
        public License(DateTime? validTo)
        {
            this.ValidTo = validTo;
        }

        /// <summary>
        /// Gets the expiry date ('license_expiry_date'), null if the license does not expire.
        /// </summary>
        public DateTime? ValidTo { get; private set; }
    }
}
