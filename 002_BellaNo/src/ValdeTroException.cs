using System;

namespace BellaNo
{
    /// <summary>
    ///     General exception with sdk operations
    /// </summary>
    public class ValdeTroException : Exception
    {
    }

    /// <summary>
    ///     Launcher can not be reached: internet issues, server is down
    /// </summary>
    public class LauncherIsOfflineException : Exception
    {
        /// <summary>
        /// CheckResult matches native return values against these Code constants, so each must stay
        /// distinct and negative.
        /// </summary>
        public const long Code = -500;
    }

    /// <summary>
    ///     Not initialized or already shutdown
    /// </summary>
    public class NotInitializedException : Exception
    {
        /// <summary>
        /// Thrown when a call is made before Init succeeds or after Shutdown.
        /// </summary>
        public const long Code = -300;
    }

    /// <summary>
    ///     Internal error
    /// </summary>
    public class InternalErrorException : Exception
    {
        public const long Code = -100;
    }


    /// <summary>
    ///     Some arguments were not valid for a call
    /// </summary>
    public class InvalidArgumentsException : Exception
    {
        public const long Code = -200;
    }

    /// <summary>
    ///     License is not valid
    /// </summary>
    public class LicenseIssuesException : Exception
    {
        public const long Code = -400;
    }

    /// <summary>
    ///     Game session already exists
    /// </summary>
    public class GameSessionAlreadyExistsException : Exception
    {
        /// <summary>
        /// Returned by BeginGameSession when a session is already open.
        /// </summary>
        public const long Code = -600;
    }
}
