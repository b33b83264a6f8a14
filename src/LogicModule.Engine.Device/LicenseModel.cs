namespace LogicModule.Engine.Device
{
    /// <summary>
    /// The licence model a node package names in its Manifest.json ("License").
    /// Every model but <see cref="None"/> needs a licence from the GDS.
    /// </summary>
    public enum LicenseModel
    {
        /// <summary>
        /// The package is free to use.
        /// </summary>
        None,

        /// <summary>
        /// The package is licensed as a logic node; its node types need not carry the developer id.
        /// This is the model of a manifest that names none or an unknown one.
        /// </summary>
        LogicNode
    }
}
