namespace Welralin.Fnd.Base
{
    /// <summary>The outcome of the last check-in ("Complete" once it went through).</summary>
    public static class CheckInComplete
    {
        public static string Complete { get; set; } = string.Empty;
    }
}

namespace Welralin.Fnd.Base.Enums
{
    /// <summary>What follows a check-in: nothing more, keeping the document checked out, or releasing it.</summary>
    public enum WelralinDocOperation { CheckIn, CheckInAndContinue, CheckInAndRelease }
}
