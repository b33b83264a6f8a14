/*
 * Turns an integer status input into a moving flag and a reported position. When a new status
 * arrives, only its low byte selects a case. End-of-travel codes report 0 or 100, position-reached
 * copies the Position input, moving codes set the flag, and key lock/unlock codes change nothing.
 * Startup zeros the ports and then runs the base startup.
 */
using LogicModule.ObjectModel;
using LogicModule.ObjectModel.TypeSystem;
using LogicModule.Nodes.Helpers;


namespace LogicModule.Nodes
{
  public class Torredex : LocalizablePrefixLogicNodeBase
  {
    #region Constructors
    public Torredex(INodeContext context)
        : base(context, "")
    {
      // All four ports are created here from the type service, so they already exist when Startup
      // and Execute read them.
      var typeService = context.GetService<ITypeService>();
      State4Byte =  typeService.CreateInt("INTEGER", "State4Byte");
      Position =  typeService.CreateValueObject("ANY", "Position");
      PositionRM =  typeService.CreateValueObject("ANY", "PositionRM");
      Moving =  typeService.CreateBool("BOOL", "Moving");

    }

    private readonly System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(typeof (Torredex).FullName, typeof (Torredex).Assembly);
    #endregion Constructors

    #region Inputs
    [Input]
    public IValueObject Position { get; set; }

    [Input]
    public IntValueObject State4Byte { get; set; }

    #endregion Inputs

    #region Outputs
    [Output]
    public IValueObject PositionRM { get; set; }

    [Output]
    public BoolValueObject Moving { get; set; }

    #endregion Outputs

    #region NodeExecution
    // You can add code inside or replace any of the blocks below.

    // Mandatory methods that child classes must implement.
    public override void Execute()
    {
        // HasValue keeps an unset status from being read. WasSet limits work to runs where the
        // status input was written, so later runs do not apply the same status again.
        if (State4Byte.HasValue && State4Byte.WasSet)
        {
            // Only the lowest byte is compared. For example, 277 & 255 = 21, which matches
            // FinalUp. A low byte not listed here, such as 15 or 23, leaves both outputs
            // unchanged.
            switch (State4Byte.Value & 255)
            {
                case (int)Torredex_State._RolladenAntrieb_Status_KeyLock:
                case (int)Torredex_State._RolladenAntrieb_Status_KeyUnlock:
                    break;
                case (int)Torredex_State._RolladenAntrieb_Status_FinalDown:
                    Moving.Value = false;
                    // Fully down reports 0, the Down value. FinalUp below reports 100.
                    PositionRM.Value =  (int)Direction.Down;
                    break;
                case (int)Torredex_State._RolladenAntrieb_Status_PositionReached:
                    Moving.Value = false;
                    // This echoes whatever Position holds at this moment, so Position must be set
                    // before this status arrives.
                    PositionRM.Value =  Position.Value;
                    break;
                case (int)Torredex_State._RolladenAntrieb_Status_FinalUp:
                    Moving.Value = false;
                    PositionRM.Value =  (int)Direction.Up;
                    break;
                case (int)Torredex_State._RolladenAntrieb_Status_MovingDown:
                case (int)Torredex_State._RolladenAntrieb_Status_MovingUp:
                case (int)Torredex_State._RolladenAntrieb_Status_MovingDownToPosition:
                case (int)Torredex_State._RolladenAntrieb_Status_MovingUpToPosition:
                    // PositionRM is left as it was while moving.
                    Moving.Value = true;
                    break;
            }
        }
    }

    // Optional methods that child classes can override.
    public override void Startup()
    {
      State4Byte.Value = 0;
      Position.Value = 0;
      // Only the outputs are null-checked. The inputs above are written without a check.
      if (Moving != null) Moving.Value = false;
      if (PositionRM != null) PositionRM.Value = 0;
      base.Startup();
    }

    #endregion NodeExecution

    #region Nested Types

    /// <summary>
    /// These values are matched against the masked status byte, so changing them changes which
    /// codes are recognised.
    /// </summary>
    private enum Torredex_State
    {
      _RolladenAntrieb_Status_FinalDown = 16,
      _RolladenAntrieb_Status_KeyLock = 17,
      _RolladenAntrieb_Status_KeyUnlock = 18,
      _RolladenAntrieb_Status_MovingDown = 19,
      _RolladenAntrieb_Status_PositionReached = 20,
      _RolladenAntrieb_Status_FinalUp = 21,
      _RolladenAntrieb_Status_MovingUp = 22,
      _RolladenAntrieb_Status_MovingDownToPosition = 28,
      _RolladenAntrieb_Status_MovingUpToPosition = 30
    }

    private enum Direction
    {
      Down = 0,
      Up = 100
    }

    #endregion Nested Types
  }
}
