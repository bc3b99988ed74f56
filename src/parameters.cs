/*
 * Turns command-line arguments into public settings that Program passes to the FASTA loader and
 * the feature builder. The constructor sets defaults, then walks the arguments; an option that
 * takes a value reads the next argument and steps past it only when the value is accepted. The
 * first bad option stops the walk, and any error, including an option given last without its
 * value, prints to standard error and exits with code 1. -h and -q print embedded resources and
 * exit with code 0 at once.
 */
using System;
using System.Linq;
using System.IO;

namespace pseaac
{
    //Available outputs
    public enum outfmtType {
        /// <summary>
        /// Chosen by -outfmt svm, csv and tab; the constructor never assigns outtype, so without
        /// -outfmt it holds LibSVM, the zero value.
        /// </summary>
        LibSVM, ExcelCSV, Table
    }

    //Available PseAAC types
    public enum pseaacType {
        /// <summary>
        /// Set by -pse 0.
        /// </summary>
        Classic, 
        /// <summary>
        /// Set by -pse 1.
        /// </summary>
        Amphiphilic
    }

    public class parameters
    {
        /// <summary>
        /// Weighting happens only when useW is true, which only -w sets, and -w also replaces this
        /// value; accepted range is (0, 1].
        /// </summary>
        public double w;
        /// <summary>
        /// Counting limit from -l, 0 to 20, copied to the builder's lambda; 0 gives an empty
        /// pseudo-composition part.
        /// </summary>
        public int l;
        public bool useW;
        public bool aac;
        public bool dip;
        /// <summary>
        /// If none of aac, dip and pse is on, the builder stops with an error.
        /// </summary>
        public bool pse;
        public pseaacType psetype;
        /// <summary>
        /// Number of segments from -seg, 1 to 4; the builder splits each sequence into this many
        /// pieces and joins their features.
        /// </summary>
        public int cntsegs;
        public outfmtType outtype;
        /// <summary>
        /// Null sends the model to standard output.
        /// </summary>
        public string outputFile;
        /// <summary>
        /// Null makes the loader read FASTA from standard input.
        /// </summary>
        public string inputFile;
        /// <summary>
        /// Null makes the builder pick its built-in attribute set instead of reading a selection
        /// file.
        /// </summary>
        public string AttributeSelectionFile;

        public parameters(string[] src)
        {
            //Default value
            w = 0.05;
            l = 10;
            useW = false;
            aac = false;
            dip = false;
            pse = false;
            psetype = pseaacType.Classic;
            cntsegs = 1;
            outputFile = null;
            inputFile = null;
            AttributeSelectionFile = null;
            
            //Parsing parameters from command line
            int len = src.Length;
            bool parameter_error = false;
            // An option given as the last argument makes src[cnt + 1] throw, and the catch below
            // reports it and exits.
            try
            {
                for (int cnt = 0; cnt < len; cnt++)
                {
                    string opt = src[cnt];
                    switch (opt)
                    {
                        // Exits before any later argument is read.
                        case "-h":  //show help screen
                            help();
                            Environment.Exit(0);
                            break;
                        // Exits before any later argument is read.
                        case "-q":  //query all available specifications
                            queryall();
                            Environment.Exit(0);
                            break;
                        // Parsed with the current culture's number format. '-w 0.1' sets w to 0.1
                        // and useW to true; '-w 0' parses but fails the range check, and '-w abc'
                        // fails parsing.
                        case "-w":  //w
                            {
                                string wx = src[cnt + 1];
                                double wxd;
                                if (double.TryParse(wx, out wxd))
                                {
                                    // Consumes the value so the loop does not treat it as an
                                    // option.
                                    cnt++;
                                    w = wxd;
                                    useW = true;
                                    if (w <= 0 || w > 1)
                                    {
                                        parameter_error = true;
                                        Console.Error.Write("Parameter value for -w is out of range." + Environment.NewLine);
                                    }
                                }
                                else
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Parameter value for -w is invalid." + Environment.NewLine);
                                }
                                break;
                            }
                        // '-l 0' and '-l 20' are accepted; '-l 21' is out of range.
                        case "-l":  //counting limit
                            {
                                string lx = src[cnt + 1];
                                int lxi;
                                if (int.TryParse(lx, out lxi))
                                {
                                    cnt++;
                                    l = lxi;
                                    if (l < 0 || l > 20)
                                    {
                                        parameter_error = true;
                                        Console.Error.Write("Parameter value for -l is out of range." + Environment.NewLine);
                                    }
                                }
                                else
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Parameter value for -l is invalid." + Environment.NewLine);
                                }
                                break;
                            }
                        case "-aac":
                            aac = true; //enable aac
                            break;
                        case "-dip":
                            dip = true; //enable dip
                            break;
                        case "-pse":
                            {
                                // pse is set before its value is checked; when the check fails,
                                // the run stops anyway.
                                pse = true;
                                string t = src[cnt + 1];    //-pse depends on a followed integer as parameter, 0 or 1
                                int ti;
                                if (int.TryParse(t, out ti))
                                {
                                    cnt++;
                                    if (ti == 0 || ti == 1)
                                        psetype = ti == 0 ? pseaacType.Classic : pseaacType.Amphiphilic;
                                    else
                                    {
                                        parameter_error = true;
                                        Console.Error.Write("Parameter value for -pse is out of range." + Environment.NewLine);
                                    }
                                }
                                else
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Parameter value for -pse is invalid." + Environment.NewLine);
                                }
                                break;
                            }
                        // '-seg 3' gives three segments; values outside 1 to 4 stop the run.
                        case "-seg":    //number of segments
                            {
                                string t = src[cnt + 1];
                                int ti;
                                if (int.TryParse(t, out ti))
                                {
                                    cnt++;
                                    cntsegs = ti;
                                    if (cntsegs < 1 || cntsegs > 4)
                                    {
                                        parameter_error = true;
                                        Console.Error.Write("Parameter value for -seg is out of range." + Environment.NewLine);
                                    }
                                }
                                else
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Parameter value for -seg is invalid." + Environment.NewLine);
                                }
                                break;
                            }
                        case "-outfmt": //output format
                            {
                                string t = src[cnt + 1];
                                // Comparison ignores case and surrounding spaces, so 'CSV' and '
                                // tab ' are accepted.
                                if (t.ToLower().Trim().Equals("svm"))
                                {
                                    cnt++;
                                    outtype = outfmtType.LibSVM;
                                }
                                else if (t.ToLower().Trim().Equals("csv"))
                                {
                                    cnt++;
                                    outtype = outfmtType.ExcelCSV;
                                }
                                else if (t.ToLower().Trim().Equals("tab"))
                                {
                                    cnt++;
                                    outtype = outfmtType.Table;
                                }
                                else
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Parameter value for -outfmt is invalid." + Environment.NewLine);
                                }
                                break;
                            }
                        case "-o":  //output file
                            {
                                string t = src[cnt + 1];     //check if file exists
                                // The prompt goes to standard error and the reply is read from
                                // standard input with Console.ReadLine.
                                if (File.Exists(t))     //if exists then checK if want new one to overwrite
                                {
                                    Console.Error.Write("File: " + t + " has already existed. "
                                        + "Overwrite ([Y]/N)? Type Y or N and press enter." + Environment.NewLine);
                                    string r = Console.ReadLine();
                                    // An empty reply takes the default, Y; no reply at all throws and
                                    // the catch stops the program. Any other reply that does not
                                    // start with y refuses the overwrite.
                                    if (r.Length > 0 && r.ToLower()[0] != 'y')
                                    {
                                        parameter_error = true;
                                        Console.Error.Write("Output file name need to be re-assigned." + Environment.NewLine);
                                    }
                                    else
                                    {
                                        // A reply starting with y, or an empty reply, keeps the
                                        // name.
                                        outputFile = t;
                                        cnt++;
                                    }
                                }
                                else
                                {
                                    outputFile = t;
                                    cnt++;
                                }
                                break;
                            }
                        case "-i":  //input file
                            {
                                string t = src[cnt + 1];
                                // The file must exist when the arguments are parsed.
                                if (!File.Exists(t))    //specify input file, overriding standard input
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Input file does not exist." + Environment.NewLine);
                                }
                                else
                                {
                                    cnt++;
                                    inputFile = t;
                                }
                                break;
                            }
                        case "-pcsel":
                            {
                                string t = src[cnt + 1];    //physicochemical selection file
                                // Only existence is checked here; the builder later reads the file
                                // as one attribute name per line, compared case-insensitively.
                                if (!File.Exists(t))
                                {
                                    parameter_error = true;
                                    Console.Error.Write("Physicochemical selection file does not exist." + Environment.NewLine);
                                }
                                else
                                {
                                    cnt++;
                                    AttributeSelectionFile = t;
                                }
                                break;
                            }
                        // Also reached by a stray value, such as an extra word after an option
                        // that takes one value.
                        default:
                            parameter_error = true;
                            Console.Error.Write("Unrecognized parametere: " + src[cnt] + Environment.NewLine);
                            break;
                    }
                    // Only the first error is reported, because the walk stops here.
                    if (parameter_error)    //any error cause stop
                        break;
                }
            }
            catch (Exception e)
            {
                Console.Error.Write("Invalid command line format. Please check parameters." + Environment.NewLine);
                Console.Error.Write("Internal error message: " + e.Message + Environment.NewLine);
                Environment.Exit(1);
            }
            // Errors recorded without an exception end the process here, after the loop.
            if (parameter_error)
            {
                Console.Error.Write("Parameter parsing error. Stop." + Environment.NewLine);
                Environment.Exit(1);
            }
            // Printed to standard error even when standard input is a pipe, so it never mixes with
            // a model written to standard output.
            if (inputFile == null)  //just an instruction
            {
                Console.Error.Write("Without input file, PseAAC Builder is now reading sequences from keyboard in FASTA format, "
                    + "use Ctrl+Z to terminate input, use Ctrl+C to exit."
                    + Environment.NewLine);
            }

        }

        /// <summary>
        /// Decodes the embedded helpdoc bytes as text and writes them to standard output.
        /// </summary>
        public void help()
        {
            StreamReader sr = new StreamReader(new MemoryStream(pseaac_res.helpdoc));
            Console.Write(sr.ReadToEnd());
            sr.Close();
        }

        /// <summary>
        /// Lists each row of the embedded attribute table as its first and last tab-separated
        /// fields, one row per line.
        /// </summary>
        public void queryall()
        {
            StreamReader sr = new StreamReader(new MemoryStream(pseaac_res.aaindex, false));
            // Skips the header row, which the builder's loadAttr reads as the symbol list.
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                string[] attrDesc = line.Split("\t".ToArray());
                // The first field is the attribute name that selection files match; the last is
                // the field loadAttr leaves out of the per-symbol values.
                Console.Write(attrDesc.First() + "\t" + attrDesc.Last() + Environment.NewLine);
            }
            sr.Close();
        }
    }
}
