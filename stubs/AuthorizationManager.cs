// Stand-in for the host application's sign-in, which is not part of this library: it holds
// the signed-in user's level for each key; a key it does not hold is Hidden.
using System.Collections.Generic;

namespace Velneto.RISr2.r2Common.Login
{
    public enum AuthLevelEnum { Hidden, Full }

    public static class AuthorizationManager
    {
        private static Dictionary<string, AuthLevelEnum> mLevels = new Dictionary<string, AuthLevelEnum>();

        public static AuthLevelEnum GetAuthLevelCurrentUser(string aKey)
        {
            AuthLevelEnum lLevel;
            return mLevels.TryGetValue(aKey, out lLevel) ? lLevel : AuthLevelEnum.Hidden;
        }

        public static void SetAuthLevelCurrentUser(string aKey, AuthLevelEnum aLevel)
        {
            mLevels[aKey] = aLevel;
        }
    }
}
