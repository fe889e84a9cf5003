/*
 * Flags enum of authorization states, one distinct bit each; Undefined is 1, not 0.
 */
using System;

namespace TelnoFen.MagicCraft.Authorization
{
    [Flags()]
    public enum AuthStateType
    {
        Undefined = 1 << 0,
        Authorization = 1 << 1,
        RegisterNewAccount = 1 << 2,
    }
}
