/*
 * Builds the acrocmd command line for get node_children, which lists one level of a catalog tree.
 * Options are added in a fixed order: location, credentials, tree type, projection, node id, then
 * log. Each is left out when null or empty. Location, credentials and log are quoted and escaped;
 * the other options are written bare.
 */
using System;
using System.Text.RegularExpressions;

namespace Zenbevel.CommandLine
{
    internal class GetNodeChildren : Command
    {
        public String Executor = String.Empty;
        public String Location = String.Empty;
        public String TreeType = String.Empty;
        public String Projection = String.Empty;
        public String NodeID = String.Empty;
        public String LogFile = String.Empty;
        public String UserName = String.Empty;
        public String Password = String.Empty;

        public String GetExecutorName()
        {
            return Executor;
        }

        public String GetArguments()
        {
            // For the SQL root with location V, log L and no user the result is: get node_children
            // --loc="V" --tree_type=catalog --projection=catalog::mssql --log="L"; the empty Guid
            // drops node_id.
            String arguments = String.Format("{0}","get node_children");
            arguments = AddArgumentInQuotas(arguments, "loc", Location);
            arguments = AddArgumentPairInQuotas(arguments, "credentials", UserName, Password);
            arguments = AddArgument(arguments, "tree_type", TreeType);
            arguments = AddArgument(arguments, "projection", Projection);
            arguments = AddArgument(arguments, "node_id", NodeID);
            arguments = AddArgumentInQuotas(arguments, "log", LogFile);
            return arguments;
        }

        private String AddArgument(String arguments, String argumentName, String argumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                // The value is neither quoted nor escaped; projection and node id are passed as
                // they are.
                arguments = String.Format("{0} --{1}={2}", arguments, argumentName, argumentValue);
            }
            return arguments;
        }

        private String AddArgumentInQuotas(String arguments, String argumentName, String argumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                arguments = String.Format("{0} --{1}=\"{2}\"", arguments, argumentName, ScreenQuotas(argumentValue));
            }
            return arguments;
        }

        private String AddArgumentPairInQuotas(String arguments, String argumentName, String argumentValue, String secondArgumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                // Written only when the user name is set, even if a password is given; user and
                // password are joined with a comma before escaping, so a quote in either is
                // escaped.
                arguments = String.Format("{0} --{1}=\"{2}\"", arguments, argumentName, ScreenQuotas(argumentValue + "," + secondArgumentValue));
            }
            return arguments;
        }

        private String ScreenQuotas(String theString)
        {
            // Example: x\"y (a backslash then a quote) becomes x\\\"y, because the backslashes
            // before the quote are doubled and the quote is escaped.
            return theString == null ? theString : Regex.Replace(Regex.Replace(theString, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1");
        }
    }
}
