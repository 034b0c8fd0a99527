/*
 * Creates, loads and solves Solver Foundation models through a caller-supplied SolverContext,
 * which holds the model as shared state. The loaders read MPS or OML text, either embedded as a
 * string or from a file path, call context.LoadModel, and then return context.CurrentModel. The
 * solve methods are instance methods that pass a directive to context.Solve, choosing simplex,
 * interior-point or mixed-integer solving. Each solve runs on whatever model the context currently
 * holds, so a model must be created or loaded into that same context first.
 */
using System;
using System.IO;
using Microsoft.SolverFoundation.Services;

namespace ModelSolver
{
    public class SampleModel
    {
        /// <summary>
        /// Returns the model that the context itself creates, so the new model is tied to this
        /// context and can later be solved through it.
        /// </summary>
        public static Model CreateModel(SolverContext context)
        {
            return context.CreateModel();
        }
        /// <summary>
        /// This is a simple method for loading an MPS-formatted protion
        /// of a model from a character string embedded in a C# file.
        /// </summary>
        /// <param name="context">Solver context in which to load this model.</param>
        /// <returns>The loaded model.</returns>
        public static Model LoadModelFromMps(SolverContext context)
        {
            // This string represents an MPS file to be used directly in this C# file.
            String strMps =
                @"NAME          AFIRO                                                  " +
                "\r\nROWS\r\n E  R09     \r\n E  R10     \r\n L  X05     \r\n L  X21     \r\n E  R12     \r\n E  R13     \r\n L  X17     " +
                "\r\n L  X18     \r\n L  X19     \r\n L  X20     \r\n E  R19     \r\n E  R20     \r\n L  X27     \r\n L  X44     \r\n E  R22     " +
                "\r\n E  R23     \r\n L  X40     \r\n L  X41     \r\n L  X42     \r\n L  X43     \r\n L  X45     \r\n L  X46     \r\n L  X47     \r\n L  X48     " +
                "\r\n L  X49     \r\n L  X50     \r\n L  X51     \r\n N  COST    \r\nCOLUMNS\r\n    X01       X48               .301   R09                -1.   " +
                "\r\n    X01       R10              -1.06   X05                 1.   \r\n    X02       X21                -1.   R09                 1.   " +
                "\r\n    X02       COST               -.4   \r\n    X03       X46                -1.   R09                 1.   " +
                "\r\n    X04       X50                 1.   R10                 1.   \r\n    X06       X49               .301   R12                -1.   " +
                "\r\n    X06       R13              -1.06   X17                 1.   \r\n    X07       X49               .313   R12                -1.   " +
                "\r\n    X07       R13              -1.06   X18                 1.   " +
                "\r\n    X08       X49               .313   R12                -1.   \r\n    X08       R13               -.96   X19                 1.   " +
                "\r\n    X09       X49               .326   R12                -1.   " +
                "\r\n    X09       R13               -.86   X20                 1.   \r\n    X10       X45              2.364   X17                -1.   " +
                "\r\n    X11       X45              2.386   X18                -1.   " +
                "\r\n    X12       X45              2.408   X19                -1.   " +
                "\r\n    X13       X45              2.429   X20                -1.   \r\n    X14       X21                1.4   R12                 1.   " +
                "\r\n    X14       COST              -.32   \r\n    X15       X47                -1.   R12                 1.   " +
                "\r\n    X16       X51                 1.   R13                 1.   " +
                "\r\n    X22       X46               .109   R19                -1.   \r\n    X22       R20               -.43   X27                 1.   " +
                "\r\n    X23       X44                -1.   R19                 1.   \r\n    X23       COST               -.6   " +
                "\r\n    X24       X48                -1.   R19                 1.   \r\n    X25       X45                -1.   R19                 1.   " +
                "\r\n    X26       X50                 1.   R20                 1.   \r\n    X28       X47               .109   R22               -.43   " +
                "\r\n    X28       R23                 1.   X40                 1.   \r\n    X29       X47               .108   R22               -.43   " +
                "\r\n    X29       R23                 1.   X41                 1.   " +
                "\r\n    X30       X47               .108   R22               -.39   \r\n    X30       R23                 1.   X42                 1.   \r\n    X31       X47               .107   R22               -.37   \r\n    X31       R23                 1.   X43                 1.   " +
                "\r\n    X32       X45              2.191   X40                -1.   " +
                "\r\n    X33       X45              2.219   X41                -1.   " +
                "\r\n    X34       X45              2.249   X42                -1.   " +
                "\r\n    X35       X45              2.279   X43                -1.   \r\n    X36       X44                1.4   R23                -1.   " +
                "\r\n    X36       COST              -.48   " +
                "\r\n    X37       X49                -1.   R23                 1.   \r\n    X38       X51                 1.   R22                 1.   " +
                "\r\n    X39       R23                 1.   COST               10.   \r\nRHS\r\n    B         X50               310.   X51               300.   " +
                "\r\n    B         X05                80.   X17                80.   \r\n    B         X27               500.   R23                44.   " +
                "\r\n    B         X40               500.   \r\nENDATA\r\n";

            // StringReader exposes the embedded text as a TextReader, which lets LoadModel parse
            // it as if it came from a file; the using block disposes the reader once loading is
            // done.
            using (StringReader sr = new StringReader(strMps))
            {

                // FreeMPS reads fields separated by whitespace rather than by fixed columns. In
                // the embedded text, E rows are equalities, L rows are less-or-equal limits, the N
                // row COST is the objective, and the RHS section sets the bounds, for example 310
                // on X50.
                context.LoadModel(FileFormat.FreeMPS, sr);
            }

            // The loaded model is read back from CurrentModel instead of from the LoadModel call,
            // so the result is whatever model the context holds after parsing.
            return context.CurrentModel;

        }

        /// <summary>
        /// The StreamReader(string) constructor treats its argument as a file path, so strMps must
        /// name an MPS file on disk, not contain MPS text. A path that is missing or unreadable
        /// makes the constructor throw before LoadModel runs.
        /// </summary>
        public static Model LoadModelFromMps(SolverContext context, string strMps)
        {
            using (StreamReader sr = new StreamReader(strMps))
            {
                context.LoadModel(FileFormat.FreeMPS, sr);
            }

            return context.CurrentModel;
        }
        /// <summary>
        /// This is a simple method for loading an OML-formatted model from C# string.
        /// </summary>
        /// <param name="context">Solver context in which to load this model.</param>
        /// <returns>The loaded model.</returns>
        public static Model LoadModelFromOml(SolverContext context)
        {
            // This string represents the text of a model in OML, to be used directly
            // in this C# file.

            String strOml =
@"
Model[
  Decisions[
    Reals[0, Infinity],
    SA, VZ
  ],
  Goals[
    Minimize[ Goal0 -> 20 * SA + 15 * VZ ]
  ],
  Constraints[
    Row0 -> .3 * SA + .4 * VZ >= 2000,
    Row1 -> .4 * SA + .2 * VZ >= 1500,
    Row2 -> .2 * SA + .3 * VZ >= 500,
    Row3 -> SA <= 9000,
    Row4 -> VZ <= 6000,
    Row5 -> SA >= 0,
    Row6 -> VZ >= 0
  ]
]
";
            // The OML text declares two non-negative real decisions and minimizes 20*SA + 15*VZ
            // under seven rows. Row5 and Row6 repeat the zero lower bound already given by
            // Reals[0, Infinity].
            using (StringReader sr = new StringReader(strOml))
            {

                // FileFormat.OML tells LoadModel to parse the reader's content as OML rather than
                // MPS. As with the MPS loader, the reader is disposed right after parsing.
                context.LoadModel(FileFormat.OML, sr);
            }

            return context.CurrentModel;

        }

        /// <summary>
        /// As in the MPS overload, strOml is passed to StreamReader as a file path, so it must name
        /// an OML file and not hold model text.
        /// </summary>
        public static Model LoadModelFromOml(SolverContext context, string strOml)
        {
            using (StreamReader sr = new StreamReader(strOml))
            {
                context.LoadModel(FileFormat.OML, sr);
            }

            return context.CurrentModel;
        }


        /// <summary>
        /// SimplexDirective asks Solve to use a simplex solver on the context's current model. The
        /// returned Solution describes the result of that solve.
        /// </summary>
        public Solution SolveLP(SolverContext context)
        {

            return context.Solve(new SimplexDirective());

        }

        /// <summary>
        /// InteriorPointMethodDirective selects an interior-point solver for the context's current
        /// model instead of simplex.
        /// </summary>
        public Solution SolveQP(SolverContext context)
        {

            return context.Solve(new InteriorPointMethodDirective());

        }


        /// <summary>
        /// MixedIntegerProgrammingDirective selects mixed-integer solving. It acts on the same
        /// shared model as the other solve methods, so the loader used beforehand decides what is
        /// solved.
        /// </summary>
        public Solution SolveMIP(SolverContext context)
        {

            return context.Solve(new MixedIntegerProgrammingDirective());

        }
    }
}
