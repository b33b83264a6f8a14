/*
 * Chooses saturation or an exception for a value outside range.
 */
using System;

namespace LogicModule.ObjectModel.TypeSystem
{
    public enum OutOfRangeBehavior
    {
        Saturation,
        Exception
    }
}
