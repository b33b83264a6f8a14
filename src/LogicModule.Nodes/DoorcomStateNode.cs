/*
 * Turns an integer display code into boolean state outputs. Each Execute raises the output that
 * matches the current code. When the code has changed, it first lowers the output that was raised
 * for the previous code. The last code seen is kept in oldState between runs.
 */
using LogicModule.ObjectModel;
using LogicModule.Nodes.Helpers;
using LogicModule.ObjectModel.TypeSystem;


namespace Selsatia.Logic.G1Nodes
{
    public class DoorcomStateNode : LogicNodeBase
    {
        private readonly ITypeService typeService;
		/// <summary>
		/// The DisplayMain value applied on the last run. The start value -1 makes the first
		/// Execute skip the clearing step. A negative input is stored the same way, and on the next
		/// run it also skips clearing, which is harmless because no output belongs to a negative
		/// code.
		/// </summary>
		private int oldState = -1;

        public DoorcomStateNode(INodeContext context) : base(context)
        {
            context.ThrowIfNull("context");

            typeService = context.GetService<ITypeService>();
            DisplayMain = typeService.CreateInt("INTEGER", "DisplayMain");
            StateIdle = typeService.CreateBool("BOOL", "StateIdle");
            StateIncomingDoorcall = typeService.CreateBool("BOOL", "StateIncomingDoorcall");
            StateOutgoingDoorcall = typeService.CreateBool("BOOL", "StateOutgoingDoorcall");
            StateActiveDoorcall = typeService.CreateBool("BOOL", "StateActiveDoorcall");
            StateIncomingInternal = typeService.CreateBool("BOOL", "StateIncomingInternal");
            StateOutgoingInternal = typeService.CreateBool("BOOL", "StateOutgoingInternal");
            StateActiveInternal = typeService.CreateBool("BOOL", "StateActiveInternal");
            StateOutgoingCamera = typeService.CreateBool("BOOL", "StateOutgoingCamera");
            StateActiveCamera = typeService.CreateBool("BOOL", "StateActiveCamera");
            StateNoConnection = typeService.CreateBool("BOOL", "StateNoConnection");
        }

        [Input(DisplayOrder = 1, IsRequired = true)]
        public IntValueObject DisplayMain { get; private set; }

        [Output(DisplayOrder = 1)]
        public BoolValueObject StateIdle { get; private set; }

        [Output(DisplayOrder = 2)]
        public BoolValueObject StateIncomingDoorcall { get; private set; }
        
        [Output(DisplayOrder = 3)]
        public BoolValueObject StateOutgoingDoorcall { get; private set; }

        [Output(DisplayOrder = 4)]
        public BoolValueObject StateActiveDoorcall { get; private set; }

        [Output(DisplayOrder = 5)]
        public BoolValueObject StateIncomingInternal { get; private set; }

        [Output(DisplayOrder = 6)]
        public BoolValueObject StateOutgoingInternal { get; private set; }

        [Output(DisplayOrder = 7)]
        public BoolValueObject StateActiveInternal { get; private set; }

        [Output(DisplayOrder = 8)]
        public BoolValueObject StateOutgoingCamera { get; private set; }

        [Output(DisplayOrder = 9)]
        public BoolValueObject StateActiveCamera { get; private set; }

        [Output(DisplayOrder = 10)]
        public BoolValueObject StateNoConnection { get; private set; }

        public override void Execute()
        {
			var displayMain = DisplayMain.Value;

			// Clears only when the code really changed. For example, going from 3 to 4 lowers
			// StateIncomingDoorcall and then raises StateActiveDoorcall. Repeating 4 skips the
			// clear, so StateActiveDoorcall is not switched off and back on within one run.
			if (oldState >= 0 && displayMain != oldState)
				SetState(oldState, false);

			SetState(displayMain, true);
			oldState = displayMain;
        }
		private void SetState(int state, bool value)
		{
			// Codes without a case, such as 1, 2, 6 to 8 or 13, change no output. After a switch
			// to such a code, the previous output has already been lowered, so none of the outputs
			// is raised.
			switch (state)
			{
				case 0: StateIdle.Value = value; break;
				case 3: StateIncomingDoorcall.Value = value; break;
				case 4: StateActiveDoorcall.Value = value; break;
				case 5: StateOutgoingDoorcall.Value = value; break;
				case 9: StateIncomingInternal.Value = value; break;
				case 10: StateActiveInternal.Value = value; break;
				case 11: StateOutgoingInternal.Value = value; break;
				case 12: StateNoConnection.Value = value; break;
				case 14: StateOutgoingCamera.Value = value; break;
				case 15: StateActiveCamera.Value = value; break;
			}
		}
    }
}
