/*
 * Bit flags, combinable with |, that tell Windows which idle timeouts to hold off.
 */
using System;

namespace ShutdownTimer
{
    /// <summary>
    /// Flags of SetThreadExecutionState.
    /// </summary>
    [Flags]
    internal enum ExecutionState : uint
    {
        SystemRequired = 0x00000001,
        DisplayRequired = 0x00000002,
        AwayModeRequired = 0x00000040,
        /// <summary>
        /// With Continuous set, the other flags stay in force until another call changes them.
        /// </summary>
        Continuous = 0x80000000
    }
}
