namespace tests
{
    static class Constants
    {
        /// <summary>
        /// Tests start the solver by this name, which the machine's PATH resolves (Debian's z3).
        /// </summary>
        public const string PATH_TO_Z3 = "z3";
    }
}
