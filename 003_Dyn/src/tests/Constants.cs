namespace tests
{
    static class Constants
    {
        /// <summary>
        /// Tests start the solver from this absolute path and need it present on the machine that
        /// runs them.
        /// </summary>
        public const string PATH_TO_Z3 = "/mnt/private/install/z3-4.3.2.e8b04790cf20-x86-ubuntu-13.10/bin/z3";
    }
}
