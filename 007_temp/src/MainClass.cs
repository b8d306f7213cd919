using System;

using cyvibex.console;

namespace temp
{
    class MainClass
    {
        const string PATH_Z3 = "";

        public MainClass()
        {
        }

        public static void Main(string[] args)
        {
            RunConsole(@"--VERIFY /mnt/private/work/uni/PhD/thesis_sample.mine5/sorting-without-LA.dyn" + "\n\r");
        }

        public static void RunConsole(string args)
        {
            Console.ResetColor();

            // Splitting on both '\r' and '\n' with empty entries removed turns "--VERIFY path\n\r"
            // into exactly two arguments, with no blank ones.
            Program.State state = Program.ParseArguments(args.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            // Set after parsing, so this solver path replaces whatever the parsed arguments gave.
            state.Z3 = @"/mnt/private/install/z3-4.3.2.e8b04790cf20-x86-ubuntu-13.10/bin/z3";
            Program.Run(state);
        }
    }
}
