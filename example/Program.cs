/*
 * Runs ActionRunner on the command line, logging to the console, returning its exit status.
 */
namespace RentaRel.TeamFoundation.SourceControl.Example
{
    using System;

    public static class Program
    {
        public static int Main(string[] args)
        {
            return ActionRunner.Run(args, Console.Out);
        }
    }
}
