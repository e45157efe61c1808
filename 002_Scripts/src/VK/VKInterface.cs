/*
 * Error codes, an error record of code, reason and message, and the authorization states for the
 * VK integration. The codes mix negative values, small sequential values and sparse explicit
 * values, and some codes are aliases.
 */
using UnityEngine;

namespace RalteNex.VK {
    public enum VKErrorCode {
        None,
        Unknown,
        ApiError = -101,
        ApiCanceled = -102,
        ResponseParseError = -104,
        HttpRequestFailed = -105,
        /// <summary>
        /// Members without a value count up from the previous explicit one: AppIsOffline 2 makes
        /// UnknownMethod 3, and so on up to UserValidationRequired 17. StandaloneAppRequired
        /// restarts at 20.
        /// </summary>
        AppIsOffline = 2,
        UnknownMethod,
        InvalidSignature,
        AuthorizationFailure,
        TooManyRequestsPerSecond,
        InsufficientPermissions,
        InvalidRequest,
        TooManySimilarActions,
        InternalServerError,
        AppShouldBeOffline,
        ExecuteCompileFailed,
        ExecuteFailed,
        CaptchaRequired,
        AccessDenied,
        HttpsRequired,
        UserValidationRequired,
        StandaloneAppRequired = 20,
        StandaloneOrOpenApiRequired,
        MethodIsDisabled = 23,
        UserConfirmationRequired,
        ArgumentError = 100,
        InvalidClientId,
        JoinCountExceeded = 103,
        InvalidUserId = 113,
        InvalidTimestamp = 150,
        AlbumAccessDenied = 200,
        AudioAccessDenied,
        GroupAccessDenied = 203,
        AlbumOverflow = 300,
        PaymentsActionDenied = 500,
        AdPanelActionDenied = 600,
        AdPanelError = 603,
        /// <summary>
        /// These aliases share values with earlier members: NoError is 0, AuthFailed is 5 and
        /// UserIsNotFriend is 15. A switch cannot have separate cases for both names, and ToString
        /// may print either name.
        /// </summary>
        NoError = None,
        AuthFailed = AuthorizationFailure,
        UserIsNotFriend = AccessDenied
    }

    public struct VKError {
        public VKErrorCode Code;
        public string Reason;
        public string Message;
    }

    public enum VKAuthorizationState {
        VKAuthorizationUnknown,
        VKAuthorizationInitialized,
        VKAuthorizationPending,
        VKAuthorizationExternal,
        VKAuthorizationSafariInApp,
        VKAuthorizationWebview,
        VKAuthorizationAuthorized,
        VKAuthorizationError
    };

}
