/*
 * A pause/resume analytic fixed to the Resume application event type, carrying the given reason.
 */
namespace Raltero.Api
{
    public class ResumeAnalytic : PauseResumeAnalytic
    {
        public ResumeAnalytic(PauseResumeReason reason)
            : base(ApplicationEventTypes.Resume, reason)
        {
        }
    }
}
