/*
 * Collects a title, body and optional timestamp from inputs. When Trigger is set true, it writes
 * them to Output as a JSON string, together with DisplayOn and an optional Led number. Four enum
 * parameters add or remove optional ports through their ValueSet handlers: LedSelection picks
 * which LED inputs exist, TimestampType toggles ExternalTimestamp, UseResetInput toggles Reset and
 * UseStringMerging toggles TimeSpanToMergeStrings. Title, body and timestamp are held in fields
 * across runs, so they persist between triggers and can be appended to inside the merge window.
 * Startup seeds that held state from values already on the inputs.
 */
using System;
using LogicModule.ObjectModel;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel.TypeSystem;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Selsatia.Logic.G1Nodes
{
	// Message/Notification node capable of controlling the LED
    public class NotificationNode : LogicNodeBase
    {
        private const string LedSelectionEnumTypeName = "LED_SELECTION";
        private const string LedColorsEnumTypeName = "LED_COLORS";
        private const string TimestampTypeEnumTypeName = "TIMESTAMP_TYPE";

        private enum LedSelectionEnum
        {
            LedSelectionFixed,
            LedSelectionSingle,
            LedSelectionMulti
        }
        /// <summary>
        /// LedColorNone is -1, so Off is 0, Red 1, Green 2, Yellow 3, Blue 4, Magenta 5, Cyan 6 and
        /// White 7. These numbers match the Multi bitmask in GetLedValue: Red 1 + Green 2 = Yellow
        /// 3, and all three together = White 7.
        /// </summary>
        private enum LedColorsEnum
        {
            LedColorNone = -1,
            LedColorOff,
            LedColorRed,
            LedColorGreen,
            LedColorYellow,
            LedColorBlue,
            LedColorMagenta,
            LedColorCyan,
            LedColorWhite
        }
        private enum TimestampTypeEnum {
            TimestampTypeInternal,
            TimestampTypeExternal
        }

        /// <summary>
        /// The names come in declaration order and are the allowed values of the enum parameters.
        /// Reordering or renaming members changes both the offered choices and what Enum.TryParse
        /// accepts later.
        /// </summary>
        private static readonly string[] LedSelectionEnumValues = Enum.GetNames(typeof(LedSelectionEnum));
        private static readonly string[] LedColorsEnumValues = Enum.GetNames(typeof(LedColorsEnum));
        private static readonly string[] TimestampTypeEnumValues = Enum.GetNames(typeof(TimestampTypeEnum));

        private readonly ITypeService typeService;
        private readonly ISchedulerService schedulerService;
        private string msgTitle;
        private string msgBody;
        /// <summary>
        /// Null means the scheduler's current time is used when the message is emitted.
        /// </summary>
        private DateTime? msgTimestamp;
        /// <summary>
        /// This starts at DateTime.MinValue. MinValue plus at most 60 seconds never exceeds the
        /// current time, so the first Title update always replaces the text instead of merging.
        /// </summary>
        private DateTime lastTimeTitleSet;
        private DateTime lastTimeBodySet;

        public NotificationNode(INodeContext context) : base(context)
        {
            context.ThrowIfNull("context");

            typeService = context.GetService<ITypeService>();
			schedulerService = context.GetService<ISchedulerService>();
            Trigger = typeService.CreateBool("BOOL", "Trigger", false);
            Title = typeService.CreateString("STRING", "Title", "");
            Body = typeService.CreateString("STRING", "Body", "");
            DisplayOn = typeService.CreateBool("BOOL", "DisplayOn", false);
            LedSelection = typeService.CreateEnum(LedSelectionEnumTypeName, "LedSelection", LedSelectionEnumValues);
            // The handler is attached before the default is assigned, so that assignment goes
            // through the handler and creates the LedColor parameter for the Fixed mode.
            LedSelection.ValueSet += LedSelection_ValueSet;
            LedSelection.Value = LedSelectionEnum.LedSelectionFixed.ToString();
            // The Internal default is given at creation, before the handler is attached.
            // ExternalTimestamp therefore stays null until the parameter is set to External, and
            // code that reads it checks IsNull first.
            UseExternalTimestamp = typeService.CreateEnum(TimestampTypeEnumTypeName, "TimestampType", TimestampTypeEnumValues, TimestampTypeEnum.TimestampTypeInternal.ToString());
            UseExternalTimestamp.ValueSet += UseExternalTimestamp_ValueSet;
            // As with the timestamp, the No default is given before the handler is attached, so
            // Reset (and TimeSpanToMergeStrings below) stay null until the parameter changes.
            UseResetInput = typeService.CreateEnum(NodeHelperExtensions.YesNoEnum.TypeName, "UseResetInput", NodeHelperExtensions.YesNoEnum.AllowedValues, NodeHelperExtensions.YesNoEnum.No);
            UseResetInput.ValueSet += UseResetInput_ValueSet;
            UseStringMerging = typeService.CreateEnum(NodeHelperExtensions.YesNoEnum.TypeName, "UseStringMerging", NodeHelperExtensions.YesNoEnum.No);
            UseStringMerging.ValueSet += UseStringMerging_ValueSet;
            Output = typeService.CreateString("STRING", "Output");
        }

        [Input(DisplayOrder = 1)]
        public BoolValueObject Trigger { get; private set; }

        [Input(DisplayOrder = 2)]
        public StringValueObject Title { get; private set; }

        [Input(DisplayOrder = 3)]
        public StringValueObject Body { get; private set; }

        [Parameter(DisplayOrder = 4, IsDefaultShown = false)]
        public EnumValueObject LedSelection { get; private set; }

        [Parameter(DisplayOrder = 5, IsDefaultShown = false)]
        public EnumValueObject LedColor { get; private set; }

        [Input(DisplayOrder = 6)]
        public ByteValueObject LedValue { get; private set; }

        [Input(DisplayOrder = 7)]
        public BoolValueObject LedRed { get; private set; }

        [Input(DisplayOrder = 8)]
        public BoolValueObject LedGreen { get; private set; }

        [Input(DisplayOrder = 9)]
        public BoolValueObject LedBlue { get; private set; }

        [Input(DisplayOrder = 10, IsDefaultShown = false)]
        public BoolValueObject DisplayOn { get; private set; }

        [Parameter(DisplayOrder = 11, IsDefaultShown = false)]
        public EnumValueObject UseExternalTimestamp { get; private set; }

        [Input(DisplayOrder = 12, IsDefaultShown = false)]
        public DateTimeValueObject ExternalTimestamp { get; private set; }

        [Parameter(DisplayOrder = 13, IsDefaultShown = false)]
        public EnumValueObject UseResetInput { get; private set; }

        [Input(DisplayOrder = 14, IsDefaultShown = false)]
        public BoolValueObject Reset { get; private set; }

        [Parameter(DisplayOrder = 20, IsDefaultShown = false)]
        public EnumValueObject UseStringMerging { get; private set; }

        [Parameter(DisplayOrder = 21, IsDefaultShown = false)]
        public TimeSpanValueObject TimeSpanToMergeStrings { get; private set; }

        [Output]
        public StringValueObject Output { get; private set; }

        /// <summary>
        /// Without this seeding, a trigger that arrives before any new Title or Body would emit
        /// null title and body.
        /// </summary>
        public override void Startup()
        {
            if (Title.HasValue)
                msgTitle = Title.Value;

            if (Body.HasValue)
                msgBody = Body.Value;

            if (!ExternalTimestamp.IsNull() && ExternalTimestamp.HasValue)
                msgTimestamp = ExternalTimestamp.Value;
        }

        public override void Execute()
        {
	        // The reset runs before this run's new inputs are applied. A Reset arriving together
	        // with a new Title therefore leaves just that new Title.
	        if (!Reset.IsNull() && Reset.WasSet && Reset.Value)
	        {
		        msgTitle = "";
		        msgBody = "";
		        msgTimestamp = null;
            }

            var timeNow = schedulerService.Now;

            if (Title.WasSet)
            {
                // Example with a 5 s window: "A" at 10:00:00 and then "B" at 10:00:03 gives "AB",
                // because 10:00:05 > 10:00:03. "C" at 10:00:09 is compared with 10:00:03 + 5 s =
                // 10:00:08, which is not later, so the title becomes "C". The window slides from
                // the most recent update.
                if (!TimeSpanToMergeStrings.IsNull() && lastTimeTitleSet + TimeSpanToMergeStrings.Value > timeNow)
                    msgTitle += Title.Value;
                else
                    msgTitle = Title.Value;
                lastTimeTitleSet = timeNow;
            }
            if (Body.WasSet)
            {
                // Body keeps its own last-set time, so title and body merge windows run
                // independently.
                if (!TimeSpanToMergeStrings.IsNull() && lastTimeBodySet + TimeSpanToMergeStrings.Value > timeNow)
                    msgBody += Body.Value;
                else
                    msgBody = Body.Value;
                lastTimeBodySet = timeNow;
            }
            if (!ExternalTimestamp.IsNull() && ExternalTimestamp.WasSet)
                msgTimestamp = ExternalTimestamp.Value;

            // Only a Trigger set true in this run emits a message. Other input changes update the
            // held state, and Output keeps the last JSON.
            if (Trigger.WasSet && Trigger.Value)
            {
                // The timestamp is written in round-trip "o" format with the invariant culture, so
                // it reads the same regardless of locale.
                JObject jsonOutput = JObject.FromObject(new
                {
                    Title = msgTitle,
                    Body = msgBody,
                    Timestamp = (msgTimestamp ?? timeNow).ToString("o", CultureInfo.InvariantCulture),
                    DisplayOn = DisplayOn.Value
                });
                int? ledValue = GetLedValue();
                // The Led key is added only when there is a number. A Fixed color of None gives
                // JSON without Led.
                if (ledValue != null)
                    jsonOutput["Led"] = (int)ledValue;
                Output.Value = JsonConvert.SerializeObject(jsonOutput);
            }
        }

        private void LedSelection_ValueSet(object sender, ValueChangedEventArgs args)
        {
            // Reassigning the same value keeps the existing ports. Otherwise all LED ports are
            // dropped, so only the new mode's inputs exist. An unparsable value leaves every LED
            // port null.
            if (args.NewValue.Equals(args.OldValue))
                return;

            LedColor = null;
            LedValue = null;
            LedRed = null;
            LedGreen = null;
            LedBlue = null;
            LedSelectionEnum selection;
            if (Enum.TryParse(args.NewValue.ToString(), out selection))
                switch (selection)
                {
                    case LedSelectionEnum.LedSelectionFixed:
                        LedColor = typeService.CreateEnum(LedColorsEnumTypeName, "LedColor", LedColorsEnumValues, LedColorsEnum.LedColorNone.ToString());
                        break;
                    case LedSelectionEnum.LedSelectionSingle:
                        LedValue = typeService.CreateByte("BYTE", "LedValue", 0);
                        // The range 0 to 7 covers the numeric values from Off to White in
                        // LedColorsEnum.
                        LedValue.MinValue = 0;
                        LedValue.MaxValue = 7;
                        break;
                    case LedSelectionEnum.LedSelectionMulti:
                        LedRed = typeService.CreateBool("BINARY", "LedRed", false);
                        LedGreen = typeService.CreateBool("BINARY", "LedGreen", false);
                        LedBlue = typeService.CreateBool("BINARY", "LedBlue", false);
                        break;
                }
        }

        private void UseExternalTimestamp_ValueSet(object sender, ValueChangedEventArgs args)
        {
            if (args.NewValue.Equals(args.OldValue))
                return;

            TimestampTypeEnum selection;
            if (Enum.TryParse(args.NewValue.ToString(), out selection))
            {
                if (selection == TimestampTypeEnum.TimestampTypeExternal)
                    ExternalTimestamp = typeService.CreateDateTime("DATETIME", "ExternalTimestamp");
                else
                    ExternalTimestamp = null;
            }

            // This runs even when parsing fails. Switching the timestamp type discards any held
            // external time, so messages use the current time until a new ExternalTimestamp
            // arrives.
            msgTimestamp = null;
        }

        private void UseResetInput_ValueSet(object sender, ValueChangedEventArgs args)
        {
            if (args.NewValue.Equals(args.OldValue))
                return;

            // Any value other than Yes removes the Reset input, and the IsNull check in Execute
            // then skips resetting.
            if (args.NewValue.Equals(NodeHelperExtensions.YesNoEnum.Yes))
                Reset = typeService.CreateBool("BINARY", "Reset", false);
            else
                Reset = null;
        }

        private void UseStringMerging_ValueSet(object sender, ValueChangedEventArgs args)
        {
            if (args.NewValue.Equals(args.OldValue))
                return;

            if (args.NewValue.Equals(NodeHelperExtensions.YesNoEnum.Yes))
            {
                // The default window is 1 s, and the value is limited to 1 to 60 s.
                TimeSpanToMergeStrings = typeService.CreateTimeSpan("TIMESPAN", "TimeSpanToMergeStrings", TimeSpan.FromSeconds(1));
                TimeSpanToMergeStrings.MinValue = TimeSpan.FromSeconds(1);
                TimeSpanToMergeStrings.MaxValue = TimeSpan.FromSeconds(60);
            }
            else
                TimeSpanToMergeStrings = null;
        }

        /// <summary>
        /// Computes the LED number for the current mode. Fixed returns the color's enum value
        /// unless it is None. Single returns LedValue. Multi adds bits: red and blue give 1 + 4 =
        /// 5. A selection that does not parse, or Fixed with None, returns null.
        /// </summary>
        private int? GetLedValue()
        {
            LedSelectionEnum selection;
            if (Enum.TryParse(LedSelection.Value, out selection))
            {
                switch (selection)
                {
                    case LedSelectionEnum.LedSelectionFixed:
                        LedColorsEnum fixedColor;
                        if (Enum.TryParse(LedColor.Value, out fixedColor) && fixedColor != LedColorsEnum.LedColorNone)
                            return (int)fixedColor;
                        break;
                    case LedSelectionEnum.LedSelectionSingle:
                        return LedValue.Value;
                    case LedSelectionEnum.LedSelectionMulti:
                        return (LedRed.Value ? 1 : 0) +
                            (LedGreen.Value ? 2 : 0) +
                            (LedBlue.Value ? 4 : 0);
                    default:
                        break;
                }
            }
            return null;
        }
    }
}
