using System;
using System.Collections.Generic;


namespace Zenbevel.CommandLine.Parser {

    public class ConsoleInputHandler {

        bool StopHandling;


        public void ForwardInputTo(ConsoleInputConsumer client) {
            // Stop only sets a flag, so the loop ends after the current line has been read and
            // processed.
            while (!this.StopHandling) {
                string commandLineString = Console.ReadLine();
                if (commandLineString == null) break; // end of input
                List<string> args = this.Split(commandLineString);
                client.Process(args);
            }
        }

        public void Stop() {
            this.StopHandling = true;
        }

        private List<string> Split(string commandLineString) {
            string[] splitted = CommandStringSplitter.Split(commandLineString);
            return new List<string>(splitted);
        }

        private void DisplaySplitResult(string commandLineString, string[] splitted) {
            Console.Write("ConsoleInputHandler say: You input: '{0}' split to args:", commandLineString);
            foreach (string splt in splitted) {
                Console.Write(" '{0}'", string.IsNullOrEmpty(splt) ? "<>" : splt);
            }
            Console.WriteLine();
        }
    }


    public class CommandStringSplitter {

        private CommandStringSplitter() {
        }

        /// <summary>
        /// Splits the specified command string by spaces and doesn't cut quotes "", \, \\
        /// </summary>
        /// <param name="str">expected command string</param>
        /// <returns></returns>
        public static string[] Split(string str) {
            // Null or empty input gives an empty array, so the consumer receives an empty list.
            if (str == null || str.Length <= 0) {
                return new string[0] { };
            }

            str = str.Trim();
            // A trimmed line with no inner space is returned whole as a single argument, quotes
            // included.
            int endLastArgIndex = str.IndexOf(" ");
            if (endLastArgIndex == -1) { //there is only 1 argument;
                return new string[]{str};
            }

            int strLength = str.Length;

            List<string> argsList = new List<string>();

            while (strLength > 0) {
                if (str[0] == '"') {
                    // The closing quote is searched from index 1 so the opening quote at index 0
                    // is never matched as its own end.
                    int lastQuote = str.IndexOf("\"", 1, str.Length - 1);
                    // A quote preceded by a backslash is part of the token, so the search moves on
                    // to the next quote of the same kind.
                    while (lastQuote > 0 && str[lastQuote - 1] == '\\') { //for the inside quote "a \" b", we must take "a \" b" as a token
                        lastQuote = str.IndexOf("\"", lastQuote + 1, str.Length - lastQuote - 1);
                        continue;
                    }
                    if (lastQuote == -1) lastQuote = str.Length - 1; // unclosed quote: the rest of the line is the token
                    endLastArgIndex = lastQuote + 1;
                }
                if (str[0] == '\'') {
                    int lastQuote = str.IndexOf("'", 1, str.Length - 1);
                    while (lastQuote > 0 && str[lastQuote - 1] == '\\') { //for the inside quote "a \" b", we must take "a \" b" as a token
                        lastQuote = str.IndexOf("'", lastQuote + 1, str.Length - lastQuote - 1);
                        continue;

                    }
                    if (lastQuote == -1) lastQuote = str.Length - 1;
                    endLastArgIndex = lastQuote + 1;
                }


                // Without a leading quote this cuts at the first space; with one it cuts just past
                // the matching closing quote.
                string arg = str.Substring(0, endLastArgIndex);

                int leftLen = strLength - endLastArgIndex;
                str = str.Substring(endLastArgIndex, leftLen).Trim();

                // Only double quotes are trimmed from the token ends; single-quoted tokens keep
                // their quotes.
                argsList.Add(arg.Trim(new char[] { '"' }));

                strLength = str.Length;
                endLastArgIndex = str.IndexOf(" ");

                //I don't have to care to much about quotes, cos it accepted by the shell and will be put into the *str*
                if (endLastArgIndex == -1) {
                    string lastArg = str.Trim(new char[] { '"', ' ' });
                    if (lastArg.Length > 0) {
                        argsList.Add(lastArg);
                    }
                    break;
                }
            }
            return argsList.ToArray();
        }
    }
}
