/*
 * Parses an expression string into a Symbol, prints what Eval returns, then waits for a keypress
 * before exiting.
 */
using System;
using ObroLio.SymbolicMath;     // A²CM's namespace

namespace MainProgram
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Symbol test = Symbol.Parse("_e^x - exp(x)");
            Console.WriteLine(test.Eval());
            Console.WriteLine("\nPress any key to continue...");
            // Blocks until a key is pressed, so the printed output stays visible.
            Console.ReadKey();
        }
    }
}
