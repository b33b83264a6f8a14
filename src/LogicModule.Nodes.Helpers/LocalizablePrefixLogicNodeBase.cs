/*
 * Resolves display text for nodes whose dynamic inputs share a name prefix. An exact resource
 * lookup comes first, then a translated prefix joined to the rest of the key, and finally the key
 * itself.
 */
using System.Globalization;
using LogicModule.ObjectModel;

namespace LogicModule.Nodes.Helpers
{
    public class LocalizablePrefixLogicNodeBase : LogicNodeBase
    {
        private readonly string inputPrefix;

        public LocalizablePrefixLogicNodeBase(INodeContext context, string inputPrefix) : base(context)
        {
            this.inputPrefix = inputPrefix;
        }

        public override string Localize(string language, string key)
        {
            NodeHelperExtensions.ThrowIfNull(language, "language");
            NodeHelperExtensions.ThrowIfNull(key, "key");

            CultureInfo culture;

            try
            {
                culture = CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                // An unrecognised language name falls back to invariant resources instead of
                // failing the lookup.
                culture = CultureInfo.InvariantCulture;
            }

            // With prefix "Input" and no entry for key "Input3", the result is the translated
            // "Input" joined to "3" by a single space.
            return ResourceManager.GetString(key, culture) ?? ResourceManager.LocalizePrefix(culture, inputPrefix, key) ?? key;
        }
    }
}
