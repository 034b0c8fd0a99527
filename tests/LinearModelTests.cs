/*
 * Writes a weights file and a data file to temporary paths, then checks numeric and symbolic
 * evaluation and that the modeler maps data columns by name.
 */
using System;
using System.IO;
using ObroLio.ModelOptimization;
using ObroLio.SymbolicMath;

namespace Tests
{
    public class LinearModelTests : IDisposable
    {
        private readonly string _weights = Path.GetTempFileName();
        private readonly string _data = Path.GetTempFileName();
        private static readonly string[] Names = { "const", "temp", "press" };

        public LinearModelTests()
        {
            // Each line gives a name, a weight and two further numbers. The CRLF ending and the
            // blank line must be tolerated, and targetvar names the output rather than an input.
            File.WriteAllText(_weights, "const,0.5,0,1\r\ntemp,2,10,2\n\npress,-1,100,5\ntargetvar,yield,50,4\n");
            // The comment line is skipped, and the header order differs from the model's, with an
            // unknown column "other" that is left out.
            File.WriteAllText(_data, "# a comment\npress,other,temp\n95,7,12\n100,3,10\n");
        }

        public void Dispose()
        {
            File.Delete(_weights);
            File.Delete(_data);
        }

        [Fact]
        public void ModelFromFileEvaluatesAndSubstitutes()
        {
            LinearModel model = LinearModel.FromFile(_weights);
            Assert.Equal(Names, model.VariableNames);
            Matrix row = Check.Of(new double[,] { { 1, 12, 95 } });
            // 64 matches 50 + 4·(0.5·1 + 2·(12−10)/2 − 1·(95−100)/5), each input shifted and
            // scaled by its two numbers.
            Assert.Equal(64, model.Evaluate(row, false)[0], 9);
            Assert.Equal(64, model.Substitute((SymbolicMatrix)row, false)[0].Eval(), 9);
            Assert.Equal(0.5 * 3 + 2 * 5 - 7, model.Function.Eval(Names, new double[] { 3, 5, 7 }), 9);
        }

        [Fact]
        public void ModelerReadsTheDataAndEvaluatesTheMappedSample()
        {
            LinearModeler modeler = new LinearModeler(_weights, _data, new Mapper());
            Check.Close(new double[] { 1, 12, 95, 1, 10, 100 }, modeler.X);
            Check.Close(new double[] { 64, 52 }, modeler.Y);
            // Mapping temp to 14 raises the temp term from 2 to 4, so 64 becomes 72.
            Assert.Equal(72, modeler.EvaluateCurrent(0), 9);
            Assert.Equal(72, modeler.GetCurrent(0, true).Eval(new[] { "t" }, new double[] { 14 }), 9);
        }
    }
}
