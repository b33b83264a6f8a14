using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using LogicModule.ObjectModel;

namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// Logic Node Base
    /// </summary>
    public abstract class LogicNodeBase : ILogicNode
    {
        /// <summary>
        /// Constructs resource manager 
        /// </summary>
        protected LogicNodeBase(INodeContext context) : this()
        {
        }

        /// <summary>
        /// Constructs a resource manager to get Localized custom strings from the assembly
        /// The naming of the resource manager is a bit hacky here...this isn't documented anywhere and will probably be documented better for node developers later
        /// </summary>
        protected LogicNodeBase()
        {
            // GetType() resolves to the derived node's assembly, so each node reads its own
            // resources.
            var assembly = GetType().Assembly;

            var names = assembly.GetManifestResourceNames()
                .Where(r => r.EndsWith(".resources"))
                .Select(r => r.Remove(r.Length - ".resources".Length));

            string baseName = null;
            // With several resource files, the one whose name ends in "Resources" is preferred.
            // Otherwise the first one found is used.
            if (names.Count() > 1)
            {
                baseName = names.FirstOrDefault(r => r.EndsWith("Resources"));
            }

            if (string.IsNullOrEmpty(baseName))
            {
                // With no resource files, the assembly name is used. Lookups then fail at call
                // time, not here.
                baseName = names.FirstOrDefault() ?? assembly.GetName().Name;
            }

            this.ResourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// Gets or sets the Resource Manager
        /// </summary>
        public ResourceManager ResourceManager { get; set; }

        /// <summary>
        /// This implements a basic execute cycle that executes the workflow
        /// </summary>
        public virtual void Execute()
        {
        }

        /// <summary>
        /// This node will have a once cycle for initialization
        /// </summary>
        public virtual void Startup()
        {
        }

        /// <summary>
        /// Overridable localization method to provide the text.  This is called only for a table pin.  No configurations pin localization is set here
        /// </summary>
        public virtual string Localize(string language, string key)
        {
            NodeHelperExtensions.ThrowIfNull(language, "language");
            NodeHelperExtensions.ThrowIfNull(key, "key");

            CultureInfo culture;

            try
            {
                // Unknown language names fall back to the invariant culture rather than throwing.
                culture = CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.InvariantCulture;
            }

            // A missing entry returns the key itself, so the caller always gets text.
            return ResourceManager.GetString(key, culture) ?? key;
        }

        /// <summary>
        /// This is a method for validation.  It returns true and no message by defautl
        /// </summary>
        public virtual ValidationResult Validate(string language)
        {
            return new ValidationResult { HasError = false, Message = string.Empty };
        }
    }
}
