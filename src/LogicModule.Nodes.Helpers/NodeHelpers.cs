using System;
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;

namespace LogicModule.Nodes.Helpers
{
    /// <summary>
    /// Contains some node extension helper methods
    /// </summary>
    public static class NodeHelperExtensions
    {
        /// <summary>
        /// YesNoEnumValues
        /// </summary>
        public class YesNoEnum
        {
            /// <summary>
            /// YesNoEnum
            /// </summary>
            public const string TypeName = "YES_NO_ENUM";

            /// <summary>
            /// Yes
            /// </summary>
            public const string Yes = "Yes";

            /// <summary>
            /// No
            /// </summary>
            public const string No = "No";

            /// <summary>
            /// Allowed values of the YES_NO_ENUM type 
            /// </summary>
            /// <remarks>
            /// Warning: These values cannot be changes due to the fact that these values are defined in the CBP/UI and changing these values would cause issues
            /// </remarks>
            public static readonly string[] AllowedValues = { Yes, No };
        }

        /// <summary>
        /// Determines of two floating point numbers are close to each other.
        /// Done in three parts per: http://floating-point-gui.de/errors/comparison/
        /// 
        /// If the numbers are the same, return true
        /// If the numbers are within epsilon of each other (absolute comparison), return true
        /// Otherwise, do a relative comparison based on which number is closest to zero (small numbers), return the comaprison wrt to the smallest value.
        /// </summary>
        /// <param name="self">First number to compare</param>
        /// <param name="other">The number to compare to</param>
        /// <param name="epsilon">Relative tolerance to compare the two numbers.  Default is 1 in 10^14.</param>
        /// <returns>If the two numbers are close due to the absolute epsilon or relative epsilon</returns>
        public static bool IsCloseTo(this double self, double other, double epsilon = 0.00000000000001)
        {
            // If they are equal, return true
            if (self == other)
            {
                // Also covers two infinities of the same sign, whose difference below would be
                // NaN. A NaN input never matches anything, so it ends up returning false.
                return true;
            }

            // Check absolute value difference
            double absoluteDifference = Math.Abs(self - other);

            // The absolute check handles values near zero, where a relative difference would blow
            // up.
            if (absoluteDifference < epsilon)
            {
                return true;
            }

            // Check relative comparison
            // If one number is close to 0, do comparison on the smallest number
            if (Math.Abs(other) > Math.Abs(self))
            {
                // Divides by the larger magnitude, which is nonzero here. Example: 2 vs 4 gives
                // 2/4 = 0.5.
                return Math.Abs((self - other) / other) < epsilon;
            }

            // Here |self| >= |other|. self cannot be zero, because both being zero returned above,
            // so there is no division by zero.
            return Math.Abs((self - other) / self) < epsilon;
        }

        /// <summary>
        /// This creates the standard restart and reinitialization inputs and sets events to create and destroy
        /// </summary>
        [System.CLSCompliant(false)]
        public static void CreateRestartAndReinitializeInputs(this IReinitializable self, ITypeService typeService)
        {
            // Starts at No, so no Restart port exists until the value is changed to Yes.
            self.HasRestartInput = typeService.CreateEnum(YesNoEnum.TypeName, "HasRestart", YesNoEnum.AllowedValues, YesNoEnum.No);

            self.HasRestartInput.ValueSet += (sender, args) =>
            {
                // An unchanged value keeps the existing port object instead of replacing it with a
                // fresh one.
                if (args.NewValue.Equals(args.OldValue))
                {
                    return;
                }

                // Yes adds a fresh BINARY port defaulting to false. Any other value removes the
                // port by setting it to null.
                self.Restart = (BoolValueObject) (args.NewValue.Equals(YesNoEnum.Yes) ? typeService.CreateValueObject("BINARY", "Restart", false) : null);
            };

            self.HasReinitializeInput = typeService.CreateEnum(YesNoEnum.TypeName, "HasReinitialize", YesNoEnum.AllowedValues, YesNoEnum.No);

            self.HasReinitializeInput.ValueSet += (sender, args) =>
            {
                if (args.NewValue.Equals(args.OldValue))
                {
                    return;
                }

                self.Reinitialize = (BoolValueObject) (args.NewValue.Equals(YesNoEnum.Yes) ? typeService.CreateValueObject("BINARY", "Reinitialize", false) : null);
            };
        }

        /// <summary>
        /// This creates the standard activation inputs and sets events to create and destroy
        /// </summary>
        [System.CLSCompliant(false)]
        public static void CreateActivationInputs<T>(this IActivatable<T> self, ITypeService typeService, string portTypeName, bool defaultActivateAction, object defaultActivateValue, Action valuePortChangedCallback = null) where T : IValueObject
        {
            // The handler is attached after creation, so ActivateValue is only added or removed by
            // later changes of ActivateAction.
            self.ActivateAction = typeService.CreateBool("BINARY", "ActivateAction", defaultActivateAction);

            self.ActivateAction.ValueSet += (sender, args) =>
            {
                if (args.NewValue.Equals(args.OldValue))
                {
                    return;
                }

                // true adds a value port of portTypeName holding defaultActivateValue. false
                // removes it.
                self.ActivateValue = (T) (args.NewValue.Equals(true) ? typeService.CreateValueObject(portTypeName, "ActivateValue", defaultActivateValue) : null);

                // Runs after ActivateValue is replaced, so the callback sees the new port.
                if (valuePortChangedCallback != null)
                {
                    valuePortChangedCallback();
                }
            };
        }

        /// <summary>
        /// This creates the standard Yes/No activation inputs and sets events to create and destroy for the activate value input
        /// </summary>
        [System.CLSCompliant(false)]
        public static void CreateYesNoActivationInputs<T1, T2>(this IActivatable<T1, T2> self, ITypeService typeService, string portTypeName, bool defaultActivateAction, object defaultActivateValue, Action valuePortChangedCallback) where T1 : EnumValueObject where T2 : IValueObject
        {
            // The cast succeeds only if T1 is the type CreateEnum actually returns.
            self.ActivateAction = (T1) typeService.CreateEnum(NodeHelperExtensions.YesNoEnum.TypeName, "ActivateAction", NodeHelperExtensions.YesNoEnum.AllowedValues, NodeHelperExtensions.YesNoEnum.No);

            self.ActivateAction.ValueSet += (sender, args) =>
            {
                if (args.NewValue.Equals(args.OldValue))
                {
                    return;
                }

                // Yes adds the value port. No removes it.
                self.ActivateValue = (T2) (args.NewValue.Equals(YesNoEnum.Yes) ? typeService.CreateValueObject(portTypeName, "ActivateValue", defaultActivateValue) : null);

                if (valuePortChangedCallback != null)
                {
                    valuePortChangedCallback();
                }
            };
        }

        /// <summary>
        /// This creates the standard deactivation inputs.
        ///      If pausable is allowed, the pausable options are available and the init will set the value of the required value based on the provided default.
        ///      valuePortChangedCallback will fire on an issue warning and when the port value is updated (creation to state reqirement change and vice versa)
        /// </summary>
        [System.CLSCompliant(false)]
        public static void CreateDeactivationInputs<T>(this IDeactivatable<T> self, ITypeService typeService, string portTypeName, string defaultDeactivateAction, object defaultDeactivateValue, bool allowPauseOption = false, Action valuePortChangedCallback = null) where T : IValueObject
        {
            // The pause option selects a different enum type and option list.
            // defaultDeactivateAction must be one of the selected options.
            if (allowPauseOption)
            {
                self.DeactivateAction = typeService.CreateEnum("DeactivatePauseAction", "DeactivateAction", DeactivateOption.PausableAllowedDeactivationActionOptions, defaultDeactivateAction);
            }
            else
            {
                self.DeactivateAction = typeService.CreateEnum("DeactivateAction", "DeactivateAction", DeactivateOption.AllowedDeactivationActionOptions, defaultDeactivateAction);
            }

            // Lets the forced assignment below pass the unchanged-value check, so DeactivateValue
            // is built even if the enum already holds the default.
            bool init = true;

            self.DeactivateAction.ValueSet += (sender, args) =>
            {
                if (!init && args.NewValue.Equals(args.OldValue))
                {
                    return;
                }

                // Only the two "send" actions carry a value to send. Every other action drops the
                // port.
                bool needsDeactivateValue = args.NewValue.Equals(DeactivateOption.AbortAndSend) || args.NewValue.Equals(DeactivateOption.PauseAndSend);

                self.DeactivateValue = (T) (needsDeactivateValue ? typeService.CreateValueObject(portTypeName, "DeactivateValue", defaultDeactivateValue) : null);

                if (valuePortChangedCallback != null)
                {
                    valuePortChangedCallback();
                }
            };

            // this causes the event above to fire and add the dynamic input       
            self.DeactivateAction.Value = defaultDeactivateAction;
            
            // Cleared after the forced assignment, so later repeats of the same value are ignored
            // again.
            init = false;
        }

        /// <summary>
        /// Checks if the object is null
        /// </summary>
        public static bool IsNull<T>(this T obj)
        {
            // ReferenceEquals ignores overloaded ==, and it compiles for unconstrained T. A
            // non-null value type boxes to non-null and gives false. An empty Nullable boxes to
            // null and gives true.
            return ReferenceEquals(obj, null);
        }

        /// <summary>
        /// Throws an ArgumentNullException
        /// </summary>
        public static void ThrowIfNull<T>(this T argument, string argumentName)
        {
            if (argument.IsNull())
            {
                // argumentName becomes the exception's ParamName.
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
