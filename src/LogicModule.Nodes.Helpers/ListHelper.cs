using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// List Helper class
    /// </summary>
    public static class ListHelpers
    {
        /// <summary>
        /// Adjusts the list to the requested count size.  If the requested count is smaller, items are removed.  If greater, items are added.
        /// When adding or removing, a handler can be supplied for adding
        /// </summary>
        public static void UpdateListLength<T>(IList<T> list, int newCount, Func<int, IValueObject> creator, EventHandler<ValueChangedEventArgs> handler = null) where T : IValueObject
        {
            // Both arguments are checked before any change, so a null argument leaves the list as
            // it was.
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }

            // Zero means the list already has the right size. The else branch then removes
            // nothing.
            int countChange = newCount - list.Count;

            if (countChange > 0)
            {
                // Each new item gets its own position as index, so the creator can name it by
                // slot.
                for (int i = list.Count; i < newCount; i++)
                {
                    // The cast throws if the creator returns a value object that is not a T.
                    var item = (T) creator(i);

                    if (handler != null)
                    {
                        item.ValueSet += handler;
                    }

                    list.Add(item);
                }
            }
            else
            {
                // Items are taken off the end, one per step. For example, 5 items with newCount 2
                // gives countChange -3, and the last three are removed.
                for (int i = 0; i > countChange; i--)
                {
                    T item = list[list.Count - 1];

                    if (handler != null)
                    {
                        // The handler is detached from each removed item, so a dropped port no
                        // longer raises it.
                        item.ValueSet -= handler;
                    }

                    list.Remove(item);
                }
            }
        }

        /// <summary>
        /// Connects the size of the provided list to the value of the countParameter.   Given a handler, when this adds and removes an item, it will also initialize the item and fire an update of its value
        /// </summary>
        public static void ConnectListToCounter<T>(IList<T> list, ValueObject<int> countParameter, Func<int, IValueObject> creator, EventHandler<ValueChangedEventArgs> handler, Action listLengthChangedCallback = null) where T : IValueObject
        {
            if (countParameter == null)
            {
                throw new ArgumentNullException("countParameter");
            }

            // The list is sized at once to the counter's current value, before any later change.
            UpdateListLength(list, countParameter, creator, handler);

            // This subscription is kept for the counter's lifetime and runs on every ValueSet. A
            // repeated equal value then changes nothing.
            countParameter.ValueSet += (s, e) =>
            {
                UpdateListLength(list, countParameter, creator, handler);

                // Call a callback
                if (listLengthChangedCallback != null)
                {
                    listLengthChangedCallback();
                }
            };
        }

        /// <summary>
        /// Extension method to get a Value Creator
        /// </summary>
        [System.CLSCompliant(false)]
        public static Func<int, IValueObject> GetValueObjectCreator(this ITypeService typeService, string portType, string prefix, object defaultValue)
        {
            // Names are one-based. Index 0 with prefix "Input" gives "Input1".
            return index => typeService.CreateValueObject(portType, prefix + (index + 1).ToString(CultureInfo.InvariantCulture), defaultValue);
        }

        /// <summary>
        /// Extension method to get a Value Creator
        /// </summary>
        [System.CLSCompliant(false)]
        public static Func<int, IValueObject> GetValueObjectCreator(this ITypeService typeService, string portType, string prefix, bool? defaultValue = null)
        {
            return index => typeService.CreateValueObject(portType, prefix + (index + 1).ToString(CultureInfo.InvariantCulture), defaultValue);
        }

        // Puts a localization prefix before the key
        public static string LocalizePrefix(this ResourceManager resourceManager, CultureInfo culture, string prefix, string key)
        {
            // A key without the prefix returns null, so the caller can fall back to another
            // lookup.
            if (!key.StartsWith(prefix))
            {
                return null;
            }

            string realKey = key.Substring(prefix.Length);
            string translatedPrefix = resourceManager.GetString(prefix, culture);

            if (translatedPrefix == null)
            {
                return null;
            }

            // A space is inserted only when the translated prefix lacks a trailing one. With
            // translated prefix "X", key "Input3" and prefix "Input", the result is "X 3".
            return translatedPrefix.EndsWith(" ") ? translatedPrefix + realKey : $"{translatedPrefix} {realKey}";
        }
    }
}
