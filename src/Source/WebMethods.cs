/*
 * Exposes two permission-gated JSON actions. Each looks up a user by Id and, when one is found,
 * sends a ban or kick console command for that user's session through the app.
 */
using System.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    public class WebMethods : WebMethodsBase
    {
        public enum InGameActionsPermissions
        {
            BanPlayer,
            KickPlayer,
        }

        private readonly SevenDaysApp app;
        
        public WebMethods(SevenDaysApp app)
        {
            this.app = app;
        }

        [JSONMethod]
        [UserAction("Ban player")]
        [RequiresPermissions(InGameActionsPermissions.BanPlayer)]
        public void BanUserByID(string ID)
        {
            // Takes the first user whose Id equals ID exactly; an unknown Id returns silently, so
            // the caller gets no error.
            var user = app.Users.Where(u => u.Id == ID).FirstOrDefault();

            if (user == null)
            {
                return;
            }

            // The command targets SessionID, not the Id that was matched.
            app.WriteLine($"ban add {user.SessionID} 100 years");
        }

        [JSONMethod]
        [UserAction("Kick player")]
        [RequiresPermissions(InGameActionsPermissions.KickPlayer)]
        public void KickUserByID(string ID)
        {
            var user = app.Users.Where(u => u.Id == ID).FirstOrDefault();

            if (user == null)
            {
                return;
            }

            app.WriteLine($"kick {user.SessionID}");
        }
    }
}
