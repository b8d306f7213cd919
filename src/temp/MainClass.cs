using System;

using cyvibex.console;

namespace temp
{
    class MainClass
    {
        const string PATH_Z3 = "z3";

        public MainClass()
        {
        }

        public static void Main(string[] args)
        {
            RunConsole(@"--VERIFY src/tests/samples/case-studies/account.dyn" + "\n\r");
        }

        public static void RunConsole(string args)
        {
            Console.ResetColor();

            // Splitting on spaces, '\r' and '\n' with empty entries removed turns "--VERIFY path\n\r"
            // into exactly two arguments, with no blank ones.
            Program.State state = Program.ParseArguments(args.Split(" \r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            // Set after parsing, so this solver path replaces whatever the parsed arguments gave.
            state.Z3 = PATH_Z3;
            Program.Run(state);
        }
    }
}
