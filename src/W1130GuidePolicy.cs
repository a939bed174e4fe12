namespace SchiesssportManagerW
{
    internal static class W1130GuidePolicy
    {
        /// <summary>
        /// Returns the first matching state in a fixed priority order, so a client with
        /// serverRevoked set gets ServerDeactivated even when uninitialized, failing or full.
        /// </summary>
        internal static W1130GuideState Resolve(
            bool initialized,
            bool client,
            bool deactivated,
            bool serverRevoked,
            bool integrityFailure,
            bool readFailure,
            bool full,
            bool connected)
        {
            // Local deactivation outranks every other flag, including server revocation.
            if (deactivated)
            {
                return W1130GuideState.Deactivated;
            }

            if (client && serverRevoked)
            {
                return W1130GuideState.ServerDeactivated;
            }

            // Until initialized, the failure and full flags are not consulted.
            if (!initialized)
            {
                return W1130GuideState.Checking;
            }

            if (integrityFailure || readFailure)
            {
                return W1130GuideState.LicenseProblem;
            }

            if (full)
            {
                return W1130GuideState.Full;
            }

            // Reached only when not full, so connected decides only between the two client demo
            // states.
            if (client)
            {
                return connected ? W1130GuideState.ClientDemo : W1130GuideState.ClientWaiting;
            }

            return W1130GuideState.Demo;
        }

        internal static bool CanOpenLicense(W1130GuideState state, bool client)
        {
            // Clients never may open the license, whatever the state.
            return !client && state != W1130GuideState.Checking;
        }
    }
}
