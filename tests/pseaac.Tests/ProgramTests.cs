using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace pseaac.Tests
{
    // Runs the built pseaac.dll as a process, since -h, -q and every error path end the process.
    // Expected values are the formulas of pseAACBuilder worked out for src/aaindex.txt, where
    // each attribute is a z-score over its 20 residues: H1 A 0.63625 C 0.29760 D -0.92359,
    // H2 A -0.15188 C -0.41833 D 1.71329, M A -1.59194 C -0.52954 D -0.13114.
    public class ProgramTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory("pseaac").FullName;

        private string TempFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Regional settings for the next runs; fr-FR has a decimal comma.
        private string culture = "C";

        private (string Out, string Err) Run(string stdin, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.Environment["LC_ALL"] = culture;
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "pseaac.dll"));
            foreach (string a in args)
                psi.ArgumentList.Add(a);
            using Process p = Process.Start(psi);
            p.StandardInput.Write(stdin);
            p.StandardInput.Close();
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (output, err.Result);
        }

        [Fact]
        public void HelpPrintsUsageAndOptions()
        {
            string help = Run("", "-h").Out;
            Assert.StartsWith("Usage: pseaac", help);
            Assert.Contains("-pcsel FILE", help);
        }

        [Fact]
        public void QueryListsAttributesWithDescriptions()
        {
            string[] lines = Run("", "-q").Out.TrimEnd().Split('\n');
            Assert.Equal(new[] { "H1", "H2", "M" }, Array.ConvertAll(lines, l => l.Split('\t')[0]));
            Assert.Equal("Side-chain mass (Chou, 2001)", lines[2].Split('\t')[1]);
        }

        [Fact]
        public void AacFromStandardInputWritesSvmRowsWithNoBlankLine()
        {
            var r = Run(">a|1\nACDE\n>b|2\nKLXMN\n", "-aac");
            // X is no residue, so b's composition is over its four known residues.
            Assert.Equal("1 1:25.000 2:25.000 3:25.000 4:25.000 # a\n"
                + "2 9:25.000 10:25.000 11:25.000 12:25.000 # b\n", r.Out);
            Assert.Contains("2/2", r.Err);
        }

        [Fact]
        public void DipFromInputFileCountsAdjacentPairs()
        {
            string fa = TempFile("in.fa", ">a|0\nAC\nA\n>b|0\nGG\n");
            // AC is row A column C (index 1), CA is row C column A (index 20), GG is 5*20+5.
            Assert.Equal("0 2:50.000 21:50.000 # a\n0 106:100.000 # b\n", Run("", "-dip", "-i", fa).Out);
        }

        [Fact]
        public void ClassicPseWeightedAndNormalised()
        {
            // ACD, lambda 2: theta1 = mean of the AC and CD pair terms = 1.25137, theta2 = the AD
            // term = 2.68196; each value is divided by 1 + 0.5 * (theta1 + theta2) = 2.96666.
            string row = Run(">a|1\nACD\n", "-aac", "-pse", "0", "-l", "2", "-w", "0.5", "-outfmt", "tab").Out;
            Assert.Equal("a\t1\t11.236\t11.236\t11.236\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000"
                + "\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t0.000\t21.090\t45.202\n", row);
        }

        [Fact]
        public void AmphiphilicPseGivesOneValuePerLagAndAttribute()
        {
            // Lag 1: H1 A*C, H2 A*C; lag 2 is longer than the sequence, so both terms are 0.
            string row = Run(">a|1\nAC\n", "-pse", "1", "-l", "2", "-outfmt", "tab").Out;
            Assert.Equal("a\t1\t18.935\t6.354\t0.000\t0.000\n", row);
        }

        [Fact]
        public void SelectionFileChoosesAttributesByName()
        {
            string sel = TempFile("sel.txt", " m \n");
            // Only M: (M(A) - M(C))^2.
            Assert.Equal("a\t1\t112.869\n", Run(">a|1\nAC\n", "-pse", "0", "-l", "1", "-pcsel", sel, "-outfmt", "tab").Out);
        }

        [Fact]
        public void SegmentsJoinTheirFeatures()
        {
            // AACCA gives AA and CCA: the last segment takes the remainder.
            Assert.Equal("0 1:100.000 21:33.333 22:66.667 # a\n", Run(">a\nAACCA\n", "-aac", "-seg", "2").Out);
        }

        [Fact]
        public void OutputFileIsOverwrittenOnDefaultReplyAndKeptOnNo()
        {
            string fa = TempFile("in.fa", ">a|1\nAC\n");
            string outFile = TempFile("out.csv", "old");
            // An empty reply takes the default, Y.
            Run("\n", "-i", fa, "-aac", "-outfmt", "csv", "-o", outFile);
            string csv = "a,1,50.000,50.000" + string.Concat(Enumerable.Repeat(",0.000", 18)) + "\n";
            Assert.Equal(csv, File.ReadAllText(outFile));
            // The attribute table and the output keep the decimal point under any regional settings.
            culture = "fr_FR.UTF-8";
            Assert.Equal(csv, Run("", "-i", fa, "-aac", "-outfmt", "csv").Out);
            culture = "C";
            var r = Run("n\n", "-i", fa, "-aac", "-o", outFile);
            Assert.Contains("Output file name need to be re-assigned.", r.Err);
            Assert.StartsWith("a,1,", File.ReadAllText(outFile));
        }

        [Theory]
        [InlineData("", new[] { "-aac", "-l", "21" }, "Parameter value for -l is out of range.")]
        [InlineData(">a|x\nAC\n", new[] { "-aac" }, "Error parsing annotation line: >a|x")]
        [InlineData(">a|1\nAC\n>a|2\nCA\n", new[] { "-aac" }, "Duplicate sequence id: a")]
        [InlineData(">a|1\nAC\n", new[] { "-l", "2" }, "at least one of the -aac, -dip or -pse options")]
        public void ErrorsStopTheRunWithNoOutput(string fasta, string[] args, string message)
        {
            var r = Run(fasta, args);
            Assert.Contains(message, r.Err);
            Assert.Equal("", r.Out);
        }
    }
}
