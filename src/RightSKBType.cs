/*
 * Lists RightSKBType choices, implicitly numbered from zero in declaration order, so reordering
 * members changes their values.
 */
namespace BelneVel.HMI {
    internal enum RightSKBType {
        Nothing,
        JoggingDisabled,
        JoggingEnabled,
        MoveStatKeys,
        ParamKeys,
        JoggingEnabledKeys,
        ParamKeysOnlineOpt
    }
}
