/*
 * Flags enum tagging authorization UI blocks with one bit each; the Is* members are masks, so a
 * test such as (type & IsInput) != 0 checks group membership.
 */
using System;

namespace TelnoFen.MagicCraft.Authorization
{
    [Flags()]
    public enum AuthBlockType
    {
        Undefined = 1 << 0,
        NickField = 1 << 1,
        LoginField = 1 << 2,
        NewPasswordField = 1 << 3,
        NewPasswordRepeatField = 1 << 4,
        CodeField = 1 << 12,
        PasswordField = 1 << 14,

        /// <summary>
        /// Bit values here are not in declaration order, so pick new bits by value, not position.
        /// </summary>
        RemeberToggle = 1 << 16,
        AgreeToggle = 1 << 5,
        IsToggle = AgreeToggle | RemeberToggle,

        SubmitButton = 1 << 6,
        TermsButton = 1 << 7,
        PolicyButton = 1 << 8,
        ResetPasswordHelp = 1 << 9,
        BackButton = 1 << 10,
        ForwardButton = 1 << 11,
        Forgot = 1 << 15,
        NewAccount = 1 << 17,
        LogOut = 1 << 18,

        Info = 1 << 13,
        /// <summary>
        /// Holds only these five bits; ForwardButton, Forgot and LogOut fall outside it.
        /// </summary>
        IsButton = SubmitButton | TermsButton | PolicyButton | BackButton | NewAccount,
        IsInput = NickField | LoginField | NewPasswordField | NewPasswordRepeatField | PasswordField | CodeField,
        IsInfo = ResetPasswordHelp | Info
    }
}
