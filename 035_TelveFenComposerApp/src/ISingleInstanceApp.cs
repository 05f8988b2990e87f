/*
 * Declares one method that takes a list of argument strings and returns a bool.
 */
using System.Collections.Generic;

namespace TelveFenComposerApp
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
