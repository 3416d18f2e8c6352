using System;
using System.Collections.Generic;

namespace Zenbevel.CommandLine.Parser {

    public class CommandLineParser : ConsoleInputConsumer {

        private List<CommandLineCommand> Commands;

        private CommandLineCommand NotFoundCommandCommand;
        private CommandLineCommand AutoCommand;


        public CommandLineParser() {
            this.Commands = new List<CommandLineCommand>();

        }

        /// <summary>
        /// Adds command to the parser
        /// </summary>
        /// <param name="command">user-defined command</param>
        public void AppendCommand(CommandLineCommand command) {
            this.Commands.Add(command);
        }


        /// <summary>
        /// Sets the command that handles the case, when there was not found
        /// command with the input name
        /// </summary>
        /// <param name="command">user-defined command</param>
        public void SetNotFoundCommandCommand(CommandLineCommand command) {
            this.NotFoundCommandCommand = command;
        }


        /// <summary>
        /// Sets the command that handles any arguments, after the 
        /// internal parser finished it's work (dealing with the prefix, suffix 
        /// and the rest of command name).
        /// </summary>
        /// <param name="command">user-defined command</param>
        public void SetAutoCommand(CommandLineCommand command) {
            this.AutoCommand = command;
        }

        /// <summary>
        /// Returns a copy of the registered commands, with the not-found and auto commands appended
        /// last when set.
        /// </summary>
        public IEnumerable<CommandLineCommand> GetCommands() {
            List<CommandLineCommand> commands = new List<CommandLineCommand>(this.Commands);

            if (this.NotFoundCommandCommand != null) {
                commands.Add(this.NotFoundCommandCommand);
            }

            if (this.AutoCommand != null) {
                commands.Add(this.AutoCommand);
            }
            return commands;
        }

        /*
         * In fact, this is the original ARGV array of shell
         */
        public void Process(List<string> originArgs) {
            List<string> args = new List<string>();
            // Arguments are trimmed into a new list, so the caller's list is never changed.
            originArgs.ForEach(s => { args.Add(s.Trim()); });

            CommandLineCommand targetCommand = this.FindCommand(args);

            if (targetCommand != null) {
                // A matched command receives the arguments without its own identifier; the
                // not-found command gets them all, including the first word.
                args.RemoveAt(0);
                this.ExecuteExceptionSafety(targetCommand, args);
            } else if (this.NotFoundCommandCommand != null) {
                this.ExecuteExceptionSafety(this.NotFoundCommandCommand, args);
            }

            // The auto command runs after any other command, whether or not one matched, and sees
            // the list left by that step.
            if (this.AutoCommand != null) {
                this.ExecuteExceptionSafety(this.AutoCommand, args);
            }

        }

        private CommandLineCommand FindCommand(List<string> args) {
            // An empty argument list never matches a command, so only the not-found and auto
            // commands can run.
            if (args.Count > 0) {
                // Commands are checked in the order they were appended, and the first one that
                // accepts the identifier wins.
                foreach (var c in this.Commands) {
                    if (c.IsYourIdentifier(args[0])) {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Exceptions from a command are printed and swallowed, so one failing command never ends
        /// the input loop.
        /// </summary>
        private void ExecuteExceptionSafety(CommandLineCommand command, List<string> args) {
            try {
                command.Execute(args);
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }


    public interface CommandLineCommand {
        /*
         * This function is to determine whether the command is what the command we 
         * wish to it to be. (As shown in the name, we are asking, whether the given "ID" is
         * an identifier of the command).
         */
        bool IsYourIdentifier(string id);

        /*
         * Function, which will be executed by the command line parser
         */
        void Execute(List<string> args);

        string Description();
    }
}
