namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Outcome of a gateway login attempt. Ok is the zero value, so a default LoginStatus reads as
    /// success; check it is set explicitly.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>Login succeeded.</summary>
        Ok,

        /// <summary>A one-time MFA code is required.</summary>
        MfaRequired,

        /// <summary>The account is not yet enrolled in MFA.</summary>
        EnrollmentRequired,

        /// <summary>The credentials were rejected.</summary>
        InvalidCredentials,

        /// <summary>The password has expired.</summary>
        PasswordExpired,

        /// <summary>The MFA code was incorrect.</summary>
        MfaFailed,

        /// <summary>The MFA challenge has expired.</summary>
        ChallengeExpired,

        /// <summary>The account is locked.</summary>
        LockedOut,

        /// <summary>The request was invalid.</summary>
        InvalidRequest,

        /// <summary>The server could not be reached.</summary>
        NetworkError,

        /// <summary>An unrecognised result was returned.</summary>
        Unrecognised
    }
}
