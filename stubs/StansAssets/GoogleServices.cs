// Stands in for Stan's Assets' Google Play services helpers (SA.Android.GMS.Common, SA.Android.GMS.Auth).
// Instead: Play services count as available, and revoking access signs the local player out of the
// UM_GameService sign-in stand-in, answering on the next frame.
using System;
using SA.CrossPlatform.GameServices;
using SA.Foundation;
using SA.Foundation.Templates;

namespace SA.Android.GMS.Common
{
    public static class AN_GoogleApiAvailability
    {
        // 0 means available.
        public static int IsGooglePlayServicesAvailable() { return 0; }

        public static void MakeGooglePlayServicesAvailable(Action<SA_Result> callback)
        {
            SA_Later.NextFrame(() => callback(new SA_Result()));
        }
    }
}

namespace SA.Android.GMS.Auth
{
    public class AN_GoogleSignInOptions
    {
        private static readonly AN_GoogleSignInOptions defaultGamesSignIn = new AN_GoogleSignInOptions();

        public static AN_GoogleSignInOptions DEFAULT_GAMES_SIGN_IN { get { return defaultGamesSignIn; } }

        public class Builder
        {
            private readonly AN_GoogleSignInOptions options;

            public Builder(AN_GoogleSignInOptions options) { this.options = options; }

            public AN_GoogleSignInOptions Build() { return options; }
        }
    }

    public class AN_GoogleSignInClient
    {
        public void RevokeAccess(Action callback)
        {
            SA_Later.NextFrame(() =>
            {
                UM_GameService.SignInClient.SignOutNow();
                if (callback != null) callback();
            });
        }
    }

    public static class AN_GoogleSignIn
    {
        public static AN_GoogleSignInClient GetClient(AN_GoogleSignInOptions options) { return new AN_GoogleSignInClient(); }
    }
}
