using System.Linq;

namespace pseaac
{
    class Program
    {
        static void Main(string[] args)
        {
            parameters paras = new parameters(args);
            
            //Loading fasta file.
            //It can also be loaded from standard input if inputFile is not specified.
            FastaFile ff = new FastaFile(paras.inputFile, true);

            pseAACBuilder pb = new pseAACBuilder();
            // Parameters are loaded after the FASTA input is read, so a bad attribute selection is
            // only found after all input has been consumed.
            pb.loadParameteres(paras);
            pb.exportModel(pb.convertFastaFile(ff), paras.outtype, paras.outputFile);
        }
    }
}
